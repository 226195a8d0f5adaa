/*
 * A map icon for a breakable object whose remaining hit count is saved as a persistent int. The
 * icon counts as cleared when the saved value for its scene and leaf object name is at or below
 * zero. FastScanWhetherCoordinateIsComplete answers the same question from the live object's
 * BreakableHolder instead. The constructor picks the icon's filter from words in the object name.
 * Stylize copies that filter's colour, scale and optional sprite onto a marker through one
 * ColorCarrier shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltavio.CompletionistMap.MapIcon
{
    public class BreakableIntIcon : IMapIcon, IHaveHierarchy
    {
        public Serialized.Hierarchy Hierarchy { get; }
        public List<Serialized.FsmFlag> Flags { get; }
        public string Id { get; }
        public string Details { get; }
        public string Localized { get; }
        public bool HidesSelf { get; }
        public bool ChecksSelfEnabled { get; }
        public IMapFilter Filter { get; }
        public bool HiddenFromCount { get; set; }

        private readonly int CountToReach;
        /// <summary>
        /// Shared by all instances, so Stylize clears it before each use; otherwise values left by
        /// the previous icon's filter would carry over.
        /// </summary>
        private static ColorCarrier _carrier = new ColorCarrier();

        public bool CoordinateIsCleared()
        {
            // The save record is keyed by the clean scene path and the name of Transforms[0], the
            // object itself; with no record, the icon counts as not cleared.
            if (SceneData.instance.persistentInts.TryGetValue(Hierarchy.CleanScenePath, Hierarchy.Transforms[0].Controls.Name, out var record))
            {
                return record.Value <= 0;
            }

            return false;
        }
        public bool HasReasonToHide()
        {
            return false;
        }

        public List<IMapIcon> RelevantParents { get; set; }
        public string CountKey { get; set; }

        public void Stylize(GameObject marker, SpriteRenderer renderer)
        {
            _carrier.Clear();
            Filter.Style(marker, _carrier);
            renderer.color = _carrier.color;
            renderer.transform.localScale = Vector3.one * _carrier.localScale;
            // The renderer keeps its current sprite unless the filter supplied one.
            if (_carrier.sprite)
            {
                renderer.sprite = _carrier.sprite;
            }
        }

        public BreakableIntIcon(Serialized.BreakableHolderData cache)
        {
            Hierarchy = cache.Hierarchy;
            Flags = new List<Serialized.FsmFlag>();
            RelevantParents = new List<IMapIcon>();
            Id = "Breakable Int";
            Details = cache.Hierarchy.Transforms[0].Controls.Name;
            // PollipHeart is the default; the checks below run in order, so a name containing both
            // "rosary" and "shard" ends up as ShellShard.
            Filter = MapFilters.PollipHeart;
            if (Details.Contains("rosary", System.StringComparison.InvariantCultureIgnoreCase))
            {
                Filter = MapFilters.Geo;
            }
            if (Details.Contains("shard", System.StringComparison.InvariantCultureIgnoreCase))
            {
                Filter = MapFilters.ShellShard;
            }

            CountToReach = cache.hitsLeft;
        }

        public bool FastScanWhetherCoordinateIsComplete()
        {
            // Details holds the leaf object name, so the search finds the object by name and
            // returns false when no such object is found.
            GameObject obj = GameObject.Find(Details);
            return obj && obj.TryGetComponent<BreakableHolder>(out var breakableHolder) && breakableHolder.hitsLeft <= 0;
        }
    }
}
