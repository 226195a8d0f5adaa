/*
 * Converts marker world positions into screen coordinates of the map's decorator camera, and looks
 * up the game's map cache and the mod's scene data for a coordinate with a scene hierarchy.
 * TryGetMapPoint first gets the cache list through TryGetMapCache and then the mod's mapped scene;
 * TryGetPosition takes both and asks the game map for a map position. The two camera getters
 * locate fixed scene-graph paths and return the target camera, mesh quad transform and source
 * camera as a tuple for MapCameraToScreenSpace.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meltavio.CompletionistMap;

public class MapUtils
{
    public static (Camera MapCam, Transform, Camera) GetMapCamera()
    {
        var cameraRenderToMesh =
            GameObject
                .Find("/_GameCameras/HudCamera/In-game/Game Map Rendering/Map Camera")
                .GetComponent<CameraRenderToMesh>();

        return (cameraRenderToMesh.targetCamera, cameraRenderToMesh.meshRenderer.transform, cameraRenderToMesh.sourceCamera);
    }

    public static (Camera, Transform, Camera) GetDecoratorCamera()
    {
        var cameraRenderToMesh =
            GameObject
                .Find("/_GameCameras/HudCamera/In-game/Game Map Rendering/Decorator Camera")
                .GetComponent<CameraRenderToMesh>();

        return (cameraRenderToMesh.targetCamera, cameraRenderToMesh.meshRenderer.transform, cameraRenderToMesh.sourceCamera);
    }

    // Steps: World Point -> Map Camera Viewport Space -> Mesh Quad Space -> World Space -> Screen space of Decorator Camera
    public static Vector2 MapCameraToScreenSpace(Vector2 markerPositionInWorldSpace,
        (Camera mapCamera, Transform meshQuad, Camera decoratorCamera) set)
    {
        var mapSpacePosition = set.mapCamera.WorldToViewportPoint(markerPositionInWorldSpace);
        // Viewport coordinates run 0 to 1, so subtracting 0.5 moves the viewport centre to the
        // quad's local origin; for example viewport (0.75, 0.5) becomes (0.25, 0).
        var r = new Vector2(-0.5f, -0.5f) + (Vector2)mapSpacePosition;
        var rSpace = set.meshQuad.TransformPoint(r);
        return set.decoratorCamera.WorldToScreenPoint(rSpace);
    }

    public static bool TryGetPosition(MapIcon.IHaveHierarchy coord,
        List<GameMap.ZoneInfo.MapCache> mapCache, ModMapData.MappedScene mappedScene, out Vector2 mapPosition)
    {
        mapPosition = Vector2.zero;
        if (!Utils.TryGetMap(out var gameMap))
            return false;

        // Only the first cache entry is used, so mapCache must hold at least one element.
        var firstMapCache = mapCache[0];
        var sceneZone = gameMap.GetMapZoneFromSceneName(firstMapCache.sceneName);
        gameMap.GetSceneInfo(firstMapCache.sceneName, sceneZone, out var mapScene, out var _, out var sceneOffset);
        mapPosition = gameMap.GetMapPosition(coord.WorldPosition(), mapScene, firstMapCache.gameObject, sceneOffset,
            mappedScene.Size);
        return true;
    }

    public static bool TryGetMapCache(MapIcon.IHaveHierarchy coord,
        out List<GameMap.ZoneInfo.MapCache> mapCache)
    {
        // On failure the out value is null despite the non-nullable type, so callers must check
        // the return value.
        mapCache = null!;
        if (!Utils.TryGetMap(out var gameMap))
            return false;

        // An exact key match is tried first; the loop below is only the case-insensitive fallback.
        var scene = coord.Hierarchy.CleanScenePath;
        if (gameMap.mapCaches.TryGetValue(scene, out mapCache))
            return true;

        // Compare every key and find if any of then match (case insensitive)
        foreach (var key in gameMap.mapCaches.Keys)
        {
            if (!key.Equals(scene, StringComparison.InvariantCultureIgnoreCase))
                continue;

            if (!gameMap.mapCaches.TryGetValue(key, out mapCache))
                return false;

            return true;
        }

        return false;
    }

    public static bool TryGetMapPoint(MapIcon.IHaveHierarchy coord, out List<GameMap.ZoneInfo.MapCache> mapCache,
        out ModMapData.MappedScene mappedScene)
    {
        mapCache = null!;
        mappedScene = null!;

        if (!TryGetMapCache(coord, out mapCache))
            return false;

        // MapScenePath overrides ActualScenePath when set, while the cache lookup above uses
        // CleanScenePath.
        var scene = coord.Hierarchy.MapScenePath ?? coord.Hierarchy.ActualScenePath;
        if (!ModMapData.Scenes.TryGetValue(scene, out mappedScene))
            return false;

        return true;
    }
}
