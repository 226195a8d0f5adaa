/*
 * Finds, for any scene, a transition that leads toward a root scene, using a fixed set of
 * transition points passed in at construction. The constructor builds a reverse graph keyed by
 * target scene and runs a breadth-first search outward from every root-like scene. That search
 * records each scene's hop count and first step, and the constructor then derives the step lookup
 * that TryGetOnePointCloserToRoot reads from. All scene names are normalized and compared
 * case-insensitively, and nothing changes after construction.
 */
using System;
using System.Collections.Generic;

namespace Meltavio.CompletionistMap;

public sealed class TransitionsToRootNavigatorV1 : ITransitionsToRootNavigator
{
    public readonly string _rootScene;
    /// <summary>
    /// Hop count from each scene to the nearest root. Roots are 0.
    /// </summary>
    private readonly Dictionary<string, int> _distToRoot;
    /// <summary>
    /// For each non-root scene the search reaches, the transition point in that scene whose target
    /// is one hop closer to a root.
    /// </summary>
    private readonly Dictionary<string, Serialized.TransitionPointData> _firstStepFromScene;
    /// <summary>
    /// Maps a scene to the first step of the scene that its own first step leads to, which is the
    /// point one hop further on.
    /// </summary>
    private readonly Dictionary<string, Serialized.TransitionPointData> _nextStepObject;
    /// <summary>
    /// The first transition, in input order, that targets each scene. This is the fallback when a
    /// scene has no distance.
    /// </summary>
    private readonly Dictionary<string, Serialized.TransitionPointData> _anyIncomingToScene;

    /// <summary>
    /// Turns backslashes into slashes and trims. Null passes through as null.
    /// </summary>
    private static string Normalize(string s) => s?.Replace('\\', '/').Trim();

    /// <summary>
    /// True for the root itself or a name that continues it after "_" or ".", ignoring case. For
    /// example, root "Town" matches "town_02" and "Town.B" but not "Townhall".
    /// </summary>
    private static bool IsRootLike(string scene, string root)
    {
        if (scene == null || root == null) return false;

        if (scene.Equals(root, StringComparison.OrdinalIgnoreCase)) return true;

        if (scene.StartsWith(root + "_", StringComparison.OrdinalIgnoreCase)) return true;

        if (scene.StartsWith(root + ".", StringComparison.OrdinalIgnoreCase)) return true;

        return false;
    }


    public TransitionsToRootNavigatorV1(
        IEnumerable<Serialized.TransitionPointData> points,
        string rootScene)
    {
        // Normalize keeps null, so a null root throws here.
        _rootScene = Normalize(rootScene) ?? throw new ArgumentNullException(nameof(rootScene));

        _distToRoot = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        _firstStepFromScene = new Dictionary<string, Serialized.TransitionPointData>(StringComparer.OrdinalIgnoreCase);
        _nextStepObject = new Dictionary<string, Serialized.TransitionPointData>(StringComparer.OrdinalIgnoreCase);
        _anyIncomingToScene = new Dictionary<string, Serialized.TransitionPointData>(StringComparer.OrdinalIgnoreCase);

        var incoming = new Dictionary<string, List<Serialized.TransitionPointData>>(StringComparer.OrdinalIgnoreCase);
        var scenes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Build incoming reverse graph: to[targetScene] contains points whose start scene is from[fromScene]
        // Represent as: incoming[to] = list of TransitionPointData which has CleanScenePath=from, TargetScene=to
        foreach (var p in points)
        {
            var from = Normalize(p?.Hierarchy?.CleanScenePath);
            var to = Normalize(p?.TargetScene);

            // Scenes are collected even from points that lack one end, so they can still count as
            // roots.
            if (!string.IsNullOrEmpty(from)) scenes.Add(from);
            if (!string.IsNullOrEmpty(to)) scenes.Add(to);

            if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to))
                continue;

            if (!incoming.TryGetValue(to, out var list))
            {
                list = new List<Serialized.TransitionPointData>();
                incoming[to] = list;
            }

            list.Add(p);

            if (!_anyIncomingToScene.ContainsKey(to))
                _anyIncomingToScene[to] = p;
        }

        var roots = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var s in scenes)
            if (IsRootLike(s, _rootScene))
                roots.Add(s);

        // If no scene seen is root-like, the root name itself is seeded so that it still gets
        // distance 0.
        if (roots.Count == 0)
            roots.Add(_rootScene);

        // BFS distance from roots using reverse edges:
        // neighbors of S via incoming[S]: those point objects have TargetScene == S,
        // and CleanScenePath gives the predecessor scene.
        var q = new Queue<string>();
        foreach (var r in roots)
        {
            _distToRoot[r] = 0;
            q.Enqueue(r);
        }

        while (q.Count > 0)
        {
            var cur = q.Dequeue();

            if (!incoming.TryGetValue(cur, out var preds))
                continue;

            var next = _distToRoot[cur] + 1;

            for (int i = 0; i < preds.Count; i++)
            {
                var p = preds[i];
                var pred = Normalize(p.Hierarchy?.CleanScenePath);

                if (string.IsNullOrEmpty(pred))
                    continue;

                // Each scene keeps the first predecessor link found, so when hop counts are equal
                // the input order decides the step.
                if (_distToRoot.ContainsKey(pred))
                    continue;

                _distToRoot[pred] = next;
                _firstStepFromScene[pred] = p;
                q.Enqueue(pred);
            }
        }

        // For a chain A to B to Root: B has distance 1 and A has 2. A's first step targets B, so
        // A's entry here is B's first step, the point in B that leads to Root. Scenes one hop from
        // a root get no entry, because roots have no first step.
        foreach (var (scene, stepToward) in _firstStepFromScene)
        {
            var toward = Normalize(stepToward.TargetScene);
            if (toward == null) continue;

            if (_firstStepFromScene.TryGetValue(toward, out var nextStep))
                _nextStepObject[scene] = nextStep;
        }
    }

    public bool TryGetOnePointCloserToRoot(
        string currentScene,
        out Serialized.TransitionPointData oneCloserToRoot,
        out int jumpsDistanceFromRoot)
    {
        var c = Normalize(currentScene);

        oneCloserToRoot = null;
        jumpsDistanceFromRoot = -1;

        if (c == null)
            return false;

        // If we have a reverse-BFS distance to root, use it as “jumps from root”
        if (this._distToRoot.TryGetValue(c, out var dist))
        {
            // Known scenes report their distance even when no step is returned. For example, B in
            // the chain above reports 1 and returns false.
            jumpsDistanceFromRoot = dist;
            if (_nextStepObject.TryGetValue(c,out var sdat))
            {
                oneCloserToRoot = sdat;
                return true;
            }

            // There is no detour path, meaning that you want to go away from root. (also shouldnt happen)
            return false;
        }

        // Fallback: if we cannot compute distance, at least provide a first step.
        // This is not BFS distance, but keeps the method functional.
        if (_anyIncomingToScene.TryGetValue(c, out var any))
        {
            oneCloserToRoot = any;
            return true;
        }

        return false;
    }
}
