// Rule tests for how persistent bools become icons (useless, typo and filter rules) and what clears an icon.
using System.Collections.Generic;
using System.Linq;
using Meltavio.CompletionistMap;
using Meltavio.CompletionistMap.MapIcon;
using StandIns;
using Xunit;
using static RuleKit;
using static TestWorld;
using S = Meltavio.CompletionistMap.Serialized;

/// <summary>Builders for the rule tests: hierarchies, persistent bools and items registered with the game's managers.</summary>
public static class RuleKit
{
    /// <summary>
    /// The scene every builder defaults to; StartRules marks it visited.
    /// </summary>
    public const string Scene = "RuleScene";

    /// <summary>Starts the test world with RuleScene visited, so its icons pass the default "Sketched" preference.</summary>
    public static void StartRules()
    {
        Start();
        PlayerData.instance.scenesVisited.Add(Scene);
    }

    /// <summary>
    /// Enabled, and with empty Quest, Tool and PlayerDataTests objects instead of nulls, so a test
    /// sets only the fields it needs.
    /// </summary>
    public static S.Controls C(string name) => new() { Name = name, Enabled = true, Quest = new(), Tool = new(), PlayerDataTests = new() };

    /// <summary>A hierarchy leaf first: levels[0] is the object, the last level the scene root.</summary>
    public static S.Hierarchy H(string scene, params S.Controls[] levels) => new()
    {
        BundleName = scene.ToLowerInvariant() + ".bundle", ActualScenePath = $"Assets/Scenes/{scene}.unity", CleanScenePath = scene,
        Transforms = levels.Select(c => new S.TransformData { LocalPosition = new(), Controls = c }).ToList(),
    };

    /// <summary>
    /// The object's own controls, named after id, go in front of any parents, so
    /// Transforms[0].Controls is always the leaf that the tests edit.
    /// </summary>
    public static S.PersistentBool Bool(string id, string details = "Idle", string scene = Scene, params S.Controls[] parents) =>
        new() { Id = id, Details = details, Hierarchy = H(scene, parents.Prepend(C(id)).ToArray()) };

    /// <summary>
    /// Builds a single icon straight from the constructor, not through ProcessAll, for tests of
    /// clearing rather than of the processing rules.
    /// </summary>
    public static PersistentBoolItemMapIcon IconOf(S.PersistentBool coord) => new(coord);

    /// <summary>
    /// Adding the tool to ToolItemManager lets the rules find it by name; NewCollectable and
    /// NewQuest do the same with their managers.
    /// </summary>
    public static ToolItem NewTool(string name, bool unlocked = false)
    {
        var tool = new ToolItem { name = name, unlocked = unlocked };
        ToolItemManager.Instance.toolItems.Add(tool);
        return tool;
    }

    public static T NewCollectable<T>(string name) where T : CollectableItem, new()
    {
        var item = new T { name = name };
        CollectableItemManager.Instance.collectables.Add(item);
        return item;
    }

    public static FullQuestBase NewQuest(string name)
    {
        var quest = new FullQuestBase { name = name };
        QuestManager.instance.masterList.Add(quest);
        return quest;
    }
}

/// <summary>
/// Each case starts the world afresh through StartRules, so PlayerData flags and scene bools set in
/// one case do not carry into the next.
/// </summary>
public class RuleTests : System.IDisposable
{
    public void Dispose() => Assert.Empty(Engine.Errors);

    /// <summary>
    /// Runs the full processing on the given entries and returns the icons that come out of it.
    /// </summary>
    static List<IMapIcon> Process(params S.PersistentBool[] coords) => PersistentBoolItemMapIcons.ProcessAll(coords.ToList());

    /// <summary>
    /// An entry counts as dropped when no icon with its id comes out of processing; most rules are
    /// paired with a near miss that keeps its icon.
    /// </summary>
    [Theory]
    [InlineData("Old CARAVAN Cart", "Idle", Scene, true)]       // a culled name, in any case
    [InlineData("Bench Sign", "Dialogue", Scene, true)]         // undesired details
    [InlineData("Bench Sign", "Dialogue Box", Scene, false)]    // ... matched whole, not as a part
    [InlineData("Moving Plat", "Plat Control", Scene, true)]    // a platform run by a "... Control" FSM
    [InlineData("Moving Plat", "Plat Idle", Scene, false)]
    [InlineData("Mystery Shrine", "FSM", Scene, true)]          // bare "FSM" details
    [InlineData("Moss Vine Cluster", "FSM", Scene, false)]      // one of the "FSM" exceptions
    [InlineData("Coral_gate_large", "Idle", "Coral_28", true)]  // on the Inaccessible list
    [InlineData("Coral_gate_large", "Idle", "Coral_29", false)] // that name in another scene
    [InlineData("smash_floor", "Idle", "Hang_04", true)]        // a rule for one scene
    [InlineData("smash_floor", "Idle", "Hang_05", false)]
    public void UselessEntriesAreDroppedBeforeBecomingIcons(string id, string details, string scene, bool dropped)
    {
        StartRules();
        Assert.Equal(dropped, !Process(Bool(id, details, scene)).Any(i => i.Id == id));
    }

    /// <summary>
    /// HidesSelf and HiddenFromCount are independent: the deposit hides but is still counted, and
    /// the glass heart piece shows but is left out of the count.
    /// </summary>
    [Fact]
    public void SelfHidingAndUncountedEntriesStayIcons()
    {
        StartRules();
        var icons = Process(Bool("tool_metal_deposit"), Bool("library_glass_heart_piece"));
        var deposit = icons.Single(i => i.Id == "tool_metal_deposit");
        var glass = icons.Single(i => i.Id == "library_glass_heart_piece");
        Assert.True(deposit.HidesSelf);
        Assert.False(deposit.HiddenFromCount);
        Assert.True(glass.HiddenFromCount);
        Assert.False(glass.HidesSelf);
        Assert.Same(MapFilters.HeartPiece, glass.Filter);
    }

    /// <summary>
    /// Mending has to come first: only once the lever's id and scene are swapped back does the
    /// Bone_East_10_Church rule give it the rhinoChurchUnlocked flag.
    /// </summary>
    [Fact]
    public void SwappedAndMisspeltScenesAreMendedBeforeTheSceneRules()
    {
        StartRules();
        // The church lever's data holds the scene in the id and the object in the scene path.
        var swapped = Bool("Bone_East_10_Church", "Idle", "Song_lever_side");
        var staleCopy = Bool("Bone_East_10_Church", "Idle", "Song_lever_side");
        staleCopy.Hierarchy.ActualScenePath = "Assets/Scenes/Bone_East_10.unity";
        // The swapped entry and its stale copy leave a single lever icon, and the misspelt scene
        // name comes out as Aqueduct_04.
        var icons = Process(swapped, staleCopy, Bool("Aqueduct Lever", "Idle", "Aueduct_04"));

        var lever = Assert.Single(icons, i => i.Hierarchy.CleanScenePath == "Bone_East_10_Church");
        Assert.Equal("Song_lever_side", lever.Id);
        Assert.Equal("rhinoChurchUnlocked", lever.Hierarchy.Transforms[0].Controls.DisableIfTrue);
        Assert.Same(MapFilters.Lever, lever.Filter);
        Assert.Equal("Aqueduct_04", icons.Single(i => i.Id == "Aqueduct Lever").Hierarchy.CleanScenePath);
    }

    /// <summary>
    /// Filter?.NameKey is null when no rule matches, and every case has to come out as exactly one
    /// icon.
    /// </summary>
    [Theory]
    [InlineData("Geo Rock Small", "Idle", Scene, "Geo")]
    [InlineData("Big Geo Rock", "Idle", Scene, null)]                  // no rule matches ("Geo" counts only at the start)
    [InlineData("Geo Breakable Wall", "Idle", Scene, "BreakableWall")] // the later rule wins
    [InlineData("Secret Lever", "Idle", Scene, "Lever")]
    [InlineData("Plate", "Idle", Scene, "Lever")]
    [InlineData("Plate Gate", "Idle", Scene, "BreakableWall")]
    [InlineData("Castle Wall", "Wall Control", Scene, "BreakableWall")]
    [InlineData("Active Cog", "Idle", "Cog_10", "BreakableWall")]      // a rule for Cog_10 only
    [InlineData("Collectable Item Pickup", "Rule Tool", Scene, "PickupItem_Tool")] // a pickup's details name its item
    [InlineData("Collectable Item Pickup", "Unknown Thing", Scene, "PickupItem")]
    public void AnEntryGetsTheFilterOfTheLastRuleItMatches(string id, string details, string scene, string filter)
    {
        StartRules();
        // Registered so that a pickup whose details are "Rule Tool" is taken for a tool pickup.
        NewTool("Rule Tool");
        Assert.Equal(filter, Assert.Single(Process(Bool(id, details, scene))).Filter?.NameKey);
    }

    /// <summary>
    /// The picked-up item is the base tool, which stays locked, so only the unlocked upgrade can
    /// clear it, and only when both share a countKeyName.
    /// </summary>
    [Theory]
    [InlineData(null, false)]       // tools with no CountKey share nothing
    [InlineData("Rule Tool", true)] // the upgrade counts as the base tool
    public void APickedUpToolIsClearedByAnotherToolOnlyThroughItsCountKey(string countKey, bool cleared)
    {
        StartRules();
        NewTool("Rule Tool").countKeyName = countKey;
        NewTool("Rule Tool Upgraded", unlocked: true).countKeyName = countKey;
        var pickup = Bool("Collectable Item Pickup");
        pickup.ActualItemId = "Rule Tool";
        Assert.Equal(cleared, IconOf(pickup).CoordinateIsCleared());
    }

    /// <summary>
    /// Enabled is false on both, yet only the wall is dropped; the lever is kept.
    /// </summary>
    [Fact]
    public void OnlyBreakableWallsAreDroppedWhenTheirObjectIsDisabled()
    {
        StartRules();
        var wall = Bool("Breakable Wall");
        var lever = Bool("Bone Lever");
        wall.Hierarchy.Transforms[0].Controls.Enabled = lever.Hierarchy.Transforms[0].Controls.Enabled = false;
        Assert.Equal(new[] { "Bone Lever" }, Process(wall, lever).Select(i => i.Id));
    }

    /// <summary>
    /// The two battles in RuleScene share the key battleScene_RuleScene; the one in OtherRuleScene
    /// has no partner and gets no key.
    /// </summary>
    [Fact]
    public void BattlesInOneSceneShareACountKeyAndAreClearedByEachOther()
    {
        StartRules();
        var first = Bool("Battle Scene");
        first.Hierarchy.Transforms[0].Controls.DisableIfTrue = "hitCrowCourtSwitch";
        var second = Bool("Battle Scene Init");
        second.Hierarchy.Transforms[0].Controls.CustomBoolFlag = "ant19BattleCompleted";
        var lone = Bool("Boss Scene", "Idle", "OtherRuleScene");
        lone.Hierarchy.Transforms[0].Controls.DisableIfTrue = "hitCrowCourtSwitch";
        var icons = Process(first, second, lone).Cast<PersistentBoolItemMapIcon>().ToList();
        Assert.Equal(new[] { "battleScene_RuleScene", "battleScene_RuleScene", null }, icons.Select(i => i.CountKey));

        // A grouped battle no longer reads its own transform; a lone one still does.
        PlayerData.instance.hitCrowCourtSwitch = true;
        Assert.Equal(new[] { false, false, true }, icons.Select(i => i.CoordinateIsCleared()));
        // The other battle's custom flag, else its scene bool, clears it.
        PlayerData.instance.ant19BattleCompleted = true;
        Assert.Equal("Custom Completion Conditions", icons[0].CoordinateIsClearedInternal().Reason);
        // hitCrowCourtSwitch stays true from here on, so each reason below comes from the partner
        // battle alone: first its custom flag, then its scene bool.
        PlayerData.instance.ant19BattleCompleted = false;
        SetSceneBool(Scene, "Battle Scene", true);
        Assert.Equal("Custom Completion Conditions", icons[1].CoordinateIsClearedInternal().Reason);
    }

    /// <summary>
    /// The data marks the core HiddenFromCount, and it stays left out of the count even once it
    /// shows.
    /// </summary>
    [Fact]
    public void VoidMassesShowOnlyInTheBlackThreadWorldAndIgnoreTheirTransform()
    {
        StartRules();
        var core = Bool("Black_Thread_Core", "FSM");
        core.HiddenFromCount = true;
        core.Hierarchy.Transforms[0].Controls.DisableIfTrue = "hitCrowCourtSwitch";
        var icon = Assert.Single(Process(core));
        Assert.Same(MapFilters.VoidMasses, icon.Filter);
        // An unmet visibility condition hides the icon and leaves it out of the count.
        Assert.True(icon.HidesSelf);
        Assert.True(icon.HiddenFromCount);
        // hitCrowCourtSwitch is the core's DisableIfTrue flag, yet the icon is not cleared by it.
        PlayerData.instance.blackThreadWorld = PlayerData.instance.hitCrowCourtSwitch = true;
        Assert.False(icon.HidesSelf);
        Assert.True(icon.HiddenFromCount);
        Assert.False(icon.CoordinateIsCleared());
    }

    /// <summary>
    /// The clearing sources in the order they are checked; "Not Complete" is the reason when none
    /// applies, with Passes false.
    /// </summary>
    static readonly string[] BoolReasons =
        { "Scene Key", "Custom Completion Conditions", "Disable if True", "Disable if False", "Battle", "HierarchyCustomFlag", "Relevant Parents", "Not Complete" };

    /// <summary>Every clearing source from index <paramref name="first"/> on applies; the earliest one must be named.</summary>
    [Theory]
    [InlineData(0)] [InlineData(1)] [InlineData(2)] [InlineData(3)] [InlineData(4)] [InlineData(5)] [InlineData(6)] [InlineData(7)]
    public void AClearedBoolNamesTheEarliestSourceThatApplies(int first)
    {
        StartRules();
        bool On(int source) => source >= first;
        // The details name the bool ant19ArenaCleared, which drives the Battle source (index 4)
        // once the filter is Battle.
        var coord = Bool("Rule Battle", "ant19ArenaCleared");
        coord.Filter = MapFilters.Battle;
        var controls = coord.Hierarchy.Transforms[0].Controls;
        controls.DisableIfTrue = "hitCrowCourtSwitch";
        controls.DisableIfFalse = "openedDust05Gate";
        controls.CustomBoolFlag = "song_27_opened";
        var icon = IconOf(coord);
        icon.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition("fixerStatueConvo"));
        icon.RelevantParents.Add(IconOf(Bool("Rule Parent")));

        var pd = PlayerData.instance;
        if (On(0)) SetSceneBool(Scene, "Rule Battle", true);
        pd.fixerStatueConvo = On(1);
        pd.hitCrowCourtSwitch = On(2);
        // Disable if False clears when its flag is false, hence the negation.
        pd.openedDust05Gate = !On(3);
        pd.ant19ArenaCleared = On(4);
        pd.song_27_opened = On(5);
        if (On(6)) SetSceneBool(Scene, "Rule Parent", true);

        var result = icon.CoordinateIsClearedInternal();
        Assert.Equal(BoolReasons[first], result.Reason);
        Assert.Equal(first < 7, result.Passes);
    }

    /// <summary>
    /// The item's collect bool is gotRosaryMagnet; DisableIfTrue is set on the transform and its
    /// flag is true, yet the last case is still Not Complete.
    /// </summary>
    [Theory]
    [InlineData(true, true, "Custom Bool")]
    [InlineData(false, true, "Item Data")]
    [InlineData(false, false, "Not Complete")] // an icon with an item never reads its transform's disable flags
    public void AnItemLocationIsClearedByItsBoolThenItsItem(bool linkedBool, bool collected, string reason)
    {
        StartRules();
        NewCollectable<CollectableItemBasic>("Rule Trinket").uniqueCollectBool = "gotRosaryMagnet";
        var hierarchy = H(Scene, C("Rule Spot"));
        hierarchy.Transforms[0].Controls.DisableIfTrue = "hitCrowCourtSwitch";
        var icon = new PersistentBoolItemMapIcon(new S.ItemLocation { ItemId = "Rule Trinket", linkedPDBool = "collectedMosstownMossberry", Hierarchy = hierarchy });
        PlayerData.instance.hitCrowCourtSwitch = true;
        PlayerData.instance.collectedMosstownMossberry = linkedBool;
        PlayerData.instance.gotRosaryMagnet = collected;
        Assert.Equal(reason, icon.CoordinateIsClearedInternal().Reason);
    }

    /// <summary>
    /// At first both the quest and the reward are done, and the quest is named as the reason; with
    /// the quest undone, the reward's collect bool alone gives Item Data.
    /// </summary>
    [Fact]
    public void AQuestBoardSlotIsClearedByItsQuestBeforeItsReward()
    {
        StartRules();
        NewCollectable<CollectableItemBasic>("Rule Reward").uniqueCollectBool = "gotRosaryMagnet";
        var quest = NewQuest("Rule Quest");
        quest.rewardName = "Rule Reward";
        var icon = new PersistentBoolItemMapIcon(new S.QuestBoard { Id = "Rule Board", Hierarchy = H(Scene, C("Rule Board")) }, 0, quest);
        quest.completed = PlayerData.instance.gotRosaryMagnet = true;
        Assert.Equal("Quest", icon.CoordinateIsClearedInternal().Reason);
        quest.completed = false;
        Assert.Equal("Item Data", icon.CoordinateIsClearedInternal().Reason);
    }
}
