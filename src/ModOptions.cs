/*
 * Reads and registers the mod's user settings through BepInEx config binding, so each setting is
 * loaded from the mod's config file, or created with its default, and exposed as a static entry.
 * Load must run before anything reads these fields, since they stay null until then. Fixed
 * settings are grouped into General, Quality of life and Debugging sections. One extra boolean is
 * then bound for each map filter and indexed by that filter's NameKey for lookup elsewhere.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using Meltavio.CompletionistMap.Preferences;
using InControl;
using UnityEngine;
using HutongGames.PlayMaker.Actions;

namespace Meltavio.CompletionistMap;

public static class ModOptions
{
    #region Options
    #region Config Entries
    /// <summary>
    /// Each entry is assigned once by Load and afterwards read as a live setting, so reading Value
    /// before Load has run throws on the null field.
    /// </summary>
    public static ConfigEntry<JournalEntryDisplayPreference> JournalEntryDisplayMode;
    public static ConfigEntry<AreaDisplayTimingPreference> AreaDisplayTiming;
    public static ConfigEntry<AreaDisplayLimitationPreference> AreaDisplayLimitation;
    public static ConfigEntry<bool> DebugIgnoreHide;
    public static ConfigEntry<bool> ShowAllMapZoneNames;
    public static ConfigEntry<bool> SceneMapMarkersEnabled;
    public static ConfigEntry<int> TimeForSceneMapMarkers;
    public static ConfigEntry<bool> AllowMapInAbyssEarly;
    public static ConfigEntry<bool> AllowFleaPinsWithoutItems;
    public static ConfigEntry<bool> ShowSaveCompletionPercentile;
    public static ConfigEntry<bool> AllowTeleports;
    public static ConfigEntry<bool> AllowCompassPinWithoutItems;
    public static ConfigEntry<JournalCountingMode> JournalEntryCompletionMode;
    public static ConfigEntry<bool> SceneMapMarkersWhenEnteringScene;
    public static ConfigEntry<bool> AnimateCompassPin;
    public static ConfigEntry<float> SizeForMapPins;
    public static ConfigEntry<bool> SceneMapMarkersAnimate;
    public static ConfigEntry<bool> MapPinPlacementOnMouseCursor;
    #endregion
    /// <summary>
    /// Filter switches keyed by NameKey; if two filters shared a NameKey, the indexer assignment in
    /// Load would leave only the one bound last.
    /// </summary>
    public static Dictionary<string, ConfigEntry<bool>> Toggles = [];
    public static void Load(Mod mod)
    {
        // These strings become config section headers; only the first Bind argument decides the
        // section, not the order of the calls below.
        const string QualityOfLifeGroup = "Quality of life";
        const string GeneralGroup = "General";
        const string DebugGroup = "Debugging";
        AreaDisplayLimitation = mod.Config.Bind(GeneralGroup, "Area display limitation", AreaDisplayLimitationPreference.All, new ConfigDescription("Where to show icons?"));
        AreaDisplayTiming = mod.Config.Bind(GeneralGroup, "Area display mode", AreaDisplayTimingPreference.Sketched, new ConfigDescription("When to show icons?"));
        SceneMapMarkersEnabled = mod.Config.Bind(QualityOfLifeGroup, "Scene map markers enabled", true, new ConfigDescription("Should scene map markers spawn when opening the quickmap?"));
        SceneMapMarkersWhenEnteringScene = mod.Config.Bind(QualityOfLifeGroup, "Scene map markers when entering scene", true, new ConfigDescription("Should scene map markers spawn when entering a new scene?"));
        MapPinPlacementOnMouseCursor = mod.Config.Bind(QualityOfLifeGroup, "Allow player pins to be placed on the mouse cursor", true, new ConfigDescription("Should player pins be positioned with the mouse cursor?"));
        // The range keeps values between 0 and 30, and the description promises users that 0 means
        // markers never expire, so readers of this value must treat 0 as no limit rather than zero
        // duration.
        TimeForSceneMapMarkers = mod.Config.Bind(QualityOfLifeGroup, "Duration for scene map markers", 5, new ConfigDescription("How long should scene map markers last?\n(0 = infinite)", new AcceptableValueRange<int>(0, 30)));
        SceneMapMarkersAnimate = mod.Config.Bind(QualityOfLifeGroup, "Allow scene map markers to animate", false, new ConfigDescription("Allow scene map markers to animate towards their item?"));
        // A scale factor bounded to 0.5 through 10 with 1 as the default, so pins can shrink to
        // half or grow to ten times their base size.
        SizeForMapPins = mod.Config.Bind(QualityOfLifeGroup, "Map pin size", 1f, new ConfigDescription("Control the size of map pins on the detailed map", new AcceptableValueRange<float>(.5f, 10f)));
        AllowFleaPinsWithoutItems = mod.Config.Bind(QualityOfLifeGroup, "Allow flea pins without items", true, new ConfigDescription("Should flea pins be visible early?"));
        AllowCompassPinWithoutItems = mod.Config.Bind(QualityOfLifeGroup, "Allow compass without items", true, new ConfigDescription("Should compass pin alaways show?"));
        AnimateCompassPin = mod.Config.Bind(QualityOfLifeGroup, "Allow compass pin to animate", true, new ConfigDescription("Should compass pin animate? (bobbing and scaling)"));
        AllowMapInAbyssEarly = mod.Config.Bind(QualityOfLifeGroup, "Allow map in abyss", true, new ConfigDescription("Should map be visible in abyss early?"));
        ShowSaveCompletionPercentile = mod.Config.Bind(QualityOfLifeGroup, "Show save completion percentile", true, new ConfigDescription("Should show save completion percentile early?"));
        JournalEntryDisplayMode = mod.Config.Bind(GeneralGroup, "Journal entry display mode", JournalEntryDisplayPreference.Undiscovered, new ConfigDescription("What kind of Journal entries to show?"));
        JournalEntryCompletionMode = mod.Config.Bind(GeneralGroup, "Journal entry completion mode", JournalCountingMode.Everything, new ConfigDescription("How to count journal entries?"));
        // All three debug entries default to false, so teleporting, ignoring hide reasons and
        // forced zone names stay off until a user enables them.
        AllowTeleports = mod.Config.Bind(DebugGroup, "Allow teleporting", false, new ConfigDescription("Allow teleporting to pins by right click?\nAlso allows a menu to show up by pressing F2\nYou may get stuck in walls! Just teleport to another place!\nYou can also unstack with Numpad5"));
        DebugIgnoreHide = mod.Config.Bind(DebugGroup, "Ignore hide reasons", false, new ConfigDescription("Should ignore all reasons except completion?"));
        ShowAllMapZoneNames = mod.Config.Bind(DebugGroup, "Show all map zone names", false, new ConfigDescription("Should map zone names always show?"));
        // Binds one boolean per filter in MapFilters.All under a Filters section, defaulting to
        // true so every filter shows until switched off; NameKey serves as both the config key and
        // the dictionary key.
        foreach (IMapFilter f in MapFilters.All)
        {
            var toggle = mod.Config.Bind("Filters", f.NameKey, true, new ConfigDescription("Show " + f.DisplayNameCategory + "?"));
            Toggles[f.NameKey] = toggle;
        }
    }
    #endregion
}
