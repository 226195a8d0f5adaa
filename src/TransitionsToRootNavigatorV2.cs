/*
 * Answers routing questions over scene connections that callers register, and points toward one
 * fixed center scene. Register adds TransitionPointConnection edges grouped by start scene.
 * TryGetPath runs a breadth-first search over those edges, and Reconstruct walks the parent links
 * back into an ordered list. TryGetOnePointCloserToRoot uses that path toward the center scene.
 * Scene names match by ordinal, case-sensitive comparison, and queries find nothing until edges
 * are registered.
 */
using System;
using System.Collections.Generic;

namespace Meltavio.CompletionistMap;

public sealed class TransitionsToRootNavigatorV2 : ITransitionsToRootNavigator
{
    /// <summary>
    /// Outgoing edges keyed by StartLocationName. Duplicate connections are kept.
    /// </summary>
    private readonly Dictionary<string, List<TransitionPointConnection>> _outgoing
        = new Dictionary<string, List<TransitionPointConnection>>(StringComparer.Ordinal);

    private string _centerScene;

    public void Register(TransitionPointConnection pointConnection)
    {
        if (pointConnection == null) return;

        // Connections with a null scene on either side are dropped silently.
        if (pointConnection.StartLocationName == null || pointConnection.EndLocationName == null) return;
        if (!_outgoing.TryGetValue(pointConnection.StartLocationName, out var list))
        {
            list = new List<TransitionPointConnection>();
            _outgoing[pointConnection.StartLocationName] = list;
        }

        list.Add(pointConnection);
    }

    public void Register(IEnumerable<TransitionPointConnection> points)
    {
        if (points == null) return;
        foreach (var p in points)
            this.Register(p);
    }

    /// <summary>
    /// Removes the edges only; the center scene stays.
    /// </summary>
    public void Clear()
        => this._outgoing.Clear();

    /// <summary>
    /// Returns the path with the fewest hops. Start equal to end succeeds with an empty path, and
    /// when no route exists the result is false with an empty list.
    /// </summary>
    public bool TryGetPath(string startLocation, string endLocation, out List<TransitionPointConnection> path)
    {
        path = new List<TransitionPointConnection>();

        if (startLocation == null || endLocation == null)
            return false;

        if (string.Equals(startLocation, endLocation, StringComparison.Ordinal))
            return true;

        var queue = new Queue<string>();
        var visited = new HashSet<string>(StringComparer.Ordinal);
        var parent = new Dictionary<string, (string scene, TransitionPointConnection via)>(StringComparer.Ordinal);

        queue.Enqueue(startLocation);
        visited.Add(startLocation);

        while (queue.Count > 0)
        {
            var scene = queue.Dequeue();

            if (!_outgoing.TryGetValue(scene, out var edges))
                continue;

            for (int i = 0; i < edges.Count; i++)
            {
                var p = edges[i];
                var next = p.EndLocationName;

                // Scenes are marked visited when first queued, so the first edge that reaches a
                // scene becomes its parent and each scene is expanded once.
                if (!visited.Add(next))
                    continue;

                parent[next] = (scene, p);

                if (string.Equals(next, endLocation, StringComparison.Ordinal))
                    return Reconstruct(parent, startLocation, endLocation, out path);

                queue.Enqueue(next);
            }
        }

        return false;
    }

    /// <summary>
    /// Follows parent links from end back to start, collecting edges, then reverses them. For
    /// example, parents B=(A,e1) and C=(B,e2) give [e2,e1], reversed to [e1,e2].
    /// </summary>
    private static bool Reconstruct(
        Dictionary<string, (string scene, TransitionPointConnection via)> parent,
        string start,
        string end,
        out List<TransitionPointConnection> path)
    {
        path = new List<TransitionPointConnection>();
        var cur = end;

        while (!string.Equals(cur, start, StringComparison.Ordinal))
        {
            if (!parent.TryGetValue(cur, out var link))
                return false;

            path.Add(link.via);
            cur = link.scene;
        }

        path.Reverse();
        return true;
    }


    // the far root transition scene that we need to find.
    // also location name is the scene
    public bool TryGetOnePointCloserToRoot(
        string currentScene,
        out Serialized.TransitionPointData oneCloserToRoot,
        out int jumpsDistanceFromRoot)
    {
        oneCloserToRoot = null;
        // The distance output is left at 0 in every case.
        jumpsDistanceFromRoot = 0;
        if (!TryGetPath(currentScene, _centerScene, out var path))
            return false;

        // An empty path means the current scene is the center scene, so there is no step to take.
        if (path.Count == 0)
            return false;

        oneCloserToRoot = path[0].StartPointData;
        // For a path A to B to Center queried from A, the first edge starts in A, so the result is
        // its end point, which is located in B.
        if (currentScene == path[0].StartLocationName)
            oneCloserToRoot = path[0].EndPointData; //if the current scene is exactly the same as the startScene
        return true;
    }

    public TransitionsToRootNavigatorV2(string centerScene)
    {
        this._centerScene = centerScene;
    }
}
