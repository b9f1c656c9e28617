/*
 * Test actions plugged into Plux.Action as extensions, each with a MenuItem parameter value, all
 * counting calls to Do in one shared counter.
 */
using Plux;
using Plux.Framework;

/// <summary>Actions that the tests register in the slot Plux.Action.</summary>
public class TestAction : IAction
{
    /// <summary>
    /// Static, so one count is shared by every subclass and instance.
    /// </summary>
    public static int Done;

    public void Do(object sender, ActionEventArgs args)
    {
        Done++;
    }

    public bool IsEnabled(object sender, ActionEventArgs args)
    {
        return true;
    }
}

[ParamValue("MenuItem", "&Tools|1~&Icon|1|action.ico")]
[Plug("Plux.Action")]
[Extension]
public class IconAction : TestAction { }

[ParamValue("MenuItem", "Fi&l&e|2~Broken|1|missing.ico")]
[Plug("Plux.Action")]
[Extension]
public class BrokenIconAction : TestAction { }

[ParamValue("MenuItem", "Plain|3")]
[Plug("Plux.Action")]
[Extension]
public class PlainAction : TestAction { }
