using System.Windows.Forms;

namespace mRibbon
{
    /// <summary>
    /// A button of a group: its image above its text.
    /// </summary>
    public class RibbonButton : Button
    {
        public RibbonButton()
        {
            TextImageRelation = TextImageRelation.ImageAboveText;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
        }
    }
}
