/*
 * Checks the monitor's PluginView window against the runtime: a tile (SlotButton) per extension
 * with its plug-in and slots, the tiles' stacking, how the window grows and then scrolls, how a
 * singleton's repeated creation and releases change the tiles, and the Release and Shut down
 * links. Each test starts with the Runtime, MainWindow, Monitor and HotRibbon extensions, as M2
 * asserts. Tiles are read through child controls named such as "txtExtensionName". Extensions are
 * created and released through the Plux API, and the view is checked afterwards.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Monitor;
using Plux;
using Plux.Framework;
using Xunit;

public class MonitorTests : RuntimeTest
{
    /// <summary>
    /// Each access looks the view up again through the extension that Find gives for PluginView.
    /// </summary>
    static PluginView View { get { return (PluginView)Find<PluginView>().Object; } }
    static SlotButton[] Tiles { get { return View.Controls.OfType<SlotButton>().ToArray(); } }

    static SlotButton Tile(string extension)
    {
        // Single throws when no tile, or more than one, has that name, so a missing or doubled
        // tile fails the test.
        return Tiles.Single(t => t.Controls["txtExtensionName"].Text == extension);
    }

    /// <summary>A non-singleton plug type: each creation is a new extension.</summary>
    static PlugTypeInfo Plain()
    {
        Runtime.Register(typeof(PlainAction));
        return Slot("Plux.Action").RegisteredPlugTypeInfos.Single(p => p.ExtensionTypeInfo.Type == typeof(PlainAction));
    }

    static void Click(LinkLabel link)
    {
        // OnLinkClicked is protected, so it is invoked by reflection with the label's first link,
        // as a click would.
        typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
    }

    [Fact]
    public void M1_MonitorShownWhenCreatedAndHiddenWhenReleased()
    {
        // The view is held before the release so that the check afterwards looks at the same
        // control.
        PluginView view = View;
        Assert.True(view.Visible);
        Find<PluginView>().Release();
        Assert.False(view.Visible);
    }

    [Fact]
    public void M2_StackedTileForEachExtensionWithPluginAndOpenSlots()
    {
        Assert.Equal(new[] { "Runtime", "MainWindow", "Monitor", "HotRibbon" }, Tiles.Select(t => t.Controls["txtExtensionName"].Text));
        Assert.Equal("Host, Version 1.0.0.0", Tile("Runtime").Controls["txtPluginName"].Text);
        Assert.Equal("Startup", Tile("Runtime").Controls["txtSlots"].Text);
        Assert.Equal("Plux.ToolStrip,Plux.Action", Tile("MainWindow").Controls["txtSlots"].Text);
        // Top divided by Height giving 0 to 3 means the tiles are stacked one tile apart from the
        // top: with 40-pixel tiles, the tops are 0, 40, 80 and 120.
        Assert.Equal(new[] { 0, 1, 2, 3 }, Tiles.Select(t => t.Top / t.Height));
    }

    [Fact]
    public void M2_WindowGrowsPerTileUpToTheLimitThenScrollsAndWidens()
    {
        // The limit is a private instance field, read by reflection so the test follows its value.
        int max = (int)typeof(PluginView).GetField("MAX_VISIBLESLOTS", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View);
        int tile = Tiles[0].Height, height = View.Height, width = View.Width;
        PlugTypeInfo plain = Plain();
        // The test starts from four tiles, so this loop adds max minus 4 plain extensions, with no
        // slot given.
        while (Tiles.Length < max)
            plain.CreateExtension(null);
        // The window grows by one tile per tile beyond the first four: with max 8 and 40-pixel
        // tiles, it grows by 160.
        Assert.Equal(height + (max - 4) * tile, View.Height);
        Assert.False(View.AutoScroll);
        // One tile past the limit leaves the height as it is, turns on scrolling, and widens the
        // window by a vertical scroll bar's width.
        plain.CreateExtension(null);
        Assert.Equal(height + (max - 4) * tile, View.Height);
        Assert.True(View.AutoScroll);
        Assert.Equal(width + new VScrollBar().Width, View.Width);
    }

    [Fact]
    public void M3_SingletonCreatedAgainCountsUpAndEachReleaseCountsDown()
    {
        ExtensionInfo ribbon = Find<HotRibbon>();
        // Creating HotRibbon again returns the same extension and adds no tile.
        Assert.Same(ribbon, Slot("Plux.ToolStrip").RegisteredPlugTypeInfos[0].CreateExtension(null));
        Assert.Equal(4, Tiles.Length);
        // The first release only counts down and the tile stays; the second one removes it.
        ribbon.Release();
        Assert.Equal(4, Tiles.Length);
        ribbon.Release();
        Assert.DoesNotContain(Tiles, t => t.Controls["txtExtensionName"].Text == "HotRibbon");
    }

    [Fact]
    public void M3_TileGoneMovesTilesBelowUpAndShrinksWindow()
    {
        // The extra tile makes sure a tile lies below HotRibbon's.
        Plain().CreateExtension(null);
        SlotButton last = Tiles.Last();
        int top = last.Top, height = View.Height;
        Find<HotRibbon>().Release();
        Assert.Equal(top - last.Height, last.Top);
        Assert.Equal(height - last.Height, View.Height);
    }

    [Fact]
    public void M4_ReleaseLinkReleasesTheRibbonOutOfTheMainWindow()
    {
        // The ribbon control is held before the click so that its parent can be checked
        // afterwards.
        Control ribbon = (Control)Find<HotRibbon>().Object;
        Click((LinkLabel)Tile("HotRibbon").Controls["releaseLink"]);
        Assert.Empty(Slot("Plux.ToolStrip").PluggedPlugInfos);
        Assert.Null(ribbon.Parent);
        Assert.Equal(3, Tiles.Length);
    }

    [Fact]
    public void M4_RuntimeTileShowsShutdownWhichShutsTheRuntimeDown()
    {
        // The Runtime tile hides its Release link and offers Shut down instead.
        Assert.False(Tile("Runtime").Controls["releaseLink"].Visible);
        // The window is held before shutting down, because no extension is left to find it
        // afterwards.
        MainWindow window = Window;
        Click((LinkLabel)Tile("Runtime").Controls["shutDownLink"]);
        Assert.Empty(Runtime.Extensions);
        Assert.True(window.IsDisposed);
    }
}
