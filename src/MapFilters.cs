/*
 * Builds each filter once as a static field through Make, which gives the filter a colour from
 * Tint using a running counter. The colour therefore depends on declaration order: the first field
 * gets index 0, the next 1, and so on. All then holds these same objects in panel order. Each
 * filter's Style sets only the carrier's colour.
 */
using System;
using UnityEngine;

namespace Meltavio.CompletionistMap;

/// <summary>
/// Every filter, each with a colour of its own. All lists them in panel order; a filter missing
/// from All gets no toggle, config entry or panel row.
/// </summary>
public static class MapFilters
{
    /// <summary>
    /// Counts the filters made so far, so each field gets its declaration index: CoreAbility is 0
    /// and Misc is 32. Inserting or moving a field shifts the colours of every field after it.
    /// </summary>
    private static int _made;

    public static readonly IMapFilter CoreAbility = Make(nameof(CoreAbility), "Core Ability", "Core Abilities");
    public static readonly IMapFilter Crests = Make(nameof(Crests), "Crest", "Crests");
    public static readonly IMapFilter HeartPiece = Make(nameof(HeartPiece), "Heart Piece", "Heart Pieces");
    public static readonly IMapFilter SpoolPiece = Make(nameof(SpoolPiece), "Spool Piece", "Spool Pieces");
    public static readonly IMapFilter SilkHeart = Make(nameof(SilkHeart), "Silk Heart", "Silk Hearts");
    public static readonly IMapFilter PickupItem_Tool = Make(nameof(PickupItem_Tool), "Tool", "Tools");
    public static readonly IMapFilter PickupItem_ToolPouchUpgrades = Make(nameof(PickupItem_ToolPouchUpgrades), "Tool Pouch Upgrade", "Tool Pouch Upgrades");
    public static readonly IMapFilter PickupItem_ToolMetal = Make(nameof(PickupItem_ToolMetal), "Tool Metal", "Tool Metal");
    public static readonly IMapFilter PickupItem_Relic = Make(nameof(PickupItem_Relic), "Relic", "Relics");
    public static readonly IMapFilter PickupItem_Memento = Make(nameof(PickupItem_Memento), "Memento", "Mementos");
    public static readonly IMapFilter PickupItem_Lockets = Make(nameof(PickupItem_Lockets), "Memory Locket", "Memory Lockets");
    public static readonly IMapFilter PickupItem = Make(nameof(PickupItem), "Item", "Items");
    public static readonly IMapFilter SilkEaters = Make(nameof(SilkEaters), "Silk Eater", "Silk Eaters");
    /// <summary>
    /// From here on, every filter except Journal passes true for overridesTexture.
    /// </summary>
    public static readonly IMapFilter MossBerry = Make(nameof(MossBerry), "Mossberry", "Mossberries", true);
    public static readonly IMapFilter ShellShard = Make(nameof(ShellShard), "Shell Shard", "Shell Shards", true);
    public static readonly IMapFilter PollipHeart = Make(nameof(PollipHeart), "Pollip Heart", "Pollip Hearts", true);
    public static readonly IMapFilter Geo = Make(nameof(Geo), "Rosary", "Rosaries", true);
    public static readonly IMapFilter Chest = Make(nameof(Chest), "Chest", "Chests", true);
    public static readonly IMapFilter Journal = Make(nameof(Journal), "Journal Entry", "Journal Entries");
    public static readonly IMapFilter Quest = Make(nameof(Quest), "Quest", "Quests", true);
    public static readonly IMapFilter Battle = Make(nameof(Battle), "Battle", "Battles", true);
    public static readonly IMapFilter BreakableWall = Make(nameof(BreakableWall), "Breakable Wall", "Breakable Walls", true);
    public static readonly IMapFilter ExplodeWall = Make(nameof(ExplodeWall), "Explodable Wall", "Explodable Walls", true);
    public static readonly IMapFilter Collapser = Make(nameof(Collapser), "Collapsing Floor", "Collapsing Floors", true);
    public static readonly IMapFilter Lever = Make(nameof(Lever), "Lever", "Levers", true);
    public static readonly IMapFilter Lock = Make(nameof(Lock), "Lock", "Locks", true);
    public static readonly IMapFilter RingLineSwitch = Make(nameof(RingLineSwitch), "Ring Switch", "Ring Switches", true);
    public static readonly IMapFilter Propeller = Make(nameof(Propeller), "Propeller", "Propellers", true);
    public static readonly IMapFilter PillarDrop = Make(nameof(PillarDrop), "Dropping Pillar", "Dropping Pillars", true);
    public static readonly IMapFilter OneWayUp = Make(nameof(OneWayUp), "One Way Passage", "One Way Passages", true);
    public static readonly IMapFilter Secret = Make(nameof(Secret), "Secret", "Secrets", true);
    public static readonly IMapFilter VoidMasses = Make(nameof(VoidMasses), "Void Mass", "Void Masses", true);
    public static readonly IMapFilter Misc = Make(nameof(Misc), "Miscellaneous", "Miscellaneous", true);

    /// <summary>
    /// Declared after the filters, since static fields are set in the order they are written.
    /// </summary>
    public static readonly IReadOnlyList<IMapFilter> All =
    [
        CoreAbility, Crests, HeartPiece, SpoolPiece, SilkHeart, PickupItem_Tool, PickupItem_ToolPouchUpgrades,
        PickupItem_ToolMetal, PickupItem_Relic, PickupItem_Memento, PickupItem_Lockets, PickupItem, SilkEaters,
        MossBerry, ShellShard, PollipHeart, Geo, Chest, Journal, Quest, Battle, BreakableWall, ExplodeWall,
        Collapser, Lever, Lock, RingLineSwitch, Propeller, PillarDrop, OneWayUp, Secret, VoidMasses, Misc,
    ];

    /// <summary>
    /// Filters that override the texture draw their own colour in place of an item's sprite and
    /// name their markers with DisplayNameSingle.
    /// </summary>
    private static SimpleMapFilter Make(string nameKey, string single, string category, bool overridesTexture = false)
    {
        // The post-increment uses the current count and then raises it for the next filter.
        var color = Tint(_made++);
        // The colour is captured once; Style ignores the marker and sets only the carrier's
        // colour.
        return new SimpleMapFilter(nameKey)
        {
            DisplayNameSingle = single,
            DisplayNameCategory = category,
            OverridesTexture = overridesTexture,
            Style = (_, carrier) => carrier.color = color,
        };
    }

    /// <summary>
    /// Hues step by the golden ratio and brightness alternates, so no two filters share a colour.
    /// </summary>
    private static Color Tint(int index)
    {
        // Takes the fractional part of index × 0.618034 and scales it to a hue in [0, 6). For
        // example, index 1 gives 3.708, index 2 gives 1.416 and index 0 gives 0.
        var hue = index * 0.618034f % 1f * 6f;
        // Even indices get full brightness and odd ones 0.75.
        var value = index % 2 == 0 ? 1f : 0.75f;
        float Channel(float n)
        {
            var k = (n + hue) % 6f;
            // Converts HSV to RGB with saturation 0.8: each channel drops by up to 80% as min(k,
            // 4−k), clamped to [0, 1], rises. Index 0 gives red (1, 0.2, 0.2); index 1 gives k =
            // 2.708, 0.708 and 4.708, so the colour is (0.15, 0.33, 0.75).
            return value * (1f - 0.8f * Math.Max(0f, Math.Min(Math.Min(k, 4f - k), 1f)));
        }
        // Red, green and blue use offsets 5, 3 and 1; alpha is always 1.
        return new Color(Channel(5f), Channel(3f), Channel(1f), 1f);
    }
}
