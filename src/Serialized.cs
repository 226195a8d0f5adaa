/*
 * Defines the plain data shapes for map content, all nested inside Serialized: scene coordinates,
 * sprite asset paths, transform chains, and per-kind records for items, persistent bools, enemies,
 * quests, shops and transitions. Most record kinds carry a Hierarchy that places them in a scene
 * and a list of FsmFlag conditions, and many implement MapIcon.IHaveHierarchy so that icon code
 * can treat them alike. The only logic is in Hierarchy.MakeFinalFixes, which derives the map scene
 * path, and in the IsFulfilled properties of the three test classes. Those properties read live
 * game state from ToolItemManager, QuestManager and PlayerData at the moment they are evaluated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Meltavio.CompletionistMap;

public class Serialized
{
    /// <summary>
    /// Identifies a scene object by its clean scene path plus object name, with an optional
    /// free-text reason. The parameterless constructor leaves every property null.
    /// </summary>
    public class UserCoordinates
    {
        public UserCoordinates()
        {
        }

        public UserCoordinates(string scene, string goName)
        {
            CleanScenePath = scene;
            GameObjectName = goName;
        }
        
        public UserCoordinates(string scene, string goName,string? reason)
        {
            CleanScenePath = scene;
            GameObjectName = goName;
            Reason = reason;
        }

        public string CleanScenePath { get; set; }
        public string GameObjectName { get; set; }
        public string? Reason { get; set; }
    }

    /// <summary>
    /// Locates a sprite by asset bundle path, bundle name and sprite asset name. The strings are
    /// only stored here.
    /// </summary>
    public class TextureAssetPath
    {
        public string BundlePath { get;set; }
        public string BundleName { get;set; }
        public string SpriteAssetName { get;set; }
    }

    /// <summary>
    /// Record for one obtainable item: how it is obtained, its id, a sheet name and key, where it
    /// sits in a scene, and its sprite. linkedPDBool may be null.
    /// </summary>
    public class ItemLocation
    {
        public string ObtainType { get; set; }
        public string ItemId { get; set; }
        public string sheetName { get; set; }
        public string keyOnSheet { get; set; }
        public Hierarchy Hierarchy { get; set; }
        public TextureAssetPath TextureAssetPath { get; set; }
        public string? linkedPDBool { get; set; }
    }
    

    /// <summary>
    /// Places a record in a scene: its bundle, the raw and clean scene paths, and the chain of
    /// transforms that leads to the object.
    /// </summary>
    public class Hierarchy
    {
        /// <summary>
        /// Flatten the parent ancestor of GO to the root of the scene heirarchy.
        /// </summary>
        public int WorldPositionRootLevel = 0;
        /// <summary>
        /// The null! initializers only silence nullable warnings, so whoever builds a Hierarchy
        /// must fill these before use.
        /// </summary>
        public string BundleName { get; set; } = null!;
        public string ActualScenePath { get; set; } = null!;
        public string CleanScenePath { get; set; } = null!;

        /// <summary>
        /// only contains the structural hierarchy <br/>mention of GO that dont exist are filtered out
        /// </summary>
        public List<TransformData> Transforms { get; set; } = null!;

        /// <summary>
        /// Has no initializer and stays unset until MakeFinalFixes runs, so read it only after that
        /// call.
        /// </summary>
        public string MapScenePath { get;   set; }

        public void MakeFinalFixes()
        {
            // Strips every ".unity" occurrence from ActualScenePath, lets
            // GameManager.InternalBaseSceneName map the bare name, then adds the extension back,
            // so "Foo.unity" becomes InternalBaseSceneName("Foo") + ".unity". Throws if
            // ActualScenePath is still null.
            this.MapScenePath = GameManager.InternalBaseSceneName(this.ActualScenePath.Replace(".unity", "")) + ".unity";
            
        }
    }

    /// <summary>
    /// One level of the transform chain: local position, rotation and scale, plus optional Controls
    /// settings for that level.
    /// </summary>
    public class TransformData
    {
        public LocalPosition LocalPosition { get; set; }
        public LocalRotation LocalRotation { get; set; }
        /// <summary>
        /// Scale reuses LocalPosition because it is also three floats; call V3() to get it as a
        /// Vector3.
        /// </summary>
        public LocalPosition LocalScale { get; set; }

        public Controls? Controls { get; set; }
    }

    public class LocalPosition
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        /// <summary>
        /// Drops Z and keeps only X and Y.
        /// </summary>
        public Vector2 V2()
            => new(X, Y);

        public Vector3 V3()
            => new(X, Y, Z);
    }

    public class LocalRotation
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float W { get; set; }

        /// <summary>
        /// Builds the quaternion directly from the stored X, Y, Z and W, using the serialized
        /// values as given.
        /// </summary>
        public Quaternion Q()
            => new(X, Y, Z, W);
    }

    /// <summary>
    /// One condition tied to a game object action or a data key. Its Flags list can hold further
    /// FsmFlag entries, so conditions can nest as a tree.
    /// </summary>
    public class FsmFlag : MapIcon.IHaveHierarchy
    {
        /// <summary>
        /// some FSMFlag are just bools instead of FSMs
        /// </summary>
        public bool IsBool;
        public List<FsmFlag> Flags { get; } = [];
        public string? bundleName { get; set; }
        public string gameObjectName { get; set; } 
        public string ActionName { get; set; }
        public string DataKey { get; set; }
        public string DataValue { get; set; }
        public Hierarchy? Hierarchy { get; set; }
    }

    /// <summary>
    /// Per-transform settings: custom flag checks, disable conditions, and lists of quest, tool and
    /// player data tests.
    /// </summary>
    public class Controls
    {
        /// <summary>
        /// just a nice name for the testing tooltip
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Tooltip will NOT unfurl if this Condition is false.
        /// </summary>
        public string CustomBoolFlag { get; set; }

        /// <summary>
        /// Tooltip will NOT unfurl if PlayerData.{CustomIntFlag} != {CustomIntValue}
        /// <br/>valid for int, bool and string PlayerData fields
        /// </summary>
        public string CustomIntFlag { get; set; }

        public int CustomIntValue { get; set; }
        public string DisableIfTrue { get; set; }
        public string DisableIfFalse { get; set; }


        public bool Enabled { get; set; }

        public bool Persistent { get; set; }

        /// <summary>
        /// These lists have no initializer and stay null when the data does not supply them.
        /// </summary>
        public List<QuestTestData> Quest { get; set; }
        public List<ToolTestData> Tool { get; set; }

        public List<PlayerDataTest> PlayerDataTests { get; set; }
    }

    /// <summary>
    /// Checks one tool's unlocked state against an expected state. SetOn and SetOff are only stored
    /// here.
    /// </summary>
    public class ToolTestData
    {
        public string SetOn { get; set; }
        public string SetOff { get; set; }
        public string Id { get; set; }
        public bool ExpectedUnlockedState { get; set; }

        public bool IsFulfilled
        {
            get
            {
                // A missing id fails the test instead of throwing.
                if (string.IsNullOrEmpty(Id))
                    return false;
                // An unknown tool id also fails. The lookup goes through the live tool manager
                // singleton at call time.
                if (!ManagerSingleton<ToolItemManager>.Instance
                        .toolItems.dictionary.TryGetValue(Id, out var item))
                    return false;

                // Works in both directions: with ExpectedUnlockedState false, a tool that is still
                // locked passes and an unlocked one fails.
                return item.IsUnlocked == ExpectedUnlockedState;
            }
        }
    }

    /// <summary>
    /// Each CheckX switch enables one comparison against its paired expected value. Disabled checks
    /// are ignored, and the test passes only if every enabled check matches.
    /// </summary>
    public class QuestTestData
    {
        public string SetOn { get; set; }
        public string SetOff { get; set; }

        public string QuestId { get; set; }
        public bool CheckAvailable { get; set; }
        public bool CheckAvailable_IsAvailable { get; set; }

        public bool CheckAccepted { get; set; }
        public bool CheckAccepted_IsAccepted { get; set; }

        public bool CheckCompletedAmount { get; set; }
        public int CheckCompletedAmount_NeededAmount { get; set; }

        public bool CheckCompletable { get; set; }
        public bool CheckCompletable_IsCompletable { get; set; }

        public bool CheckCompleted { get; set; }
        public bool CheckCompleted_IsCompleted { get; set; }

        public bool CheckWasEverCompleted { get; set; }
        public bool CheckWasEverCompleted_WasEverCompleted { get; set; }

        public bool IsFulfilled
        {
            get
            {
                if (string.IsNullOrEmpty(QuestId))
                    return false;

                // An unknown id, or an entry that is not a FullQuestBase, gives null.
                var quest = QuestManager.instance.masterList.dictionary.TryGetValue(QuestId, out var found) ? found as FullQuestBase : null;

                // Unknown ids and entries that are not full quests fail before any check runs.
                if (quest == null)
                    return false;

                if (this.CheckAvailable
                    &&
                    quest.IsAvailable != this.CheckAvailable_IsAvailable)
                    return false;

                if (this.CheckAccepted
                    &&
                    quest.IsAccepted != this.CheckAccepted_IsAccepted)
                    return false;

                // Every counter must reach the needed amount. For example, counters 3 and 5 with
                // NeededAmount 4 fail on the 3. A quest with no counters passes this check.
                if (this.CheckCompletedAmount)
                    foreach (var item in quest.Counters)
                    {
                        if (item < this.CheckCompletedAmount_NeededAmount)
                            return false;
                    }

                if (this.CheckCompletable
                    &&
                    quest.CanComplete != this.CheckCompletable_IsCompletable)
                    return false;


                if (this.CheckCompleted
                    &&
                    quest.IsCompleted != this.CheckCompleted_IsCompleted)
                    return false;

                if (this.CheckWasEverCompleted
                    &&
                    quest.WasEverCompleted != this.CheckWasEverCompleted_WasEverCompleted)
                    return false;

                // A known quest with no checks enabled passes.
                return true;
            }
        }
    }

    /// <summary>
    /// Stores TestType and NumType as ints and casts them to the game's own PlayerDataTest enums
    /// when evaluated, so the numbers must match those enum values.
    /// </summary>
    public class PlayerDataTest
    {
        public string SetOn { get; set; }
        public string SetOff { get; set; }

        public string FieldName { get; set; }
        public bool BoolValue { get; set; }
        public int IntValue { get; set; }
        public float FloatValue { get; set; }
        public int TestType { get; set; }
        public int NumType { get; set; }

        public bool IsFulfilled
        {
            get
            {
                var numType = (global::PlayerDataTest.NumTestType)this.NumType;
                var testType = (global::PlayerDataTest.TestType)this.TestType;

                var playerData = PlayerData.instance;

                // val is a nullable float so that the Int, Float and Enum cases can share one
                // comparison switch.
                float? val = null;
                float comparisonValue = 0;

                switch (testType)
                {
                    case global::PlayerDataTest.TestType.Bool:
                        // Bool tests return here and ignore NumType.
                        return playerData.GetBool(this.FieldName) == this.BoolValue;

                    case global::PlayerDataTest.TestType.Int:
                        val = playerData.GetInt(this.FieldName);
                        // Ints are widened to float for the shared comparison. For example, a
                        // field holding 5 with IntValue 3 and GreaterThan gives 5 > 3, which is
                        // true.
                        comparisonValue = this.IntValue;
                        break;

                    case global::PlayerDataTest.TestType.Float:
                        val = playerData.GetFloat(this.FieldName);
                        comparisonValue = this.FloatValue;
                        break;

                    case global::PlayerDataTest.TestType.Enum:
                        // Looked up by reflection on a public instance field. An unknown name
                        // gives null and yields false.
                        var enumField = playerData.GetType().GetField(this.FieldName);

                        if (enumField == null || enumField.FieldType.IsEnum == false)
                            return false;

                        // Unboxing the field value straight to int needs an enum whose underlying
                        // type is int.
                        val = (int)enumField.GetValue(playerData);
                        // Enum tests reuse IntValue as the expected enum number.
                        comparisonValue = this.IntValue;
                        break;

                    default:
                        return false;
                }

                // NumType picks the operator, and any value outside the four handled operators
                // fails the test.
                switch (numType)
                {
                    case global::PlayerDataTest.NumTestType.EqualTo:
                        return val == comparisonValue;
                    case global::PlayerDataTest.NumTestType.NotEqualTo:
                        return val != comparisonValue;
                    case global::PlayerDataTest.NumTestType.LessThan:
                        return val < comparisonValue;
                    case global::PlayerDataTest.NumTestType.GreaterThan:
                        return val > comparisonValue;
                    default:
                        return false;
                }
            }
        }
    }

    /// <summary>
    /// Record for an item given by an FSM action on a named object: the saved item id, amount and
    /// target as strings, an optional sprite, a linked bool name, and a switch to leave it out of
    /// counts.
    /// </summary>
    public class ItemFsmAction : MapIcon.IHaveHierarchy
    {
        public List<FsmFlag> Flags { get; } = new();
        public string ActionName { get; set; }
        public string GoName { get; set; }
        public string SavedItemId { get; set; }
        public string Amount { get; set; }
        public string Target { get; set; }
        public TextureAssetPath? TextureAssetPath { get; set; }
        public string LinkedPDBool { get; set; }
        public Hierarchy Hierarchy { get; set; }
        public bool HiddenFromCount = false;
    }

    /// <summary>
    /// Record for one persistent bool: its id, an optional real item id, its starting state, saving
    /// conditions, sprite and display options, with Style as the default look.
    /// </summary>
    public class PersistentBool : MapIcon.IHaveHierarchy
    {
        public Stylizer Style; // the fallback default

        /// <summary>
        /// the Checker took over this PD Bool, and will call on stylize and filter functions instead of these.
        /// </summary>
        public IMapFilter? Filter;

        public List<FsmFlag> Flags { get; } = new();
        public string Id { get; set; }
        public string Details { get; set; }
        public string? ActualItemId { get; set; }
        public bool StartsUnlocked { get; set; }
        /// <summary>
        /// Has no initializer and stays null unless it is filled.
        /// </summary>
        public List<string> ConditionsForSaving { get; set; }
        public bool HiddenFromCount = false;
        public TextureAssetPath? TextureAssetPath { get; set; }
        public Hierarchy Hierarchy { get; set; }
        public bool Useless { get; set; }
        public bool UselessSelf { get; set; }
    }

    /// <summary>
    /// Marker tied to a list of saved item ids at one scene location.
    /// </summary>
    public class SavedItemTrackerMarkerData : MapIcon.IHaveHierarchy
    {
        public List<FsmFlag> Flags { get; } = new();
        public List<string> Items { get; set; }
        public Hierarchy Hierarchy { get; set; }
    }

    /// <summary>
    /// Enemy record with bundle, object name and HP. JournalKey and DisplayName may be null.
    /// </summary>
    public class HealthManagerData : MapIcon.IHaveHierarchy
    {
        public string BundleName { get; set; }
        public string GameObjectName { get; set; }

        public int HP { get; set; }
        public List<FsmFlag> Flags { get; } = new();

        public string? JournalKey { get; set; }

        public Hierarchy Hierarchy { get; set; }
        public string? DisplayName { get; set; }
    }

    public class JournalEntryData : MapIcon.IHaveHierarchy
    {
        public List<FsmFlag> Flags { get; } = new();
        public string JournalKey { get; set; }
        public Hierarchy Hierarchy { get; set; }
    }

    /// <summary>
    /// Unlike the other records, Flags has a setter here, so the whole list can be replaced rather
    /// than only filled.
    /// </summary>
    public class MaggotRegionData : MapIcon.IHaveHierarchy
    {
        public List<FsmFlag> Flags { get; set; } = [];

        public string entryName { get; set; } = null!;
        public long areaBits { get; set; }
        public bool overridden { get; set; }
        public bool overriddenValue { get; set; }

        public Hierarchy Hierarchy { get; set; }
    }

    public class CreateObjectEntryData : MapIcon.IHaveHierarchy
    {
        public List<FsmFlag> Flags { get; } = new();
        public string caller { get; set; }
        public string gameObjectName { get; set; }
        public Hierarchy Hierarchy { get; set; }
    }

    /// <summary>
    /// RosaryCacheData, GeoRockData, BreakableHolderData and BreakableMiscData do not implement
    /// MapIcon.IHaveHierarchy and have no Flags list, though each still carries a Hierarchy.
    /// </summary>
    public class RosaryCacheData
    {
        public int hitStateCount { get; set; }
        public int startingState { get; set; }
        public Hierarchy Hierarchy { get; set; }
    }

    public class GeoRockData
    {
        public int hitsLeft { get; set; }
        public string id { get; set; }
        public string sceneName { get; set; }
        public Hierarchy Hierarchy { get; set; }
    }

    public class BreakableHolderData
    {
        public int hitsLeft { get; set; }
        public int payoutPerHit { get; set; }
        public Hierarchy Hierarchy { get; set; }
    }

    public class BreakableMiscData
    {
        public bool hasRosaries { get; set; }
        public Hierarchy Hierarchy { get; set; }
    }

    /// <summary>
    /// used for both initial race quest and restart race quest
    /// </summary>
    public class QuestActionData : MapIcon.IHaveHierarchy
    {
        public List<FsmFlag> Flags { get; } = new();
        public string Id { get; set; } = null!; // FSM.name or bool key
        public string FSMName { get; set; } = null!;
        public string BundleName { get; set; } = null!;
        public string ActionName { get; set; } = null!;
        public string QuestObjectId { get; set; } = null!;
        public string ActionValue { get; set; }

        /// <summary>
        /// One event name string per action outcome. None of them is read or checked in this class.
        /// </summary>
        public string NotTrackedEvent { get; set; }
        public string IncompleteEvent { get; set; }
        public string CompletedEvent { get; set; }
        public string AsExpectedEvent { get; set; }
        public string AsNotExpectedEvent { get; set; }
        public string CanEndEvent { get; set; }
        public string CannotEndEvent { get; set; }
        public string YesEvent { get; set; }
        public string NoEvent { get; set; }
        public string SuccessEvent { get; set; }
        public string FailEvent { get; set; }
        public string CannotBeginEvent { get; set; }
        public string CanBeginEvent { get; set; }

        public Hierarchy Hierarchy { get; set; }
    }

    /// <summary>
    /// Board record holding a list of quest ids. The list must be set before use.
    /// </summary>
    public class QuestBoard : MapIcon.IHaveHierarchy
    {
        public List<FsmFlag> Flags { get; } = new();

        public string Id { get; set; } = null!;
        public List<string> questIds { get; set; } = null!;
        public Hierarchy Hierarchy { get; set; }
    }

    /// <summary>
    /// One scene exit: the gate object's name, plus the scene and entry point it leads to. Both
    /// navigators route over these points.
    /// </summary>
    public class TransitionPointData : MapIcon.IHaveHierarchy
    {
        public List<FsmFlag> Flags { get; } = new();

        public string GameObjectName { get; set; } = null!;
        public string TargetScene { get; set; } = null!;
        public string EntryPoint { get; set; } = null!;

        /// <summary>
        /// Needs Hierarchy to be set. For example, clean path "A" and object "door" give "A |
        /// door".
        /// </summary>
        public string SelfPath
            => this.Hierarchy.CleanScenePath + " | " + this.GameObjectName;

        /// <summary>
        /// Uses the same format for the far side, for example "B | left1".
        /// </summary>
        public string TargetPath
            => this.TargetScene + " | " + this.EntryPoint;

        public Hierarchy Hierarchy { get; set; }
    }

    /// <summary>
    /// Shop record: the owner id, a collection name and the items for sale.
    /// </summary>
    public class ShopOwnerEntry : MapIcon.IHaveHierarchy
    {
        public List<FsmFlag> Flags { get; } = new();
        public List<ShopItemEntry> Items { get; set; }
        public string Id { get; set; }
        public string ShopCollectionName { get; set; }
        public Hierarchy Hierarchy { get; set; }
    }

    /// <summary>
    /// One shop item: saved item id, display name sheet and key, sprite, raw purchase and type
    /// numbers, optional player data and quest tests, and bool names to set.
    /// </summary>
    public class ShopItemEntry
    {
        public string SavedItemId { get; set; }
        public string DisplayNameSheet { get; set; }
        public string DisplayNameKey { get; set; }
        public TextureAssetPath SpriteTextureName { get; set; }
        public int PurchaseType { get; set; }
        public int TypeFlags { get; set; }
        /// <summary>
        /// Both test lists are nullable and may be absent.
        /// </summary>
        public List<PlayerDataTest>? PlayerDataTest { get; set; }
        public List<QuestTestData>? QuestTests { get; set; }
        public string PlayerDataBoolName { get; set; }
        public List<string>? SetExtraPlayerDataBools { get; set; }
    }
}
