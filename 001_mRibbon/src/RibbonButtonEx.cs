using mRibbon;
using Plux;

/// <summary>
/// A ribbon button that plugs its plug type into its slot when clicked.
/// </summary>
class RibbonButtonEx : RibbonButton
{
	public PlugTypeInfo PlugType { get; set; }
	public SlotInfo Slot { get; set; }
}
