/*
 * Checks the HotRibbon toolbar and the mRibbon controls: the ribbon's place and tabs, which group
 * and icon an action's button gets, buttons that come and go as actions are registered and
 * deregistered while the program runs, clicks that run actions, the Toolbar toggle in both ribbon
 * and menu, the Windows tab's arrangement of MDI children, and RibbonControl's popup tab. Buttons
 * are found by their text anywhere in the ribbon, and their tab is selected first. Action types
 * such as IconAction and PlainAction are registered inside the tests themselves.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using mRibbon;
using Plux;
using Xunit;

public class RibbonTests : RuntimeTest
{
    /// <summary>
    /// Each access looks the ribbon up again through its extension.
    /// </summary>
    static HotRibbon Ribbon { get { return (HotRibbon)Find<HotRibbon>().Object; } }

    /// <summary>The button of that text, with its tab selected.</summary>
    static RibbonButton Button(string text)
    {
        // Single requires exactly one button with that text. The button's parent is its group and
        // the group's parent is its tab, so the tab that holds the button becomes the shown page
        // before the button is clicked.
        RibbonButton button = All(Ribbon).OfType<RibbonButton>().Single(b => b.Text == text);
        Ribbon.SelectedTab = (TabPage)button.Parent.Parent;
        return button;
    }

    [Fact]
    public void R1_RibbonInMainWindowShowsPopupViewAndWindowsTabs()
    {
        Assert.Same(Window, Ribbon.FindForm());
        // Three tabs: View, the popup tab with empty text, and Windows.
        Assert.Equal(new[] { "View", "", "Windows" }, Ribbon.TabPages.Cast<TabPage>().Select(t => t.Text));
        // The popup tab is the one whose Tag is an image, as RibbonControl expects.
        Assert.IsAssignableFrom<Image>(Ribbon.TabPages[1].Tag);
    }

    [Fact]
    public void R2_ActionButtonInItsGroupWithTheIconOfItsAssembly()
    {
        // IconAction's button lands in the Tools group, and its icon differs from PlainAction's.
        Runtime.Register(typeof(IconAction), typeof(PlainAction));
        Assert.Equal("Tools", Button("&Icon").Parent.Name);
        Assert.Equal("View", Button("&Toolbar").Parent.Name);
        Assert.NotSame(Button("Plain").Image, Button("&Icon").Image);
    }

    [Fact]
    public void R2_GroupLosesFirstAmpersandOnlyAndIconFallsBackWithLoggedError()
    {
        var log = new StringWriter();
        // Console.Error is redirected to capture the logged error, then set back to standard error
        // right after the registration.
        Console.SetError(log);
        Runtime.Register(typeof(BrokenIconAction), typeof(PlainAction));
        Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
        // The group keeps its second ampersand, as "Fil&e" shows.
        Assert.Equal("Fil&e", Button("Broken").Parent.Name);
        Assert.Equal("Shortcuts", Button("Plain").Parent.Name);
        Assert.Contains("Couldn't load icon for action Broken", log.ToString());
        // A broken icon falls back to the very image that the plain action's button uses.
        Assert.Same(Button("Plain").Image, Button("Broken").Image);
    }

    [Fact]
    public void R3_HotPluggedButtonComesAndGoesWithItsGroupAndUnplugRemovesTab()
    {
        Runtime.Register(typeof(IconAction));
        HotRibbon ribbon = Ribbon;
        // Removing and then setting the create behavior again rebuilds the buttons while
        // IconAction is already registered, so the button must also come from a fresh build.
        ribbon.RemoveCreateBehavior(Slot("Plux.Action"));
        ribbon.SetCreateBehavior(Slot("Plux.Action"), p => (string)p.ExtensionTypeInfo.ParamValues["MenuItem"]);
        Assert.NotNull(Button("&Icon"));
        // Deregistering removes the button and its Tools group together.
        Runtime.Deregister(typeof(IconAction));
        Assert.DoesNotContain(All(Ribbon), c => c.Name == "Tools" || c.Text == "&Icon");
        // Unplugging the ribbon from the toolbar slot removes its View tab and takes it out of the
        // window.
        Slot("Plux.ToolStrip").PluggedPlugInfos[0].Unplug(Slot("Plux.ToolStrip"));
        Assert.DoesNotContain(ribbon.TabPages.Cast<TabPage>(), t => t.Text == "View");
        Assert.Null(ribbon.Parent);
    }

    [Fact]
    public void R4_ButtonClickRunsItsAction()
    {
        Runtime.Register(typeof(IconAction));
        // The counter is read first, so that exactly one more run of the action can be checked.
        int done = TestAction.Done;
        Button("&Icon").PerformClick();
        Assert.Equal(done + 1, TestAction.Done);
        // Once done, the action no longer stays plugged in the action slot.
        Assert.Empty(Slot("Plux.Action").PluggedPlugInfos);
    }

    [Fact]
    public void R5_ViewToolbarTogglesTheToolbarFromRibbonAndMenu()
    {
        SlotInfo toolStrip = Slot("Plux.ToolStrip");
        // The ribbon's Toolbar button unplugs the ribbon; the menu's View Toolbar item plugs it
        // back.
        Button("&Toolbar").PerformClick();
        Assert.Empty(toolStrip.PluggedPlugInfos);
        var view = (ToolStripMenuItem)Window.MainMenuStrip.Items["&View"];
        var toolbar = (ToolStripMenuItem)view.DropDownItems[0];
        // The menu is opened, as a user would open it, before its item's state is read.
        view.ShowDropDown();
        Assert.False(toolbar.Checked);
        toolbar.PerformClick();
        Assert.IsType<HotRibbon>(toolStrip.PluggedPlugInfos.Single().ExtensionInfo.Object);
        // Once plugged back, the ribbon shows its selected tab's page.
        Assert.True(((Control)Ribbon.SelectedTab).Visible);
        view.ShowDropDown();
        Assert.True(toolbar.Checked);
        // Closes the drop-down that was left open.
        view.HideDropDown();
    }

    [Fact]
    public void R6_WindowButtonsArrangeTheMdiChildren()
    {
        // The main window's two document windows.
        Form[] documents = Window.MdiChildren;
        Button("Tile vertically").PerformClick();
        // Tiled vertically, the documents share a top but not a left; tiled horizontally, the
        // reverse; cascaded, they differ in both.
        Assert.True(documents[0].Top == documents[1].Top && documents[0].Left != documents[1].Left);
        Button("Tile horizontally").PerformClick();
        Assert.True(documents[0].Left == documents[1].Left && documents[0].Top != documents[1].Top);
        Button("Cascade").PerformClick();
        Assert.True(documents[0].Left != documents[1].Left && documents[0].Top != documents[1].Top);
    }

    [Fact]
    public void R6_MinimizeAllSkipsChildWithoutMinimizeBoxAndRestoreAllRestores()
    {
        // A child without a minimize box must stay Normal when every window is minimized.
        var fixedChild = new Form { MdiParent = Window, MinimizeBox = false };
        fixedChild.Show();
        Button("Minimize all").PerformClick();
        Assert.Equal(FormWindowState.Normal, fixedChild.WindowState);
        Assert.All(Window.MdiChildren.Where(c => c != fixedChild), c => Assert.Equal(FormWindowState.Minimized, c.WindowState));
        Button("Restore all").PerformClick();
        Assert.All(Window.MdiChildren, c => Assert.Equal(FormWindowState.Normal, c.WindowState));
    }

    [Fact]
    public void R7_RibbonRaisesPopupForItsPopupTabOnly()
    {
        // A separate ribbon, 400 by 100, with an ordinary tab and a popup tab whose 24 by 16
        // bitmap matches the ImageList size.
        var ribbon = new TestRibbon { Size = new Size(400, 100) };
        ribbon.Controls.Add(new RibbonTab { Text = "View" });
        ribbon.Controls.Add(new RibbonTab { Tag = new Bitmap(24, 16) });
        // The handle must be created so that GetTabRect gives real rectangles.
        ribbon.CreateControl();
        int popups = 0;
        ribbon.PopupClicked += sender => popups++;
        ribbon.ClickTab(ribbon.GetTabRect(0));
        Assert.Equal(0, popups);
        // A click on the popup tab raises one popup and leaves tab 0 selected.
        ribbon.ClickTab(ribbon.GetTabRect(1));
        Assert.Equal(1, popups);
        Assert.Equal(0, ribbon.SelectedIndex);
    }

    class TestRibbon : RibbonControl
    {
        public void ClickTab(Rectangle tab)
        {
            // OnMouseDown is protected, so this subclass calls it with a left click two pixels
            // inside the tab's corner.
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, tab.X + 2, tab.Y + 2, 0));
        }
    }
}
