/*
 * Turns raw save-tracked boolean records into map icons, in a fixed order that the data needs.
 * First, scene-path typos are fixed. Next, unwanted records are flagged and removed. The survivors
 * are then sorted into map filters and wrapped as PersistentBoolItemMapIcon objects. After that,
 * scene-specific completion, visibility and position adjustments are applied. Pickup-like records
 * get their filter from the item they hold, which GetItem resolves against the game's item
 * managers and a cached scan of SavedItem assets. Every step mutates the shared PersistentBool
 * records in place, so each later step sees the changes the earlier ones made.
 */
using GlobalEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using static Meltavio.CompletionistMap.Serialized;
using System.Runtime.CompilerServices;
using HarmonyLib;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Meltavio.CompletionistMap.MapIcon
{
    /// <summary>
    /// Static pipeline with no instances; all of its state lives in the public lists below and the
    /// private SavedItem cache, and the lists are read again on every ProcessAll call.
    /// </summary>
    public static class PersistentBoolItemMapIcons
    {
        /// <summary>
        /// Records that ProcessAll drops. An entry matches a record when its scene path equals the
        /// record's CleanScenePath and its object name equals the record's Id, both compared
        /// exactly and case-sensitively. The optional third argument is a note and plays no part in
        /// the match. Matching happens after FixTypos, so entries must use corrected scene names.
        /// </summary>
        public static List<Serialized.UserCoordinates> Inaccessible = new List<Serialized.UserCoordinates>
        {
            new("Library_11b", "Secret Mask New"),
            new("Bellway_03", "Secret Mask New (1)"),
            new("Coral_28", "Coral_gate_large", "Seems useless"),
            new("Coral_28", "Coral_gate_large (1)", "Seems useless"),
            new("Under_(07?)", "Battle Scene", "Seems to be controlled by another FSM"),
            new("Coral_23", "Breakable Wall"),
            new("Tut_01b", "remask right"),
            new("Under_02", "Barrel Plat Lift DROPPER Bottom", "Untriggerable?"),
            new("Under_20", "Silk Grub Large Cocoon", "Couldn't get it"),
            new("Under_20", "Silk Grub Small Cocoon 1", "Couldn't get it"),
            new("Under_20", "Silk Grub Small Cocoon 1 (1)", "Couldn't get it"),
            new("Under_20", "Silk Grub Small Cocoon 2", "Couldn't get it"),
            new("Song_19_entrance", "Song_lever_side", "Too lazy"),
            new("Slab_22", "Collapser Small (1)", "Unreachable"),
            new("Shellwood_02", "Plank Solid 2", "Unreachable"),
            new("Bellshrine_05", "Song_lever_side old", "Too lazy"),
            new("Bone_01", "Rock Roller", "Couldn't trigger it"),
            new("Bone_11b", "Plate"),
            new("Dock_03b", "Breakable Wall"),
            new("Dock_03c", "Breakable Wall_Silhouette"),
            new("Dock_03d", "Breakable Wall_Silhouette"),
            new("Dust_01", "Secret Mask New"),
            new("Organ_01", "Hornet_cage_rect_lift_organ (1)", "Only used for elevator status"),
            new("Room_Forge", "dock_sealed_gate", "Too lazy, hacky"),
            new("Song_10", "Collapser Small", "It gets disabled by Chain Platform Breaker's FSM"),
            new("Slab_16", "Start Inspect", "Is just a doorway?"),
            new("Slab_21", "Slab Lock", "Seems OOB?"),
            new("Bone_East_20", "explode_wall_norck", "Disabled when you get the mask shard"),
            new("Slab_03", "Slab Lock (3)", "Lazy"),
            new("Slab_14", "Slab Lock R", "Lazy"),
            new("Slab_15", "Slab Lock (2)", "Lazy"),
            new("Slab_16", "Slab Lock (2)", "Lazy"),
            new("Slab_03", "Slab Lock (2)", "Lazy"),
            new("Coral_10", "Coral10rightsidegate", "Lazy"),
            new("Bone_04", "Bone Gate", "Overlaps lever"),
            new("Cog_09_Destroyed", "Weakness Cog Drop Scene", "Story mandatory"),
            new("Cog_10_Destroyed", "Wake Scene", "Lazy"),
            new("Arborium_02", "Rhino", "No clue what this is for"),
            new("Clover_05c", "Clover Gate (1)", "Overlaps the pressure plate"),
            new("Slab_16", "Collectable Item Pickup Return", "duplicate of the pickup"),
            new("Slab_16", "Collectable Item Pickup Return", "duplicate of the pickup"),
            new("Slab_16", "Gate Return Inspect", "is battle entrance"),
            new("Slab_16", "Jail Gate Door - Persistent", "is battle entrance"),

            new("Slab_16", "slab_item_chain", "Couldn't trigger it"),
            new("Slab_16", "slab_item_chain (1)", "Couldn't trigger it"),
            new("Memory_Coral_Tower", "Coral Warrior (1)", "Lazy"),
            new("Memory_Coral_Tower", "Coral Warrior", "Lazy"),

            new("Dock_12", "Diving Bell Door", "Lazy"),
            new("Bone_East_03", "Bone Hunter Child Alerter", "Lazy"),
            new("Bone_East_10_Room", "Toll Door Breakable Cog", "Lazy"),
            new("Bone_East_10", "Pilgrim 02 (Unique female)", "Lazy"),
            new("Clover_04b", "Clover Gate", "Lazy"),
            new("Clover_04b", "Clover Gate (1)", "Lazy"),
            new("Bone_12", "Pilgrim StaffWielder", "Lazy"),
            new("Aqueduct_05", "Collectable Item Pickup Reward 1", "Lazy"),
            new("Aqueduct_05", "Collectable Item Pickup Reward 2", "Lazy"),
            new("Coral_41", "Coral Crust Wall Mid (15)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Tall (8)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Mid (37)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Mid (38)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Mid (21)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Tall (6)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Mid (20)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Mid (23)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Mid (27)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Mid (26)", "Visual Only"),
            new("Coral_41", "Coral Crust Wall Mid (24)", "Visual Only"),
            new("Coral_24", "Coral Crust Wall Tall (2)", "Visual Only"),

            new("Bone_East_24", "DropBomb Rock (2)", "Disabled"),
            new("Ant_21", "ant_item_string", "Disabled"),
            new("Library_02", "Collectable Item Pickup", "Disabled"),
            new("Mosstown_02", "Bone Lever 2", "Disabled"),
            new("Shellwood_03", "Hornet_pressure_plate", "Disabled"),
            new("Bone_East_24", "ant_lever_persistent", "Disabled"),
            new("Clover_04b", "Hornet_pressure_plate_small_persistent", "Disabled"),
            new("Room_CrowCourt", "Bone Lever", "Disabled"),
            new("Greymoor_02", "greymoor_lever_simple", "Disabled"),
            new("Cog_Bench", "cog_lever (2)", "Disabled"),

            new("Slab_Cell_Quiet", "One Way Wall", "lazy"),
            new("Under_05", "Fall_platform_barrel wide", "Couldn't trigger it"),
            new("Bone_04", "Fall_platform_barrels", "disabled"),
            new("Bone_16", "Collapser Small (1)", "disabled"),
            new("Ant_19", "Collapser Small (6)", "disabled"),
            new("Greymoor_02", "Collapser Small", "disabled"),
            new("Dust_03", "Battle Scene", "Couldn't trigger it"),
            new("Ant_21", "Ant Chest", "disabled"),
            new("Bone_East_18", "Ant Chest", "disabled"),

            // Secret masks I don't even want to see
            new("Ant_04", "Secret Mask New", "useless"),
            new("Ant_04_left", "Secret Mask New", "useless"),
            new("Ant_04_mid", "Secret Mask New", "useless"),
            new("Coral_24", "Coral Crust Mask (1) - not used", "useless"),
            new("Bone_10", "Secret Mask New", "useless"),
            new("Bone_10", "Collectable Item Pickup Locket", "lazy - this one appears in act 3 if you didn't do a quest..."),
            new("Clover_16", "Breakable Wall (1)", "useless"),
            new("Bone_12", "Lady Bug Large", "repeatable content"),
            new("Library_13b", "Collectable Item Pickup - Quill Red", "lazy"),
            new("Library_13b", "Collectable Item Pickup - Quill Purple", "lazy"),
            new("Ward_02", "Pipe_Vent_Hatch", "cinematic"),
            new("Cog_10_Destroyed", "Pipe_Vent_Hatch Broken", "cinematic"),
            new("Bone_East_01", "Collectable Item Pickup", "demo item"),
            new("Ant_21", "Battle Scene Extra", "useless"),
            new("Library_02", "Battle Scene Acolyte", "useless"),
            new("Bone_01", "Secret Mask", "useless"),
            new("Bone_East_07", "Secret Mask New (1)", "useless"),
            new("Slab_03", "Secret Mask New", "useless"),
            new("Pilgrims Rest", "Toll Door", "useless, badly configured scene name"),
            new("Bone_07", "tool_metal_deposit", "lazy"),

            // lazy
            new("Abyss_05", "Abyss Dive Cutscene", "lazy"),
            new("Slab_14", "Thief NPC Slab Hopaway", "lazy"),
            new("Under_07c", "Battle Scene", "lazy"),
            new("Dust_Shack", "Collectable Item Extractor Pins", "lazy"),
            new("Room_Witch", "vine_4", "lazy"),
            new("Room_Witch", "vine_3", "lazy"),
            new("Room_Witch", "vine_2", "lazy"),
            new("Room_Witch", "vine_1", "lazy"),
            new("Room_Witch", "body lower", "lazy"),
            new("Room_Witch", "body top", "lazy"),
            new("Room_Witch", "head", "lazy"),

            new("Bone_East_10_Room", "Rosary Thief", "lazy"),

            new("Song_25", "Weakness Scene Act3 Final", "lazy"),
            new("Song_25", "Hatch", "lazy"),
            new("Song_04", "Wake Scene", "lazy"),
            new("Bone_East_02b", "Rhino", "lazy"),
        };
        /// <summary>
        /// Keyed by scene path, not by object Id: FixTypos looks up each record's CleanScenePath
        /// here and replaces it with the value, so "Aueduct_04" becomes "Aqueduct_04".
        /// </summary>
        public static Dictionary<string, string> IdTypoCorrections = new()
        {
            { "Aueduct_04", "Aqueduct_04" },
        };
        /// <summary>
        /// Matched against a record's whole Details string with exact, case-sensitive equality, not
        /// as a substring. So "_" removes only records whose Details is exactly an underscore, not
        /// every record containing one.
        /// </summary>
        public static List<string> UndesiredEntriesByDetails = new List<string>
        {
            "Deep Memory Pre Enter Effect",
            "_",
            "Hiding Audio",
            "Dialogue",
            "sherma_anim",
            "Wake Roaches",
            "Tink Effects",
            "Taunt Detect",
            "Remove",
            "Animation",
            "Wake Up",
            "Conversation Control",
            "Behaviour",
            "Set Z",
            "States",
            "Teleport Arrive",
            "Chime Sfx",
            "Remind",
            "unmasker",
            "Shake",
            "Re-Encounter",
            "Fall Tele"
        };

        /// <summary>
        /// Shared by every Contains, StartsWith and EndsWith check in this class, so those checks
        /// ignore case: "Secret" also matches "secret mask".
        /// </summary>
        private const StringComparison _comp = StringComparison.InvariantCultureIgnoreCase;
        /// <summary>
        /// Lazily filled cache of every loaded SavedItem asset; it stays null until the first
        /// GetItem call with a non-empty id.
        /// </summary>
        private static SavedItem[] _savedItems = null;

        /// <summary>
        /// Mutates the caller's list: useless records and disabled breakable walls are removed from
        /// coords itself, and surviving records get their Id, scene path, filter and control fields
        /// rewritten. The returned list holds one icon per remaining record, in the same order.
        /// </summary>
        public static List<IMapIcon> ProcessAll(List<PersistentBool> coords)
        {
            // Runs first so that every later scene-path comparison, including the
            // Bone_East_10_Church checks and the Inaccessible lookup, sees corrected names.
            FixTypos(coords);
            AssignUseless(coords);
            // Only the Useless flag removes a record here; UselessSelf and HiddenFromCount records
            // stay in the list and are passed on to the icons.
            coords.RemoveAll(x => x.Useless);
            // Styling comes after removal, so GetItem lookups run only for records that will
            // become icons.
            AssignStyles(coords);
            // Must follow AssignStyles, because Filter is only set there. Reading Transforms[0]
            // assumes each breakable wall record has at least one transform entry.
            coords.RemoveAll(x => x.Filter == MapFilters.BreakableWall && !x.Hierarchy.Transforms[0].Controls.Enabled);
            // Every element is created as PersistentBoolItemMapIcon, which is why the casts below
            // and in DeduplicateBattleScenes cannot fail.
            var icons = new List<IMapIcon>(coords.Select(x => new PersistentBoolItemMapIcon(x)));
            foreach (var icon in icons)
            {
                // The cast gives access to CustomCompletionConditions, which the checks below
                // extend for specific scenes.
                var boolIcon = (PersistentBoolItemMapIcon)icon;
                // The Bone_East_16 and Bone_East_17b walls both complete on the same player-data
                // flag, so opening one counts for both.
                if (icon.Id == "Breakable Wall" && icon.Hierarchy.CleanScenePath == "Bone_East_16")
                    boolIcon.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition("antMerchantShortcut"));
                if (icon.Id == "Breakable Wall" && icon.Hierarchy.CleanScenePath == "Bone_East_17b")
                    boolIcon.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition("antMerchantShortcut"));
                // Matches every pickup in Slab_16b, not a single object, since only the filter and
                // scene are checked.
                if (icon.Filter == MapFilters.PickupItem && icon.Hierarchy.CleanScenePath == "Slab_16b")
                    boolIcon.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition("HasSlabKeyC"));
                if (icon.Filter == MapFilters.Lock && icon.Hierarchy.CleanScenePath == "Dust_02")
                    boolIcon.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition("UnlockedDustCage"));
            }
            // Runs after the per-scene conditions above, so battle icons keep any conditions
            // already added and the sibling conditions are appended after them.
            DeduplicateBattleScenes(icons);
            // Harmony's Do extension runs the lambda on each void-mass icon in turn.
            icons.Where(x => x.Filter == MapFilters.VoidMasses)
                .OfType<PersistentBoolItemMapIcon>()
                .Do(x =>
                {
                    // Completion for these icons then depends only on conditions, not on the
                    // object's own transform state.
                    x.ChecksTransformForCompletion = false;
                    // These icons become visible only through the blackThreadWorld player-data
                    // condition, built here with the extra true argument.
                    x.CustomVisibilityConditions.Add(new PlayerDataBoolCustomUserCondition("blackThreadWorld", true));
                });
            // Only the first matching icon is moved; if none survived filtering, the
            // null-conditional call does nothing.
            var icon1 = icons.FirstOrDefault(x => x.Id == "Battle Scene" && x.Hierarchy.CleanScenePath == "Under_07");
            icon1?.Move(35, 13);
            var icon2 = icons.FirstOrDefault(x => x.Id == "Battle Scene Init" && x.Hierarchy.CleanScenePath == "Ant_21");
            icon2?.Move(20, 60);
            // The as-cast yields null when no icon matches, so both the move and the added
            // condition below are skipped together.
            var icon3 = icons.FirstOrDefault(x => x.Id == "One Way Wall (1)" && x.Hierarchy.CleanScenePath == "Slab_03") as PersistentBoolItemMapIcon;
            icon3?.Move(0, -10);
            icon3?.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition("slab_03_rubbishCleared"));
            // Only a completion condition is added here; the icon's position is left unchanged.
            var icon4 = icons.FirstOrDefault(x => x.Id == "Breakable Wall_Silhouette" && x.Hierarchy.CleanScenePath == "Dock_03") as PersistentBoolItemMapIcon;
            icon4?.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition("openedDocksBackEntrance"));


            return icons;
        }

        /// <summary>
        /// Links battle icons that share a scene so that each counts under one shared key and
        /// completes through the state of its siblings.
        /// </summary>
        private static void DeduplicateBattleScenes(List<IMapIcon> icons)
        {
            // Groups only icons with the Battle filter, keyed by CleanScenePath, so battles in
            // different scenes are never linked.
            foreach (var group in icons.Where(x => x.Filter == MapFilters.Battle).GroupBy(x => x.Hierarchy.CleanScenePath))
            {
                var matchingIcons = group.ToList();
                // A single battle in a scene keeps its own count key and normal transform-based
                // completion.
                if (matchingIcons.Count == 1) continue;
                // Each group shares one key. For example, three battles in "Ant_21" all get
                // "battleScene_Ant_21".
                var newCountKey = $"battleScene_{group.Key}";

                for (int i = 0; i < matchingIcons.Count; i++)
                {
                    // Safe cast, because every icon ProcessAll builds is a
                    // PersistentBoolItemMapIcon.
                    var thisIcon = (PersistentBoolItemMapIcon)matchingIcons[i];
                    thisIcon.CountKey = newCountKey;
                    // Completion now comes only from the sibling conditions added below. In a
                    // group of n icons, each icon receives n−1 of them.
                    thisIcon.ChecksTransformForCompletion = false;
                    for (int ii = 0; ii < matchingIcons.Count; ii++)
                    {
                        if (i == ii) continue;
                        var otherIcon = matchingIcons[ii];
                        // A sibling whose first transform carries a custom bool flag is tracked
                        // through that player-data bool instead of its scene entry.
                        var flag = otherIcon.Hierarchy.Transforms[0].Controls.CustomBoolFlag;
                        if (!string.IsNullOrEmpty(flag))
                        {
                            thisIcon.CustomCompletionConditions.Add(new PlayerDataBoolCustomUserCondition(flag));
                            continue;
                        }

                        // Without a flag, the sibling is tracked by its scene path and object Id
                        // in scene data.
                        thisIcon.CustomCompletionConditions.Add(new SceneDataCustomCondition(otherIcon.Hierarchy.CleanScenePath, otherIcon.Id));
                    }
                }
            }
        }

        /// <summary>
        /// Sets flags on records without removing any. Useless records are removed by ProcessAll;
        /// UselessSelf and HiddenFromCount are only set here. The same pass also attaches
        /// DisableIfTrue player-data names to specific walls, levers and chests.
        /// </summary>
        private static void AssignUseless(List<PersistentBool> coords)
        {
            // Culls controller-type records for moving or ambient objects. It returns true only
            // when Details ends with "Control" and the Id contains one of the listed fragments.
            // For example, Details "Plat Control" with Id "Barrel Plat" returns true.
            static bool CullControl(PersistentBool t)
            {
                // Any record whose Details does not end in "Control" is never culled by this
                // helper.
                if (!t.Details.EndsWith("Control", _comp)) return false;
                if (t.Id.Contains("Plat", _comp)) return true;
                if (t.Id.Contains("Flyaway", _comp)) return true;
                if (t.Id.Contains("Understore Thrower", _comp)) return true;
                if (t.Id.Contains("Bone Thumper", _comp)) return true;
                if (t.Id.Contains("Rock Roller", _comp)) return true;
                if (t.Id.Contains("Weaver Sign", _comp)) return true;
                if (t.Id.Contains("Silkfly", _comp)) return true;
                return false;
            }

            foreach (var item in coords)
            {
                // Because && binds tighter than ||, each paired condition below, such as the
                // Nectar Pickup or Ward Boss Key terms, acts as a single alternative. The && also
                // means Transforms[1] is read only when Details is "Ward Boss Key". The closing
                // false does not change the result.
                if (UndesiredEntriesByDetails.Contains(item.Details) ||
                    CullControl(item) ||
                    item.Id.Contains("Caravan", _comp) ||
                    item.Id.Contains("Remasker", _comp) ||
                    item.Id.Contains("Reminder", _comp) ||
                    item.Id.Contains("Needolin Memory", _comp) ||
                    item.Id.Contains("Garmond", _comp) ||
                    item.Id.Contains("Silk Grub", _comp) ||
                    item.Id.Contains("Spine Floater", _comp) ||
                    item.Id.Contains("Gate_Small", _comp) ||
                    item.Id.Contains("Crystal Break Chunk", _comp) ||
                    item.Id.Contains("black_thread_impacter", _comp) ||
                    item.Id.Contains("Breakable Window", _comp) ||
                    item.Id.Contains("Cog_Choir_Cylinder", _comp) ||
                    item.Id.Contains("song_bridge_pole", _comp) ||
                    item.Id.Contains("SC_", _comp) ||
                    item.Id.Contains("Chef_Meat_React", _comp) ||
                    item.Id.Contains("cradle_plat", _comp) ||
                    item.Id.Contains("cradle_spike_plat", _comp) ||
                    item.Id.Contains("Memory Orb Challenge", _comp) ||
                    item.Id.Contains("Swamp Muckman", _comp) ||
                    item.Id.Contains("Tension Tone", _comp) ||
                    item.Id.Contains("Slab_vent_mask", _comp) ||
                    item.Id.Contains("Memory Orb Group", _comp) ||
                    item.Id.Contains("Memory Group", _comp) ||
                    item.Id.Contains("bell_toll_machine", _comp) ||
                    item.Id.Contains("Breakable Hang Sack", _comp) ||
                    item.Id.Contains("bell_necklace", _comp) ||
                    item.Id.Contains("Organ Webbed Bench", _comp) ||
                    item.Id.Contains("Grasshopper Child", _comp) ||
                    item.Id.Contains("Pustule_set_small", _comp) ||
                    item.Id.Contains("pustule_set_large", _comp) ||
                    item.Id.Contains("Rosary Pilgrim", _comp) ||
                    item.Details.Contains("Breakable Restaurant Sack", _comp) || // not saved
                    (item.Id.Contains("smash_floor", _comp) && item.Hierarchy.CleanScenePath == "Hang_04") ||
                    (item.Id.Contains("Start Range", _comp) && item.Hierarchy.CleanScenePath == "Hang_04") ||
                    item.Details == "Break for Courier" ||
                    item.Details == "Destroy" ||
                    item.Details == "Splash Audio" ||
                    item.Id == "charm_break_wall" ||
                    item.Id == "lamp_hang_top" ||
                    item.Id == "Nectar Pickup" && !item.Hierarchy.Transforms[0].Controls.Enabled ||
                    item.Details == "Ward Boss Key" && item.Hierarchy.Transforms[1].Controls.Name == "Return Corpse" ||
                    item.Id == "Stalactite Group Bottom" && item.Hierarchy.BundleName == "coral_35.bundle" ||
                    false
                    )
                    item.Useless = true;

                // Each of these pairs matches on exact scene and Id. The string stored in
                // DisableIfTrue is a player-data flag name that is kept on the record's first
                // transform controls.
                if (item.Hierarchy.CleanScenePath == "Bone_East_04b" && item.Id == "explode_wall")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "Bone_East_04b_ExplodeWall";
                if (item.Hierarchy.CleanScenePath == "Bone_East_09b" && item.Id == "explode_wall")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "openedCauldronShortcut";
                if (item.Hierarchy.CleanScenePath == "Bone_East_18c" && item.Id == "explode_wall")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "explodeWallBoneEast18c";
                if (item.Hierarchy.CleanScenePath == "Bone_East_LavaChallenge" && item.Id == "explode_wall")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "lavaChallengeEntranceCavedIn";
                if (item.Hierarchy.CleanScenePath == "Bone_East_07" && item.Id == "explode_wall (6)")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "openedTallGeyser";
                if (item.Hierarchy.CleanScenePath == "Bone_East_07" && item.Id == "explode_wall (7) - boneEast07_openedMidRoof")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "boneEast07_openedMidRoof";
                if (item.Hierarchy.CleanScenePath == "Mosstown_03" && item.Id == "explode_wall")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "explodeWallMosstown3";
                if (item.Hierarchy.CleanScenePath == "Ant_17" && item.Id == "ant_lever_persistent")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "antBenchTrapDefused";
                if (item.Hierarchy.CleanScenePath == "Bone_East_10_Church" && item.Id == "Song_lever_side")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "rhinoChurchUnlocked";
                // The same lever first gets a DisableIfTrue flag above. It is then dropped only
                // when its real scene file name ends in "10.unity", which keeps the copy from the
                // other scene file.
                if (item.Hierarchy.CleanScenePath == "Bone_East_10_Church" && item.Id == "Song_lever_side" && item.Hierarchy.ActualScenePath.EndsWith("10.unity"))
                    item.Useless = true;
                // Transforms[2] is read only after the scene and Id match, so records with shorter
                // hierarchies elsewhere are not indexed.
                if (item.Hierarchy.CleanScenePath == "Bone_18" && item.Id == "Collectable Item Pickup" && item.Hierarchy.Transforms[2].Controls.Name == "Black Thread World")
                    item.Useless = true;
                // there are two FSM on this object, with the detail "Silk Snare" and " Silk Snare"
                if (item.Hierarchy.CleanScenePath == "Weave_14" && item.Details == "Silk Snare") item.HiddenFromCount = true;
                // Room_CrowCourt's greymoor_lever_simple also appears in Inaccessible, so the
                // second loop still marks it Useless after this flag is set.
                if (item.Hierarchy.CleanScenePath == "Room_CrowCourt" && item.Id == "greymoor_lever_simple")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "hitCrowCourtSwitch";
                if (item.Hierarchy.CleanScenePath == "Dust_05" && item.Id == "greymoor_lever_simple")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "openedDust05Gate";
                if (item.Hierarchy.CleanScenePath == "Song_27" && item.Id == "Song_lever_side")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "song_27_opened";
                // Only the Song_24 chest gets this flag; other chests keep their controls
                // unchanged.
                if (item.Hierarchy.CleanScenePath == "Song_24" && item.Id == "Chest")
                    item.Hierarchy.Transforms[0].Controls.DisableIfTrue = "defeatedCogworkDancers";
                // Every Ward Key record in Song_Enclave is dropped, whatever its Id.
                if (item.Hierarchy.CleanScenePath == "Song_Enclave" && item.Details == "Ward Key")
                    item.Useless = true;
                // This prefix check is case-sensitive, unlike the _comp checks. Only disabled
                // small geo records are dropped.
                if (item.Id.StartsWith("Geo Small Persistent") && !item.Hierarchy.Transforms[0].Controls.Enabled)
                    item.Useless = true;
                // when scenes are re-exported, these entries swap scenes
                if (item.Hierarchy.CleanScenePath == "Song_04" && item.Hierarchy.ActualScenePath.EndsWith("Song_03.unity"))
                    item.Useless = true;
                // A record is dropped when its clean scene name and its real scene file disagree
                // for these two scene pairs.
                if (item.Hierarchy.CleanScenePath == "Under_07c" && item.Hierarchy.ActualScenePath.EndsWith("Under_07b.unity"))
                    item.Useless = true;
                // UselessSelf records are kept in the list, unlike Useless ones.
                if (item.Id == "tool_metal_deposit")
                    item.UselessSelf = true;
                if (item.Id == "Junk Hatch")
                    item.UselessSelf = true;
                if (item.Id == "slab_item_chain")
                    item.UselessSelf = true;
                if (item.Details == "Spawn Item On Land")
                    item.UselessSelf = true;
                // Only the Heart Piece whose FSM detail is "Deparent" is hidden from the count;
                // other Heart Piece records are unaffected.
                if (item.Id == "Heart Piece" && item.Details == "Deparent")
                    item.HiddenFromCount = true;
                if (item.Id == "library_glass_heart_piece")
                    item.HiddenFromCount = true;
                if (item.Details == "Dock Demo Key")
                    item.Useless = true;

                // These FSM-detail checks mark specific objects; the broader FSM rule at the end
                // of the loop covers the rest.
                if (item.Details == "FSM" && item.Id.Contains("craw_court_summons_pin", _comp))
                    item.Useless = true;
                if (item.Details == "FSM" && item.Id.Contains("thread_memory_orb_source", _comp))
                    item.Useless = true;
                if (item.Details == "Phase Control" && item.Id.Contains("Blue Assistant", _comp))
                    item.Useless = true;
                if (item.Id.Contains("Breakable Restaurant Sack", _comp))
                    item.Useless = true;
                if (item.Id.Contains("Bone Hunter Throw", _comp))
                    item.Useless = true;
                if (item.Id.Contains("Bone Carriage", _comp))
                    item.Useless = true;
                // Catch-all rule: any record whose Details is exactly "FSM" is dropped unless its
                // Id is one of the listed exceptions. Any Id containing Black_Thread_Core also
                // survives, which keeps void-mass records for the VoidMasses filter.
                if (item.Details == "FSM" && item.Id != "Heart Piece" && item.Id != "Moss Vine Cluster" &&
                    item.Id != "Architect Shrine Door" && item.Id != "Black_Thread_Core" &&
                    !item.Id.Contains("Black_Thread_Core", _comp) && !item.Useless)
                    item.Useless = true;
            }

            // A second pass, so Inaccessible overrides every earlier decision, including the
            // HiddenFromCount and UselessSelf flags. The lookup scans the whole list for each
            // record.
            foreach (var item in coords)
            {
                if (Inaccessible.Any(x =>
                    x.CleanScenePath == item.Hierarchy.CleanScenePath &&
                    x.GameObjectName == item.Id)) item.Useless = true;
            }
        }

        /// <summary>
        /// Assigns each record a map filter from substring rules on Id or Details. Each loop
        /// overwrites Filter, so when several rules match, the later loop wins. For example, an Id
        /// such as "Secret Breakable Wall" becomes Secret at the Secret loop and then BreakableWall
        /// at the Breakable Wall loop. A record that matches no rule keeps whatever Filter it
        /// already had.
        /// </summary>
        private static void AssignStyles(List<PersistentBool> localCoords)
        {
            // StartsWith rather than Contains, so only Ids beginning with "Geo" get this filter;
            // "Small Geo" would not.
            foreach (var item in localCoords.Where(x => x.Id.StartsWith("Geo", _comp)))
            {
                item.Filter = MapFilters.Geo;
            }
            foreach (var item in localCoords.Where(x => x.Id.StartsWith("Craw_home", _comp)))
            {
                item.Filter = MapFilters.Geo;
            }
            foreach (var item in localCoords.Where(x => x.Id.StartsWith("churchkeeper_rosary", _comp)))
            {
                item.Filter = MapFilters.Geo;
            }
            foreach (var item in localCoords.Where(x => x.Id.Contains("moss_berry_fruit", _comp)))
            {
                item.Filter = MapFilters.MossBerry;
            }

            // Collects pickup-type records whose filter depends on the held item. A record
            // matching two fragments appears twice, which only repeats the same lookup.
            var itements = new List<PersistentBool>();
            itements.AddRange(localCoords.Where(x => x.Id.Contains("Collectable Item", _comp)));
            itements.AddRange(localCoords.Where(x => x.Id.Contains("Rosary Cannon Pickup", _comp)));
            itements.AddRange(localCoords.Where(x => x.Id.Contains("Entry Pickup", _comp)));
            itements.AddRange(localCoords.Where(x => x.Id.Contains("Corpse Pickup", _comp)));
            itements.AddRange(localCoords.Where(x => x.Id.Contains("Return Pickup", _comp)));
            itements.AddRange(localCoords.Where(x => x.Id.Contains("Ladybug Craft Pickup", _comp)));
            itements.AddRange(localCoords.Where(x => x.Id.Contains("Lantern Item", _comp)));
            foreach (
                var item
                in itements
                )
            {
                // Details holds the item name for pickups, and GetItem turns it into an item type.
                // A null or empty Details gives ItemType.None, which maps to PickupItem.
                var result = GetItem(item.Details);
                var filter = GetFilterFromItemType(result);
                item.Filter = filter;
            }
            // These rules run after the item-based ones, so a pickup whose Id also contains
            // "Secret" or "Heart Piece" ends with that filter instead.
            foreach (var item in localCoords.Where(x => x.Id.Contains("Secret", _comp))) item.Filter = MapFilters.Secret;
            foreach (var item in localCoords.Where(x => x.Id.Contains("moss_bone_plaque", _comp))) item.Filter = MapFilters.Secret;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Sound Control", _comp))) item.Filter = MapFilters.Secret;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Coral Crust Mask", _comp))) item.Filter = MapFilters.Secret;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Heart Piece", _comp))) item.Filter = MapFilters.HeartPiece;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Black_Thread_Core", _comp))) item.Filter = MapFilters.VoidMasses;
            foreach (var item in localCoords.Where(x => x.Id.Contains("library_glass_heart_piece", _comp))) item.Filter = MapFilters.HeartPiece;
            // Matches any Id containing "Wall" only when Details also contains "Control"; the
            // plain Breakable Wall rule further down needs no Details check.
            foreach (var item in localCoords.Where(x => x.Id.Contains("Wall", _comp) && x.Details.Contains("Control", _comp)))
                item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Breakable Blocker", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Breakable Wall", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("loom_room_jar", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("multi_breakable", _comp)))
                item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Plate Gate", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("BreakableWall", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("breakable floor", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("lock_machine", _comp))) item.Filter = MapFilters.Lock;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Thick Silk Vines", _comp))) item.Filter = MapFilters.Lock;
            foreach (var item in localCoords.Where(x => x.Id.Contains("GG_Breakable_Junk", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Architect Shrine Door", _comp))) item.Filter = MapFilters.Lock;
            foreach (var item in localCoords.Where(x => x.Id.Contains("drop_planks", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("One Way", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("jail_door", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Twig Wall", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Cluster_Vine", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("crest_shrine_break_tube", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Vine Platform", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Collapse_Wall", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("diving_bell_door_breakable", _comp))) item.Filter = MapFilters.BreakableWall;
            // Id fragment "Active" counts as a breakable wall only in the Cog_10 scene.
            foreach (var item in localCoords.Where(x => x.Id.Contains("Active", _comp) && x.Hierarchy.CleanScenePath == "Cog_10")) item.Filter = MapFilters.BreakableWall;
            // Battle filters set here are what DeduplicateBattleScenes groups on later in
            // ProcessAll.
            foreach (var item in localCoords.Where(x => x.Id.Contains("Battle Scene", _comp))) item.Filter = MapFilters.Battle;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Battle Cloaked Scene", _comp))) item.Filter = MapFilters.Battle;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Boss Scene", _comp))) item.Filter = MapFilters.Battle;
            foreach (var item in localCoords.Where(x => x.Details.Contains("breakable_wall_v2", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Vine Cluster", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("wall_cluster", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("organ_lift_broken_drop", _comp))) item.Filter = MapFilters.BreakableWall;
            // Coming after the breakable-wall rules, these override them, so an Id containing both
            // "Wall" and "Explode_Wall" ends as ExplodeWall.
            foreach (var item in localCoords.Where(x => x.Id.Contains("Explode_Wall", _comp))) item.Filter = MapFilters.ExplodeWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Coral Crust Wall", _comp))) item.Filter = MapFilters.ExplodeWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("ExplodeRock", _comp))) item.Filter = MapFilters.ExplodeWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Wind Rock", _comp))) item.Filter = MapFilters.ExplodeWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("stake_trap_spikeball_loose", _comp))) item.Filter = MapFilters.ExplodeWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("DropBomb", _comp))) item.Filter = MapFilters.ExplodeWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Collapser", _comp))) item.Filter = MapFilters.Collapser;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Collapser", _comp))) item.Filter = MapFilters.Collapser;
            foreach (var item in localCoords.Where(x => x.Id.Contains("ward_junk_pile_break", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("thin_fall", _comp))) item.Filter = MapFilters.Collapser;
            foreach (var item in localCoords.Where(x => x.Id.Contains("sway drop", _comp))) item.Filter = MapFilters.Collapser;
            // This rule reads Details, not Id, so the fragment must be in the FSM detail string.
            foreach (var item in localCoords.Where(x => x.Details.Contains("break_floor", _comp))) item.Filter = MapFilters.Collapser;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Slab Lock", _comp))) item.Filter = MapFilters.Lock;
            foreach (var item in localCoords.Where(x => x.Id.Contains("aspid_sealed_gate", _comp))) item.Filter = MapFilters.Lock;
            foreach (var item in localCoords.Where(x => x.Id.Contains("weaver_gate_ring", _comp))) item.Filter = MapFilters.Lock;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Slab Lock", _comp))) item.Filter = MapFilters.Lock;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Thief NPC Slab Hopaway", _comp))) item.Filter = MapFilters.Lock;
            foreach (var item in localCoords.Where(x => x.Id.Contains("bank_door", _comp))) item.Filter = MapFilters.Lock;
            foreach (var item in localCoords.Where(x => x.Details.Contains("Cell Door", _comp))) item.Filter = MapFilters.Lock;
            // Placed late, so an Id containing "shortcut" overrides earlier lock or wall rules,
            // though the Lever rule below still overrides it.
            foreach (var item in localCoords.Where(x => x.Id.Contains("shortcut", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Song Knight Tube", _comp)))
                item.Filter = MapFilters.Misc;
            foreach (var item in localCoords.Where(x => x.Id.Contains("junk_pile_break", _comp))) item.Filter = MapFilters.BreakableWall;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Silk Spool", _comp))) item.Filter = MapFilters.SpoolPiece;
            // Case-insensitive, so "ant_lever_persistent" and "Bone Lever 2" both become levers,
            // overriding any earlier filter.
            foreach (var item in localCoords.Where(x => x.Id.Contains("Lever", _comp))) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Bone East 11 Cross Over Group", _comp))) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("pressure_plate", _comp))) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Pressure Plate", _comp))) item.Filter = MapFilters.Lever;
            // Exact, case-sensitive comparison, so only an Id of precisely "Plate" matches.
            foreach (var item in localCoords.Where(x => x.Id == "Plate")) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Trap Bridge", _comp))) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("cage_rect_lift", _comp))) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("lamp_pivot", _comp))) item.Filter = MapFilters.Misc;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Confessional NPC", _comp))) item.Filter = MapFilters.Misc;
            foreach (var item in localCoords.Where(x => x.Details.Contains("Lift Control", _comp))) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Dust_02Gate", _comp))) item.Filter = MapFilters.Lever;
            // Chest detection reads Details, so a chest Id alone does not set this filter.
            foreach (var item in localCoords.Where(x => x.Details.Contains("Chest Control", _comp))) item.Filter = MapFilters.Chest;
            // Nectar Pickups that were disabled are already removed in AssignUseless, so only
            // enabled ones reach this filter.
            foreach (var item in localCoords.Where(x => x.Id.Contains("Nectar Pickup", _comp))) item.Filter = MapFilters.PollipHeart;

            foreach (var item in localCoords.Where(x => x.Id.Contains("slide_gate_ring", _comp))) item.Filter = MapFilters.RingLineSwitch;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Ring Pull Switch", _comp))) item.Filter = MapFilters.RingLineSwitch;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Shell Shard", _comp))) item.Filter = MapFilters.ShellShard;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Propeller", _comp))) item.Filter = MapFilters.Propeller;
            foreach (var item in localCoords.Where(x => x.Id.Contains("drop pillar", _comp))) item.Filter = MapFilters.PillarDrop;
            foreach (var item in localCoords.Where(x => x.Id.Contains("stalactite group", _comp))) item.Filter = MapFilters.PillarDrop;
            foreach (var item in localCoords.Where(x => x.Id.Contains("fall platform support pole", _comp))) item.Filter = MapFilters.PillarDrop;
            foreach (var item in localCoords.Where(x => x.Id.Contains("lift dropper", _comp))) item.Filter = MapFilters.PillarDrop;
            foreach (var item in localCoords.Where(x => x.Id.Contains("bot blocker", _comp))) item.Filter = MapFilters.OneWayUp;
            foreach (var item in localCoords.Where(x => x.Details.Contains("Conversation", _comp))) item.Filter = MapFilters.Misc;
            foreach (var item in localCoords.Where(x => x.Id.Contains("attic_ladder", _comp))) item.Filter = MapFilters.OneWayUp;
            foreach (var item in localCoords.Where(x => x.Details.Contains("Detect Landing", _comp))) item.Filter = MapFilters.Collapser;
            foreach (var item in localCoords.Where(x => x.Details.Contains("Rope Plat", _comp))) item.Filter = MapFilters.Collapser;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Shrine Pressure Plate", _comp))) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("under_lift_large", _comp))) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Cradle_pipe_trapdoor", _comp))) item.Filter = MapFilters.Lever;
            foreach (var item in localCoords.Where(x => x.Id.Contains("Dial Door Bridge", _comp))) item.Filter = MapFilters.Lever;
            // This is the last rule, so this Id ends as Secret whatever matched before.
            foreach (var item in localCoords.Where(x => x.Id.Contains("weaver_lift_power_chamber", _comp))) item.Filter = MapFilters.Secret;
        }

        /// <summary>
        /// Fixes record fields in place before any matching. Records whose Id is the scene name
        /// "Bone_East_10_Church" have their Id and scene path swapped. Any scene path listed in
        /// IdTypoCorrections is then replaced by its corrected value.
        /// </summary>
        private static void FixTypos(List<PersistentBool> localCoords)
        {
            foreach (var item in localCoords)
            {
                var x = "Bone_East_10_Church";
                // When the Id holds the scene name, the object name sits in CleanScenePath; the
                // two values are exchanged so that Id holds the object and the path holds
                // "Bone_East_10_Church".
                if (item.Id == x)
                {
                    item.Id = item.Hierarchy.CleanScenePath;
                    item.Hierarchy.CleanScenePath = x;
                }

                // Runs after the swap, so a path moved out of Id is also checked against the
                // corrections.
                if (IdTypoCorrections.TryGetValue(item.Hierarchy.CleanScenePath, out var y))
                {
                    item.Hierarchy.CleanScenePath = y;
                }
            }
        }

        /// <summary>
        /// Classifies a pickup's item name into an ItemType and, where found, its SavedItem. The
        /// first matching rule wins: name-pattern shortcuts return no asset, then the memento,
        /// materium, collectable, tool and relic lists are searched in that order, and finally any
        /// loaded SavedItem asset with that name.
        /// </summary>
        public static (ItemType, SavedItem) GetItem(string itemId)
        {
            // Null or empty ids return early, before the asset cache is touched.
            if (string.IsNullOrEmpty(itemId)) return (ItemType.None, null);
            // Loads every SavedItem asset, including ones not in the scene, once per cache
            // lifetime.
            if (_savedItems is null) _savedItems = Resources.FindObjectsOfTypeAll<SavedItem>();
            // Unity's bool operator is false for destroyed objects, so the whole cache is rebuilt
            // if any cached asset was unloaded.
            if (_savedItems.Any(x => !x)) _savedItems = Resources.FindObjectsOfTypeAll<SavedItem>();
            // Found before the shortcut checks but only used as the last fallback; the match is on
            // the exact, case-sensitive asset name.
            var asset = _savedItems.FirstOrDefault(x => x.name == itemId);
            // Shortcuts return Item2 as null, so callers must not assume an asset for Geo,
            // ToolPouchUpgrade, Mossberry or MetalShard results.
            if (itemId.Contains("Rosary_Set", _comp)) return (ItemType.Geo, null);
            if (itemId.Contains("Money Reward", _comp)) return (ItemType.Geo, null);
            if (itemId.Contains("Tool Pouch Pickup", _comp))
                return (ItemType.ToolPouchUpgrade, null);
            if (itemId.Contains("Tool Kit Pickup", _comp))
                return (ItemType.ToolPouchUpgrade, null);
            if (itemId.Contains("Rosary_Set", _comp)) return (ItemType.Geo, null);
            if (itemId == "Mossberry") return (ItemType.Mossberry, null);
            if (itemId.Contains("Shard Pouch", _comp)) return (ItemType.MetalShard, null);

            // A memento is found before the other lists are checked, so a name shared with a
            // collectable still resolves as Memento.
            SavedItem saved = GlobalSettings.Gameplay.MementoList.FirstOrDefault(x => x.name == itemId);
            if (saved != null) return (ItemType.Memento, saved);

            // "Tool Metal" is a materium entry with its own type, which maps to
            // PickupItem_ToolMetal instead of the plain pickup filter.
            saved = ManagerSingleton<MateriumItemManager>.Instance.MasterList.FirstOrDefault(x => x.name == itemId);
            if (saved != null)
            {
                if (itemId == "Tool Metal") return (ItemType.CraftMetal, saved);
                return (ItemType.Materium, saved);
            }

            // "Crest Socket Unlocker" is reported as MemoryLocket; every other collectable stays
            // Collectable.
            saved = ManagerSingleton<CollectableItemManager>.Instance.GetAllCollectables().FirstOrDefault(x => x.name == itemId);
            if (saved != null)
            {
                if (itemId == "Crest Socket Unlocker") return (ItemType.MemoryLocket, saved);
                return (ItemType.Collectable, saved);
            }

            // Tools and relics are searched only after collectables, so an earlier list takes
            // precedence on name clashes.
            saved = ToolItemManager.GetAllTools().FirstOrDefault(x => x.name == itemId);
            if (saved != null) return (ItemType.Tool, saved);
            saved = ManagerSingleton<CollectableRelicManager>.Instance.masterList.FirstOrDefault(x => x.name == itemId);
            if (saved != null) return (ItemType.Relic, saved);
            // Falls back to any loaded SavedItem with this name, found in none of the manager
            // lists, and reports it as Collectable.
            if (asset) return (ItemType.Collectable, asset);
            // An unrecognised name gives ItemType.None, which still maps to the generic PickupItem
            // filter.
            return (ItemType.None, null);
        }

        /// <summary>
        /// Only the item type is read; the asset half of the tuple is ignored.
        /// </summary>
        public static IMapFilter GetFilterFromItemType((ItemType Item1, SavedItem Item2) detail)
        {
            // None, Collectable, Materium and any unlisted type all fall to PickupItem, so only
            // the listed special types get their own filters.
            return detail.Item1 switch
            {
                ItemType.None => MapFilters.PickupItem,
                ItemType.Collectable => MapFilters.PickupItem,
                ItemType.Tool => MapFilters.PickupItem_Tool,
                ItemType.Relic => MapFilters.PickupItem_Relic,
                ItemType.Memento => MapFilters.PickupItem_Memento,
                ItemType.CraftMetal => MapFilters.PickupItem_ToolMetal,
                ItemType.Materium => MapFilters.PickupItem,
                ItemType.MemoryLocket => MapFilters.PickupItem_Lockets,
                ItemType.Geo => MapFilters.Geo,
                ItemType.Mossberry => MapFilters.MossBerry,
                ItemType.MetalShard => MapFilters.ShellShard,
                ItemType.ToolPouchUpgrade => MapFilters.PickupItem_ToolPouchUpgrades,
                _ => MapFilters.PickupItem,
            };
        }
    }
}
