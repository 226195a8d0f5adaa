/*
 * Handles pointer events on one filter row of the map options panel; MapOptionsUI adds it to each
 * row and sets MapFilter and HoverUI. Hovering asks HoverUI to show the filter's category name,
 * and leaving clears only that request. A left press flips the filter's entry in
 * ModOptions.Toggles. Entering a row with the left button already held flips it too, so dragging
 * across rows toggles each one passed. A right press flashes the filter's uncleared markers, and a
 * middle press flashes all of them. Two private helpers write numbered, sorted marker listings for
 * the filter to the mod log.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.EventSystems;
using Meltavio.CompletionistMap.MapIcon;

namespace Meltavio.CompletionistMap.Menu
{
    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    [SuppressMessage("ReSharper", "ConvertToUsingDeclaration")]
    [SuppressMessage("ReSharper", "RedundantEmptyFinallyBlock")]
    public class FilterToggleButton : MonoBehaviour,
        IPointerEnterHandler,
        IPointerDownHandler,
        IPointerExitHandler
    {
        /// <summary>
        /// Both fields are set by MapOptionsUI right after it adds the component; a null HoverUI
        /// only disables the tooltip.
        /// </summary>
        public IMapFilter MapFilter;
        public MapOptionsUI HoverUI;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (HoverUI) HoverUI.RequestDisplay(this, MapFilter.DisplayNameCategory);

            // pointerPress is set only while a press is in progress, so a plain hover does not
            // toggle.
            if (eventData.button == PointerEventData.InputButton.Left && eventData.pointerPress)
            {
                Click();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (HoverUI) HoverUI.ClearRequest(this);
        }

        public void Click()
        {
            // Filters with no entry in ModOptions.Toggles are left unchanged.
            if (ModOptions.Toggles.TryGetValue(MapFilter.NameKey, out var setting))
            {
                setting.Value = !setting.Value;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Each button is checked on its own; only one matches a given event.
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                PingAllMarkersOfFilter();
            }
            if (eventData.button == PointerEventData.InputButton.Middle)
            {
                PingAllMarkersOfFilter(true);
            }
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Click();
            }
        }

        /// <summary>
        /// Lists markers of this filter that the scanner would display and that count toward
        /// totals, one line each as popup name (for items), Id, Details and scene path.
        /// </summary>
        private void PrintAllUnclearedMarkersForFilter()
        {
            var scanner = FindFirstObjectByType<MapScanner>();
            var markerRenderer = FindFirstObjectByType<MapMarkerRenderer>();
            List<string> list = new List<string>();
            foreach (var kvp in markerRenderer.Markers)
            {
                // Markers hidden from the count are left out, so the list matches the counted
                // total.
                if (kvp.Key.Filter == MapFilter && scanner.DisplayableLocation(kvp.Key, true, false) && !kvp.Key.HiddenFromCount)
                {
                    if (kvp.Key is PersistentBoolItemMapIcon a && a.Item)
                    {
                        list.Add(a.Item.GetPopupName() + " | " + kvp.Key.Id + " | " + kvp.Key.Details + " | " + kvp.Key.Hierarchy.CleanScenePath);

                    }
                    else
                    {
                        list.Add(kvp.Key.Id + " | " + kvp.Key.Details + " | " + kvp.Key.Hierarchy.CleanScenePath);
                    }
                }
            }
            markerRenderer.PushOverlappingMarkers(true);

            // Sorting comes before numbering, so numbers follow alphabetical order, e.g. entry "B"
            // after "A" becomes "2 | B".
            list.Sort();
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = $"{i + 1} | {list[i]}";
            }

            Mod.Log.LogInfo("\n" + string.Join("\n", list));

        }


        /// <summary>
        /// Like the listing above, but it includes markers whether or not they are displayable.
        /// Each line adds the cleared state and the CountKey, and item lines also add the item's
        /// object name.
        /// </summary>
        private void PrintAllMarkersForFilter()
        {
            var markerRenderer = FindFirstObjectByType<MapMarkerRenderer>();
            List<string> list = new List<string>();
            foreach (var kvp in markerRenderer.Markers)
            {
                if (kvp.Key.Filter == MapFilter && !kvp.Key.HiddenFromCount)
                {
                    if (kvp.Key is PersistentBoolItemMapIcon a && a.Item)
                    {
                        list.Add(a.Item.GetPopupName() + $", {kvp.Key.CoordinateIsCleared()}, {a.Item.name} | " + kvp.Key.Id + " | " + kvp.Key.Details + " | " + kvp.Key.Hierarchy.CleanScenePath + " | " + kvp.Key.CountKey);

                    }
                    else
                    {
                        list.Add($"{kvp.Key.Id}, {kvp.Key.CoordinateIsCleared()}" + " | " + kvp.Key.Details + " | " + kvp.Key.Hierarchy.CleanScenePath + " | " + kvp.Key.CountKey);
                    }
                }
            }
            markerRenderer.PushOverlappingMarkers(true);

            list.Sort();
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = $"{i + 1} | {list[i]}";
            }

            Mod.Log.LogInfo("\n" + string.Join("\n", list));

        }


        /// <summary>
        /// The marker root is activated first, because a hidden marker would otherwise not play its
        /// flash. The activeInHierarchy check skips the animation while a parent is inactive.
        /// </summary>
        private void PingAllMarkersOfFilter(bool includeCleared = false)
        {
            var markerRenderer = FindFirstObjectByType<MapMarkerRenderer>();
            // Returns quietly when no marker renderer exists in the scene.
            if (!markerRenderer) return;
            foreach (var kvp in markerRenderer.Markers)
            {
                if (kvp.Key.Filter == MapFilter)
                {
                    // The right button passes false, so cleared markers are skipped; the middle
                    // button passes true and flashes every marker of the filter.
                    if (includeCleared || !kvp.Key.CoordinateIsCleared())
                    {
                        kvp.Value.Root.SetActive(true);
                        if (kvp.Value.Root.activeInHierarchy)
                        {
                            kvp.Value.Root.GetComponent<MarkerAnimation>().DoAnimationRoutine();
                        }
                    }
                }
            }
        }
    }
}
