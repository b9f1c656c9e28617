using System.Drawing;
using System.Windows.Forms;

namespace mRibbon
{
    /// <summary>
    /// The ribbon: a tab per RibbonTab. The popup tab, the one whose Tag is an image, shows that
    /// image and is never selected: a click on it raises PopupClicked.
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
        /// Shows the selected tab's page alone, also once tabs have been reordered.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            foreach (Control page in TabPages)
                page.Visible = page == SelectedTab && !(page.Tag is Image);
        }

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            e.Cancel = e.TabPage != null && e.TabPage.Tag is Image;
            base.OnSelecting(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            for (int i = 0; i < TabCount; i++)
                if (TabPages[i].Tag is Image && GetTabRect(i).Contains(e.Location))
                    PopupClicked?.Invoke(this);
        }
    }
}
