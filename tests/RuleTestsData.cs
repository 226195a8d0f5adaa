// Rule tests for ModMapData's loading rules, the filter panel's counting, Utils.JustPressed and Teleport2D's clear-spot search.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using InControl;
using Meltavio.CompletionistMap;
using Meltavio.CompletionistMap.MapIcon;
using Newtonsoft.Json;
using StandIns;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RuleKit;
using static TestWorld;
using S = Meltavio.CompletionistMap.Serialized;

public class RuleTestsData
{
    static object CallLoader(string method, params object[] args) =>
        typeof(ModMapData).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);

    [Fact]
    public void AnItemLocationRemovesOnlyTheFirstSameObjectFromAnotherList()
    {
        StartRules();
        IMapIcon At(string scene, string name) => IconOf(Bool(name, "Idle", scene));
        var first = At("SceneA", "Pickup");
        var second = At("SceneA", "Pickup");
        var otherScene = At("SceneB", "Pickup");
        var otherName = At("SceneA", "Lever");
        var others = new List<IMapIcon> { otherScene, first, otherName, second };
        CallLoader("Deduplicate", new List<IMapIcon> { At("SceneA", "Pickup") }, others);
        Assert.Equal(new[] { otherScene, otherName, second }, others);
    }

    [Fact]
    public void TransitionTargetsAreSanitised()
    {
        S.TransitionPointData Point(string scene, string name, string target, string entry) =>
            new() { GameObjectName = name, TargetScene = target, EntryPoint = entry, Hierarchy = H(scene, C(name)) };
        var points = new List<S.TransitionPointData>
        {
            Point("Bellway_Centipede_Arena", "left1", "[dynamic]", ""), // the arena's first point is pointed at Bellway_01
            Point("Bellway_Centipede_Arena", "right1", "[dynamic]", ""), // other dynamic targets are dropped
            Point("SceneA", "door1", "SceneB (To Scene)", "door2 (Target Door)"),
            Point("SceneB", "door2", "SceneA (Scene Name)", "door1 (Door Name)"),
            Point("SceneC", "memory", "SceneD (Memory Scene)", "entry (To Scene Door)"),
            Point("SceneD", "ending", "SceneE (Cinematic End Scene)", "entry"),
            Point("Abyss_08", "Abyss Dive Cutscene", "Abyss_Cocoon (To Scene)", "door_dive"),
            Point("Abyss_Cocoon", "Superjump Sequence", "Abyss_08", "top1"), // leads back to the dive
        };
        CallLoader("SanitizeTransitionPoints", points);
        Assert.Equal(new[]
        {
            "left1 > Bellway_01 | left1", "door1 > SceneB | door2", "door2 > SceneA | door1", "memory > SceneD | entry", "ending > SceneE | entry",
            "Abyss Dive Cutscene > Abyss_Cocoon | door_entry", "Superjump Sequence > Abyss_08 | Abyss Dive Cutscene",
        }, points.Select(p => p.GameObjectName + " > " + p.TargetPath));
    }

    [Fact]
    public void AShopCollectionIsShownOnceAndGrindlesRepeatsAreNotCounted()
    {
        StartRules();
        S.ShopOwnerEntry Shop(string id, string collection, params (string item, string flag)[] items) => new()
        {
            Id = id, ShopCollectionName = collection, Hierarchy = H(Scene, C(id)),
            Items = items.Select(i => new S.ShopItemEntry { SavedItemId = i.item, PlayerDataBoolName = i.flag, PlayerDataTest = new(), QuestTests = new() }).ToList(),
        };
        var shops = new[]
        {
            Shop("Alpha Stall", "Rule Stock", ("Ward Key", "purchasedWardKey"), ("Heart Piece", "purchasedBelltownHeartPiece")),
            Shop("Beta Stall", "Rule Stock", ("Silk Spool", "purchasedGrindleSpool")), // same collection: skipped
            Shop("Gamma Stall", "", ("Silk Heart", null), ("Rosary_Set_Small", null)), // unnamed collections are never skipped
            Shop("Delta Stall", "", ("Fixer Idol", null)),
            Shop("Grindle NPC", "Grindle Stock", ("Heart Piece", "purchasedBelltownHeartPiece"), ("Silk Spool", "gotRosaryMagnet")),
        };
        var folder = Directory.CreateTempSubdirectory("rule-shops").FullName;
        try
        {
            File.WriteAllText(Path.Combine(folder, "shops.json"), JsonConvert.SerializeObject(shops));
            typeof(BepInEx.PluginInfo).GetProperty("Location")!.SetValue(Mod.Instance.Info, Path.Combine(folder, "CompletionistMap.dll"));
            var icons = (List<PersistentBoolItemMapIcon>)CallLoader("AddShopIcons");
            Assert.Equal(new[]
            {
                "Alpha Stall: Shop Ward Key", "Alpha Stall: Shop Heart Piece", "Gamma Stall: Shop Silk Heart", "Gamma Stall: Shop Rosary_Set_Small",
                "Delta Stall: Shop Fixer Idol", "Grindle NPC: Shop Heart Piece", "Grindle NPC: Shop Silk Spool",
            }, icons.Select(i => i.Id + ": " + i.Details));
            // Grindle's heart piece shares its bool with another shop's item.
            Assert.Equal(new[] { false, false, false, false, true, false }, icons.Where(i => i != icons[3]).Select(i => i.HiddenFromCount));
            Assert.True(icons[3].HidesSelf); // rosaries are never shown
            PlayerData.instance.collectedWardKey = true;
            Assert.Equal("Custom Completion Conditions", icons[0].CoordinateIsClearedInternal().Reason);
        }
        finally { Directory.Delete(folder, true); }
    }

    static Text RowText(IMapFilter filter) => Row(filter).GetComponentInChildren<Text>(true);

    static PersistentBoolItemMapIcon Counted(IMapFilter filter, string countKey, string clearedBy) =>
        new("Rule Item", Bool("Rule Spot", "Idle", "Bone_05"), clearedBy, filter) { CountKey = countKey };

    [Fact]
    public void IconsSharingACountKeyInAFilterCountOnceAsTheFirstOneSeen()
    {
        StartRules();
        PlayerData.instance.gotRosaryMagnet = true;
        PlayerData.instance.mosstownGateOpened = false;
        const string done = "gotRosaryMagnet", open = "mosstownGateOpened";
        var uncounted = Counted(MapFilters.Lever, null, done);
        uncounted.HiddenFromCount = true;
        var selfHidden = Counted(MapFilters.Lever, null, done);
        selfHidden.HidesSelf = true;
        ModMapData.Icons.Clear();
        ModMapData.Icons.AddRange(new IMapIcon[]
        {
            Counted(MapFilters.Lever, "K", open), Counted(MapFilters.Lever, "K", done), Counted(MapFilters.Lever, null, done),
            uncounted, selfHidden, Counted(MapFilters.Lock, "K", done),
        });
        OpenMap();
        Scanner.Scan();
        RunFrames();
        Assert.Equal("1 / 2", RowText(MapFilters.Lever).text);
        Assert.Equal("1 / 1", RowText(MapFilters.Lock).text); // the same key in another filter counts there
        Assert.False(Row(MapFilters.Secret).activeSelf);      // nothing to count: no row
    }

    [Fact]
    public void AFilterWithItsOwnCountingShowsThatCount()
    {
        StartRules();
        var secret = (SimpleMapFilter)MapFilters.Secret;
        var count = (cleared: 2, total: 5);
        secret.CustomCounting = () => count;
        try
        {
            ModMapData.Icons.Clear();
            OpenMap();
            Scanner.Scan();
            RunFrames();
            var text = RowText(secret);
            Assert.True(Row(secret).activeSelf);
            Assert.Equal("2 / 5", text.text);
            Assert.Equal(Color.white, text.color);
            ModOptions.Toggles["Secret"].Value = false;
            RunFrames(2);
            Assert.Equal(Color.white * 0.7f, text.color); // a filter turned off is dimmed
            count = (5, 5);
            Scanner.Scan();
            RunFrames();
            Assert.Equal("5 / 5", text.text);
            Assert.Equal(Color.green * 0.7f, text.color); // complete turns green, shown or not
        }
        finally { secret.CustomCounting = null; }
    }

    [Fact]
    public void JustPressedReportsOnlyTheRisingEdge()
    {
        Reset();
        GameInput.Hold(Key.F12);
        Assert.False(Utils.JustPressed(Key.F12)); // held at the first query: that only seeds the state
        GameInput.Release(Key.F12);
        Assert.False(Utils.JustPressed(Key.F12));
        GameInput.Hold(Key.F12);
        Assert.True(Utils.JustPressed(Key.F12));
        Assert.False(Utils.JustPressed(Key.F12)); // still held
    }

    /// <summary>A wall from <paramref name="left"/> to <paramref name="right"/> and ±<paramref name="halfHeight"/> around the
    /// target; the hero (0.5 x 1.2, padded by 0.02) starts 0.3 above the target. Rings of 0.2 are searched from angle 0
    /// counter-clockwise: the right-heavy wall is first cleared on the 1.4 ring at sample 19 of 44 (155.45°).</summary>
    [Theory]
    [InlineData(-1f, 1f, 1f, true, 0f, 0f)]              // a trigger and the hero's own box do not block
    [InlineData(-1f, 5f, 1f, false, -1.2735f, 0.5816f)]
    [InlineData(-20f, 20f, 20f, false, 0f, 0.3f)]        // nothing clear within 10: the hero stays
    public void TheHeroLandsOnTheFirstClearSpotAroundTheTarget(float left, float right, float halfHeight, bool trigger, float x, float y)
    {
        Start();
        var target = new Vector2(1000f, 1000f);
        ((BoxCollider2D)HeroController.instance.col2d).size = new Vector2(0.5f, 1.2f);
        Hero.position = new Vector3(target.x, target.y + 0.3f, 0f);
        var wall = new GameObject("Rule Wall").AddComponent<BoxCollider2D>();
        wall.size = new Vector2(right - left, 2 * halfHeight);
        wall.isTrigger = trigger;
        wall.transform.position = new Vector3(target.x + (left + right) / 2, target.y, 0f);
        Teleport2D.TeleportToNearestClearSpot(Hero.gameObject, target);
        Assert.Equal(x, (double)Hero.position.x - target.x, 0.001);
        Assert.Equal(y, (double)Hero.position.y - target.y, 0.001);
    }
}
