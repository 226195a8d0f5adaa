// Rule tests for the save tests (Serialized's quest, player-data and tool tests), the custom user conditions and the journal icons.
using System.Linq;
using GlobalEnums;
using Meltavio.CompletionistMap;
using Meltavio.CompletionistMap.MapIcon;
using Meltavio.CompletionistMap.Preferences;
using static EnemyJournalRecord.RequiredTypes;
using static Meltavio.CompletionistMap.Preferences.JournalCountingMode;
using static Meltavio.CompletionistMap.Preferences.JournalEntryDisplayPreference;
using StandIns;
using Xunit;
using static RuleKit;
using S = Meltavio.CompletionistMap.Serialized;

public class RuleTestsConditions : System.IDisposable
{
    public void Dispose() => Assert.Empty(Engine.Errors);

    /// <summary>The quest is available and accepted, not completed, with counters at 3 (of 3) and 1 (of 2).
    /// <paramref name="checks"/> lists "Property=value" pairs; each switches its Check flag on.</summary>
    [Theory]
    [InlineData("Rule Quest", "", true)]      // no check: the quest exists
    [InlineData("", "", false)]               // no quest named
    [InlineData("No Such Quest", "", false)]  // a quest the game doesn't have
    [InlineData("Rule Quest", "CheckAvailable_IsAvailable=1", true)]
    [InlineData("Rule Quest", "CheckAvailable_IsAvailable=0", false)]
    [InlineData("Rule Quest", "CheckAccepted_IsAccepted=0", false)]
    [InlineData("Rule Quest", "CheckCompleted_IsCompleted=0", true)]
    [InlineData("Rule Quest", "CheckCompletedAmount_NeededAmount=1", true)]
    [InlineData("Rule Quest", "CheckCompletedAmount_NeededAmount=2", false)] // every counter must reach it
    [InlineData("Rule Quest", "CheckAvailable_IsAvailable=1;CheckCompleted_IsCompleted=1", false)] // every check must hold
    public void AQuestTestHoldsWhenEveryCheckedStateMatches(string questId, string checks, bool fulfilled)
    {
        StartRules();
        var quest = NewQuest("Rule Quest");
        quest.available = quest.accepted = true;
        quest.targets.Add(new() { count = 3, progress = 3 });
        quest.targets.Add(new() { count = 2, progress = 1 });
        var test = new S.QuestTestData { QuestId = questId };
        foreach (var pair in checks.Split(';', System.StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')))
        {
            var wanted = typeof(S.QuestTestData).GetProperty(pair[0])!;
            typeof(S.QuestTestData).GetProperty(pair[0].Split('_')[0])!.SetValue(test, true);
            wanted.SetValue(test, wanted.PropertyType == typeof(int) ? int.Parse(pair[1]) : pair[1] == "1");
        }
        Assert.Equal(fulfilled, test.IsFulfilled);
    }

    /// <summary>Types: 0 Bool, 1 Int, 2 Float, 3 Enum; comparisons: 0 EqualTo, 1 NotEqualTo, 2 LessThan, 3 GreaterThan.
    /// The save has silk 3, hasDash and permadeath On (1); BoolValue is value == 1.</summary>
    [Theory]
    [InlineData(0, 3, "hasDash", 1, true)]        // a bool test ignores the comparison
    [InlineData(1, 0, "silk", 3, true)]
    [InlineData(1, 1, "silk", 3, false)]
    [InlineData(1, 2, "silk", 4, true)]
    [InlineData(1, 3, "silk", 3, false)]          // greater, not greater or equal
    [InlineData(3, 0, "permadeathMode", 1, true)]
    [InlineData(3, 0, "silk", 3, false)]          // an enum test on a field that is no enum
    [InlineData(3, 0, "noSuchField", 3, false)]   // ... or on no field at all
    [InlineData(7, 0, "silk", 3, false)]          // an unknown test type
    [InlineData(1, 7, "silk", 3, false)]          // an unknown comparison
    public void APlayerDataTestComparesTheSavedValue(int type, int comparison, string field, int value, bool fulfilled)
    {
        StartRules();
        PlayerData.instance.silk = 3;
        PlayerData.instance.hasDash = true;
        PlayerData.instance.permadeathMode = PermadeathModes.On;
        var test = new S.PlayerDataTest { TestType = type, NumType = comparison, FieldName = field, IntValue = value, BoolValue = value == 1 };
        Assert.Equal(fulfilled, test.IsFulfilled);
    }

    [Theory]
    [InlineData("", false, false)]
    [InlineData("No Such Tool", false, false)] // an unknown tool never matches, not even "locked"
    [InlineData("Rule Tool", false, true)]
    [InlineData("Rule Tool", true, false)]
    public void AToolTestMatchesTheToolsUnlockedState(string id, bool wanted, bool fulfilled)
    {
        StartRules();
        NewTool("Rule Tool");
        Assert.Equal(fulfilled, new S.ToolTestData { Id = id, ExpectedUnlockedState = wanted }.IsFulfilled);
    }

    /// <summary>The save has gotRosaryMagnet, pinGalleriesCompleted 3, "Rule Object" saved true and "Rule Unset Object"
    /// false, "Rule Beast" seen and "Rule Unseen Beast" not, "Rule Quest" not completed and "Rule Tool" locked.
    /// <paramref name="value"/> is the wanted value (1 true, 0 false) or the int threshold; the key "no save" drops the save.</summary>
    [Theory]
    [InlineData("bool", "gotRosaryMagnet", 1, true)]
    [InlineData("bool", "gotRosaryMagnet", 0, false)]
    [InlineData("bool", "no save", 0, false)]
    [InlineData("int", "pinGalleriesCompleted", 3, true)] // from the threshold on
    [InlineData("int", "pinGalleriesCompleted", 4, false)]
    [InlineData("int", "no save", 0, false)]
    [InlineData("pdTest", "gotRosaryMagnet", 1, true)]
    [InlineData("pdTest", "gotRosaryMagnet", 0, false)]   // wanting false inverts the test
    [InlineData("questTest", "Rule Quest", 0, true)]
    [InlineData("questTest", "Rule Quest", 1, false)]
    [InlineData("scene", "Rule Object", 0, true)]
    [InlineData("scene", "Rule Unset Object", 0, false)]
    [InlineData("scene", "Rule Unsaved Object", 0, false)]
    [InlineData("journal", "Rule Beast", 0, true)]
    [InlineData("journal", "Rule Unseen Beast", 0, false)]
    [InlineData("journal", "No Such Beast", 0, false)]
    [InlineData("item", "locked", 0, false)]
    [InlineData("item", "unlocked", 0, true)]
    [InlineData("item", "unloaded", 0, true)]             // an unloaded item counts as got
    public void ACustomConditionIsMetAsTheSaveSays(string kind, string key, int value, bool met)
    {
        StartRules();
        PlayerData.instance.gotRosaryMagnet = true;
        PlayerData.instance.pinGalleriesCompleted = 3;
        TestWorld.SetSceneBool(Scene, "Rule Object", true);
        TestWorld.SetSceneBool(Scene, "Rule Unset Object", false);
        EnemyJournalManager.Instance.recordList.Add(new EnemyJournalRecord { name = "Rule Beast", SeenInJournal = true });
        EnemyJournalManager.Instance.recordList.Add(new EnemyJournalRecord { name = "Rule Unseen Beast" });
        NewQuest("Rule Quest");
        var tool = NewTool("Rule Tool", key == "unlocked");
        ICustomUserCondition condition = kind switch
        {
            "bool" => new PlayerDataBoolCustomUserCondition(key, value == 1),
            "int" => new PlayerDataIntCustomUserCondition(key, value),
            "pdTest" => new PlayerDataTestCustomUserCondition(new S.PlayerDataTest { FieldName = key, BoolValue = true }, value == 1),
            "questTest" => new QuestTestCustomUserCondition(new S.QuestTestData { QuestId = key, CheckCompleted = true, CheckCompleted_IsCompleted = true }, value == 1),
            "scene" => new SceneDataCustomCondition(Scene, key),
            "journal" => new GotJournalCustomUserCondition(key),
            _ => new GotItemCustomUserCondition(tool),
        };
        if (key == "no save") PlayerData.instance = null;
        if (key == "unloaded") UnityEngine.Object.DestroyImmediate(tool);
        Assert.Equal(met, condition.IsMet);
    }

    static JournalEntryIcon Journal(int kills, EnemyJournalRecord.RequiredTypes type = Required)
    {
        EnemyJournalManager.Instance.recordList.Add(new EnemyJournalRecord { name = "Rule Beast", killCount = kills, killsRequired = 10, requiredType = type });
        return new JournalEntryIcon(new S.JournalEntryData { JournalKey = "Rule Beast", Hierarchy = H(Scene, C("Rule Beast")) });
    }

    [Theory]
    [InlineData(Undiscovered, 0, false)]
    [InlineData(Undiscovered, 1, true)] // seen once is enough
    [InlineData(Incomplete, 7, false)]  // 7 of 10 kills
    [InlineData(Incomplete, 10, true)]
    [InlineData(Off, 0, true)]          // display off clears every entry
    public void AJournalEntryIsClearedAsTheDisplayModeSays(JournalEntryDisplayPreference mode, int kills, bool cleared)
    {
        StartRules();
        ModOptions.JournalEntryDisplayMode.Value = mode;
        Assert.Equal(cleared, Journal(kills).CoordinateIsCleared());
    }

    [Theory]
    [InlineData(PermaDeath, PermadeathModes.Off, Everything, true)]
    [InlineData(PermaDeath, PermadeathModes.On, Everything, false)]
    [InlineData(NotRequired, PermadeathModes.Off, OnlyAchievementJournalEntries, true)]
    [InlineData(NotRequired, PermadeathModes.Off, Everything, false)]
    [InlineData(Required, PermadeathModes.Off, OnlyAchievementJournalEntries, false)]
    public void AJournalEntryIsCountedAsItsKindAndTheCountingModeSay(EnemyJournalRecord.RequiredTypes type, PermadeathModes mode,
        JournalCountingMode counting, bool uncounted)
    {
        StartRules();
        PlayerData.instance.permadeathMode = mode;
        ModOptions.JournalEntryCompletionMode.Value = counting;
        var icon = Journal(0, type);
        Assert.Equal(uncounted, icon.HiddenFromCount);
        // Only a permadeath entry outside permadeath mode is also hidden.
        Assert.Equal(type == PermaDeath && mode == PermadeathModes.Off, icon.HidesSelf);
    }

    [Fact]
    public void AJournalEntryWithoutARecordIsNeverClearedNorDropped()
    {
        StartRules();
        ModOptions.JournalEntryDisplayMode.Value = Off;
        ModOptions.JournalEntryCompletionMode.Value = OnlyAchievementJournalEntries;
        var icon = new JournalEntryIcon(new S.JournalEntryData { JournalKey = "No Such Beast", Hierarchy = H(Scene, C("No Such Beast")) });
        Assert.False(icon.CoordinateIsCleared());
        Assert.False(icon.HiddenFromCount);
    }

    /// <summary>Bone_05 lies in BONETOWN; the mask's bits are MapZone numbers.</summary>
    [Theory]
    [InlineData(1L << (int)MapZone.BONETOWN, false, false, false)]
    [InlineData(1L << (int)MapZone.MOSS_CAVE, false, false, true)]
    [InlineData(1L << (int)MapZone.MOSS_CAVE, true, true, false)] // overridden true: shown anywhere
    [InlineData(1L << (int)MapZone.MOSS_CAVE, true, false, true)]
    public void AMaggotRegionHidesOutsideItsZones(long zones, bool overridden, bool value, bool hidden)
    {
        StartRules();
        var icon = new JournalEntryIcon(new S.MaggotRegionData
        {
            entryName = "Rule Maggots", areaBits = zones, overridden = overridden, overriddenValue = value, Hierarchy = H("Bone_05", C("Maggots")),
        });
        Assert.Equal(hidden, icon.HidesSelf);
        Assert.Equal(hidden, icon.HiddenFromCount);
    }
}
