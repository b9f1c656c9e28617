using System.Drawing;
using System.Windows.Forms;

namespace mRibbon
{
    /// <summary>
    /// The ribbon: a tab per RibbonTab. The popup tab, the one whose Tag is an image, shows that
    /// image, and a click on it raises PopupClicked instead of selecting it.
    /// </summary>
    public class RibbonControl : TabControl
    {
        public event RibbonPopupEventHandler PopupClicked;

        public RibbonControl()
        {
            ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(24, 16) };
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            var image = e.Control.Tag as Image;
            if (image != null)
            {
                ImageList.Images.Add(image);
                ((RibbonTab)e.Control).ImageIndex = ImageList.Images.Count - 1;
            }
        }

        /// <summary>
        /// Shows the selected tab's page alone, also once tabs have been reordered. (TabPage's
        /// own Visible does nothing under Mono, hence the cast.)
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // Mono lays out a removed tab's control before it moves the selected index.
            if (SelectedIndex < TabCount)
                for (int i = 0; i < TabCount; i++)
                    ((Control)TabPages[i]).Visible = i == SelectedIndex && !(TabPages[i].Tag is Image);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            for (int i = 0; i < TabCount; i++)
                if (TabPages[i].Tag is Image && GetTabRect(i).Contains(e.Location))
                {
                    PopupClicked?.Invoke(this);
                    return;
                }
            base.OnMouseDown(e);
        }
    }
}
