// Rule tests for ModMapData's loading rules on the shipped data, the filter panel's counting, Utils.JustPressed and Teleport2D's clear-spot search.
using System.Linq;
using InControl;
using Meltavio.CompletionistMap;
using Meltavio.CompletionistMap.MapIcon;
using StandIns;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RuleKit;
using static TestWorld;

public class RuleTestsData : System.IDisposable
{
    public void Dispose() => Assert.Empty(Engine.Errors);

    [Fact]
    public void TheShippedDataIsMendedAsItLoads()
    {
        Start();
        string Step(string scene) => ModMapData.Navigator.TryGetOnePointCloserToRoot(scene, out var step, out _) ? step.SelfPath : null;
        Assert.Equal("Bellway_01 | left1", Step("Bellway_Centipede_Arena"));        // the arena's "[dynamic]" point is pointed at Bellway_01
        Assert.Equal("Bone_05 | right1", Step("Bone_East_05"));                     // from "Bone_05 (To Scene)", "right1 (Target Door)"
        Assert.Equal("Abyss_08 | Abyss Dive Cutscene", Step("Abyss_Cocoon"));       // the superjump leads back to the dive
        Assert.Equal("Pickup", Icon("Collectable Item Pickup", "Ward_02").Details); // the item location replaced the same object's bool
    }

    [Fact]
    public void AShopCollectionIsShownOnceAndGrindlesRepeatsAreNotCounted()
    {
        Start();
        var icons = ModMapData.Icons.OfType<PersistentBoolItemMapIcon>().Where(i => i.Details?.StartsWith("Shop ") == true).ToList();
        Assert.Equal(new[] // the Travelling Merchant's Belltown Stock is the Merchant's: skipped
        {
            "Merchant NPC: Shop Ward Key", "Merchant NPC: Shop Heart Piece", "Merchant NPC: Shop Rosary_Set_Small",
            "Grindle NPC: Shop Heart Piece", "Grindle NPC: Shop Silk Spool",
        }, icons.Select(i => i.Id + ": " + i.Details));
        // Grindle's heart piece shares its bool with the Merchant's.
        Assert.Equal(new[] { false, false, true, false }, icons.Where(i => i != icons[2]).Select(i => i.HiddenFromCount));
        Assert.True(icons[2].HidesSelf); // rosaries are never shown
        PlayerData.instance.collectedWardKey = true;
        Assert.Equal("Custom Completion Conditions", icons[0].CoordinateIsClearedInternal().Reason);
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
