using System;
using HutongGames.PlayMaker;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Meltavio.CompletionistMap;

public class MapMovement : MonoBehaviour
{
    [Obsolete]
    private class VerybadOldSmoothMapDraggingUtils
    {
        private readonly bool _invertX = true;
        private readonly bool _invertY = true;
        private readonly bool _compensateForMapScale = true;

        private Vector2? _lastMouse;
        private Vector3 _lastDelta;
        private bool _lastHolding;

        public void DragMapExact(Transform gameMapTransform)
        {
            var (mapCam, mapPlane, decoCam) = MapUtils.GetMapCamera();

            bool holding = InputManager.MouseProvider?.GetButtonIsPressed(Mouse.LeftButton) ?? false;
            Vector2 currentMouse = ActionHelpers.GetMousePosition();

            // A press that starts over a UI element is treated as no press, so clicking UI buttons
            // never drags the map; once a drag has started, moving over UI keeps dragging.
            if (holding && !_lastHolding)
            {
                if (EventSystem.current.IsPointerOverGameObject())
                {
                    holding = false;
                }
            }

            // After release the last drag delta keeps being applied and decays by 0.96 each frame,
            // giving a glide; e.g. a 10-unit delta is about 6.6 after 10 frames.
            if (!holding)
            {
                _lastHolding = false;
                _lastMouse = null;
                gameMapTransform.position -= _lastDelta;
                _lastDelta *= 0.96f;
                return;
            }

            if (!_lastHolding)
            {
                _lastHolding = true;
                _lastMouse = currentMouse;
                return;
            }

            // Nothing to measure against until a previous mouse position exists, so the first held
            // frame only records it.
            if (_lastMouse is null) return;

            var ray1 = decoCam.ScreenPointToRay(new Vector3(_lastMouse.Value.x, _lastMouse.Value.y, 0f));
            var ray2 = decoCam.ScreenPointToRay(new Vector3(currentMouse.x, currentMouse.y, 0f));

            var normal = mapPlane.forward;
            var planePoint = mapPlane.position;

            // These denominators are zero when a ray runs parallel to the map plane, which makes
            // t1 or t2 infinite.
            float den1 = Vector3.Dot(normal, ray1.direction);
            float den2 = Vector3.Dot(normal, ray2.direction);

            float t1 = Vector3.Dot(normal, planePoint - ray1.origin) / den1;
            float t2 = Vector3.Dot(normal, planePoint - ray2.origin) / den2;

            Vector3 world1 = ray1.origin + ray1.direction * t1;
            Vector3 world2 = ray2.origin + ray2.direction * t2;

            Vector3 local1 = mapPlane.InverseTransformPoint(world1);
            Vector3 local2 = mapPlane.InverseTransformPoint(world2);

            var mf = mapPlane.GetComponent<MeshFilter>();
            var mesh = mf ? mf.sharedMesh : null;
            // Without a mesh the plane is treated as unit size, so the local delta is used
            // unscaled.
            var size = mesh ? mesh.bounds.size : new Vector3(1f, 1f, 1f);

            var localDelta = local2 - local1;
            // Normalizes the drag to a fraction of the plane's size; the 0.0001 floor keeps a flat
            // mesh from dividing by zero.
            var normalized = new Vector2(localDelta.x / Mathf.Max(0.0001f, size.x),
                localDelta.y / Mathf.Max(0.0001f, size.y));

            // The fraction is turned into map-camera world units by multiplying by the visible
            // width and height of the orthographic view.
            float orthoW = 2f * mapCam.orthographicSize * mapCam.aspect;
            float orthoH = 2f * mapCam.orthographicSize;

            float compX = 1f, compY = 1f;
            if (_compensateForMapScale)
            {
                // Dividing by the map's lossy scale makes the content follow the cursor at the
                // same speed whatever the zoom; the floor stops division by zero.
                compX = 1f / Mathf.Max(0.0001f, gameMapTransform.lossyScale.x);
                compY = 1f / Mathf.Max(0.0001f, gameMapTransform.lossyScale.y);
            }
            float mapX = normalized.x * orthoW * (_invertX ? -1f : 1f) * compX;
            float mapY = normalized.y * orthoH * (_invertY ? -1f : 1f) * compY;

            // Stored so the glide after release continues at the last drag speed.
            _lastDelta = new Vector3(mapX, mapY, 0f);
            gameMapTransform.position -= _lastDelta;

            _lastMouse = currentMouse;
        }
    }

    private const float _defaultZoom = 8.7f;

    private float _zoomMomentum = 0f;

    private VerybadOldSmoothMapDraggingUtils _smoothDragging = new();

    private void Update()
    {
        if (!Utils.TryGetMap(out var map)) return;
        if (!Utils.IsMapOpen()) return;

        AllowZoomScrolling();
        _smoothDragging.DragMapExact(map.transform);
        
        // Runs after both zoom and drag so the map receives the final position for this frame.
        map.UpdateMapPosition(GetGameMapTransform().localPosition);
    }

    private static class FocusedZoomUtils
    {
        /// <summary>
        /// Returns the map's per-frame position delta that keeps the world point under the mouse fixed
        /// after changing orthographicSize.
        /// </summary>
        public static Vector3 GetDeltaForFocusedZoom(
            Camera cam,
            Transform movingTransform,
            float newOrthoSize,
            Vector2 mouseScreenPos)
        {
            // Use the moving transform's depth to compute cursor->world mapping on that plane.
            var z = movingTransform.position.z - cam.transform.position.z;

            // World point currently under mouse with old size
            var before = ScreenToWorldOrtho(cam, cam.orthographicSize, mouseScreenPos, z);

            // World point under the same mouse with the NEW size (using old position!)
            var after = ScreenToWorldOrtho(cam, newOrthoSize, mouseScreenPos, z);

            // Mouse moved in WORLD because of the size change.
            // To keep the same world spot under the cursor, move the map content by (after - before).
            var delta = after - before;
            // Only x and y are returned, so zooming never changes the map's depth.
            return new Vector3(delta.x, delta.y, 0f); // typically 2D map; keep z-neutral
        }

        /// <summary>
        /// Convert screen position to world position on the plane at camera-depth + z.
        /// Only valid for orthographic cameras (uses orthoSize directly).
        /// </summary>
        private static Vector3 ScreenToWorldOrtho(Camera cam, float orthoSize, Vector2 screen, float z)
        {
            // Offset from center in screen pixels
            var center = new Vector2(0.5f * Screen.width, 0.5f * Screen.height);
            var offset = new Vector2(screen.x - center.x, screen.y - center.y);

            // World units per pixel *along the camera's up axis* for ORTHO cameras:
            var worldUnitsPerPixel = (orthoSize * 2f) / Screen.height;

            var camPos = cam.transform.position;

            var scaledOffset = offset * worldUnitsPerPixel;
            // Camera rotation is ignored, so the result is only right for a camera that is not
            // rotated about its view axis.
            var worldXY = (Vector2)camPos + scaledOffset;

            // Put onto the plane in front of the camera at its depth (+ optional z bias)
            return new Vector3(worldXY.x, worldXY.y, camPos.z + z);
        }
    }

    private void AllowZoomScrolling()
    {
        var (mapCamera, mapPlane, _) = MapUtils.GetMapCamera();
        var (decoCamera, _, _) = MapUtils.GetDecoratorCamera();

        var orthoSize = _defaultZoom;
        // The live camera size overrides the default, so zoom always builds on the current size.
        orthoSize = mapCamera.orthographicSize;

        var scroll = -Utils.Scroll();

        // Scrolling over UI adds no momentum, but any existing momentum still decays and keeps
        // zooming.
        if (EventSystem.current.IsPointerOverGameObject()) scroll = 0f;

        _zoomMomentum += scroll;
        // Momentum sums the recent scroll input; each unit scales the size by 2.5% and momentum
        // decays by 0.94 per frame, e.g. momentum 1 gives a factor of 1.025 and then 0.94 on the
        // next frame.
        orthoSize *= 1.0f + 0.025f * _zoomMomentum;
        _zoomMomentum *= 0.94f;



        var mapTransform = GameObject.Find("/_GameCameras/HudCamera/In-game/Game Map Rendering/Game_Map_Hornet(Clone)").transform;
        Vector2 mouse = ActionHelpers.GetMousePosition();

        // The delta is computed before the new size is applied, because it needs the old size to
        // find the point under the cursor.
        Vector3 delta = FocusedZoomUtils.GetDeltaForFocusedZoom(mapCamera, mapTransform, orthoSize, mouse);
        mapTransform.localPosition += delta; //keep world point under cursor fixed



        mapCamera.orthographicSize = orthoSize;
        decoCamera.orthographicSize = orthoSize;
    }

    private Transform GetGameMapTransform()
    {
        return GameObject.Find("/_GameCameras/HudCamera/In-game/Game Map Rendering/Game_Map_Hornet(Clone)").transform;
    }
}
