using System.Windows.Forms;

namespace mRibbon
{
    /// <summary>
    /// A tab of the ribbon; its groups are its controls.
    /// </summary>
    public class RibbonTab : TabPage
    {
    }
}
