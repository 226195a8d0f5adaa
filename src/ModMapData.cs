/*
 * Builds the mod's map data from JSON files in the mod's folder and from live game data, turning
 * them into one shared list of map icons. LoadMapDirect is the single entry point. It loads the
 * base lists into static fields first, because the icon builders read them, then runs each builder
 * in turn. Duplicates are removed before the lists are merged into Icons, and the merged list is
 * then given flags, parent links and final fixes. Ready is set to true only after all of this, so
 * other code should check it before reading Icons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HarmonyLib;
using Newtonsoft.Json;
using TeamCherry.Localization;
using UnityEngine;
using Meltavio.CompletionistMap.MapIcon;

namespace Meltavio.CompletionistMap;

using static Serialized;

public class ModMapData
{
    /// <summary>
    /// Scene sizes, keyed as in persistent_scenes.json; the whole dictionary is replaced on each
    /// load.
    /// </summary>
    public static Dictionary<string, MappedScene> Scenes = new();

    /// <summary>
    /// Flag setters loaded from playmakers.json. CreateJournalEntryIcons, FindItemsByFlags and
    /// ApplyFsmFlags all read this list, so it must be filled before any of them runs.
    /// </summary>
    public static List<FsmFlag> FsmDataSetters = new();
    public static List<QuestActionData> QuestActions = new();
    /// <summary>
    /// Set by MapTransitionPointsConnections once every transition link has been registered.
    /// </summary>
    public static ITransitionsToRootNavigator Navigator;

    /// <summary>
    /// Every icon the map shows. LoadMapDirect only appends to this list and never clears it, so it
    /// expects to run once per list.
    /// </summary>
    public static List<IMapIcon> Icons = new();
    public static List<ItemFsmAction> ItemFsmActions;

    /// <summary>
    /// Becomes true only at the end of a load that completes; a load that throws leaves it false.
    /// </summary>
    public static bool Ready = false;

    /// <summary>
    /// Width and Height come from JSON, and Size packs them into a Vector2, so a 40×20 scene gives
    /// (40, 20).
    /// </summary>
    public class MappedScene { public int Width { get; set; } public int Height { get; set; } public Vector2 Size { get { return new Vector2(Width, Height); } } }
    /// <summary>
    /// Runs the load on a thread-pool task without waiting for it. The continuation runs only if
    /// the task faults; it flattens the AggregateException and logs its first inner exception, or
    /// the aggregate itself if there is none.
    /// </summary>
    public static void LoadMapLazyAsync()
    {
        _ = Task.Run(LoadMapDirect).ContinueWith(t => DebugException(t.Exception?.Flatten().InnerException ?? t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// The order matters: the first four lists must be loaded before the builders that read them,
    /// and Deduplicate must run before those lists are added to Icons. ApplyFsmFlags, parent
    /// finding and final fixes all need the complete Icons list.
    /// </summary>
    public static void LoadMapDirect()
    {
        Stopwatch sw = new(); sw.Start();
        // Reads its file directly rather than through LoadFromFile, because this file holds a
        // dictionary, not a list.
        Scenes = JsonConvert.DeserializeObject<Dictionary<string, MappedScene>>(File.ReadAllText(Path.Combine(GetDataFolder(), "persistent_scenes.json")));

        var persistentBools = LoadFromFile<PersistentBool>("persistent_bools.json");
        FsmDataSetters = LoadFromFile<FsmFlag>("playmakers.json");
        QuestActions = LoadFromFile<QuestActionData>("quest_actions.json");
        ItemFsmActions = LoadFromFile<ItemFsmAction>("item_fsm_actions.json");

        LogTime(sw, "Loaded first jsons");
        var boolItemIcons = PersistentBoolItemMapIcons.ProcessAll(persistentBools);
        LogTime(sw, "Made bool items");

        var journalIcons = CreateJournalEntryIcons();
        LogTime(sw, "Made journal icons");

        CreateQuestMapIcons(out var questMapIcons, out var questItems);
        LogTime(sw, "Made quest icons & items");
        // Called for the Navigator it builds through MapTransitionPointsConnections; its returned
        // list is not added to Icons in this method.
        AddTransitionIcons();
        LogTime(sw, "Made transition icons");
        var customIcons = AddCustomIcons();
        LogTime(sw, "Made custom icons");



        var itemFsmActions = CreateItemFsmActionIcons();
        LogTime(sw, "Made item fsm action icons");



        var itemLocationIcons = CreateItemLocationIcons();
        // Where an item-location icon and an icon in the other list match, the copy in the other
        // list is dropped, so the item-location version is the one kept.
        Deduplicate(itemLocationIcons, boolItemIcons);
        Deduplicate(itemLocationIcons, itemFsmActions);
        LogTime(sw, "Made itemlocations icons");

        var shopIcons = AddShopIcons();
        LogTime(sw, "Made shop icons");

        var icons_fromFsmFlags = FindItemsByFlags();
        LogTime(sw, "Made icons from fsm flags");

        var icons_fromRosaryCaches = AddRosaryCacheIcons();
        LogTime(sw, "Made icons from rosary caches");

        var icons_fromBreakableIntData = AddBreakableIntIcons();
        LogTime(sw, "Made icons from breakable ints");

        var icons_fromBreakableMisc = AddBreakableMiscIcons();
        LogTime(sw, "Made icons from breakable miscs");

        var geoRockData = LoadFromFile<GeoRockData>("geo_rocks.json");
        var geoRockIcons = new List<IMapIcon>();
        foreach (var rock in geoRockData)
        {
            if (string.IsNullOrEmpty(rock.id))
            {
                // A rock with no id takes the name of its first transform, and one with no scene
                // takes the base scene name of its clean scene path.
                rock.id = rock.Hierarchy.Transforms[0].Controls.Name;
            }
            if (string.IsNullOrEmpty(rock.sceneName))
            {
                rock.sceneName = GameManager.GetBaseSceneName(rock.Hierarchy.CleanScenePath);
            }

            geoRockIcons.Add(new GeoRockIcon(rock));
        }
        LogTime(sw, "Made geo rocks");


        Icons.AddRange(geoRockIcons);
        Icons.AddRange(icons_fromRosaryCaches);
        Icons.AddRange(icons_fromBreakableMisc);
        Icons.AddRange(icons_fromBreakableIntData);
        Icons.AddRange(customIcons);
        Icons.AddRange(icons_fromFsmFlags);
        Icons.AddRange(itemFsmActions);
        Icons.AddRange(itemLocationIcons);
        Icons.AddRange(boolItemIcons);
        Icons.AddRange(questMapIcons);
        Icons.AddRange(journalIcons);
        Icons.AddRange(questItems);
        Icons.AddRange(shopIcons);

        ApplyFsmFlags(Icons);
        LogTime(sw, "Applied fsm flags");

        foreach (var item in Icons)
        {
            // Runs only after every builder has been merged, so any icon can be linked to any
            // other.
            Utils.TryFindingRelevantParents(item, Icons);
        }

        LogTime(sw, "Found relevant parents");

        foreach (var item in Icons)
        {
            item.Hierarchy.MakeFinalFixes();
        }


        LogTime(sw, "Made final fixes");

        // Removes disabled icons whose filter category is "Chests"; icons with a null filter are
        // grouped under "null". ToList inside ToDictionary copies each group, so removing items
        // from Icons during the loop doesn't disturb what is being enumerated.
        foreach (var item in Icons.Where(x => x.Hierarchy.Transforms[0].Controls.Enabled == false).GroupBy(x => x.Filter).ToDictionary(x => x.Key?.DisplayNameCategory ?? "null", x => x.ToList())["Chests"])
        {
            Icons.Remove(item);
        }

        sw.Stop();
        Mod.Log.LogInfo($"Loaded {Icons.Count} Icons! took {sw.ElapsedMilliseconds}ms");
        Ready = true;
    }

    /// <summary>
    /// For each item location, removes at most one icon from compareSet: the first one in the same
    /// actual scene path whose first transform has the same name. itemLocationIcons itself is never
    /// changed.
    /// </summary>
    static void Deduplicate(List<IMapIcon> itemLocationIcons, List<IMapIcon> compareSet)
    {
        foreach (var itemLocation in itemLocationIcons)
        {
            var toRemove = compareSet.FirstOrDefault(x => x.Hierarchy.ActualScenePath == itemLocation.Hierarchy.ActualScenePath && x.Hierarchy.Transforms[0].Controls.Name == itemLocation.Hierarchy.Transforms[0].Controls.Name);
            if (toRemove != null)
            {
                compareSet.Remove(toRemove);
            }
        }
    }

    /// <summary>
    /// Drops every holder in Shellwood_11, every holder whose first transform name contains
    /// "ant_item_string", and Bonetown holders whose name contains "Chunk".
    /// </summary>
    static List<BreakableIntIcon> AddBreakableIntIcons()
    {
        var data = LoadFromFile<BreakableHolderData>("breakable_holders.json");
        var icons = data.Select(x => new BreakableIntIcon(x)).ToList();

        icons.RemoveAll(x => x.Hierarchy.CleanScenePath == "Shellwood_11");
        icons.RemoveAll(x => x.Hierarchy.Transforms[0].Controls.Name.Contains("ant_item_string"));
        icons.RemoveAll(x => x.Hierarchy.CleanScenePath == "Bonetown" && x.Hierarchy.Transforms[0].Controls.Name.Contains("Chunk"));
        return icons;
    }

    static List<IMapIcon> AddBreakableMiscIcons()
    {
        // Only entries flagged as holding rosaries become icons.
        var data = LoadFromFile<BreakableMiscData>("breakable_misc.json").Where(x => x.hasRosaries).ToList();
        return data.Select(x => new BreakableSimpleIcon(x)).ToList<IMapIcon>();
    }

    static List<IMapIcon> AddRosaryCacheIcons()
    {
        // The "empty" test is a case-sensitive substring match on the first transform's name.
        var data = LoadFromFile<RosaryCacheData>("rosary_caches.json").Where(x => !x.Hierarchy.Transforms[0].Controls.Name.Contains("empty")).ToList();
        var icons = data.Select(x => new RosaryCacheIcon(x)).ToList();

        icons.RemoveAll(x => x.Hierarchy.CleanScenePath == "Ant_05b");

        // Do from HarmonyLib runs the action on each element and so forces the Where to evaluate.
        // Only caches in Hang_06_bank whose last transform is "Thief Scene Control" get the extra
        // hide test, keyed on the rosaryThievesInBank flag.
        icons.Where(x => x.Hierarchy.CleanScenePath == "Hang_06_bank" && x.Hierarchy.Transforms[^1].Controls.Name == "Thief Scene Control")
            .Do(x => x.HideTests.Add(new FlagTest(x.Hierarchy, "rosaryThievesInBank")));

        return icons.Select(x => x as IMapIcon).ToList();
    }

    static void LogTime(Stopwatch stopwatch, string message)
    {
        Mod.Log.LogInfo($"{message} - {stopwatch.ElapsedMilliseconds}ms");
    }

    /// <summary>
    /// Keeps an item location only if it needs a memory key or a shop key. A memory key is needed
    /// for a Sprint pickup other than Great Shard, for any id containing "map" or "memento" in any
    /// case, or for a BasicNPC pickup. A shop key is needed for any id containing "key", except
    /// Ward Key, Simple Key and Dock Demo Key. For example, Simple Key first sets shopKeyNecessary
    /// to true and is then reset to false.
    /// </summary>
    static List<IMapIcon> CreateItemLocationIcons()
    {
        List<IMapIcon> returnData = new();

        var itemLocations = LoadFromFile<ItemLocation>("item_locations.json");
        foreach (var itemLoc in itemLocations)
        {
            var memKeyNecessary = (itemLoc.ObtainType == "Sprint" && itemLoc.ItemId != "Great Shard")
                                  || itemLoc.ItemId.Contains("Map", StringComparison.InvariantCultureIgnoreCase)
                                  || itemLoc.ItemId.Contains("Memento", StringComparison.InvariantCultureIgnoreCase)
                                  || itemLoc.ObtainType == "BasicNPC";
            var shopKeyNecessary = itemLoc.ItemId.Contains("Key", StringComparison.InvariantCultureIgnoreCase);
            if (shopKeyNecessary)
            {
                if (itemLoc.ItemId == "Ward Key" || itemLoc.ItemId == "Simple Key" || itemLoc.ItemId == "Dock Demo Key")
                {
                    shopKeyNecessary = false;
                }
            }

            // A Silk Grub counts too, but only if its first transform is both enabled and
            // persistent and it is outside Under_20.
            var neededBecauseSilkGrubCaravan = itemLoc.ItemId == "Silk Grub" && itemLoc.Hierarchy.Transforms[0].Controls.Enabled && itemLoc.Hierarchy.Transforms[0].Controls.Persistent && itemLoc.Hierarchy.CleanScenePath != "Under_20";
            shopKeyNecessary |= neededBecauseSilkGrubCaravan;

            if (memKeyNecessary || shopKeyNecessary)
            {
                returnData.Add(new PersistentBoolItemMapIcon(itemLoc));
            }
        }

        var voidTendrils = returnData.FirstOrDefault(x => x.Id == "Inspect Region - Void Tendrils") as PersistentBoolItemMapIcon;
        // LocalPosition is a class, so the offsets below move the icon's first transform.
        var position = voidTendrils.Hierarchy.Transforms[0].LocalPosition;
        position.X -= 347f;
        position.Y += 0f;
        // Besides the position shift above, this icon also needs the Void Tendrils journal entry
        // before it counts as complete.
        voidTendrils.CustomCompletionConditions.Add(new GotJournalCustomUserCondition("Void Tendrils"));

        return returnData;
    }

    static List<IMapIcon> CreateItemFsmActionIcons()
    {
        // These two removals change the shared ItemFsmActions list itself, so they hold for later
        // readers of it, not just for this method.
        var toolPouchPickup = ItemFsmActions.FirstOrDefault(x => x.SavedItemId == "Tool Pouch Pickup" && x.ActionName == "DialogueYesNoItemV3" && x.Hierarchy.CleanScenePath == "Bone_12");
        ItemFsmActions.Remove(toolPouchPickup);
        toolPouchPickup = ItemFsmActions.FirstOrDefault(x => x.SavedItemId == "Tool Pouch Pickup" && x.Hierarchy.CleanScenePath == "Coral_Judge_Arena");
        ItemFsmActions.Remove(toolPouchPickup);

        // Remove Uninteresting Item Fsm Actions
        var collectionDict = ItemFsmActions.GroupBy(x => x.SavedItemId).ToDictionary(x => x.Key, x => x.ToList());
        // Removing a group here only stops it from becoming icons; ItemFsmActions still holds
        // those actions.
        collectionDict.Remove("Shell Flower");
        collectionDict.Remove("Craw Summons");
        collectionDict.Remove("White Flower");
        collectionDict.Remove("FleasCollected Target");
        collectionDict.Remove("Needle Upgrade");
        collectionDict.Remove("Attunement Increase");
        collectionDict.Remove("Citadel Ascent Melody Librarian Return");
        collectionDict.Remove("Citadel Ascent Melody Conductor");
        collectionDict.Remove("Citadel Ascent Melody Architect");
        collectionDict.Remove("Dock Key");
        collectionDict.Remove("Extractor");
        collectionDict.Remove("Belltown House Key");
        collectionDict.Remove("Rosary_Set_Small");
        collectionDict.Remove("Rosary_Set_Large");

        // This loop edits the action objects that the dictionary's groups also hold, so the hidden
        // flag and the offset (−20, +30) carry into the icons built below.
        foreach (var fsmAction in ItemFsmActions)
        {
            if (fsmAction.GoName == "Mossberry Pickup" && fsmAction.Hierarchy.CleanScenePath == "Bone_01b")
            {
                fsmAction.HiddenFromCount = true;
                fsmAction.Hierarchy.Transforms[0].LocalPosition.X += -20f;
                fsmAction.Hierarchy.Transforms[0].LocalPosition.Y += 30f;
            }
        }

        var itemFsmActions = new List<IMapIcon>();
        foreach (var fsmActions in collectionDict)
        {
            foreach (var fsmAction in fsmActions.Value)
            {
                // Actions that take an item away are skipped; only the other actions in the
                // remaining groups become icons.
                if (fsmAction.ActionName == "CollectableItemTake" || fsmAction.ActionName == "CollectableItemTakeV2") continue;
                itemFsmActions.Add(new PersistentBoolItemMapIcon(fsmAction));
            }
        }

        // Uses the first icon whose Details starts with "Fixer Idol", which then also needs the
        // fixerStatueConvo player-data bool to be true.
        var fixerIdol = itemFsmActions.FirstOrDefault(x => x.Details.StartsWith("Fixer Idol")) as PersistentBoolItemMapIcon;
        fixerIdol!.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition("fixerStatueConvo", true));

        foreach (var item in itemFsmActions)
        {
            // The pouch upgrade in Bone_12 counts once pinGalleriesCompleted reaches 1, and it
            // gets its own count key.
            if (item is PersistentBoolItemMapIcon { Filter: var filter } icon && filter == MapFilters.PickupItem_ToolPouchUpgrades && item.Hierarchy.CleanScenePath == "Bone_12")
            {
                icon.CustomCompletionConditions.Add(new PlayerDataIntCustomUserCondition("pinGalleriesCompleted", 1));
                icon.CountKey = "PinGalleriesChallengePouchUpgrade";
            }
        }

        return itemFsmActions;
    }

    /// <summary>
    /// Quest rewards come from two sources: QuestReward actions in QuestActions, and reward-bearing
    /// quests listed on quest boards. Both pass Utils.IsQuestOkayToMakeAnEntryFor, and both append
    /// to the same questItems list.
    /// </summary>
    static void CreateQuestMapIcons(out List<IMapIcon> questMapIcons, out List<PersistentBoolItemMapIcon> questItems)
    {
        questMapIcons = QuestMapIcons.ProcessAll(QuestActions);
        questItems = QuestActions.Where(x => x.ActionName.Contains("QuestReward") && Utils.IsQuestOkayToMakeAnEntryFor(x.QuestObjectId)).Select(x => new PersistentBoolItemMapIcon(x)).ToList();

        var questBoards = LoadFromFile<QuestBoard>("quest_boards.json");
        foreach (var board in questBoards)
        {
            for (int i = 0; i < board.questIds.Count; i++)
            {
                var questId = board.questIds[i];
                // Board ids are looked up in the game's live quest master list, so
                // QuestManager.instance must already exist when the load runs; ids it does not
                // know are skipped.
                if (QuestManager.instance.masterList.dictionary.TryGetValue(questId, out var quest))
                {
                    // rewardItem uses Unity's object-to-bool conversion, so the test fails for a
                    // missing or destroyed reward.
                    if (quest is FullQuestBase fullQuest && fullQuest.rewardItem && Utils.IsQuestOkayToMakeAnEntryFor(fullQuest.name))
                    {
                        // The board's index i is passed along together with the board.
                        questItems.Add(new PersistentBoolItemMapIcon(board, i, fullQuest));
                    }
                }
            }
        }
    }

    static IEnumerable<JournalEntryIcon> CreateJournalEntryIcons()
    {
        var healthManagers = LoadFromFile<HealthManagerData>("health_managers.json");
        var createObjects = LoadFromFile<CreateObjectEntryData>("create_object_entries.json");
        var journalEntries = LoadFromFile<JournalEntryData>("journal_entries.json");
        var maggotRegions = LoadFromFile<MaggotRegionData>("maggot_regions.json");

        var foundHuntsman = false;
        // Keeps only the first Garmond_Zaza entry found in Library_09 and removes every other one.
        // ToList copies the matches first, because the loop removes items from journalEntries.
        foreach (var item in journalEntries.Where(x => x.JournalKey == "Garmond_Zaza").ToList())
        {
            if (item.Hierarchy.CleanScenePath == "Library_09" && !foundHuntsman)
            {
                foundHuntsman = true;
                continue;
            }

            journalEntries.Remove(item);
        }


        // First throws if no "Last Judge" flag setter exists, and that aborts the whole load.
        journalEntries.Add(new JournalEntryData
        {
            JournalKey = "Last Judge",
            Hierarchy = FsmDataSetters.First(x => x.gameObjectName == "Last Judge").Hierarchy
        });

        foreach (var item in createObjects.Where(x => x.gameObjectName == "Gloomfly"))
        {
            journalEntries.Add(new JournalEntryData
            {
                JournalKey = item.gameObjectName,
                Hierarchy = item.Hierarchy
            });
        }

        // Each "Shellwood Goomba Flyer" health manager becomes a "Shellwood Gnat" journal entry at
        // that spot.
        foreach (var item in healthManagers.Where(x => x.GameObjectName == "Shellwood Goomba Flyer"))
        {
            journalEntries.Add(new JournalEntryData
            {
                JournalKey = "Shellwood Gnat",
                Hierarchy = item.Hierarchy
            });
        }
        // Entries whose key is the literal text "PPtr(null)" are dropped.
        var icons = journalEntries.Where(x => x.JournalKey != "PPtr(null)").Select(x => new JournalEntryIcon(x)).ToList();

        foreach (var maggot in maggotRegions)
        {
            // A maggot region is kept unless it is overridden with a false value; a region that
            // isn't overridden is always kept.
            if (maggot.overridden && !maggot.overriddenValue) continue;
            icons.Add(new JournalEntryIcon(maggot));
        }

        return icons;
    }

    /// <summary>
    /// The local helpers return the first match or null; a null spot is passed straight into the
    /// icon constructor.
    /// </summary>
    static List<IMapIcon> FindItemsByFlags()
    {
        QuestActionData? QuestSpot(string goName, string scene)
        {
            return QuestActions.FirstOrDefault(x => x.Id == goName && x.Hierarchy.CleanScenePath == scene);
        }

        var fsmFlags = FsmDataSetters;
        FsmFlag Spot(string goName, string scene)
        {
            return fsmFlags.FirstOrDefault(x => x.gameObjectName == goName && x.Hierarchy.CleanScenePath == scene);
        }

        FsmFlag WeaverShrine(string scene)
        {
            return Spot("Shrine Weaver Ability", scene);
        }

        FsmFlag Crest(string scene)
        {
            return Spot("Crest Get Shrine", scene);
        }

        var tools = ToolItemManager.GetAllTools();
        List<IMapIcon> icons = new List<IMapIcon>();

        // Maps each bool field that a tool's alternate unlock test checks to that tool. If two
        // tools test the same field, the later one overwrites the earlier.
        var lookups = new Dictionary<string, ToolItem>();
        foreach (var toolItem in tools)
        {
            foreach (var groups in toolItem.alternateUnlockedTest.TestGroups)
            {
                if (groups.Tests == null) continue;

                foreach (var test in groups.Tests)
                {
                    if (test.Type != global::PlayerDataTest.TestType.Bool) continue;
                    lookups[test.FieldName] = toolItem!;
                }
            }
        }

        foreach (var entry in lookups)
        {
            // Only the first flag setter that writes that field is used, and fields that no setter
            // writes get no icon.
            var flag = fsmFlags.FirstOrDefault(x => x.DataKey == entry.Key);
            if (flag != null)
            {
                icons.Add(new PersistentBoolItemMapIcon(entry.Value.name, flag, entry.Key, MapFilters.PickupItem_Tool));
            }
        }

        icons.Add(new PersistentBoolItemMapIcon("Silk Spear", WeaverShrine("Mosstown_02"), "hasNeedleThrow", MapFilters.PickupItem_Tool));
        icons.Add(new PersistentBoolItemMapIcon("Thread Sphere", WeaverShrine("Greymoor_22"), "hasThreadSphere", MapFilters.PickupItem_Tool));
        icons.Add(new PersistentBoolItemMapIcon("Silk Charge", WeaverShrine("Crawl_05"), "hasSilkCharge", MapFilters.PickupItem_Tool));
        icons.Add(new PersistentBoolItemMapIcon("Swift Step", WeaverShrine("Bone_East_05"), "hasDash", MapFilters.CoreAbility));
        icons.Add(new PersistentBoolItemMapIcon("Drifter's Cloak", WeaverShrine("Greymoor_22"), "hasBrolly", MapFilters.CoreAbility));
        icons.Add(new PersistentBoolItemMapIcon("Cling Grip", WeaverShrine("Shellwood_10"), "hasWalljump", MapFilters.CoreAbility));
        icons.Add(new PersistentBoolItemMapIcon("Needolin", Spot("Boss Scene", "Belltown_Shrine"), "hasNeedolin", MapFilters.CoreAbility));
        icons.Add(new PersistentBoolItemMapIcon("Clawline", WeaverShrine("Under_18"), "hasHarpoonDash", MapFilters.CoreAbility));
        icons.Add(new PersistentBoolItemMapIcon("Faydown Cloak", Spot("DJ Get Sequence", "Peak_08b"), "hasDoubleJump", MapFilters.CoreAbility));
        icons.Add(new PersistentBoolItemMapIcon("Silk Soar", WeaverShrine("Abyss_08"), "hasSuperJump", MapFilters.CoreAbility));
        icons.Add(new PersistentBoolItemMapIcon("Sylphsong", Spot("Crest Upgrade Shrine", "Weave_10"), "HasBoundCrestUpgrader", MapFilters.CoreAbility));

        // Crest icons pass a null completion key.
        icons.Add(new PersistentBoolItemMapIcon("Toolmaster", Crest("Under_20"), null, MapFilters.Crests));
        icons.Add(new PersistentBoolItemMapIcon("Spell", Crest("Tut_04"), null, MapFilters.Crests));
        icons.Add(new PersistentBoolItemMapIcon("Warrior", Crest("Ant_19"), null, MapFilters.Crests));
        icons.Add(new PersistentBoolItemMapIcon("Reaper", Crest("Greymoor_20c"), null, MapFilters.Crests));
        icons.Add(new PersistentBoolItemMapIcon("Wanderer", Crest("Chapel_Wanderer"), null, MapFilters.Crests));
        icons.Add(new PersistentBoolItemMapIcon("Witch", Spot("Wood Witch", "Room_Witch"), null, MapFilters.Crests));

        icons.Add(new PersistentBoolItemMapIcon("Silk Spool", Spot("Caravan Troupe Leader Judge NPC", "Coral_Judge_Arena"), "MetCaravanTroupeLeaderJudge", MapFilters.SpoolPiece));
        // The second Silk Spool counts as done once the Save Sherma quest is completed, checked
        // through a quest test rather than a player-data key.
        var shermaQuestData = new QuestTestData();
        shermaQuestData.CheckCompleted = true;
        shermaQuestData.CheckCompleted_IsCompleted = true;
        shermaQuestData.QuestId = "Save Sherma";

        var shermaQuestIcon = new PersistentBoolItemMapIcon("Silk Spool", QuestSpot("Sherma Rescue NPC", "Ward_09"), null, MapFilters.SpoolPiece);
        shermaQuestIcon.CustomCompletionConditions.Add(new QuestTestCustomUserCondition(shermaQuestData, true));
        icons.Add(shermaQuestIcon);

        return icons;
    }

    static List<IMapIcon> AddCustomIcons()
    {
        // Each Silk Heart is placed at the tracker marker in its scene that lists it, and is
        // completed by the given defeat bool.
        var trackerMarkers = LoadFromFile<SavedItemTrackerMarkerData>("tracker_markers.json");

        return new List<IMapIcon>
        {
            CreateFromMarker(trackerMarkers, "Ward_02", "Silk Heart", "wardBossDefeated", MapFilters.SilkHeart),
            CreateFromMarker(trackerMarkers, "Bone_05", "Silk Heart", "defeatedBellBeast", MapFilters.SilkHeart),
            CreateFromMarker(trackerMarkers, "Song_Tower_01", "Silk Heart", "defeatedLaceTower", MapFilters.SilkHeart)
        };
    }
    private static List<TransitionPointMapIcon> AddTransitionIcons()
    {
        var transitionPoints = LoadFromFile<TransitionPointData>("transition_points.json");

        SanitizeTransitionPoints(transitionPoints);
        MapTransitionPointsConnections(transitionPoints);

        // Only points that lead to another scene become icons, and each icon is given the full
        // list of outgoing points.
        var outgoingTransitions = transitionPoints.Where(x => x.TargetScene != x.Hierarchy.CleanScenePath).ToList();
        return outgoingTransitions.Select(x => new TransitionPointMapIcon(x, outgoingTransitions)).ToList();
    }
    /// <summary>
    /// For each named shop collection, only the first shop met gets icons; later shops with the
    /// same name are skipped. Shops with an empty collection name are always kept.
    /// </summary>
    private static List<PersistentBoolItemMapIcon> AddShopIcons()
    {
        List<PersistentBoolItemMapIcon> returnData = new();

        var shops = LoadFromFile<ShopOwnerEntry>("shops.json");

        var shopCollections = shops.Select(x => x.ShopCollectionName).Distinct().ToList();
        shopCollections.Remove("");

        // Gathers the player-data bools of items sold outside Grindle Stock. A Grindle item that
        // shares one of these bools is shown but hidden from the count. For example, if another
        // shop sells an item with bool X, Grindle's item with bool X doesn't add to the total.
        List<string> playerDataBools = new();
        foreach (var shop in shops)
        {
            if (shop.ShopCollectionName == "Grindle Stock") continue;
            foreach (var item in shop.Items)
            {
                if (!string.IsNullOrEmpty(item.PlayerDataBoolName))
                {
                    playerDataBools.Add(item.PlayerDataBoolName);
                }
            }
        }


        foreach (var shop in shops)
        {
            var hideFromCount = false;
            // Remove returns true only the first time a name is seen, so any repeat of that name
            // sets hideFromCount and skips the shop.
            if (shop.ShopCollectionName != "" && !shopCollections.Remove(shop.ShopCollectionName)) hideFromCount = true;
            if (!hideFromCount)
            {
                var isGrindleShop = shop.ShopCollectionName == "Grindle Stock";
                foreach (var collection in shop.Items)
                {
                    var icon = new PersistentBoolItemMapIcon(shop, collection);
                    icon.HiddenFromCount = hideFromCount;
                    if (isGrindleShop)
                    {
                        if (!string.IsNullOrEmpty(collection.PlayerDataBoolName) && playerDataBools.Contains(collection.PlayerDataBoolName))
                        {
                            icon.HiddenFromCount = true;
                        }
                    }

                    returnData.Add(icon);
                }
            }
        }

        // The icon whose Details is "Shop Ward Key" also needs the collectedWardKey bool before it
        // counts as complete.
        var wardKeyIcon = returnData.FirstOrDefault(x => x.Details == "Shop Ward Key");
        wardKeyIcon.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition("collectedWardKey", true));

        return returnData;
    }

    /// <summary>
    /// Throws KeyNotFoundException rather than returning null when no marker matches. A missing
    /// marker therefore fails the whole load.
    /// </summary>
    static IMapIcon CreateFromMarker(List<SavedItemTrackerMarkerData> trackerMarkers, string cleanScenePath, string itemId, string completionKey, IMapFilter filter)
    {
        var marker = trackerMarkers.FirstOrDefault(x => x.Items.Contains(itemId) && x.Hierarchy.CleanScenePath == cleanScenePath);
        if (marker == null) throw new KeyNotFoundException($"The item {itemId} was not found in a {cleanScenePath} scene!");
        return new PersistentBoolItemMapIcon(itemId, marker, completionKey, filter);
    }

    static void SanitizeTransitionPoints(List<TransitionPointData> transitionPoints)
    {
        // This point is changed before the "[dynamic]" filter below runs, so it survives that
        // filter whatever target it was loaded with.
        var sherpaNormalTransition = transitionPoints.First(x => x.Hierarchy.CleanScenePath == "Bellway_Centipede_Arena");
        sherpaNormalTransition.TargetScene = "Bellway_01";
        sherpaNormalTransition.EntryPoint = "left1";

        transitionPoints.RemoveAll(x => x.TargetScene == "[dynamic]");

        // Strips label suffixes, so a target such as "Bellway_01 (To Scene)" becomes "Bellway_01".
        // This must happen before the connections are mapped, because TargetPath and SelfPath are
        // compared there.
        transitionPoints.Do(x => x.TargetScene = x.TargetScene.Replace(" (To Scene)", ""));
        transitionPoints.Do(x => x.TargetScene = x.TargetScene.Replace(" (Scene Name)", ""));
        transitionPoints.Do(x => x.TargetScene = x.TargetScene.Replace(" (Memory Scene)", ""));
        transitionPoints.Do(x => x.TargetScene = x.TargetScene.Replace(" (Cinematic End Scene)", ""));
        transitionPoints.Do(x => x.EntryPoint = x.EntryPoint.Replace(" (Target Door)", ""));
        transitionPoints.Do(x => x.EntryPoint = x.EntryPoint.Replace(" (Door Name)", ""));
        transitionPoints.Do(x => x.EntryPoint = x.EntryPoint.Replace(" (To Scene Door)", ""));



        // The dive is pointed at Abyss_Cocoon first. The Superjump Sequence in Abyss_Cocoon is
        // then pointed back at the dive's own scene and object, which forms a round trip. First
        // throws if either point is missing.
        var diveCutsceneTransition = transitionPoints.First(x => x.GameObjectName == "Abyss Dive Cutscene");
        diveCutsceneTransition.TargetScene = "Abyss_Cocoon";
        diveCutsceneTransition.EntryPoint = "door_entry";

        var exitCutsceneTransition = transitionPoints.First(x => x.GameObjectName == "Superjump Sequence" && x.Hierarchy.CleanScenePath == "Abyss_Cocoon");
        exitCutsceneTransition.TargetScene = diveCutsceneTransition.Hierarchy.CleanScenePath;
        exitCutsceneTransition.EntryPoint = diveCutsceneTransition.GameObjectName;
    }

    public static void ApplyFsmFlags(List<IMapIcon> compareAgainst)
    {
        foreach (var flag in FsmDataSetters)
        {
            // IsBool is set on every flag, including those with no DataKey, and is true only for
            // the exact text "true" or "false".
            flag.IsBool = flag.DataValue is "true" or "false";

            if (!string.IsNullOrEmpty(flag.DataKey))
            {
                // A flag is attached to at most one icon: the first whose Id equals the flag's
                // object name within the same bundle. A flag with no match is left unattached.
                compareAgainst.FirstOrDefault(x => x.Id == flag.gameObjectName && x.Hierarchy.BundleName == flag.bundleName)?.Flags.Add(flag);
            }
        }
    }

    /// <summary>
    /// Connects each point to the first point whose SelfPath equals its TargetPath, which is a
    /// quadratic scan over the list. Points with no match are not registered. Belltown is passed to
    /// the navigator as its root scene.
    /// </summary>
    public static void MapTransitionPointsConnections(List<TransitionPointData> transitionPoints)
    {
        var navigator = new TransitionsToRootNavigatorV2("Belltown");

        foreach (var point in transitionPoints)
        {
            var otherTransition = transitionPoints.FirstOrDefault(x => x.SelfPath == point.TargetPath);
            if (otherTransition != null)
            {
                navigator.Register(new TransitionPointConnection(point, otherTransition));
            }
        }

        Navigator = navigator;
    }

    /// <summary>
    /// Uses the directory of the mod's own file. With no location it falls back to "", and
    /// Path.Combine then returns the bare file name, which is resolved against the process's
    /// current directory.
    /// </summary>
    private static string GetDataFolder()
    {
        var location = Mod.Instance.Info.Location;
        if (location != null)
        {
            return new FileInfo(location).DirectoryName;
        }
        return "";
    }

    /// <summary>
    /// Reads the whole file from the data folder and deserialises it as a JSON array of T. A
    /// missing file throws and stops the load.
    /// </summary>
    private static List<T> LoadFromFile<T>(string fileName)
    {
        var file = File.ReadAllText(Path.Combine(GetDataFolder(), fileName));
        return JsonConvert.DeserializeObject<List<T>>(file);
    }












    /// <summary>
    /// Receives the exception from a faulted LoadMapLazyAsync task and writes it to the mod's error
    /// log.
    /// </summary>
    internal static void DebugException(Exception x)
    {
        Mod.Log.LogError(x);
    }
}
