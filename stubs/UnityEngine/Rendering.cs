// Stand-in for Unity engine: Time, Screen, the orthographic Camera, renderers, sprites, textures, meshes, fonts, Canvas and IMGUI.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 1/60 of a second here, whatever the real frame rate, whereas
        /// Unity measures the actual time between frames.
        /// </summary>
        internal const float Step = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime => Step;
        public static float deltaTime => Step * timeScale;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledTime += Step;
            time += deltaTime;
        }

        internal static void Reset() { timeScale = 1f; time = unscaledTime = 0f; frameCount = 0; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1920 by 1080 unless set from inside this assembly, whereas
        /// Unity reports the real window or display size.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    // Orthographic only; full-screen viewport.
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        private float? _aspect;
        public float aspect { get => _aspect ?? (float)Screen.width / Screen.height; set => _aspect = value; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new(0.5f + l.x / (2f * orthographicSize * aspect), 0.5f + l.y / (2f * orthographicSize), l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        // z of the screen point is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var l = new Vector3((position.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
                (position.y / Screen.height - 0.5f) * 2f * orthographicSize, position.z);
            return transform.position + transform.rotation * l;
        }

        public Ray ScreenPointToRay(Vector3 position) =>
            new(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D _white;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture => _white ? _white : (_white = new Texture2D(4, 4) { name = "UnityWhite" });
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; } // in pixels, as in Unity
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f);
                return new(new Vector3(size.x / 2f - pivot.x / pixelsPerUnit, size.y / 2f - pivot.y / pixelsPerUnit, 0f), size);
            }
        }

        // pivot is normalised (0..1 of the rect).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new() { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, name = texture ? texture.name : "" };
    }

    public sealed class Font : Object
    {
        public Font(string name) => this.name = name;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    // A root screen-space overlay canvas covers the screen: centred on it, scaled by its CanvasScaler.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private RenderMode _renderMode;
        public RenderMode renderMode { get => _renderMode; set { _renderMode = value; Layout(); } }
        public AdditionalCanvasShaderChannels additionalShaderChannels;
        public string sortingLayerName = "Default";

        internal void Layout()
        {
            if (_dead || _renderMode != RenderMode.ScreenSpaceOverlay || _go._transform._parent is not null) return;
            var scaler = GetComponent<CanvasScaler>();
            float s = scaler ? scaler.ScaleFor(Screen.width, Screen.height) : 1f;
            var rt = (RectTransform)_go._transform;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            rt.localScale = new Vector3(s, s, s);
            rt.localRotation = Quaternion.identity;
            rt.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
    }

    public struct LayerMask
    {
        private static readonly string[] _builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only Unity's built-in layer names resolve, so a user-defined layer name gives -1 here,
        /// whereas Unity returns its index from the project's layer settings.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(_builtin, layerName);
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; }
    }

    public sealed class GUISkin
    {
        public GUIStyle button = new() { alignment = TextAnchor.MiddleCenter };
    }

    // One OnGUI pass per frame; buttons are recorded in screen space (scroll views offset them) and a click armed
    // through StandIns.Engine.ClickGui makes the first button with that text return true.
    public static class GUI
    {
        private static GUISkin _skin;
        private static readonly Stack<Vector2> _offsets = new();
        private static Vector2 _offset;
        internal static string _armed, _click;
        internal static List<(string label, Rect rect)> _drawn = new();

        public static GUISkin skin => _skin ??= new GUISkin();

        /// <summary>
        /// No scrolling or clipping happens and the scroll position comes back unchanged, where
        /// Unity returns it updated by user input. The only effect is to shift the recorded rects
        /// of later buttons.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            _offsets.Push(_offset);
            _offset += position.position - scrollPosition;
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            if (_offsets.Count > 0) _offset = _offsets.Pop();
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            _drawn.Add((text, new Rect(position.x + _offset.x, position.y + _offset.y, position.width, position.height)));
            if (_click == null || text != _click) return false;
            _click = null;
            return true;
        }

        internal static void BeginPass()
        {
            _drawn = new();
            _offsets.Clear();
            _offset = Vector2.zero;
            _click = _armed;
            _armed = null;
        }

        internal static List<(string label, Rect rect)> EndPass()
        {
            _click = null;
            return _drawn;
        }

        internal static void Reset()
        {
            _skin = null;
            _armed = _click = null;
            _drawn = new();
            _offsets.Clear();
            _offset = Vector2.zero;
        }
    }
}
