/*
 * Toggles the tool strip. If anything is plugged into the "Plux.ToolStrip" slot, Do unplugs the
 * first plug; otherwise it creates an extension from the first registered plug type and plugs it
 * in. IsEnabled ticks the menu item while a plug is present and always returns true.
 */
using System;
using System.Windows.Forms;
using Plux;
using Plux.Framework;


[ParamValue ("MenuItem", "&View|0.4~&Toolbar|0.04")]
[ParamValue ("LazyLoad", false)]
[Plug ("Plux.Action")]
[Extension]
public class ViewToolbar : IAction
{
    public void Do(object sender, ActionEventArgs args)
    {
        SlotInfo toolStripSlot = args.SlotInfo.ExtensionInfo.FindProvidedSlotTransitive ("Plux.ToolStrip");
        if (toolStripSlot.PluggedPlugInfos.Count > 0)
            toolStripSlot.PluggedPlugInfos[0].Unplug(toolStripSlot);
        else
        {
            // This throws when no plug type is registered.
            PlugTypeInfo plugType = toolStripSlot.RegisteredPlugTypeInfos[0];
            ExtensionInfo extensionInfo = plugType.CreateExtension (toolStripSlot);
            extensionInfo.Plug (toolStripSlot);
        }
    }

    public bool IsEnabled(object sender, ActionEventArgs args)
    {
        // The sender must be a ToolStripMenuItem, or the cast throws.
        ToolStripMenuItem menuItem = (ToolStripMenuItem) sender;
        SlotInfo toolStripSlot = args.SlotInfo.ExtensionInfo.FindProvidedSlotTransitive ("Plux.ToolStrip");
        menuItem.Checked = toolStripSlot.PluggedPlugInfos.Count > 0;
        return true;
    }
}
