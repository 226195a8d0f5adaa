// One test per job of the plug-in, driven as the host drives it (frames, keys, the map, pointer events) on the test
// world, asserting on what the plug-in's real classes computed.
using System.IO;
using System.Linq;
using InControl;
using Meltavio.CompletionistMap;
using Meltavio.CompletionistMap.Preferences;
using StandIns;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static TestWorld;
using Object = UnityEngine.Object;

/// <summary>
/// xUnit makes a new instance for each test and disposes it afterwards, so the Engine.Errors check
/// runs once per test; each test rebuilds the world itself through TestWorld's Start or Reset
/// before acting.
/// </summary>
public class JobTests : System.IDisposable
{
    // Unity logs exceptions thrown in callbacks and carries on; here any such exception fails the test.
    public void Dispose() => Assert.Empty(Engine.Errors);

    /// <summary>
    /// Passes only when the Euclidean distance is strictly under the tolerance, 0.01 by default;
    /// the tests that compare screen points pass 0.5 or 1 pixel instead.
    /// </summary>
    static void Near(Vector2 expected, Vector2 actual, float tolerance = 0.01f) =>
        Assert.True(Vector2.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// Checks the config file that Start writes against ModOptions and MapFilters, then that a
    /// second Start that keeps the file reads a changed toggle back and clamps an edited value.
    /// </summary>
    [Fact]
    public void Start_WritesEveryOptionAndFilter_ReadsSavedValuesBack_ClampsOutOfRange()
    {
        Start();
        string section = null;
        // The first Select stamps each line with the latest section header seen. Because the chain
        // is streamed into ToList, the assignment to section has already happened when the later
        // Select pairs a key with it, so a key under "[Filters]" gets that header. Comment lines
        // and lines without " = " are skipped.
        var keys = File.ReadAllLines(ConfigPath).Select(l => l.StartsWith("[") ? section = l : l)
            .Where(l => !l.StartsWith("#") && l.Contains(" = ")).Select(l => (section, key: l.Split(" = ")[0])).ToList();
        // Every public field whose type name starts with ConfigEntry (a generic name such as
        // ConfigEntry`1) counts as an option; GetValue(null) reads them as static fields, so a
        // null means Start left that option unset.
        var options = typeof(ModOptions).GetFields().Where(f => f.FieldType.Name.StartsWith("ConfigEntry")).ToList();
        Assert.All(options, f => Assert.NotNull(f.GetValue(null)));
        // Each option is written once outside [Filters] and each filter's NameKey once inside it,
        // with nothing extra on either side.
        Assert.Equal(options.Count, keys.Count(k => k.section != "[Filters]"));
        Assert.Equal(MapFilters.All.Select(f => f.NameKey).Order(), keys.Where(k => k.section == "[Filters]").Select(k => k.key).Order());

        ModOptions.Toggles["Chest"].Value = false;
        // The Replace only matches the default line ending in "= 5"; if that default changed, the
        // file would stay as written and the check for 30 below would fail instead of testing the
        // clamp.
        File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace("Duration for scene map markers = 5", "Duration for scene map markers = 99"));
        Start(keepConfig: true);
        Assert.False(ModOptions.Toggles["Chest"].Value);
        // 99 is out of the option's range, so the value read back is clamped to 30.
        Assert.Equal(30, ModOptions.TimeForSceneMapMarkers.Value);
    }

    /// <summary>
    /// The count and the type names are those of the shipped data; the Id passed to Assert.True
    /// names the icon whose filter or map scene is missing.
    /// </summary>
    [Fact]
    public void MapData_LoadsTheShippedDataIntoIcons()
    {
        Start();
        Assert.Equal(67, ModMapData.Icons.Count);
        Assert.Equal(["BreakableIntIcon", "BreakableSimpleIcon", "GeoRockIcon", "JournalEntryIcon", "PersistentBoolItemMapIcon", "QuestMapIcon", "RosaryCacheIcon"],
            ModMapData.Icons.Select(i => i.GetType().Name).Distinct().OrderBy(n => n));
        Assert.All(ModMapData.Icons, i => Assert.True(i.Filter != null && ModMapData.Scenes.ContainsKey(i.Hierarchy.MapScenePath), i.Id));
    }

    /// <summary>
    /// Three things take an icon out of Scanner.Visible after Start: breaking it in play, switching
    /// its filter off, and the area timing option for unvisited scenes.
    /// </summary>
    [Fact]
    public void Scan_HidesClearedDisabledAndUnvisited()
    {
        Start();
        var rock = Icon("Geo Rock", "Bone_05");
        var chest = Icon("Chest", "Bone_East_10_Room");
        var unvisited = Icon("Collectable Item Pickup", "Weave_10");
        Assert.DoesNotContain(Icon("Chest", "Belltown"), Scanner.Visible); // opened in the save
        Assert.DoesNotContain(unvisited, Scanner.Visible);                 // Weave_10 not visited, "Sketched"
        Assert.Contains(chest, Scanner.Visible);
        Assert.Contains(rock, Scanner.Visible);

        World.EnterScene("Bone_05", new Vector2(63.5f, 13f)); // the rock (2 hits left) 1.5 in front of the hero
        RunFrames(2);
        // One press for each of the two hits left; the rock has left Visible with no RunFrames
        // after the presses.
        Press(Key.X);
        Press(Key.X);
        Assert.DoesNotContain(rock, Scanner.Visible);

        ModOptions.Toggles["Chest"].Value = false;
        RunFrames();
        Assert.DoesNotContain(chest, Scanner.Visible);
        ModOptions.AreaDisplayTiming.Value = AreaDisplayTimingPreference.Always;
        RunFrames();
        Assert.Contains(unvisited, Scanner.Visible);
    }

    /// <summary>
    /// Markers follow a linear placement: a point (px, py) in a scene of size w×h whose map rect is
    /// [x, y, width, height] lands at (x + px / w × width, y + py / h × height).
    /// </summary>
    [Fact]
    public void Markers_SitWhereTheMapPutsThem_StacksSpread_NoMapPointUsesTheNavigator()
    {
        Start();
        OpenMap();
        var rock = MarkerOf(Icon("Geo Rock", "Bone_05"));
        Assert.True(rock.activeSelf);
        // -3.8 + 65/100 × 2.5 = -2.175 and 0.4 + 13/60 × 1.5 = 0.725.
        Near(new Vector2(-2.175f, 0.725f), rock.transform.localPosition); // (65, 13) of 100x60 in Bone_05's [-3.8, 0.4, 2.5, 1.5]
        Assert.False(MarkerOf(Icon("Chest", "Belltown")).activeSelf);

        // The x positions of the shown Merchant NPC markers, sorted, so merchant[1] - merchant[0]
        // is their spacing.
        var merchant = ShownMarkers().Where(i => i.Id == "Merchant NPC").Select(i => MarkerOf(i).transform.localPosition.x).OrderBy(x => x).ToArray();
        Assert.Equal(2, merchant.Length); // the third hides itself
        Assert.Equal(0.2f, merchant[1] - merchant[0], 3);
        // -1.5 + 15/120 × 3 = -1.125, so with a 0.2 spacing the two markers sit at -1.225 and
        // -1.025, spread evenly about their shared point.
        Assert.Equal(-1.125f, merchant.Average(), 3); // (15, 8) of 120x60 in Belltown's [-1.5, 2, 3, 1.5]

        // Bone_East_10_Room has no map point: its chest sits at the navigator's next step toward the root, Bone_East_05's door
        // into it, (70, 8) of 90x50 in [-1.2, 0.5, 2.25, 1.25].
        Assert.True(ModMapData.Navigator.TryGetOnePointCloserToRoot("Bone_East_10_Room", out var door, out _));
        Assert.Equal("Bone_East_05 | door1", door.SelfPath);
        // -1.2 + 70/90 × 2.25 = 0.55 and 0.5 + 8/50 × 1.25 = 0.7.
        Near(new Vector2(0.55f, 0.7f), MarkerOf(Icon("Chest", "Bone_East_10_Room")).transform.localPosition);
    }

    /// <summary>
    /// Right-clicking a filter row pings the row's shown markers with a pulse; left-clicking
    /// switches the filter off.
    /// </summary>
    [Fact]
    public void FilterPanel_CountsToggleAndPings()
    {
        Start();
        OpenMap();
        var row = Row(MapFilters.Chest);
        var chest = MarkerOf(Icon("Chest", "Bone_East_10_Room"));
        Assert.Equal("1 / 2", row.GetComponentInChildren<Text>().text);

        RunFrames(90); // markers pulse once as they appear
        // After the appear-pulse the marker is back at size 1, so a scale above 2 below can only
        // come from the ping.
        Assert.Equal(1f, chest.transform.localScale.x);
        Engine.PointerDown(row, PointerEventData.InputButton.Right);
        RunFrames(10);
        Assert.True(chest.transform.localScale.x > 2f, "the pinged marker pulses");
        Assert.False(MarkerOf(Icon("Chest", "Belltown")).activeSelf); // cleared: not pinged

        Engine.PointerDown(row, PointerEventData.InputButton.Left);
        RunFrames(2);
        Assert.False(ModOptions.Toggles["Chest"].Value);
        Assert.False(chest.activeSelf);
    }

    /// <summary>
    /// Builds the world by hand instead of through Start, so that the only Font is destroyed before
    /// the Mod component is added; the panel then has to wait until a font named TrajanPro-Regular
    /// exists.
    /// </summary>
    [Fact]
    public void FilterPanel_WaitsForTheGameFont()
    {
        Reset();
        World.Load(Path.Combine(System.AppContext.BaseDirectory, "test_world.json"));
        Object.DestroyImmediate(Resources.FindObjectsOfTypeAll<Font>().Single());
        new GameObject("BepInEx_Manager").AddComponent<Mod>();
        // Waits until the map data is loaded and a scan has run, so the missing panel checked
        // below is down to the font alone.
        RunUntil(() => ModMapData.Ready && Scanner?.Version > 0);
        OpenMap();
        Assert.Null(GameObject.Find("ModMapOptionsUI"));
        new Font("TrajanPro-Regular");
        // Two frames after the font appears, the panel exists with its Chest row filled in.
        RunFrames(2);
        Assert.Equal("1 / 2", Row(MapFilters.Chest).GetComponentInChildren<Text>().text);
    }

    /// <summary>
    /// Checks hover labels for a marker (with Shift for its details), for the map's own pins, for a
    /// scene's area with no marker near, and for a point off the map; then checks them again after
    /// the game rebuilds its map.
    /// </summary>
    [Fact]
    public void HoverLabels_MarkerShiftDetailsPinAndZone()
    {
        Start();
        OpenMap();
        var pickup = MarkerOf(Icon("Collectable Item Pickup", "Ward_02"));
        // An offset of (8, -8) pixels from the marker still counts as over it.
        GameInput.MousePosition = ScreenOf(pickup.transform.position) + new Vector2(8, -8);
        RunFrames();
        Assert.Equal("Ward Boss Key", HoverText());
        GameInput.Hold(Key.LeftShift);
        RunFrames();
        // With Shift held, the label lists one per line the scene path, the scene, the object id,
        // its details and its item.
        Assert.Equal("Assets/Scenes/Hornet/Ward_02.unity\nWard_02\nCollectable Item Pickup\nPickup\nWard Boss Key", HoverText());
        GameInput.Release(Key.LeftShift);

        GameInput.MousePosition = ScreenOf(Map.transform.Find("BONETOWN/Bone_05/Bench Pin").position);
        RunFrames();
        Assert.Equal("Bench Pin", HoverText());

        GameInput.MousePosition = ScreenOf(new Vector2(-4.6f, 2.75f)); // inside Bellway_Centipede_Arena, nothing near
        RunFrames();
        Assert.Equal("Bellway_Centipede_Arena", HoverText());

        GameInput.MousePosition = new Vector2(5, 5);
        RunFrames();
        Assert.Null(HoverText());

        // The game makes its map anew (a save loaded again): the labels come back on the new map.
        World.CloseMap();
        // The map and the hero are both destroyed and the scene is entered again, so the labels
        // can only work if the plug-in takes up the new map.
        Object.Destroy(Map.gameObject);
        Object.Destroy(Hero.gameObject);
        RunFrames();
        World.EnterScene("Bone_05");
        RunFrames(3);
        OpenMap();
        GameInput.MousePosition = ScreenOf(MarkerOf(Icon("Collectable Item Pickup", "Ward_02")).transform.position) + new Vector2(8, -8);
        RunFrames();
        Assert.Equal("Ward Boss Key", HoverText());
    }

    /// <summary>
    /// Scrolling zooms about the cursor, so the rock under it stays in place; a drag carries the
    /// map with the cursor and keeps it moving after release.
    /// </summary>
    [Fact]
    public void ZoomAndDrag_KeepThePointUnderTheCursor()
    {
        Start();
        OpenMap();
        var camera = MapUtils.GetMapCamera().MapCam;
        var rock = MarkerOf(Icon("Geo Rock", "Greymoor_22")).transform;
        var mouse = ScreenOf(rock.position);
        GameInput.MousePosition = mouse;
        GameInput.Scroll(2);
        RunFrames(120); // the zoom's momentum dies down
        Assert.True(camera.orthographicSize < 8.7f * 0.9f, $"zoomed in to {camera.orthographicSize}");
        Near(mouse, ScreenOf(rock.position), 0.5f);

        GameInput.HoldMouse(Mouse.LeftButton);
        // One frame with the button held and the cursor unmoved comes first, so the drag starts
        // from the rock's point.
        RunFrames();
        GameInput.MousePosition = mouse + new Vector2(-120, 60);
        RunFrames();
        Near(mouse + new Vector2(-120, 60), ScreenOf(rock.position), 0.5f);
        GameInput.ReleaseMouse(Mouse.LeftButton);
        // The whole (-120, 60) move was made in one frame, so it is the last step. The ten frames
        // after release add it times 1 + 0.96 + … + 0.96^9 = (1 - 0.96^10) / 0.04 ≈ 8.38, which is
        // about (-1006, 503) pixels past where the cursor was released.
        RunFrames(10);
        // It goes on the way it was dragged, slowing: the last step, then 0.96 of it each frame.
        Near(new Vector2(-120, 60) * ((1f - Mathf.Pow(0.96f, 10)) / 0.04f), ScreenOf(rock.position) - (mouse + new Vector2(-120, 60)), 1f);
    }

    [Fact]
    public void MapPinSize_AtStartAndWhenChanged()
    {
        Reset();
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        // keepConfig leaves this file in place, so the pin size comes from it and not from a fresh
        // default.
        File.WriteAllText(ConfigPath, "[Quality of life]\nMap pin size = 3\n");
        Start(keepConfig: true);
        OpenMap();
        var rock = MarkerOf(Icon("Geo Rock", "Greymoor_22")).transform;
        RunFrames(90); // markers pulse once as they appear
        Assert.Equal(3f, rock.localScale.x);
        ModOptions.SizeForMapPins.Value = 2f;
        // No frame runs between setting the value and the check, so the new size is applied as
        // soon as the value changes.
        Assert.Equal(2f, rock.localScale.x);
    }

    /// <summary>
    /// The same right-click on a Greymoor_22 rock marker does nothing while teleports are off, and
    /// moves the hero there once they are on; the cursor stays on the marker for both clicks.
    /// </summary>
    [Fact]
    public void RightClickOnAMarker_TeleportsOnlyWhenAllowed()
    {
        Start();
        OpenMap();
        GameInput.MousePosition = ScreenOf(MarkerOf(Icon("Geo Rock", "Greymoor_22")).transform.position);
        Click(Mouse.RightButton);
        RunFrames(30);
        Assert.Equal("Bone_05", GameManager.instance.sceneName);

        ModOptions.AllowTeleports.Value = true;
        Click(Mouse.RightButton);
        RunFrames(30);
        Assert.Equal("Greymoor_22", GameManager.instance.sceneName);
        // (75, 12) is that rock's position in Greymoor_22, the same point the arrow test below
        // aims at.
        Assert.True(Vector2.Distance(new Vector2(75f, 12f), Hero.position) < 1.5f, $"hero at {Hero.position}");
    }

    /// <summary>
    /// Entering a scene through its left1 gate puts one arrow by the hero for each visible icon of
    /// that scene, each holding the icon's world position.
    /// </summary>
    [Fact]
    public void SceneArrows_PointAtTheScenesIconsThenExpire()
    {
        Start();
        World.EnterScene("Greymoor_22", "left1");
        RunFrames(3);
        var arrows = Object.FindObjectsByType<SceneMapMarker>(FindObjectsSortMode.None);
        var expected = Scanner.Visible.Where(i => i.Hierarchy.CleanScenePath == "Greymoor_22").Select(i => i.WorldPosition()).OrderBy(p => p.x).ThenBy(p => p.y);
        Assert.Equal(6, arrows.Length);
        // Both sides are sorted by x and then y, so the arrows need not come in the icons' order.
        Assert.Equal(expected, arrows.Select(a => (Vector2)a.InSceneMarkerPosition).OrderBy(p => p.x).ThenBy(p => p.y));
        var toRock = new Vector2(75f, 12f) - (Vector2)Hero.position;
        // toRock is scaled to length 2: the arrow stands 2 units from the hero in the rock's
        // direction.
        Near(toRock * (2f / toRock.magnitude), arrows.Single(a => a.InSceneMarkerPosition.x == 75f).transform.position - Hero.position); // 2 out toward it

        // Five seconds at 60 frames a second, the option's default of 5 written at Start, plus two
        // frames to spare.
        RunFrames(5 * 60 + 2);
        Assert.Empty(Object.FindObjectsByType<SceneMapMarker>(FindObjectsSortMode.None));
    }

    /// <summary>
    /// The F2 menu lists teleports as "scene - id"; clicking one moves the hero beside that object
    /// and gives back control.
    /// </summary>
    [Fact]
    public void Teleport_F2MenuRowMovesTheHeroNextToTheMarker()
    {
        Start();
        ModOptions.AllowTeleports.Value = true;
        OpenMap();
        Press(Key.F2);
        Assert.Contains(Engine.GuiButtons, b => b.label == "Greymoor_22 - Breakable Wall");

        Engine.ClickGui("Greymoor_22 - Breakable Wall");
        RunFrames(30);
        Assert.Equal("Greymoor_22", GameManager.instance.sceneName);
        var wall = SceneObject("Breakable Wall").GetComponent<BoxCollider2D>().bounds;
        var hero = HeroController.instance.Bounds;
        Assert.True(Vector2.Distance(wall.center, hero.center) < 1.5f, $"hero at {hero.center}");
        // Two boxes do not overlap when, on some axis, their centres are at least half their
        // summed sizes apart; for example, widths 2 and 1 need a gap of 1.5 in x.
        Assert.True(System.Math.Abs(wall.center.x - hero.center.x) >= (wall.size.x + hero.size.x) / 2f
                    || System.Math.Abs(wall.center.y - hero.center.y) >= (wall.size.y + hero.size.y) / 2f, "the hero stands clear of the wall");
        Assert.True(HeroController.instance.acceptingInput);
    }

    /// <summary>
    /// On the test save, key 3 leaves 1120 geo, and one attack with X takes health from 1 to 5 and
    /// silk from 0 to 9.
    /// </summary>
    [Fact]
    public void DeveloperHotkeyAndAttackPatch()
    {
        Start();
        Press(Key.Key3);
        Assert.Equal(1120, PlayerData.instance.geo);

        PlayerData.instance.health = 1;
        PlayerData.instance.silk = 0;
        Press(Key.X);
        Assert.Equal((5, 9), (PlayerData.instance.health, PlayerData.instance.silk));
    }

    /// <summary>
    /// A hit refills a courier item's count instead of breaking it, and the item stays active
    /// through a Bellway ride.
    /// </summary>
    [Fact]
    public void CourierItems_KeepTheirCountThroughAHitAndABellwayRide()
    {
        Start();
        // A copy with only CurrentCount changed is written back into the list, so the item goes
        // into the hit at 1, under the 3 checked after it.
        DeliveryQuestItem.ActiveItems[0] = DeliveryQuestItem.ActiveItems[0] with { CurrentCount = 1 };
        HeroController.instance.TakeHit(2);
        Assert.Equal(2, PlayerData.instance.health);
        Assert.Equal(3, DeliveryQuestItem.ActiveItems.Single().CurrentCount); // refilled, not broken

        World.Travel("Bellway_01");
        RunFrames(2);
        Assert.Equal("Bellway_01", GameManager.instance.sceneName);
        Assert.Equal("Courier Supplies", DeliveryQuestItem.ActiveItems.Single().Item.name);
    }

    /// <summary>
    /// The Incomplete journal option keeps the Moss Crawler's entry shown; one attack kills it, its
    /// record counts as complete, and the entry leaves Scanner.Visible.
    /// </summary>
    [Fact]
    public void OneKill_FillsTheJournalRecord_AndClearsItsMarker()
    {
        Start();
        ModOptions.JournalEntryDisplayMode.Value = JournalEntryDisplayPreference.Incomplete;
        World.EnterScene("Mosstown_02", new Vector2(23.5f, 10f)); // the Moss Crawler (3 of 5 kills) 1.5 in front of the hero
        RunFrames(3);
        var entry = Icon("Moss Crawler", "Mosstown_02");
        Assert.Contains(entry, Scanner.Visible);

        Press(Key.X);
        Assert.Null(SceneObject("Moss Crawler"));
        var record = EnemyJournalManager.Instance.recordList.dictionary["Moss Crawler"];
        Assert.True(record.KillCount >= record.KillsRequired, $"{record.KillCount} kills");
        Assert.DoesNotContain(entry, Scanner.Visible);
    }

    /// <summary>
    /// Starting on the menu world, the plug-in has no scanner until a save is loaded; its map
    /// patches must then attach to the map the game makes at that point.
    /// </summary>
    [Fact]
    public void MapPatches_JoinAMapMadeAfterStart_QuickMapShowsOneZone_SaveCompletion()
    {
        Start("world_menu.json");
        Assert.Null(Scanner);
        var completion = SceneObject("Save Slot 1").transform.Find("Completion").gameObject;
        Assert.Equal("37%", completion.GetComponent<TMProOld.TextMeshPro>().text);
        Assert.True(completion.activeSelf); // not unlocked in the save
        ModOptions.ShowSaveCompletionPercentile.Value = false;
        RunFrames();
        Assert.False(completion.activeSelf);

        Engine.PointerDown(SceneObject("Save Slot 1"), PointerEventData.InputButton.Left);
        // Loading the slot makes the game's map; waiting for a scan shows the plug-in has caught
        // up with it.
        RunUntil(() => Scanner?.Version > 0);
        OpenMap();
        World.CloseMap();
        Assert.True(World.OpenQuickMap());
        RunFrames(2);
        Assert.Equal(GlobalEnums.MapZone.BONETOWN, MapPatches.LatestDisplayedMapZone);
        // Bone_East_10_Room has no map point of its own, and the quick-map rule hides only icons whose map point is hidden.
        Assert.Equal(["Bone_05", "Bone_East_10_Room", "Chapel_Wanderer"], ShownMarkers().Select(i => i.Hierarchy.CleanScenePath).Distinct().OrderBy(n => n));
        GameInput.MousePosition = ScreenOf(MarkerOf(Icon("Geo Rock", "Bone_05")).transform.position);
        RunFrames();
        // Hover labels stay off on the quick map, even over a shown marker.
        Assert.Null(HoverText());
        World.CloseMap();
        RunFrames();
        Assert.Null(MapPatches.LatestDisplayedMapZone);
        // Closing the quick map clears the remembered zone, and Visible still holds icons outside
        // BONETOWN: the zone limits only what the map shows.
        Assert.Contains(Icon("Geo Rock", "Greymoor_22"), Scanner.Visible);
    }

    /// <summary>
    /// Each map option is checked while on, then off after the map has been closed and opened
    /// again.
    /// </summary>
    [Fact]
    public void MapPatches_OptionsOnAndOff()
    {
        Start();
        var compass = Map.compassIcon.transform;
        // Runs ten frames and reads the compass scale after each one.
        float[] CompassScales() => Enumerable.Range(0, 10).Select(_ => { RunFrames(); return compass.localScale.x; }).ToArray();
        OpenMap();
        Assert.All(Map.fleaPins, p => Assert.True(p.activeSelf));
        Assert.True(compass.gameObject.activeSelf);
        // While animated, the scale moves more than 0.02 away from 1 within those ten frames.
        Assert.Contains(CompassScales(), x => System.Math.Abs(x - 1f) > 0.02f);
        GameInput.MousePosition = new Vector2(1300, 400);
        Assert.True(World.PlacePin());
        // The first placed pin is read from [0, 0] and the second, below, from [0, 1].
        Near(GameInput.MousePosition, ScreenOf(Map.spawnedMapMarkers[0, 0].transform.position), 1f);

        ModOptions.AnimateCompassPin.Value = false;
        Assert.All(CompassScales(), x => Assert.Equal(1f, x));
        ModOptions.AllowCompassPinWithoutItems.Value = false;
        ModOptions.AllowFleaPinsWithoutItems.Value = false;
        ModOptions.MapPinPlacementOnMouseCursor.Value = false;
        World.CloseMap();
        OpenMap();
        Assert.All(Map.fleaPins, p => Assert.False(p.activeSelf));
        Assert.False(compass.gameObject.activeSelf);
        Assert.True(World.PlacePin());
        // (960, 540) is the centre of a 1920×1080 screen.
        Near(new Vector2(960, 540), ScreenOf(Map.spawnedMapMarkers[0, 1].transform.position), 1f); // the game's cursor, at the centre
        World.CloseMap();

        World.EnterScene("Abyss_08");
        RunFrames(2);
        Assert.True(World.OpenMap()); // no Abyss map in the save
        World.CloseMap();
        ModOptions.AllowMapInAbyssEarly.Value = false;
        // With the option off, the same map request is refused.
        Assert.False(World.OpenMap());
    }
}
