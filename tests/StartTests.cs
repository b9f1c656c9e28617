/*
 * xUnit tests that start the Plux runtime from the assemblies of HotRibbon and PluginView, then
 * check the windows and plug-ins it creates. RuntimeTest's constructor and Dispose bracket every
 * test, and parallel runs are disabled because the runtime is reached through static members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Plux;
using Plux.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the runtime with both plug-ins and shuts it down after.</summary>
public class RuntimeTest : IDisposable
{
    public RuntimeTest()
    {
        Runtime.Start(typeof(HotRibbon).Assembly, typeof(PluginView).Assembly);
    }

    public void Dispose()
    {
        Runtime.Shutdown();
    }

    /// <summary>The extension whose object is a T.</summary>
    internal static ExtensionInfo Find<T>()
    {
        // Single throws unless exactly one extension's object is a T.
        return Runtime.Extensions.Single(e => e.Object is T);
    }

    internal static MainWindow Window { get { return (MainWindow)Find<MainWindow>().Object; } }

    internal static SlotInfo Slot(string name)
    {
        return Find<MainWindow>().FindProvidedSlotTransitive(name);
    }

    /// <summary>
    /// Recursive depth-first walk that yields each control before its descendants.
    /// </summary>
    internal static IEnumerable<Control> All(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}

public class StartTests : RuntimeTest
{
    [Fact]
    public void StartCreatesMonitorAndMainWindowWithRibbonPlugged()
    {
        Assert.True(((PluginView)Find<PluginView>().Object).Visible);
        Assert.True(Window.Visible);
        // Exactly one plug must be in the slot, found transitively from the main window.
        Assert.IsType<HotRibbon>(Slot("Plux.ToolStrip").PluggedPlugInfos.Single().ExtensionInfo.Object);
    }
}
