// Stand-in for the host's window framework (namespace Plux.Framework), which no registry serves.
// Written for this project from what its plug-ins call; it is not the real framework. See README.md.
using System.Drawing;
using System.Windows.Forms;

namespace Plux.Framework
{
    public delegate string PlugTypeHandler(PlugTypeInfo plugType);

    public interface IToolStrip
    {
        Control Control { get; }
        void SetCreateBehavior(SlotInfo slot, PlugTypeHandler itemHandler);
        void RemoveCreateBehavior(SlotInfo slot);
    }

    public interface IAction
    {
        void Do(object sender, ActionEventArgs args);
        bool IsEnabled(object sender, ActionEventArgs args);
    }

    public class ActionEventArgs : System.EventArgs
    {
        public ActionEventArgs(SlotInfo slot) { SlotInfo = slot; }
        public SlotInfo SlotInfo { get; }
    }

    /// <summary>
    /// A MenuItem value: levels split by '~', each "text|order", the last one optionally
    /// "text|order|image".
    /// </summary>
    public class MenuItemInfo
    {
        public MenuItemInfo(string value)
        {
            string[] levels = value.Split('~');
            string[] last = levels[levels.Length - 1].Split('|');
            Name = last[0];
            if (levels.Length > 1)
                Group = levels[0].Split('|')[0];
            if (last.Length > 2)
                Image = last[2];
        }

        public string Name { get; }
        public string Group { get; }
        public string Image { get; }
    }

    /// <summary>
    /// The main window: an MDI container that owns the slots "Plux.ToolStrip" and "Plux.Action".
    /// </summary>
    [Extension("MainWindow", OnCreated = "OnCreated", OnReleased = "OnReleased")]
    [Plug("Startup")]
    [Slot("Plux.ToolStrip")]
    [Slot("Plux.Action")]
    public class MainWindow : Form, IStartup
    {
        readonly Panel strip = new Panel { Dock = DockStyle.Top, Height = 110 };
        readonly MenuStrip menu = new MenuStrip();
        SlotInfo toolStripSlot, actionSlot;

        public MainWindow()
        {
            Text = "Host";
            IsMdiContainer = true;
            Size = new Size(800, 600);
            Controls.Add(strip);
            Controls.Add(menu);
            MainMenuStrip = menu;
            FormClosed += (s, e) => Runtime.Shutdown();
        }

        public void OnCreated(object sender, ExtensionEventArgs e)
        {
            toolStripSlot = e.ExtensionInfo.SlotInfos[0];
            actionSlot = e.ExtensionInfo.SlotInfos[1];
            toolStripSlot.Plugged += (s, a) =>
            {
                var toolbar = (IToolStrip)a.PlugInfo.ExtensionInfo.Object;
                strip.Controls.Add(toolbar.Control);
                toolbar.SetCreateBehavior(actionSlot, p => (string)p.ExtensionTypeInfo.ParamValues["MenuItem"]);
            };
            toolStripSlot.Unplugged += (s, a) =>
            {
                var toolbar = (IToolStrip)a.PlugInfo.ExtensionInfo.Object;
                toolbar.RemoveCreateBehavior(actionSlot);
                strip.Controls.Remove(toolbar.Control);
            };
            actionSlot.Plugged += (s, a) =>
            {
                ((IAction)a.PlugInfo.ExtensionInfo.Object).Do(this, new ActionEventArgs(actionSlot));
                a.PlugInfo.Unplug(actionSlot);
            };
            actionSlot.Registered += (s, a) => BuildMenu();
            actionSlot.Deregistered += (s, a) => BuildMenu();
        }

        public void OnReleased(object sender, ExtensionEventArgs e)
        {
            Close();
        }

        public void Run()
        {
            BuildMenu();
            if (toolStripSlot.RegisteredPlugTypeInfos.Count > 0)
                toolStripSlot.Plug(toolStripSlot.RegisteredPlugTypeInfos[0]);
            Show();
            for (int i = 1; i <= 2; i++)
                new Form { Text = "Document " + i, MdiParent = this }.Show();
        }

        /// <summary>
        /// A menu item per registered action, under its group; opening a group asks each action
        /// whether it is enabled.
        /// </summary>
        void BuildMenu()
        {
            menu.Items.Clear();
            foreach (PlugTypeInfo plugType in actionSlot.RegisteredPlugTypeInfos)
            {
                var info = new MenuItemInfo((string)plugType.ExtensionTypeInfo.ParamValues["MenuItem"]);
                var item = new ToolStripMenuItem(info.Name, null, (s, e) => actionSlot.Plug(plugType))
                {
                    Tag = System.Activator.CreateInstance(plugType.ExtensionTypeInfo.Type)
                };
                if (info.Group == null)
                {
                    menu.Items.Add(item);
                    continue;
                }
                var group = (ToolStripMenuItem)menu.Items[info.Group];
                if (group == null)
                {
                    group = new ToolStripMenuItem(info.Group) { Name = info.Group };
                    group.DropDownOpening += (s, e) =>
                    {
                        foreach (ToolStripMenuItem action in group.DropDownItems)
                            action.Enabled = ((IAction)action.Tag).IsEnabled(action, new ActionEventArgs(actionSlot));
                    };
                    menu.Items.Add(group);
                }
                group.DropDownItems.Add(item);
            }
        }
    }
}
