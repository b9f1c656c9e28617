using mRibbon;
using Plux.Framework;

/// <summary>
/// The tab that HotRibbon made for a slot, and the handler that gives its plug types' menu items.
/// </summary>
class TabInfo
{
	public RibbonTab Tab { get; set; }
	public PlugTypeHandler ItemHandler { get; set; }
}
