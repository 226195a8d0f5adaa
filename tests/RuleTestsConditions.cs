// Rule tests for the save tests (Serialized's quest, player-data and tool tests), the custom user conditions and the journal icons.
using System.Linq;
using GlobalEnums;
using Meltavio.CompletionistMap;
using Meltavio.CompletionistMap.MapIcon;
using Meltavio.CompletionistMap.Preferences;
using static EnemyJournalRecord.RequiredTypes;
using static Meltavio.CompletionistMap.Preferences.JournalCountingMode;
using static Meltavio.CompletionistMap.Preferences.JournalEntryDisplayPreference;
using Xunit;
using static RuleKit;
using S = Meltavio.CompletionistMap.Serialized;

public class RuleTestsConditions
{
    /// <summary>The quest is available, accepted, completed before but not now, with counters at 3 (of 3) and 1 (of 2).
    /// <paramref name="checks"/> lists "Property=value" pairs; each switches its Check flag on.</summary>
    [Theory]
    [InlineData("Rule Quest", "", true)]      // no check: the quest exists
    [InlineData("", "", false)]               // no quest named
    [InlineData("Rule Quest", "CheckAvailable_IsAvailable=1", true)]
    [InlineData("Rule Quest", "CheckAvailable_IsAvailable=0", false)]
    [InlineData("Rule Quest", "CheckAccepted_IsAccepted=0", false)]
    [InlineData("Rule Quest", "CheckCompletable_IsCompletable=0", true)] // a counter is short
    [InlineData("Rule Quest", "CheckCompleted_IsCompleted=0", true)]
    [InlineData("Rule Quest", "CheckWasEverCompleted_WasEverCompleted=1", true)]
    [InlineData("Rule Quest", "CheckCompletedAmount_NeededAmount=1", true)]
    [InlineData("Rule Quest", "CheckCompletedAmount_NeededAmount=2", false)] // every counter must reach it
    [InlineData("Rule Quest", "CheckAvailable_IsAvailable=1;CheckCompleted_IsCompleted=1", false)] // every check must hold
    public void AQuestTestHoldsWhenEveryCheckedStateMatches(string questId, string checks, bool fulfilled)
    {
        StartRules();
        var quest = NewQuest("Rule Quest");
        quest.available = quest.accepted = quest.everCompleted = true;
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
    /// The save has silk 3, hasDash and permadeath On (1); BoolValue is value == 1 and FloatValue value / 2.</summary>
    [Theory]
    [InlineData(0, 3, "hasDash", 1, true)]        // a bool test ignores the comparison
    [InlineData(1, 0, "silk", 3, true)]
    [InlineData(1, 1, "silk", 3, false)]
    [InlineData(1, 2, "silk", 4, true)]
    [InlineData(1, 3, "silk", 3, false)]          // greater, not greater or equal
    [InlineData(2, 2, "noSuchFloat", 1, true)]    // a missing value reads 0, below 0.5
    [InlineData(3, 0, "permadeathMode", 1, true)]
    [InlineData(3, 0, "silk", 3, false)]          // an enum test on a field that is no enum
    [InlineData(7, 0, "silk", 3, false)]          // an unknown test type
    [InlineData(1, 7, "silk", 3, false)]          // an unknown comparison
    public void APlayerDataTestComparesTheSavedValue(int type, int comparison, string field, int value, bool fulfilled)
    {
        StartRules();
        PlayerData.instance.silk = 3;
        PlayerData.instance.hasDash = true;
        PlayerData.instance.permadeathMode = PermadeathModes.On;
        var test = new S.PlayerDataTest { TestType = type, NumType = comparison, FieldName = field, IntValue = value, FloatValue = value / 2f, BoolValue = value == 1 };
        Assert.Equal(fulfilled, test.IsFulfilled);
    }

    [Theory]
    [InlineData("", false, false, false)]
    [InlineData("No Such Tool", false, false, false)] // an unknown tool never matches, not even "locked"
    [InlineData("Rule Tool", true, true, true)]
    [InlineData("Rule Tool", true, false, false)]
    [InlineData("Rule Tool", false, false, true)]
    public void AToolTestMatchesTheToolsUnlockedState(string id, bool wanted, bool unlocked, bool fulfilled)
    {
        StartRules();
        NewTool("Rule Tool", unlocked);
        Assert.Equal(fulfilled, new S.ToolTestData { Id = id, ExpectedUnlockedState = wanted }.IsFulfilled);
    }

    [Theory]
    [InlineData(true, true, true)]
    [InlineData(false, false, true)]
    [InlineData(true, false, false)]
    public void APlayerDataBoolConditionWantsTheGivenValue(bool saved, bool wanted, bool met)
    {
        StartRules();
        PlayerData.instance.gotRosaryMagnet = saved;
        Assert.Equal(met, new PlayerDataBoolCustomUserCondition("gotRosaryMagnet", wanted).IsMet);
    }

    [Theory]
    [InlineData(3, true)]
    [InlineData(2, false)]
    public void APlayerDataIntConditionIsMetFromItsThreshold(int saved, bool met)
    {
        StartRules();
        PlayerData.instance.pinGalleriesCompleted = saved;
        Assert.Equal(met, new PlayerDataIntCustomUserCondition("pinGalleriesCompleted", 3).IsMet);
    }

    [Fact]
    public void PlayerDataConditionsAreNotMetWithoutASave()
    {
        StartRules();
        var save = PlayerData.instance;
        PlayerData.instance = null;
        try
        {
            Assert.False(new PlayerDataBoolCustomUserCondition("gotRosaryMagnet", false).IsMet);
            Assert.False(new PlayerDataIntCustomUserCondition("pinGalleriesCompleted", 0).IsMet);
        }
        finally { PlayerData.instance = save; }
    }

    [Theory]
    [InlineData(PermadeathModes.On, PermadeathModes.On, true)]
    [InlineData(PermadeathModes.Off, PermadeathModes.On, false)]
    [InlineData(PermadeathModes.Off, PermadeathModes.Off, true)]
    public void APermadeathConditionWantsTheSavesMode(PermadeathModes saved, PermadeathModes wanted, bool met)
    {
        StartRules();
        PlayerData.instance.permadeathMode = saved;
        Assert.Equal(met, new PlayerDataPermadeathUserCondition(wanted).IsMet);
    }

    [Theory]
    [InlineData(true, true, true)]
    [InlineData(false, false, true)]  // wanting false inverts the test
    [InlineData(true, false, false)]
    [InlineData(false, true, false)]
    public void TestConditionsAreMetWhenTheTestGivesTheWantedResult(bool fulfilled, bool wanted, bool met)
    {
        StartRules();
        NewQuest("Rule Quest").completed = fulfilled;
        PlayerData.instance.gotRosaryMagnet = fulfilled;
        var pdTest = new S.PlayerDataTest { FieldName = "gotRosaryMagnet", BoolValue = true };
        var questTest = new S.QuestTestData { QuestId = "Rule Quest", CheckCompleted = true, CheckCompleted_IsCompleted = true };
        Assert.Equal(met, new PlayerDataTestCustomUserCondition(pdTest, wanted).IsMet);
        Assert.Equal(met, new QuestTestCustomUserCondition(questTest, wanted).IsMet);
    }

    [Theory]
    [InlineData(null, false)] // nothing saved
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void ASceneDataConditionIsMetBySavedTrue(bool? saved, bool met)
    {
        StartRules();
        if (saved is bool value) TestWorld.SetSceneBool(Scene, "Rule Object", value);
        Assert.Equal(met, new SceneDataCustomCondition(Scene, "Rule Object").IsMet);
    }

    [Theory]
    [InlineData("Rule Beast", true, true)]
    [InlineData("Rule Beast", false, false)]
    [InlineData("No Such Beast", true, false)]
    public void AJournalConditionIsMetByASeenEntry(string key, bool seen, bool met)
    {
        StartRules();
        EnemyJournalManager.Instance.recordList.Add(new EnemyJournalRecord { name = "Rule Beast", SeenInJournal = seen });
        Assert.Equal(met, new GotJournalCustomUserCondition(key).IsMet);
    }

    [Theory]
    [InlineData("locked", false)]
    [InlineData("unlocked", true)]
    [InlineData("emptyAlternate", false)] // an alternate test without groups is not used
    [InlineData("alternate", true)]       // its alternate unlock test holds
    [InlineData("countKey", true)]        // the tool it counts as is unlocked
    [InlineData("unloaded", true)]        // an unloaded item counts as got
    public void AnItemConditionIsMetByAToolThatCountsAsGot(string state, bool met)
    {
        StartRules();
        var tool = NewTool("Rule Tool", state == "unlocked");
        var condition = new GotItemCustomUserCondition(tool);
        PlayerData.instance.gotRosaryMagnet = true;
        if (state == "alternate")
            tool.alternateUnlockedTest.TestGroups = new[] { new PlayerDataTest.TestGroup { Tests = new[] { new PlayerDataTest.Test { FieldName = "gotRosaryMagnet", BoolValue = true } } } };
        if (state == "countKey") tool.countKeyName = NewTool("Rule Base Tool", true).name;
        if (state == "unloaded") UnityEngine.Object.DestroyImmediate(tool);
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
    [InlineData(PermaDeath, PermadeathModes.On, OnlyAchievementJournalEntries, false)]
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
