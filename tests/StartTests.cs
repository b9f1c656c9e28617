using System.Linq;
using Plux;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    /// <summary>The extension whose object is a T.</summary>
    internal static ExtensionInfo Find<T>()
    {
        return Runtime.Extensions.Single(e => e.Object is T);
    }

    [Fact]
    public void StartCreatesMonitorAndMainWindowWithRibbonPlugged()
    {
        Runtime.Start(typeof(HotRibbon).Assembly, typeof(PluginView).Assembly);
        try
        {
            Assert.True(((PluginView)Find<PluginView>().Object).Visible);
            SlotInfo toolStrip = Find<Plux.Framework.MainWindow>().FindProvidedSlotTransitive("Plux.ToolStrip");
            Assert.IsType<HotRibbon>(toolStrip.PluggedPlugInfos.Single().ExtensionInfo.Object);
        }
        finally
        {
            Runtime.Shutdown();
        }
    }
}
