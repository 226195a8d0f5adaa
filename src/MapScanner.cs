/*
 * Decides which map icons are shown and keeps the public Visible list current. Start waits until
 * ModMapData.Ready, subscribes ForceUpdate to the option change events and runs a forced scan;
 * OnDestroy removes the same handlers. Once scene entry has finished, each frame runs TryScan,
 * which rescans every icon when the scene name, displayed map zone or force flag changed, and then
 * ScanFastEntries, which drops current-scene icons as they complete or clear. Scan and each
 * fast-entry removal increment Version, so callers can compare it to notice changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using BepInEx.Configuration;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Meltavio.CompletionistMap.MapIcon;
using Vector2 = UnityEngine.Vector2;

namespace Meltavio.CompletionistMap;

public class MapScanner : MonoBehaviour
{
    /// <summary>
    /// Set by option change handlers and consumed and reset by TryScan on the next frame.
    /// </summary>
    private bool _forceUpdate;
    private string? _lastSceneName;
    /// <summary>
    /// Nullable so the first comparison with a displayed zone counts as a change; QuickMapAllows
    /// also skips its check while this is null.
    /// </summary>
    private GlobalEnums.MapZone? _lastMapZone;
    
    /// <summary>
    /// Increases after each full scan and each fast-entry removal, never decreases.
    /// </summary>
    public int Version { get; private set; }

    /// <summary>
    /// Runs as a coroutine, yielding one frame at a time until map data is ready, so no handler
    /// fires and no scan runs against missing data.
    /// </summary>
    private IEnumerator Start()
    {
        while (!ModMapData.Ready)
            yield return null;

        ModOptions.JournalEntryDisplayMode.SettingChanged += ForceUpdate;
        ModOptions.JournalEntryCompletionMode.SettingChanged += ForceUpdate;
        ModOptions.AreaDisplayLimitation.SettingChanged += ForceUpdate;
        ModOptions.AreaDisplayTiming.SettingChanged += ForceUpdate;
        foreach (var toggle in ModOptions.Toggles) toggle.Value.SettingChanged += ForceUpdate;

        // Forced, so the scan runs even if scene and zone match the stored values.
        TryScan(true);
    }

    private void OnDestroy()
    {
        ModOptions.JournalEntryDisplayMode.SettingChanged -= ForceUpdate;
        ModOptions.JournalEntryCompletionMode.SettingChanged -= ForceUpdate;
        ModOptions.AreaDisplayLimitation.SettingChanged -= ForceUpdate;
        ModOptions.AreaDisplayTiming.SettingChanged -= ForceUpdate;
        foreach (var toggle in ModOptions.Toggles) toggle.Value.SettingChanged -= ForceUpdate;
    }

    private void ForceUpdate(object sender, EventArgs e)
    {
        _forceUpdate = true;
    }

    private void Update()
    {
        // Does nothing until a game manager exists and has finished entering the scene.
        if (!GameManager.UnsafeInstance || !GameManager.instance.HasFinishedEnteringScene) return;

        if (GameManager.instance.IsMenuScene())
        {
            // Clearing the stored scene makes the first gameplay frame after a menu rescan, even
            // when it is the same scene as before.
            _lastSceneName = null;
            return;
        }

        TryScan();
        ScanFastEntries();
    }

    /// <summary>
    /// Icons that passed DisplayableLocation in the last scan, minus those removed by fast
    /// scanning.
    /// </summary>
    public List<IMapIcon> Visible = new();
    /// <summary>
    /// The subset of Visible whose scene path equals the scene at scan time; only these are
    /// rechecked every frame.
    /// </summary>
    public List<IMapIcon> FastScanEntries = new();
    /// <summary>
    /// True only for a scan triggered while the displayed zone differed from the stored one.
    /// </summary>
    private bool _respectMinimap;

    private void TryScan(bool forced = false)
    {
        var currentSceneName = GameManager.instance.sceneName;
        var currentZone = MapPatches.LatestDisplayedMapZone;
        if (_lastSceneName != currentSceneName || _forceUpdate || _lastMapZone != currentZone || forced)
        {
            // Computed before _lastMapZone is overwritten, so it records whether this scan follows
            // a zone change; a scene change inside the same zone gives false and QuickMapAllows
            // then passes every icon.
            _respectMinimap = _lastMapZone != currentZone;
            _lastSceneName = currentSceneName;
            _forceUpdate = false;
            _lastMapZone = currentZone;
            Scan();
        }
    }

    private void ScanFastEntries()
    {
        // Walks backwards so RemoveAt does not shift entries that are still to be visited.
        for (int i = FastScanEntries.Count - 1; i >= 0; i--)
        {
            var entry = FastScanEntries[i];
            // Completion and clearing lead to the same removal; either one takes the icon off the
            // map without a full rescan.
            if (entry.FastScanWhetherCoordinateIsComplete())
            {
                Visible.Remove(entry);
                FastScanEntries.RemoveAt(i);
                Version++;
            }
            else if (entry.CoordinateIsCleared())
            {
                Visible.Remove(entry);
                FastScanEntries.RemoveAt(i);
                Version++;
            }
        }
    }

    /// <summary>
    /// Shared result instances pairing a pass flag with a reason text; only DebugIgnoreHide and
    /// Success pass.
    /// </summary>
    private static class ReasonedResults
    {
        public static ReasonedResult FilterIsDisabled = new(false, "Filter is disabled");
        public static ReasonedResult CoordinateIsCleared = new(false, "Coordinate is cleared");
        public static ReasonedResult DebugIgnoreHide = new(true, "Debug ignore hide");
        public static ReasonedResult PreferencesPrevented = new(false, "Preferences Prevented");
        public static ReasonedResult HidesSelf = new(false, "Hides Self");
        public static ReasonedResult AnyFsmFlagsTriggered = new(false, "Fsm flags triggered");
        public static ReasonedResult HierarchyHides = new(false, "Hierarchy hides");
        public static ReasonedResult ReasonToHide = new(false, "Reason to hide");
        public static ReasonedResult QuickMapDoesntAllow = new(false, "Quick map doesn't allow");
        public static ReasonedResult Success = new(true, "Incomplete Entry");
    }

    public void Scan()
    {
        if (!ModMapData.Ready) return;
        if (!Utils.TryGetMap(out var map)) return;
        if (!GameManager.UnsafeInstance) return;

        // Timed only for the log line below.
        var timer = new Stopwatch();
        timer.Start();

        Visible.Clear();
        FastScanEntries.Clear();

        // Every icon is tested with self-hiding checked and clearing checked by default.
        foreach (var coordinate in ModMapData.Icons)
        {
            if (DisplayableLocation(coordinate, true))
            {
                Visible.Add(coordinate);
                if (coordinate.Hierarchy.CleanScenePath == GameManager.instance.sceneName)
                {
                    FastScanEntries.Add(coordinate);
                }
            }
        }

        timer.Stop();

        Mod.Log.LogInfo($"Scanned coordinates, {Visible.Count} visible, took {timer.ElapsedMilliseconds}ms");
        Version++;
    }

    public bool DisplayableLocation(IMapIcon coord, bool checkSelf, bool checkClear = true)
    {
        return DisplayableLocationVerbose(coord, checkSelf, checkClear).Passes;
    }
    
    /// <summary>
    /// Checks run in a fixed order and the first failing one is returned. A passing DebugIgnoreHide
    /// skips every check after it, while the filter and clear checks still apply before it.
    /// </summary>
    public ReasonedResult DisplayableLocationVerbose(IMapIcon coord, bool checkSelf, bool checkClear = true)
    {
        if (coord.Filter is not null)
        {
            // An icon whose filter has no matching toggle is not filtered out.
            if (ModOptions.Toggles.TryGetValue(coord.Filter.NameKey, out var filterToggle))
            {
                if (!filterToggle.Value) return ReasonedResults.FilterIsDisabled;
            }
        }

        if (checkClear && coord.CoordinateIsCleared())
        {
            return ReasonedResults.CoordinateIsCleared;
        }

        if (ModOptions.DebugIgnoreHide.Value)
        {
            return ReasonedResults.DebugIgnoreHide;
        }


        if (!CanPreferencesDisplay(coord))
        {
            return ReasonedResults.PreferencesPrevented;
        }

        // needs to be checked after completion (for reveals)
        if (checkSelf && coord.HidesSelf)
        {
            return ReasonedResults.HidesSelf;
        }

        if (AnyFsmFlagsTriggered(coord))
        {
            return ReasonedResults.AnyFsmFlagsTriggered;
        }


        if (DoesHierarchyHaveReasonToHide(coord))
        {
            return ReasonedResults.HierarchyHides;
        }

        if (coord.HasReasonToHide())
        {
            return ReasonedResults.ReasonToHide;
        }
        

        if (!QuickMapAllows(coord))
        {
            return ReasonedResults.QuickMapDoesntAllow;
        }

        return ReasonedResults.Success;
    }

    private bool QuickMapAllows(IMapIcon coord)
    {
        // Without a zone change since the last scan, icons are never hidden by the map layout.
        if (!_respectMinimap) return true;
        if (_lastMapZone is not null && MapUtils.TryGetMapCache(coord, out var caches))
        {
            // Only the first cached map entry is consulted; its parent being inactive hides the
            // icon.
            if (!caches[0].mapParent.Parent.activeSelf)
            {
                return false;
            }
        }

        return true;
    }

    private bool CanPreferencesDisplay(IMapIcon coord)
    {
        var timingPreference = ModOptions.AreaDisplayTiming.Value;
        var isCurrentArea = GameManager.UnsafeInstance.sceneName == coord.Hierarchy.CleanScenePath;
        // The current scene counts as visited without consulting the player's visited or mapped
        // lists.
        var isVisited = isCurrentArea;
        // For example, with Mapped timing an icon in another scene absent from scenesMapped
        // returns false, while with Always it falls through to the location check.
        switch (timingPreference)
        {
            case Preferences.AreaDisplayTimingPreference.Sketched:
                if (!isVisited)
                    if (!PlayerData._instance.scenesVisited.Contains(coord.Hierarchy.CleanScenePath))
                        return false;
                break;
            case Preferences.AreaDisplayTimingPreference.Mapped:
                if (!isVisited)
                    if (!PlayerData._instance.scenesMapped.Contains(coord.Hierarchy.CleanScenePath))
                        return false;
                break;
            case Preferences.AreaDisplayTimingPreference.Always:
            default:
                break;
        }

        // CurrentArea hides every icon outside the current scene, whatever the timing setting
        // allowed.
        var locationPreference = ModOptions.AreaDisplayLimitation.Value;
        switch (locationPreference)
        {
            case Preferences.AreaDisplayLimitationPreference.CurrentArea:
                if (!isCurrentArea)
                    return false;
                break;
            case Preferences.AreaDisplayLimitationPreference.Unlimited:
            default:
                break;
        }

        return true;
    }

    private static bool AnyFsmFlagsTriggered(IMapIcon coord)
    {
        foreach (var flag in coord.Flags)
        {
            if (flag.IsBool)
            {
                var booleanValue = PlayerData.instance.GetBool(flag.DataKey);
                // DataValue must be exactly "true" to expect true; any other text expects false. A
                // match hides the icon.
                var expectedBooleanValue = flag.DataValue == "true";
                if (booleanValue == expectedBooleanValue) return true;
            }
        }
        return false;
    }

    public bool DoHierarchyParentsHideIcon(IMapIcon coord, Serialized.Hierarchy hierarchy)
    {
        // Parents are consulted only when the first transform's controls name equals the icon id;
        // each parent is tested without its own self-hiding, and any non-displayable parent hides
        // the icon.
        if (hierarchy.Transforms[0].Controls.Name == coord.Id)
        {
            foreach (var iconParent in coord.RelevantParents)
            {
                if (!DisplayableLocation(iconParent, false))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool DoesHierarchyHaveReasonToHide(IMapIcon icon)
    {
        var hierarchy = icon.Hierarchy;
        bool checkSelf = icon.ChecksSelfEnabled;
        // Walks from the last transform down to index 0, so any level can hide the icon through
        // activators, player data flags or, when the icon checks itself, a disabled transform.
        for (var parentIndex = hierarchy.Transforms.Count - 1; parentIndex >= 0; parentIndex--)
        {
            var controls = hierarchy.Transforms[parentIndex].Controls;
            if (ActivatorHidesThis(hierarchy.Transforms, parentIndex)) return true;
            // Hides once the counter reaches the threshold, e.g. a stored value of 3 with
            // CustomIntValue 3 hides.
            if (!string.IsNullOrEmpty(controls.CustomIntFlag) &&
                PlayerData.instance.GetInt(controls.CustomIntFlag) >= controls.CustomIntValue) return true;
            if (!string.IsNullOrEmpty(controls.DisableIfFalse) &&
                !PlayerData.instance.GetBool(controls.DisableIfFalse)) return true;
            if (!string.IsNullOrEmpty(controls.DisableIfTrue) &&
                PlayerData.instance.GetBool(controls.DisableIfTrue)) return true;
            if (!string.IsNullOrEmpty(controls.CustomBoolFlag) &&
                PlayerData.instance.GetBool(controls.CustomBoolFlag)) return true;
            // Disabled transforms only hide icons that opt into self-enabled checks.
            if (checkSelf && !controls.Enabled) return true;
        }

        if (DoHierarchyParentsHideIcon(icon, hierarchy))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks at transforms from the last one down to startIndex for quest, player data and tool
    /// entries naming the target; a SetOff entry that is fulfilled or a SetOn entry that is not
    /// fulfilled hides it.
    /// </summary>
    private bool ActivatorHidesThis(List<Serialized.TransformData> transforms, int startIndex)
    {
        var target = transforms[startIndex];
        for (var parentIndex = transforms.Count - 1; parentIndex >= startIndex; parentIndex--)
        {
            var controls = transforms[parentIndex].Controls;
            foreach (var quest in controls.Quest)
            {
                if (quest.SetOff == target.Controls.Name && quest.IsFulfilled) return true;
                if (quest.SetOn == target.Controls.Name && !quest.IsFulfilled) return true;
            }

            foreach (var playerData in controls.PlayerDataTests)
            {
                if (playerData.SetOff == target.Controls.Name && playerData.IsFulfilled) return true;
                if (playerData.SetOn == target.Controls.Name && !playerData.IsFulfilled) return true;
            }

            foreach (var tool in controls.Tool)
            {
                if (tool.SetOff == target.Controls.Name && tool.IsFulfilled) return true;
                if (tool.SetOn == target.Controls.Name && !tool.IsFulfilled) return true;
            }
        }

        return false;
    }
}
