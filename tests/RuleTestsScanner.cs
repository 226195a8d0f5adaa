// Rule tests for MapScanner: the order of its hide reasons, the area preferences, hierarchy and FSM-flag hiding.
using System.Collections.Generic;
using Meltavio.CompletionistMap;
using Meltavio.CompletionistMap.MapIcon;
using Meltavio.CompletionistMap.Preferences;
using static Meltavio.CompletionistMap.Preferences.AreaDisplayLimitationPreference;
using static Meltavio.CompletionistMap.Preferences.AreaDisplayTimingPreference;
using StandIns;
using Xunit;
using static RuleKit;
using static TestWorld;
using S = Meltavio.CompletionistMap.Serialized;

/// <summary>
/// Tests how MapScanner decides whether an icon is hidden, and which reason it reports. Each test
/// calls StartRules or Start, then sets the shared ModOptions and PlayerData.instance values before
/// asking the scanner. xUnit builds a new instance for each test and disposes it afterwards, so
/// every test also fails if Engine.Errors holds anything at its end.
/// </summary>
public class RuleTestsScanner : System.IDisposable
{
    /// <summary>
    /// Runs after each test, so an error the engine logged anywhere during a test fails that test
    /// even when its own asserts passed.
    /// </summary>
    public void Dispose() => Assert.Empty(Engine.Errors);

    /// <summary>
    /// The order here is the order in which TheFirstHideReasonThatAppliesIsGiven expects the
    /// scanner to rank its reasons; reordering entries changes which reason each InlineData index
    /// expects.
    /// </summary>
    static readonly string[] HideReasons =
    {
        "Filter is disabled", "Coordinate is cleared", "Debug ignore hide", "Preferences Prevented", "Hides Self",
        "Fsm flags triggered", "Hierarchy hides", "Reason to hide", "Incomplete Entry",
    };

    /// <summary>Every reason from index <paramref name="first"/> on applies; the earliest one must be given.</summary>
    [Theory]
    [InlineData(0)] [InlineData(1)] [InlineData(2)] [InlineData(3)] [InlineData(4)] [InlineData(5)] [InlineData(6)] [InlineData(7)] [InlineData(8)]
    public void TheFirstHideReasonThatAppliesIsGiven(int first)
    {
        StartRules();
        // Every reason at or after first applies at once, so only the scanner's precedence decides
        // the result; for first = 5, the FSM flag, the hierarchy and the had unique item all apply
        // and "Fsm flags triggered" must win.
        bool On(int reason) => reason >= first;
        var trinket = NewCollectable<CollectableItem>("Rule Trinket");
        trinket.unique = true;
        var coord = Bool("Rule Trinket Spot", "Rule Trinket");
        coord.ActualItemId = "Rule Trinket";
        coord.Filter = MapFilters.Lever;
        coord.Hierarchy.Transforms[0].Controls.CustomIntFlag = "pinGalleriesCompleted";
        coord.Hierarchy.Transforms[0].Controls.CustomIntValue = 1;
        var icon = IconOf(coord);
        icon.Flags.Add(new S.FsmFlag { IsBool = true, DataKey = "mosstownGateOpened", DataValue = "true" });

        ModOptions.Toggles["Lever"].Value = !On(0);
        if (On(1)) SetSceneBool(Scene, "Rule Trinket Spot", true);
        ModOptions.DebugIgnoreHide.Value = On(2);
        // Taking the scene out of scenesVisited is what makes the area preferences refuse the icon
        // for reason 3.
        if (On(3)) PlayerData.instance.scenesVisited.Remove(Scene);
        icon.HidesSelf = On(4);
        PlayerData.instance.mosstownGateOpened = On(5);
        PlayerData.instance.pinGalleriesCompleted = On(6) ? 1 : 0;
        // The trinket is unique, so a count of 1 makes it already had and gives "Reason to hide".
        trinket.count = On(7) ? 1 : 0; // a unique item already had cannot be got again

        var result = Scanner.DisplayableLocationVerbose(icon, true);
        Assert.Equal(HideReasons[first], result.Reason);
        // Only "Debug ignore hide" and "Incomplete Entry" let the icon pass; every other reason
        // hides it.
        Assert.Equal(first is 2 or 8, result.Passes);
    }

    [Theory]
    [InlineData(Sketched, All, false, false, false, false)]
    [InlineData(Sketched, All, true, false, false, true)]
    [InlineData(Sketched, All, false, false, true, true)] // the hero's scene counts as visited
    [InlineData(Mapped, All, true, false, false, false)]
    [InlineData(Mapped, All, false, true, false, true)]
    [InlineData(Mapped, All, false, false, true, true)]   // ... and as mapped
    [InlineData(Always, All, false, false, false, true)]
    [InlineData(Always, CurrentArea, true, true, false, false)]
    [InlineData(Always, CurrentArea, false, false, true, true)]
    public void AreaPreferencesShowVisitedMappedOrCurrentScenes(AreaDisplayTimingPreference timing, AreaDisplayLimitationPreference limit,
        bool visited, bool mapped, bool current, bool shown)
    {
        Start();
        // When current is set, the icon sits in the hero's scene, which the scanner treats as
        // visited and mapped whatever the lists hold.
        var scene = current ? GameManager.instance.sceneName : Scene;
        var pd = PlayerData.instance;
        // Both lists are cleared first, so only the visited and mapped flags decide membership;
        // for Mapped with visited true and mapped false the icon is refused.
        pd.scenesVisited.Remove(scene);
        pd.scenesMapped.Remove(scene);
        if (visited) pd.scenesVisited.Add(scene);
        if (mapped) pd.scenesMapped.Add(scene);
        ModOptions.AreaDisplayTiming.Value = timing;
        ModOptions.AreaDisplayLimitation.Value = limit;
        var result = Scanner.DisplayableLocationVerbose(IconOf(Bool("Rule Thing", "Idle", scene)), true);
        // "Incomplete Entry" means the icon got past the preference check; "Preferences Prevented"
        // means that check stopped it.
        Assert.Equal(shown ? "Incomplete Entry" : "Preferences Prevented", result.Reason);
    }

    /// <summary>The control sits on the hierarchy's root level, two above the icon.</summary>
    [Theory]
    [InlineData("CustomIntFlag", 2, false, true)] // the int reached the value
    [InlineData("CustomIntFlag", 1, false, false)]
    [InlineData("DisableIfFalse", 0, false, true)]
    [InlineData("DisableIfFalse", 1, false, false)]
    [InlineData("DisableIfTrue", 1, false, true)]
    [InlineData("CustomBoolFlag", 1, false, true)]
    [InlineData("CustomBoolFlag", 0, false, false)]
    [InlineData("Enabled", 0, true, true)]        // a disabled level, for an icon that checks it
    [InlineData("Enabled", 0, false, false)]
    public void AnyLevelOfTheHierarchyCanHideTheIcon(string control, int value, bool checksSelf, bool hidden)
    {
        StartRules();
        var coord = Bool("Rule Leaf", "Idle", Scene, C("Rule Middle"), C("Rule Root"));
        // Transforms runs from the leaf at index 0 up to the root at index 2, so this control is
        // two levels above the icon.
        var root = coord.Hierarchy.Transforms[2].Controls;
        PlayerData.instance.pinGalleriesCompleted = value;
        // One number drives both save values: 1 sets the bool true, and 2 lets the int flag reach
        // its threshold of 2.
        PlayerData.instance.mosstownGateOpened = value == 1;
        switch (control)
        {
            case "CustomIntFlag": root.CustomIntFlag = "pinGalleriesCompleted"; root.CustomIntValue = 2; break;
            case "Enabled": root.Enabled = false; break;
            // The remaining controls take a PlayerData bool field name; for DisableIfFalse with
            // value 0 the bool is false, so the icon hides.
            default: typeof(S.Controls).GetProperty(control)!.SetValue(root, "mosstownGateOpened"); break;
        }
        var icon = IconOf(coord);
        // Without ChecksSelfEnabled, a level with Enabled false does not hide the icon, as the
        // last two cases show.
        icon.ChecksSelfEnabled = checksSelf;
        Assert.Equal(hidden, Scanner.DoesHierarchyHaveReasonToHide(icon));
    }

    /// <summary>An activator on level <paramref name="at"/> switches the middle level (index 1) of a three-level hierarchy.</summary>
    [Theory]
    [InlineData("pd", "SetOff", true, 2, true)]    // switched off once fulfilled
    [InlineData("pd", "SetOff", false, 2, false)]
    [InlineData("pd", "SetOn", false, 2, true)]    // off until fulfilled
    [InlineData("pd", "SetOn", true, 2, false)]
    [InlineData("quest", "SetOff", true, 1, true)] // an activator on the level itself
    [InlineData("tool", "SetOn", false, 2, true)]
    [InlineData("pd", "SetOff", true, 0, false)]   // one on a level below cannot switch it
    public void ActivatorsSwitchTheLevelTheyNameFromItOrAbove(string kind, string role, bool fulfilled, int at, bool hidden)
    {
        StartRules();
        var coord = Bool("Rule Leaf", "Idle", Scene, C("Rule Middle"), C("Rule Root"));
        // at picks the level that carries the activator: 0 the leaf, 1 the middle level, 2 the
        // root.
        var controls = coord.Hierarchy.Transforms[at].Controls;
        // Exactly one of on and off names the middle level and the other stays null, so each test
        // has a single activator role.
        string on = role == "SetOn" ? "Rule Middle" : null, off = role == "SetOff" ? "Rule Middle" : null;
        switch (kind)
        {
            case "pd":
                PlayerData.instance.mosstownGateOpened = fulfilled;
                controls.PlayerDataTests.Add(new S.PlayerDataTest { SetOn = on, SetOff = off, FieldName = "mosstownGateOpened", BoolValue = true });
                break;
            case "quest":
                NewQuest("Rule Quest").completed = fulfilled;
                controls.Quest.Add(new S.QuestTestData { SetOn = on, SetOff = off, QuestId = "Rule Quest", CheckCompleted = true, CheckCompleted_IsCompleted = true });
                break;
            default:
                NewTool("Rule Tool", fulfilled);
                controls.Tool.Add(new S.ToolTestData { SetOn = on, SetOff = off, Id = "Rule Tool", ExpectedUnlockedState = true });
                break;
        }
        // For example, SetOn at level 2 with an unfulfilled test keeps the middle level off, so
        // the leaf below it is hidden.
        Assert.Equal(hidden, Scanner.DoesHierarchyHaveReasonToHide(IconOf(coord)));
    }

    [Theory]
    [InlineData(false, false, true, true)]
    [InlineData(false, false, false, false)] // parents count only when the first level is the icon itself
    [InlineData(true, true, true, false)]    // a parent that only hides itself does not hide its children
    public void AnIconHidesWithAParentThatCannotShow(bool parentFilterOn, bool parentHidesSelf, bool firstLevelIsIcon, bool hidden)
    {
        StartRules();
        var parentCoord = Bool("Rule Parent");
        parentCoord.Filter = MapFilters.Lever;
        var parent = IconOf(parentCoord);
        parent.HidesSelf = parentHidesSelf;
        ModOptions.Toggles["Lever"].Value = parentFilterOn;
        var coord = Bool("Rule Leaf", "Idle", Scene, C("Rule Parent"));
        // Renaming level 0 keeps the icon from matching the first level, so its parents are no
        // longer considered.
        if (!firstLevelIsIcon) coord.Hierarchy.Transforms[0].Controls.Name = "Rule Other";
        var icon = IconOf(coord);
        // The parent is added to RelevantParents by hand; its Lever filter being off is what stops
        // it from showing.
        icon.RelevantParents.Add(parent);
        Assert.Equal(hidden, Scanner.DoesHierarchyHaveReasonToHide(icon));
    }

    [Theory]
    [InlineData("true", true, true)]
    [InlineData("true", false, false)]
    [InlineData("false", false, true)]
    [InlineData("True", false, false)] // not exactly "true" or "false": no bool flag, it never hides
    public void ABoolFsmFlagHidesTheIconWhenTheSaveHoldsItsValue(string value, bool saved, bool hidden)
    {
        StartRules();
        var icon = IconOf(Bool("Rule Flagged"));
        // The twin has the same object name and bundle, so the flag below matches both icons.
        var twin = IconOf(Bool("Rule Flagged"));
        ModMapData.FsmDataSetters = new() { new S.FsmFlag { gameObjectName = "Rule Flagged", bundleName = icon.Hierarchy.BundleName, DataKey = "mosstownGateOpened", DataValue = value } };
        // The icon comes before the twin in the list, so it is the first match and is the one that
        // gets the flag.
        ModMapData.ApplyFsmFlags(new List<IMapIcon> { icon, twin });
        PlayerData.instance.mosstownGateOpened = saved;
        Assert.Equal(hidden ? "Fsm flags triggered" : "Incomplete Entry", Scanner.DisplayableLocationVerbose(icon, true).Reason);
        // The twin's empty Flags shows the flag was given to the first matching icon only.
        Assert.Empty(twin.Flags); // a flag goes to the first matching icon only
    }
}
