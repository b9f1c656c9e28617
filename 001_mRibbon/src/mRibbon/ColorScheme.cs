/*
 * Names the ribbon's colour choices: two fixed schemes and a custom one.
 */
using System.Windows.Forms;

namespace mRibbon
{
    public enum ColorScheme
    {
        Blue,
        Gray,
        Custom
    };
}
