// Stand-in for the game: saved items, tools, collectables, relics, materium, mementos and their managers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The game's item list: enumerable in order, plus a name → item dictionary. Deserializes from a JSON array.</summary>
public class NamedList<T> : IEnumerable<T> where T : UnityEngine.Object
{
    readonly List<T> list = new();
    public readonly Dictionary<string, T> dictionary = new();

    public NamedList() { }
    public NamedList(IEnumerable<T> items) { foreach (var item in items) Add(item); }

    public void Add(T item)
    {
        list.Add(item);
        if (item) dictionary[item.name] = item;
    }

    public IEnumerator<T> GetEnumerator() => list.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>One instance per manager type; the world sets Instance.</summary>
public abstract class ManagerSingleton<T> where T : ManagerSingleton<T>
{
    public static T Instance { get; set; }
}

/// <summary>Base of every item asset. displayName is the popup name (the asset name when empty).</summary>
public class SavedItem : ScriptableObject
{
    public string displayName;

    public virtual string GetPopupName() => string.IsNullOrEmpty(displayName) ? name : displayName;

    Sprite _icon;

    /// <summary>A blank placeholder icon, made on first use.</summary>
    public Sprite GetPopupIcon() => _icon ? _icon : _icon = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

    /// <summary>The live item asset with that name, or null.</summary>
    public static SavedItem Find(string itemName) =>
        string.IsNullOrEmpty(itemName) ? null : Resources.FindObjectsOfTypeAll<SavedItem>().FirstOrDefault(x => x && x.name == itemName);
}

public class ToolItem : SavedItem
{
    public bool unlocked;
    public bool unique = true;
    /// <summary>Name of the item this tool counts as (e.g. the base tool of an upgrade).</summary>
    public string countKeyName;
    public PlayerDataTest alternateUnlockedTest = new();

    public bool IsUnlocked => unlocked;
    public bool IsUnique => unique;
    public bool CanGetMore() => !unique || !unlocked;
    public SavedItem CountKey => Find(countKeyName);
}

public class ToolCrest : SavedItem
{
    public bool unlocked;
    public bool IsUnlocked => unlocked;
}

public class CollectableItem : SavedItem
{
    public int count;
    public bool unique;

    public bool IsUnique => unique;
    public bool CanGetMore() => !unique || count == 0;
    public bool IsVisibleInCollection() => count > 0;
}

public class CollectableItemBasic : CollectableItem
{
    public string uniqueCollectBool;
}

public class CollectableItemMemento : CollectableItem
{
    public bool IsListedInCollection() => count > 0;
}

public class CollectableItemStates : CollectableItem
{
    public class State
    {
        public PlayerDataTest Test = new();
    }

    public List<State> states = new();
}

public class MateriumItem : SavedItem
{
    public bool collected;
    public bool IsCollected => collected;
}

public class CollectableRelic : SavedItem
{
    public bool collected;
    public bool unique = true;

    public bool IsUnique => unique;
}

public struct PlayerDataIntOperation
{
    public enum Operation { Set, Add }

    public string variableName;
    public Operation operation;
    public int number;
}

/// <summary>An item whose collection is a PlayerData bool and/or int operations.</summary>
public class PlayerDataCollectable : SavedItem
{
    public string linkedPDBool;
    public PlayerDataIntOperation[] setPlayerDataInts = Array.Empty<PlayerDataIntOperation>();
}

/// <summary>A courier item: carried items lose count when hit and break at zero.</summary>
public class DeliveryQuestItem : SavedItem
{
    public struct ActiveItem
    {
        public DeliveryQuestItem Item;
        public FullQuestBase Quest;
        public int CurrentCount;
        public int MaxCount;
    }

    /// <summary>Breaks with BreakAllInternal(onlyTimed: true).</summary>
    public bool timed;

    /// <summary>The items being carried now.</summary>
    public static readonly List<ActiveItem> ActiveItems = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void TakeHitForItem(ActiveItem item, bool hitEffect, int amount)
    {
        int index = 0;
        while (index < ActiveItems.Count && ActiveItems[index].Item != item.Item) index++;
        if (index == ActiveItems.Count) return;
        item.CurrentCount = Math.Max(0, item.CurrentCount - amount);
        if (item.CurrentCount == 0) ActiveItems.RemoveAt(index);
        else ActiveItems[index] = item;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void BreakAllInternal(bool withEffects, bool onlyTimed)
    {
        ActiveItems.RemoveAll(a => !onlyTimed || (a.Item && a.Item.timed));
    }
}

public class ToolItemManager : ManagerSingleton<ToolItemManager>
{
    public NamedList<ToolItem> toolItems = new();

    public static IEnumerable<ToolItem> GetAllTools() => Instance?.toolItems ?? Enumerable.Empty<ToolItem>();
    public static IEnumerable<ToolItem> GetUnlockedTools() => GetAllTools().Where(t => t && t.IsUnlocked);
}

public class CollectableItemManager : ManagerSingleton<CollectableItemManager>
{
    public List<CollectableItem> collectables = new();

    public ICollection<CollectableItem> GetAllCollectables() => collectables;
}

public class CollectableRelicManager : ManagerSingleton<CollectableRelicManager>
{
    public struct RelicData
    {
        public bool IsCollected;
    }

    public NamedList<CollectableRelic> masterList = new();

    public static RelicData GetRelicData(CollectableRelic relic) => new() { IsCollected = relic && relic.collected };
}

public class MateriumItemManager : ManagerSingleton<MateriumItemManager>
{
    public NamedList<MateriumItem> MasterList = new();
}

namespace GlobalSettings
{
    public static class Gameplay
    {
        public static NamedList<CollectableItemMemento> MementoList = new();
    }
}
