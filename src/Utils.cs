/*
 * Helpers shared across the mod. JustPressed detects key presses by remembering each key's state
 * from the previous call. IsMapOpen finds the game's map quad once and then checks whether it is
 * active. Others include a cached-map accessor and quest-name filtering. The rest work on
 * serialized icon hierarchies: moving the leaf transform, finding icons whose objects are
 * ancestors of another icon's object, and, in ExtensionMethods, summing a world position and
 * joining a path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using HutongGames.PlayMaker;
using InControl;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Meltavio.CompletionistMap.MapIcon;

namespace Meltavio.CompletionistMap
{
    public static class Utils
    {
        /// <summary>
        /// Key state seen on the previous JustPressed call for each key.
        /// </summary>
        private static readonly Dictionary<Key, bool> _state = new();

        private static GameObject _mapQuads;
        public static GameMap CachedMap;

        /// <summary>
        /// The first call for a key only records its state and returns false. After that, it
        /// returns true only on a change to pressed; a release updates the state and returns false.
        /// Calls must come every frame, or a press and release between calls are missed.
        /// </summary>
        public static bool JustPressed(Key key)
        {
            bool state = InputManager.KeyboardProvider?.GetKeyIsPressed(key) ?? false;
            if (!_state.TryGetValue(key, out bool lastFrame))
            {
                _state[key] = lastFrame = state;
            }

            if (lastFrame != state)
            {
                _state[key] = state;
                return state;
            }
            
            return false;
        }

        public static bool IsMapOpen()
        {
            // Searched again on each call while not found or destroyed.
            if (!_mapQuads)
            {
                _mapQuads = GameObject.Find("_GameCameras/HudCamera/In-game/Game Map Quads/Game Map Quad");
            }
            return _mapQuads && _mapQuads.activeSelf;
        }
        public static float Scroll() => InputManager.MouseProvider?.GetDeltaScroll() ?? 0f;

        public static bool TryGetMap([NotNullWhen(true)] out GameMap map)
        {
            map = CachedMap;
            // Unity's bool conversion makes this false for a null or destroyed map.
            return map;
        }

        public static void Move(this IHaveHierarchy icon, float x, float y)
        {
            // Only the leaf entry's local position changes, which shifts the object relative to
            // its parent.
            var t = icon.Hierarchy.Transforms[0];
            t.LocalPosition.X += x;
            t.LocalPosition.Y += y;
        }

        public static bool IsQuestOkayToMakeAnEntryFor(string questid)
        {
            return !questid.Contains("Courier Delivery");
        }

        /// <summary>
        /// An icon's object is an ancestor when its hierarchy, leaf first, matches the top of the
        /// coord's hierarchy: Transforms[0] is the object itself and the last entry the scene root.
        /// </summary>
        public static void TryFindingRelevantParents<T>(IMapIcon coord, List<T> icons) where T : IMapIcon
        {
            coord.RelevantParents ??= new List<IMapIcon>();
            var own = coord.Hierarchy.Transforms;
            foreach (var icon in icons)
            {
                var other = icon.Hierarchy.Transforms;
                // The icon itself, empty hierarchies and ones not strictly shorter than the
                // coord's are skipped.
                if (ReferenceEquals(icon, coord) || other.Count == 0 || other.Count >= own.Count) continue;
                if (icon.Hierarchy.CleanScenePath != coord.Hierarchy.CleanScenePath) continue;
                // With own of 5 entries and other of 3, the offset is 2, so other[0..2] is
                // compared with own[2..4].
                var offset = own.Count - other.Count;
                var isAncestor = true;
                for (int i = 0; i < other.Count && isAncestor; i++)
                    isAncestor = other[i].Controls?.Name == own[offset + i].Controls?.Name;
                if (isAncestor && !coord.RelevantParents.Contains(icon))
                    coord.RelevantParents.Add(icon);
            }
        }

        public static TMProOld.TextMeshPro CreateText(TMProOld.TextMeshPro originalText, GameObject holder)
        {
            var clone = UnityEngine.Object.Instantiate(originalText.transform, holder.transform, false);
            // With TextScale 1 the text sits 0.4 units below the holder.
            clone.SetLocalPositionAndRotation(new Vector3(0, -0.1f + -0.3f * MapStylingParameters.TextScale, 0), Quaternion.identity);
            clone.transform.localScale *= MapStylingParameters.TextScale;
            var tmp = clone.GetComponent<TMProOld.TextMeshPro>();
            tmp.text = string.Empty;
            return tmp;
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// Sums local positions from WorldPositionRootLevel to the last entry; rotation and scale
        /// are ignored. For example, offsets (1,0) and (2,3) give (3,3).
        /// </summary>
        public static Vector2 WorldPosition(this IHaveHierarchy hierarchyHolder)
        {
            var position = Vector2.zero;
            for (int i = hierarchyHolder.Hierarchy.WorldPositionRootLevel; i < hierarchyHolder.Hierarchy.Transforms.Count; i++)
            {
                var level = hierarchyHolder.Hierarchy.Transforms[i];
                position += level.LocalPosition.V2();
            }
            return position;
        }


        /// <summary>
        /// Builds the path root first and leaf last, joined by "/"; an empty hierarchy gives null.
        /// </summary>
        public static string FullPath(this IHaveHierarchy hierarchyHolder)
        {
            string result = null;
            for (int i = hierarchyHolder.Hierarchy.Transforms.Count - 1; i >= 0; i--)
            {
                var level = hierarchyHolder.Hierarchy.Transforms[i];
                if (result == null) result = level.Controls.Name;
                else result = result + "/" + level.Controls.Name;
            }
            return result;
        }
    }
}
