/*
 * A borderless tool window that OnCreated and OnReleased show and hide, listing one SlotButton per
 * live extension stacked top to bottom. The monitor callbacks ExtensionCreated and
 * ExtensionReleased keep the _slots dictionary in step with Controls, and creating an extension
 * that already has a card only raises that card's reference count. The form grows one card height
 * per card up to MAX_VISIBLESLOTS and then scrolls. _dummy is never added to the form; only its
 * size is read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Monitor;
using Plux;

[Plug("Startup")]
[Extension("Monitor", OnCreated = "OnCreated", OnReleased = "OnReleased")]
[Monitor(OnExtensionCreated = "ExtensionCreated", OnExtensionReleased = "ExtensionReleased")]
[ParamValue("ExecuteInMainThread", true)]
public partial class PluginView : Form, IStartup
{
    private readonly int MAX_VISIBLESLOTS;
    private Dictionary<ExtensionInfo, SlotButton> _slots = new Dictionary<ExtensionInfo, SlotButton>();
    private SlotButton _dummy = new SlotButton();

    public PluginView()
    {
        InitializeComponent();
        // Counts how many card heights fit in the screen's working area after 212 pixels are taken
        // off. For example, a height of 1040 with 49-pixel cards gives 828 / 49 = 16.9, floored to
        // 16.
        MAX_VISIBLESLOTS = (int) Math.Floor((double) (Screen.GetWorkingArea(this).Height - 212)/_dummy.Height);
        Visible = false;
    }

    #region IStartup Members

    public void Run()
    {
    }

    #endregion

    public void OnCreated(object sender, ExtensionEventArgs e)
    {
        Show();
    }

    public void OnReleased(object source, ExtensionEventArgs e)
    {
        Hide();
    }

    public void ExtensionCreated(object source, ExtensionEventArgs e)
    {
        if (_slots.ContainsKey(e.ExtensionInfo))
        {
            _slots[e.ExtensionInfo].AddRef();
            return;
        }
        SlotButton slot = new SlotButton(e.ExtensionInfo);
        // A new card goes one card height below the last control, and the first one stays at the
        // origin; this relies on Controls holding only cards.
        if(Controls.Count > 0)
        {
            Control last = Controls[Controls.Count - 1];
            slot.Location = new System.Drawing.Point(0, last.Location.Y + _dummy.Height);
        }
        Controls.Add(slot);
        _slots.Add(e.ExtensionInfo, slot);
        // The height grows only from the second card onward and stops growing once the count
        // passes MAX_VISIBLESLOTS.
        if (_slots.Count > 1 && _slots.Count <= MAX_VISIBLESLOTS) Height += _dummy.Height;
        Visible = _slots.Count > 0;
        SetWidth();
        Update();
    }

    public void ExtensionReleased(object source, ExtensionEventArgs e)
    {
        // Leaves when the form is hidden, the extension has no card, or the card is still
        // referenced after its count drops; Release runs only when the first two checks pass.
        if (!Visible || !_slots.ContainsKey(e.ExtensionInfo) || !_slots[e.ExtensionInfo].Release()) return;
        UserControl toRemove = _slots[e.ExtensionInfo];
        toRemove.Visible = false;
        // The index is taken before removal so every later card can be moved up one card height.
        int pos = Controls.IndexOf(toRemove);
        Controls.Remove(toRemove);
        toRemove.Dispose();
        _slots.Remove(e.ExtensionInfo);
        while (pos < Controls.Count)
        {
            Control control = Controls[pos];
            control.Location = new System.Drawing.Point(0, control.Location.Y - _dummy.Height);
            pos++;
        }
        // With MAX_VISIBLESLOTS = 16, going from 17 to 16 cards leaves the height alone, since it
        // never grew for the 17th, and going from 16 to 15 shrinks it.
        if (_slots.Count > 0 && _slots.Count < MAX_VISIBLESLOTS) Height -= _dummy.Height;
        Visible = _slots.Count > 0;
        SetWidth();
        Update();
    }

    private void SetWidth()
    {
        if(_slots.Count > MAX_VISIBLESLOTS)
        {
            // Adds room for a vertical scrollbar only when there are more cards than fit.
            Width = _dummy.Width + new VScrollBar().Width;
            HScroll = false;
            AutoScroll = true;
        }else
        {
            Width = _dummy.Width;
            AutoScroll = false;
        }
    }

    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams cp = base.CreateParams;
            cp.ExStyle |= 0x80; // constant for Tool Window
            return cp;
        }
    }
}
