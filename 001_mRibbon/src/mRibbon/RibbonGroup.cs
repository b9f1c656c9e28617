using System.Drawing;
using System.Windows.Forms;

namespace mRibbon
{
    /// <summary>
    /// A group of buttons in a tab, captioned by its name, as wide as its buttons.
    /// </summary>
    public class RibbonGroup : GroupBox
    {
        public override string Text
        {
            get { return Name; }
            set { }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            int width = Padding.Horizontal + 6;
            foreach (Control button in Controls)
                width += button.GetPreferredSize(Size.Empty).Width;
            return new Size(width, Height);
        }
    }
}
