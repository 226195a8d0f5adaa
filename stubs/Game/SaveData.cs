// Stand-in for the game: the save (PlayerData, SceneData), the player-data tests and the GlobalEnums.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace GlobalEnums
{
    public enum MapZone
    {
        NONE, MOSS_CAVE, BONETOWN, DOCKS, WILDS, GREYMOOR, SHELLWOOD, BELLTOWN, CITY_OF_SONG, THE_SLAB, ABYSS,
        PEAK, CRAWLSPACE, UNDERSTORE, WEAVE, HUNTERS_MARCH, CORAL_CAVERNS, WARD
    }

    public enum PermadeathModes { Off, On }

    public enum AttackDirection { normal, upward, downward }
}

/// <summary>The save's player values. Public fields, read by name through GetBool/GetInt/GetFloat.</summary>
public class PlayerData
{
    public static PlayerData _instance;
    public static PlayerData instance { get => _instance; set => _instance = value; }
    public static bool HasInstance => _instance != null;

    public int health = 5, maxHealth = 5, silk, silkMax = 9, geo;
    public GlobalEnums.PermadeathModes permadeathMode;
    public HashSet<string> scenesVisited = new(), scenesMapped = new();

    // Maps: HasAnyMap reads every bool field named Has...Map, plus mapAllRooms.
    public bool mapAllRooms, hasQuill;
    public bool HasMossGrottoMap, HasBoneforestMap, HasDocksMap, HasWildsMap, HasGreymoorMap, HasShellwoodMap,
        HasBellhartMap, HasCityMap, HasSlabMap, HasAbyssMap;

    // Abilities (GetAllPowerups sets them all).
    public bool hasDash, hasWalljump, hasDoubleJump, hasBrolly, hasHarpoonDash, hasSuperJump, hasNeedolin,
        hasNeedleThrow, hasThreadSphere, hasSilkCharge, HasBoundCrestUpgrader;

    // World progress flags the plug-in reads by name.
    public bool MetCaravanTroupeLeaderJudge, wardBossDefeated, defeatedBellBeast, defeatedLaceTower, defeatedCogworkDancers,
        HasSlabKeyC, UnlockedDustCage, antMerchantShortcut, blackThreadWorld, collectedWardKey, fixerStatueConvo,
        openedDocksBackEntrance, slab_03_rubbishCleared, openedCauldronShortcut, explodeWallBoneEast18c,
        lavaChallengeEntranceCavedIn, openedTallGeyser, boneEast07_openedMidRoof, explodeWallMosstown3,
        antBenchTrapDefused, rhinoChurchUnlocked, hitCrowCourtSwitch, openedDust05Gate, song_27_opened, rosaryThievesInBank;
    // Flags the shipped data files test, and the one that shows the flea pins.
    public bool ant19BattleCompleted, ant19ArenaCleared, mosstownGateOpened, defeatedLastJudge, gotRosaryMagnet,
        collectedMosstownMossberry, purchasedWardKey, purchasedBelltownHeartPiece, purchasedGrindleSpool, hasPinFleaMarker;

    public int pinGalleriesCompleted, fleaGames_bouncing_highscore, fleaGames_dodging_highscore, fleaGames_juggling_highscore;

    static readonly FieldInfo[] MapFields = typeof(PlayerData).GetFields(BindingFlags.Public | BindingFlags.Instance)
        .Where(f => f.FieldType == typeof(bool) && f.Name.StartsWith("Has") && f.Name.EndsWith("Map")).ToArray();

    public bool HasAnyMap => mapAllRooms || MapFields.Any(f => (bool)f.GetValue(this));

    static FieldInfo Field(string name, Type type)
    {
        if (string.IsNullOrEmpty(name)) return null;
        var f = typeof(PlayerData).GetField(name, BindingFlags.Public | BindingFlags.Instance);
        return f != null && f.FieldType == type ? f : null;
    }

    public bool GetBool(string boolName) => Field(boolName, typeof(bool)) is FieldInfo f && (bool)f.GetValue(this);
    public int GetInt(string intName) => Field(intName, typeof(int)) is FieldInfo f ? (int)f.GetValue(this) : 0;
    public float GetFloat(string floatName) => Field(floatName, typeof(float)) is FieldInfo f ? (float)f.GetValue(this) : 0f;

    public void GetAllPowerups()
    {
        hasDash = hasWalljump = hasDoubleJump = hasBrolly = hasHarpoonDash = hasSuperJump = hasNeedolin = true;
        hasNeedleThrow = hasThreadSphere = hasSilkCharge = HasBoundCrestUpgrader = true;
    }
}

/// <summary>Per-scene saved object state.</summary>
public class SceneData
{
    public static SceneData instance;
    public PersistentItemDataCollection<bool> persistentBools = new();
    public PersistentItemDataCollection<int> persistentInts = new();
    public PersistentItemDataCollection<int> geoRocks = new();
}

public class PersistentItemData<T>
{
    public string SceneName;
    public string ID;
    public T Value;
}

/// <summary>scene → id → item. In JSON the SceneName/ID of an item may be left out; they are taken from the keys.</summary>
public class PersistentItemDataCollection<T>
{
    public Dictionary<string, Dictionary<string, PersistentItemData<T>>> scenes = new();

    public bool TryGetValue(string sceneName, string id, out PersistentItemData<T> value)
    {
        value = null;
        return sceneName != null && id != null && scenes.TryGetValue(sceneName, out var scene) && scene.TryGetValue(id, out value);
    }

    public void SetValue(PersistentItemData<T> item)
    {
        if (!scenes.TryGetValue(item.SceneName, out var scene)) scenes[item.SceneName] = scene = new();
        scene[item.ID] = item;
    }

    [OnDeserialized]
    void FillKeys(StreamingContext _)
    {
        foreach (var (sceneName, items) in scenes)
            foreach (var (id, item) in items)
            {
                item.SceneName ??= sceneName;
                item.ID ??= id;
            }
    }
}

/// <summary>Groups of tests on PlayerData: fulfilled when any group has all its tests passing (no groups: fulfilled).</summary>
public class PlayerDataTest
{
    public enum TestType { Bool, Int, Float, Enum }
    public enum NumTestType { EqualTo, NotEqualTo, LessThan, GreaterThan }

    public struct TestGroup
    {
        public Test[] Tests;
    }

    public struct Test
    {
        public TestType Type;
        public string FieldName;
        public bool BoolValue;
        public int IntValue;
        public float FloatValue;
        public NumTestType NumType;

        public bool IsFulfilled(PlayerData pd)
        {
            switch (Type)
            {
                case TestType.Bool: return pd.GetBool(FieldName) == BoolValue;
                case TestType.Int: return Compare(pd.GetInt(FieldName), IntValue);
                case TestType.Float: return Compare(pd.GetFloat(FieldName), FloatValue);
                case TestType.Enum:
                    var f = string.IsNullOrEmpty(FieldName) ? null : typeof(PlayerData).GetField(FieldName);
                    return f != null && f.FieldType.IsEnum && Compare(Convert.ToInt32(f.GetValue(pd)), IntValue);
                default: return false;
            }
        }

        bool Compare(float value, float target) => NumType switch
        {
            NumTestType.EqualTo => value == target,
            NumTestType.NotEqualTo => value != target,
            NumTestType.LessThan => value < target,
            NumTestType.GreaterThan => value > target,
            _ => false,
        };
    }

    public TestGroup[] TestGroups = Array.Empty<TestGroup>();

    public bool IsFulfilled
    {
        get
        {
            if (TestGroups == null || TestGroups.Length == 0) return true;
            var pd = PlayerData.instance;
            if (pd == null) return false;
            return TestGroups.Any(g => g.Tests == null || g.Tests.All(t => t.IsFulfilled(pd)));
        }
    }
}
