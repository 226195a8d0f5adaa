/*
 * Builds one completionist map marker from one of several serialized sources: a persistent bool,
 * an item FSM action, a quest action, a shop entry, an item location, a custom entry or a quest
 * board. Each constructor sets Id, Details, Hierarchy, the item, the filter and a style, then
 * calls TryFindingCustomVisibilityTest and TryAssigningCountKey, which rely on Item already being
 * assigned. CoordinateIsClearedInternal tests a fixed chain of completion sources and returns the
 * first that passes. Stylize draws through one static carrier shared by all markers.
 * HasReasonToHide searches the game's collectables, tools and quests for items that can no longer
 * be obtained.
 */
using System.Collections.Generic;
using System.Linq;
using GlobalSettings;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Meltavio.CompletionistMap.MapIcon;

public class PersistentBoolItemMapIcon : IMapIcon, IHaveHierarchy
{
    public string Id { get; }

    public string Details { get; }

    /// <summary>
    /// Prefers the filter's single display name when the filter overrides the texture, then the
    /// item's popup name, and gives null when there is neither.
    /// </summary>
    public string Localized
    {
        get
        {
            if (Filter?.OverridesTexture ?? false)
            {
                return Filter.DisplayNameSingle;
            }

            if (Item)
            {
                return Item.GetPopupName();
            }

            return null;
        }
    }

    /// <summary>
    /// The setter stores only a fallback. Any unmet custom visibility condition hides the marker
    /// whatever value was set.
    /// </summary>
    public bool HidesSelf
    {
        get
        {
            foreach (var condition in CustomVisibilityConditions)
            {
                if (!condition.IsMet)
                {
                    return true;
                }
            }

            return _hidesSelfAlways;
        }
        set => _hidesSelfAlways = value;
    }

    public bool ChecksSelfEnabled { get; set; }

    public IMapFilter Filter { get; set; }

    public bool HiddenFromCount
    {
        get
        {
            // An unmet visibility condition leaves the marker out of the count, as it hides it.
            foreach (var condition in CustomVisibilityConditions)
            {
                if (!condition.IsMet)
                {
                    return true;
                }
            }

            return _hiddenFromCountAlways;
        }
        set => _hiddenFromCountAlways = value;
    }

    public Serialized.Hierarchy Hierarchy { get; }

    public List<Serialized.FsmFlag> Flags { get; } = [];

    /// <summary>
    /// Checked last by CoordinateIsClearedInternal. The marker counts as cleared if any one of
    /// these parents is cleared.
    /// </summary>
    public List<IMapIcon> RelevantParents { get; set; } = [];

    private List<Serialized.QuestTestData> _questsRequiredToShow = [];

    private List<Serialized.PlayerDataTest> _playerDataRequiredToShow = [];

    /// <summary>
    /// Stays null unless TryAssigningCountKey or outside code sets it.
    /// </summary>
    public string CountKey { get; set; }

    /// <summary>
    /// Filled by TryFindingCustomVisibilityTest. Each unmet condition hides the marker and drops it
    /// from the count.
    /// </summary>
    public List<ICustomUserCondition> CustomVisibilityConditions = [];
    /// <summary>
    /// Any single met condition makes CoordinateIsClearedInternal report the marker as cleared.
    /// </summary>
    public List<ICustomUserCondition> CustomCompletionConditions = [];

    /// <summary>
    /// Set only by the persistent bool constructor. When it is null, CoordinateIsClearedInternal
    /// skips the battle and hierarchy flag checks, and HasReasonToHide always returns false.
    /// </summary>
    private Serialized.PersistentBool _coord;

    /// <summary>
    /// When this is null, Stylize uses MapStyles.Fallback.
    /// </summary>
    private Stylizer _customStyle;

    private bool _hiddenFromCountAlways;
    private bool _hidesSelfAlways;
    /// <summary>
    /// Name of a PlayerData bool that marks completion. Null skips that check.
    /// </summary>
    private string _completionBool;
    /// <summary>
    /// One carrier is shared by every instance and reused on each Stylize call, so it is cleared
    /// first each time.
    /// </summary>
    private static ColorCarrier _carrier = new ColorCarrier();
    public SavedItem Item;
    public string AssignedItemName;
    public FullQuestBase FullQuest;
    /// <summary>
    /// Lets ItemConsideredCompleteRef tell an item that was assigned but no longer tests true as a
    /// Unity object from a marker that never had an item.
    /// </summary>
    public bool HasAssignedItemOriginally = false;
    /// <summary>
    /// AssignItem sets this to true only when there is no item, so transform disable flags decide
    /// completion only for item-less markers.
    /// </summary>
    public bool ChecksTransformForCompletion = false;

    /// <summary>
    /// Shared cached results. Every entry passes except NotComplete, and its text names the source
    /// that decided completion.
    /// </summary>
    private static class Reasons
    {
        public static ReasonedResult SceneKey = new ReasonedResult(true, "Scene Key");
        public static ReasonedResult CustomCompletionCondition = new ReasonedResult(true, "Custom Completion Conditions");
        public static ReasonedResult CustomBool = new ReasonedResult(true, "Custom Bool");
        public static ReasonedResult Quest = new ReasonedResult(true, "Quest");
        public static ReasonedResult ItemConsideredComplete = new ReasonedResult(true, "Item Data");
        public static ReasonedResult DisableIfTrue = new ReasonedResult(true, "Disable if True");
        public static ReasonedResult DisableIfFalse = new ReasonedResult(true, "Disable if False");
        public static ReasonedResult IsBattle = new ReasonedResult(true, "Battle");
        public static ReasonedResult HierarchyCustomFlag = new ReasonedResult(true, "HierarchyCustomFlag");
        public static ReasonedResult RelevantParents = new ReasonedResult(true, "Relevant Parents");
        public static ReasonedResult NotComplete =  new ReasonedResult(false, "Not Complete");
    }

    /// <summary>
    /// The item is assigned first, so the style chain and the later tool and count key steps can
    /// use Item.
    /// </summary>
    public PersistentBoolItemMapIcon(Serialized.PersistentBool coord)
    {
        _coord = coord;
        Filter = coord.Filter;
        AssignItem(PersistentBoolItemMapIcons.GetItem(coord.ActualItemId).Item2);
        Id = coord.Id;
        Details = coord.Details;
        if (!string.IsNullOrEmpty(coord.ActualItemId))
        {
            // With Details "A" and item id "B", this gives "A | B".
            Details = coord.Details + " | " + coord.ActualItemId;
        }
        Hierarchy = coord.Hierarchy;
        HidesSelf = coord.UselessSelf;

        // Style priority: a filter that overrides the texture, then a bundled texture asset, then
        // the item's sprite, then the filter's own style.
        if (Filter?.OverridesTexture ?? false)
        {
            _customStyle  = Filter.Style;
        }
        else if (coord.TextureAssetPath != null)
        {
            _customStyle = new Stylizer(new AssetBundleBasedIconStyle(coord.TextureAssetPath.SpriteAssetName).Show);
        }
        else if (Item)
        {
            _customStyle  = new Stylizer(new SimpleSpriteStyle(MapStyles.GetSpriteFromItem(Item)).Show);
        }
        else if (_coord.Filter != null)
        {
            _customStyle  = _coord.Filter.Style;
        }

        HiddenFromCount = coord.HiddenFromCount;

        // Must run after AssignItem, because the tool completion conditions it adds read Item.
        TryFindingCustomVisibilityTest(this);
        TryAssigningCountKey();
    }
    
    /// <summary>
    /// The style callback writes into the carrier. Color and uniform scale are always applied. The
    /// sprite is replaced only when the style set one, so otherwise the renderer keeps its current
    /// sprite.
    /// </summary>
    public void Stylize(GameObject marker, SpriteRenderer renderer)
    {
        _carrier.Clear();

        if (_customStyle != null)
        {
            _customStyle(marker, _carrier);
        }
        else
        {
            MapStyles.Fallback(marker, _carrier);
        }

        renderer.color = _carrier.color;
        renderer.transform.localScale = Vector3.one * _carrier.localScale;
        if (_carrier.sprite)
        {
            renderer.sprite = _carrier.sprite;
        }
    }

    /// <summary>
    /// Unity's GameObject.Find matches by name and returns only active objects. The result is true
    /// only if the object found has a PersistentBoolItem whose current value is true.
    /// </summary>
    public bool FastScanWhetherCoordinateIsComplete()
    {
        var obj = GameObject.Find(Id);
        if (obj && obj.TryGetComponent<PersistentBoolItem>(out var persistentBool) && persistentBool.GetCurrentValue())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The filter goes through GetFilterFor, so the three named items override the type-based
    /// filter. No _coord is set, so the battle check, the hierarchy flag check and HasReasonToHide
    /// do not apply.
    /// </summary>
    public PersistentBoolItemMapIcon(Serialized.ItemFsmAction action)
    {
        var detail = PersistentBoolItemMapIcons.GetItem(action.SavedItemId);
        AssignItem(detail.Item2);
        Id = action.GoName;
        Details = action.SavedItemId + " | " + action.ActionName;
        Hierarchy = action.Hierarchy;
        // Passes the type from the lookup together with the assigned Item, in the tuple shape that
        // GetFilterFor expects.
        Filter = GetFilterFor((detail.Item1, Item), action.SavedItemId);

        if (Filter?.OverridesTexture ?? false)
        {
            _customStyle  = Filter.Style;
        }
        else if (action.TextureAssetPath != null)
        {
            _customStyle = new Stylizer(new AssetBundleBasedIconStyle(action.TextureAssetPath.SpriteAssetName).Show);
        }
        else if (Item)
        {
            _customStyle  = new Stylizer(new SimpleSpriteStyle(MapStyles.GetSpriteFromItem(Item)).Show);
        }
        else if (Filter != null)
        {
            _customStyle  = Filter.Style;
        }

        HiddenFromCount = action.HiddenFromCount;
        // Gives CoordinateIsClearedInternal a PlayerData bool that marks the marker complete.
        _completionBool = action.LinkedPDBool;

        TryFindingCustomVisibilityTest(this);
        TryAssigningCountKey();
    }

    /// <summary>
    /// Only the "permadeathMode" field name counts as a visibility test.
    /// </summary>
    private bool IsVisibilityTestKey(string key)
    {
        if (key == "permadeathMode")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Later checks overwrite earlier ones. A unique tool takes its own name, or the name of its
    /// CountKey if it has one. A memento listed in MementoList and a unique relic each take the
    /// item's own name. Any other item leaves CountKey unchanged.
    /// </summary>
    private void TryAssigningCountKey()
    {
        if (Item is ToolItem tool && tool.IsUnique)
        {
            CountKey = Item.name;
            if (tool.CountKey)
            {
                CountKey = tool.CountKey.name;
            }
        }

        if (Item && Gameplay.MementoList.Contains(Item))
        {
            CountKey = Item.name;
        }

        if (Item is CollectableRelic relic && relic.IsUnique)
        {
            CountKey = Item.name;
        }
    }

    /// <summary>
    /// Loads the item only when the quest id resolves to a FullQuestBase with a reward item.
    /// Otherwise Item, Filter and the style stay null, and Stylize falls back.
    /// </summary>
    public PersistentBoolItemMapIcon(Serialized.QuestActionData questActionData)
    {
        Id = questActionData.Id;
        Details = "";
        Hierarchy = questActionData.Hierarchy;
        HidesSelf = false;

        if (QuestManager.instance.masterList.dictionary.TryGetValue(questActionData.QuestObjectId, out var basicQuest) &&
            basicQuest is FullQuestBase fullQuest && fullQuest.RewardItem)
        {
            TryLoadFromQuest(fullQuest);
        }

        if (Filter?.OverridesTexture ?? false)
        {
            _customStyle  = Filter.Style;
        }
        else if (Item)
        {
            _customStyle  = new Stylizer(new SimpleSpriteStyle(MapStyles.GetSpriteFromItem(Item)).Show);
        }
        else if (Filter != null)
        {
            _customStyle  = Filter.Style;
        }

        // Overwrites the empty Details set above. If the lookup failed, FullQuest is null and the
        // text interpolates to "Quest " followed by nothing.
        Details = $"Quest {FullQuest}";

        TryFindingCustomVisibilityTest(this);
        TryAssigningCountKey();
    }

    /// <summary>
    /// Sets FullQuest, so CoordinateIsClearedInternal can report a completed quest. The style set
    /// here is replaced later by the calling constructor's own style chain.
    /// </summary>
    private void TryLoadFromQuest(FullQuestBase fullQuest)
    {
        FullQuest = fullQuest;

        _customStyle = new Stylizer(new SimpleSpriteStyle(MapStyles.GetSpriteFromItem(fullQuest.RewardItem)).Show);
        var detail = PersistentBoolItemMapIcons.GetItem(fullQuest.RewardItem.name);
        var name = fullQuest.RewardItem.name;
        AssignItem(fullQuest.rewardItem);

        Filter = GetFilterFor(detail, name);
    }

    /// <summary>
    /// Starts from the filter for the item's type. The three exact item names then replace it with
    /// their dedicated filters.
    /// </summary>
    private static IMapFilter GetFilterFor((ItemType, SavedItem) detail, string itemName)
    {
        var filter = PersistentBoolItemMapIcons.GetFilterFromItemType(detail);
        switch(itemName)
        {
            case "Heart Piece":
                filter = MapFilters.HeartPiece;
                break;
            case "Silk Spool":
                filter = MapFilters.SpoolPiece;
                break;
            case "Silk Grub":
                filter = MapFilters.SilkEaters;
                break;
        }
        return filter;
    }

    /// <summary>
    /// The item sprite is set first. A filter that overrides the texture replaces it, and the
    /// filter's plain style is used only when there is no item.
    /// </summary>
    public PersistentBoolItemMapIcon(Serialized.ShopOwnerEntry owner, Serialized.ShopItemEntry item)
    {
        Id = owner.Id;
        Details = "Shop " + item.SavedItemId;
        Hierarchy = owner.Hierarchy;
        HidesSelf = false;

        var detail = PersistentBoolItemMapIcons.GetItem(item.SavedItemId);
        var savedItem = detail.Item2;
        Filter = GetFilterFor(detail, item.SavedItemId);
        if (savedItem)
        {
            AssignItem(savedItem);
            _customStyle  = new Stylizer(new SimpleSpriteStyle(MapStyles.GetSpriteFromItem(Item)).Show);
        }

        if (Filter?.OverridesTexture ?? false)
        {
            _customStyle  = Filter.Style;
        }
        else if (!Item && Filter != null)
        {
            _customStyle  = Filter.Style;
        }

        _questsRequiredToShow.AddRange(item.QuestTests);
        _playerDataRequiredToShow.AddRange(item.PlayerDataTest);
        // Marks the shop item complete once this PlayerData bool is true.
        _completionBool = item.PlayerDataBoolName;

        // Geo and metal shard rewards are never shown or counted. The visibility conditions added
        // afterwards can only hide the marker and leave it out of the count too.
        if (detail.Item1 == ItemType.Geo || detail.Item1 == ItemType.MetalShard)
        {
            HidesSelf = true;
            HiddenFromCount = true;
        }

        TryFindingCustomVisibilityTest(this);
        TryAssigningCountKey();
    }

    public PersistentBoolItemMapIcon(Serialized.ItemLocation location)
    {
        // Takes the name of the first transform, so the hierarchy needs at least one transform.
        Id = location.Hierarchy.Transforms[0].Controls.Name;
        Details = location.ObtainType ?? "";
        Hierarchy = location.Hierarchy;
        HidesSelf = false;

        var detail = PersistentBoolItemMapIcons.GetItem(location.ItemId);
        var savedItem = detail.Item2;
        Filter = GetFilterFor(detail, location.ItemId);
        if (savedItem)
        {
            AssignItem(savedItem);
            _customStyle  = new Stylizer(new SimpleSpriteStyle(MapStyles.GetSpriteFromItem(Item)).Show);
        }

        if (Filter?.OverridesTexture ?? false)
        {
            _customStyle  = Filter.Style;
        }
        else if (location.TextureAssetPath != null)
        {
            _customStyle  = new Stylizer(new AssetBundleBasedIconStyle(location.TextureAssetPath.SpriteAssetName).Show);
        }
        else if (!Item && Filter != null)
        {
            _customStyle  = Filter.Style;
        }

        if (detail.Item1 == ItemType.Geo || detail.Item1 == ItemType.MetalShard)
        {
            HidesSelf = true;
            HiddenFromCount = true;
        }
        
        TryFindingCustomVisibilityTest(this);
        
        TryAssigningCountKey();

        // Neither of the two calls above reads _completionBool, so setting it after them does not
        // change their result.
        _completionBool = location.linkedPDBool;
    }

    /// <summary>
    /// filter is read before any null check, so it must not be null. The fixed Id "Custom Entry" is
    /// the key that the scene persistent-bool lookup uses.
    /// </summary>
    public PersistentBoolItemMapIcon(string itemId, IHaveHierarchy hierarchy, string playerDataBoolCompletionKey, IMapFilter filter)
    {
        Id = "Custom Entry";
        Details = itemId;
        Hierarchy = hierarchy.Hierarchy;
        HidesSelf = false;

        Filter = filter;
        _customStyle = filter.Style;
        _completionBool = playerDataBoolCompletionKey;
        AssignItem(PersistentBoolItemMapIcons.GetItem(itemId).Item2);
        // Overrides AssignItem, so transform disable flags never count for this entry, even when
        // it has no item.
        ChecksTransformForCompletion = false;

        if (Filter?.OverridesTexture ?? false)
        {
            _customStyle = Filter.Style;
        }
        else if (Item)
        {
            _customStyle  = new Stylizer(new SimpleSpriteStyle(MapStyles.GetSpriteFromItem(Item)).Show);
        }

        TryFindingCustomVisibilityTest(this);
        TryAssigningCountKey();
    }

    /// <summary>
    /// Style and Details come from the fullQuest argument. A null quest or reward leaves no item or
    /// filter.
    /// </summary>
    public PersistentBoolItemMapIcon(Serialized.QuestBoard questBoard, int questIndex, FullQuestBase fullQuest)
    {
        Id = questBoard.Id;
        Details = "";
        Hierarchy = questBoard.Hierarchy;
        HidesSelf = false;

        if (fullQuest && fullQuest.RewardItem)
        {
            TryLoadFromQuest(fullQuest);
        }

        if (Filter?.OverridesTexture ?? false)
        {
            _customStyle  = Filter.Style;
        }
        else if (Item)
        {
            _customStyle  = new Stylizer(new SimpleSpriteStyle(MapStyles.GetSpriteFromItem(Item)).Show);
        }
        else if (Filter != null)
        {
            _customStyle  = Filter.Style;
        }

        Details = $"Quest {fullQuest}";

        TryFindingCustomVisibilityTest(this);
        TryAssigningCountKey();
    }

    /// <summary>
    /// Unity's bool conversion treats a null or destroyed object as false. The name is kept so that
    /// ItemConsideredCompleteRef can reload the item later.
    /// </summary>
    private void AssignItem(SavedItem item)
    {
        Item = item;
        HasAssignedItemOriginally = item;
        ChecksTransformForCompletion = !item;
        if (Item)
        {
            AssignedItemName = item.name;
        }
    }

    public bool CoordinateIsCleared()
    {
        return CoordinateIsClearedInternal().Passes;
    }

    /// <summary>
    /// The first passing source wins, in this order: scene persistent bool, custom completion
    /// conditions, the completion bool, the quest, the item's own data, transform disable flags,
    /// battle, the hierarchy flag, relevant parents. For example, a completed quest with a false
    /// scene bool returns Quest.
    /// </summary>
    public ReasonedResult CoordinateIsClearedInternal()
    {
        // The scene data is keyed by the hierarchy's clean scene path and Id.
        if (SceneData.instance.persistentBools.TryGetValue(Hierarchy.CleanScenePath, Id, out PersistentItemData<bool> result)
            && result.Value)
        {
            return Reasons.SceneKey;
        }

        foreach (var condition in CustomCompletionConditions)
        {
            if (condition.IsMet)
            {
                return Reasons.CustomCompletionCondition;
            }
        }

        if (_completionBool != null && PlayerData.instance.GetBool(_completionBool))
        {
            return Reasons.CustomBool;
        }

        if (FullQuest && FullQuest.IsCompleted)
        {
            return Reasons.Quest;
        }

        if (ItemConsideredCompleteRef())
            return Reasons.ItemConsideredComplete;

        // Checks every transform. A set DisableIfTrue bool that is true, or a set DisableIfFalse
        // bool that is false, counts as complete.
        if (ChecksTransformForCompletion)
        {
            foreach (var transform in Hierarchy.Transforms)
            {
                var c = transform.Controls;
                if (!string.IsNullOrEmpty(c.DisableIfTrue) && PlayerData.instance.GetBool(c.DisableIfTrue))
                {
                    return Reasons.DisableIfTrue;
                }
                if (!string.IsNullOrEmpty(c.DisableIfFalse) && !PlayerData.instance.GetBool(c.DisableIfFalse))
                {
                    return Reasons.DisableIfFalse;
                }
            }
        }

        var coord = _coord;
        if (coord != null)
        {
            // For battle markers, the persistent bool's Details string is used as a PlayerData
            // bool name.
            if (Filter == MapFilters.Battle && PlayerData.instance.GetBool(coord.Details))
            {
                return Reasons.IsBattle;
            }

            // Only the first transform's CustomBoolFlag is checked.
            var hierarchyCustomFlag = coord.Hierarchy.Transforms[0].Controls.CustomBoolFlag;

            if (!string.IsNullOrEmpty(hierarchyCustomFlag) &&
                PlayerData.instance.GetBool(hierarchyCustomFlag))
            {
                return Reasons.HierarchyCustomFlag;
            }
        }

        foreach (var parent in RelevantParents)
        {
            if (parent.CoordinateIsCleared())
            {
                return Reasons.RelevantParents;
            }
        }

        return Reasons.NotComplete;
    }

    /// <summary>
    /// If an assigned item no longer tests true, it is looked up again by its stored name and
    /// logged as a warning. A failed reload is logged as an error and counts as not complete.
    /// </summary>
    private bool ItemConsideredCompleteRef()
    {
        if (HasAssignedItemOriginally && !Item)
        {
            Mod.Log.LogWarning("coord item unloaded! trying to reload " + Id + " | " + AssignedItemName);
            Item = PersistentBoolItemMapIcons.GetItem(AssignedItemName).Item2;
            if (!Item)
            {
                Mod.Log.LogError("Failed reload! " + AssignedItemName);
                return false;
            }
        }

        return ItemConsideredComplete(Item);
    }
    
    /// <summary>
    /// Tests the item against each known item type's own collected or unlocked state. A null item
    /// gives false.
    /// </summary>
    public static bool ItemConsideredComplete(SavedItem item)
    {
        if (!item)
            return false;

        if (item is CollectableItemMemento coll && coll.IsListedInCollection())
            return true;
        if (item is CollectableItemBasic itemBasic && PlayerData.instance.GetBool(itemBasic.uniqueCollectBool))
            return true;
        if (item is MateriumItem materiumItem && materiumItem.IsCollected)
            return true;
        if (item is CollectableRelic relic && CollectableRelicManager.GetRelicData(relic).IsCollected)
            return true;
        if (item is PlayerDataCollectable collectable && PlayerData.instance.GetBool(collectable.linkedPDBool))
            return true;
        if (item is ToolItem tool)
        {
            // The alternate unlock test is used only when it has test groups. An empty test is
            // skipped rather than counted.
            if (tool.alternateUnlockedTest.TestGroups.Length != 0)
            {
                if (tool.alternateUnlockedTest.IsFulfilled)
                    return true;
            }
            if (tool.IsUnlocked)
                return true;
            // Lets a tool count as complete through the item it counts toward. The self comparison
            // keeps a tool whose CountKey is itself from recursing forever.
            if (tool.CountKey && tool.CountKey != tool && ItemConsideredComplete(tool.CountKey))
                return true;
        }

        if (item is ToolCrest crest && crest.IsUnlocked)
            return true;

        return false;
    }

    /// <summary>
    /// Scans each transform's PlayerData tests for a visibility key. The condition is true-keyed
    /// when SetOn names a transform in this hierarchy, otherwise false-keyed when SetOff does. Only
    /// the first match is kept, and the return also skips the tool section below.
    /// </summary>
    private void TryFindingCustomVisibilityTest(IHaveHierarchy coord)
    {
        foreach (var transform in coord.Hierarchy.Transforms)
        {
            var controls = transform.Controls;
            foreach (var entry in controls.PlayerDataTests)
            {
                if (IsVisibilityTestKey(entry.FieldName))
                {
                    var t =  coord.Hierarchy.Transforms.FirstOrDefault(x => x.Controls.Name == entry.SetOn);
                    if (t != null)
                    {
                        var condition =  new PlayerDataTestCustomUserCondition(entry, true);
                        CustomVisibilityConditions.Add(condition);
                        return;
                    }
                    else
                    {
                        var t2 = coord.Hierarchy.Transforms.FirstOrDefault(x => x.Controls.Name == entry.SetOff);
                        if (t2 != null)
                        {
                            var condition =  new PlayerDataTestCustomUserCondition(entry, false);
                            CustomVisibilityConditions.Add(condition);
                            return;
                        }
                        else
                        {
                            // Neither SetOn nor SetOff names a transform here, so the scan moves
                            // on to the next test.
                            continue;
                        }
                    }
                }
            }
        }

        if (Item)
        {
            // A base tool counts as complete when any other tool sharing its CountKey is obtained.
            // Names containing "Upgraded" or "2", and tools with no CountKey, are left out of this check.
            if (Item is ToolItem tool && tool.CountKey && !tool.name.Contains("Upgraded") && !tool.name.Contains("2"))
            {
                // For example, if base tool A shares CountKey K with tools B and C, A gets one
                // GotItem condition for B and one for C. A tool alone under its key gets none.
                var otherTools = ToolItemManager.GetAllTools().Where(x => x.CountKey ==  tool.CountKey).ToList();
                otherTools.Remove(tool);
                if (otherTools.Count != 0)
                {
                    foreach (ToolItem other in otherTools)
                    {
                        CustomCompletionConditions.Add(new GotItemCustomUserCondition(other));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies only to markers built from a persistent bool that had an item. An empty Details
    /// hides the marker, and otherwise Details is treated as the item id.
    /// </summary>
    public bool HasReasonToHide()
    {
        var coord = _coord;
        if (HasAssignedItemOriginally && coord != null)
        {
            var details = coord.Details;
            if (string.IsNullOrEmpty(details))
            {
                return true;
            }

            if (TryHidingItemInefficiently(details, coord))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// found starts false, so the first block always runs. A collectable matching itemId is hidden
    /// if it is unique and maxed out, or if its quest counter was already applied. Any unlocked
    /// tool with that name also hides. Any state collectable visible in the collection whose Int
    /// test reads a transform's CustomIntFlag hides too, whatever itemId is.
    /// </summary>
    private static bool TryHidingItemInefficiently(string itemId, Serialized.PersistentBool coord)
    {
        bool found = false;

        if (!found)
        {
            var collectables = CollectableItemManager.Instance.GetAllCollectables();
            foreach (var thing in collectables)
            {
                if (thing.name != itemId) continue;

                found = true;

                if (thing.IsUnique && !thing.CanGetMore())
                {
                    return true;
                }

                if (AlreadySetQuestFlagByThisItem(itemId))
                {
                    return true;
                }

                break;
            }

            // Matching an unlocked tool does not set found, so this is separate from the all-tools
            // fallback below.
            var tools = ToolItemManager.GetUnlockedTools();
            foreach (var toolItem in tools)
            {
                if (toolItem.name == itemId)
                {
                    return true;
                }
            }

            foreach (var collectable in collectables)
            {
                if (collectable is CollectableItemStates cistate)
                {
                    foreach (var transform in coord.Hierarchy.Transforms)
                    {
                        var c = transform.Controls;
                        foreach (var state in cistate.states)
                        {
                            foreach (var group in state.Test.TestGroups)
                            {
                                foreach (var test in group.Tests)
                                {
                                    if (test.Type == PlayerDataTest.TestType.Int
                                        && test.FieldName == c.CustomIntFlag && collectable.IsVisibleInCollection())
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Runs only when no collectable had the name. A unique tool that can get no more hides the
        // marker.
        if (!found)
        {
            var tools = ToolItemManager.GetAllTools();
            foreach (var toolItem in tools)
            {
                if (toolItem.name == itemId)
                {
                    found = true;

                    if (toolItem.IsUnique && !toolItem.CanGetMore())
                    {
                        return true;
                    }

                    break;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Looks for a full quest target whose counter is named itemId and is a PlayerDataCollectable.
    /// Any Add operation whose variable already reaches its number counts as already applied. For
    /// example, Add 1 with the variable at 1 returns true.
    /// </summary>
    private static bool AlreadySetQuestFlagByThisItem(string itemId)
    {
        foreach (var thing in QuestManager.instance.masterList)
        {
            if (thing is FullQuestBase full)
            {
                foreach (var target in full.targets)
                {
                    if (target.Counter && target.Counter.name == itemId)
                    {
                        if (target.Counter is PlayerDataCollectable collectable)
                        {
                            foreach (var operation in collectable.setPlayerDataInts)
                            {
                                var num = PlayerData.instance.GetInt(operation.variableName);
                                if (operation.operation == PlayerDataIntOperation.Operation.Add &&
                                    num >= operation.number)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }
}
