// Stand-in for the game: InControl's keyboard and mouse providers, PlayMaker's mouse helper, and the input the host feeds them.
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
    /// <summary>What the host or a test presses. Per-frame edges roll on Engine.FrameEnded.</summary>
    public static class GameInput
    {
        static readonly HashSet<InControl.Key> keys = new(), keysBefore = new();
        static readonly HashSet<InControl.Mouse> buttons = new(), buttonsBefore = new();
        static float scroll;
        public static Vector2 MousePosition;

        static GameInput() => Attach();

        /// <summary>Hooks the frame roll (again after Engine.Reset) and clears every input.</summary>
        public static void Attach()
        {
            Engine.FrameEnded -= Roll;
            Engine.FrameEnded += Roll;
            keys.Clear(); keysBefore.Clear(); buttons.Clear(); buttonsBefore.Clear();
            scroll = 0f;
            MousePosition = Vector2.zero;
        }

        static void Roll()
        {
            keysBefore.Clear(); keysBefore.UnionWith(keys);
            buttonsBefore.Clear(); buttonsBefore.UnionWith(buttons);
            scroll = 0f;
        }

        public static void Hold(InControl.Key key) => keys.Add(key);
        public static void Release(InControl.Key key) => keys.Remove(key);
        public static void HoldMouse(InControl.Mouse button) => buttons.Add(button);
        public static void ReleaseMouse(InControl.Mouse button) => buttons.Remove(button);
        /// <summary>Scroll delta seen during the next frame only.</summary>
        public static void Scroll(float delta) => scroll = delta;

        public static bool IsHeld(InControl.Key key) => keys.Contains(key);
        public static bool WasPressed(InControl.Key key) => keys.Contains(key) && !keysBefore.Contains(key);
        public static bool IsHeld(InControl.Mouse button) => buttons.Contains(button);
        public static bool WasPressed(InControl.Mouse button) => buttons.Contains(button) && !buttonsBefore.Contains(button);
        public static float ScrollDelta => scroll;
    }
}

namespace InControl
{
    public enum Key
    {
        None, Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, BackQuote, Escape, Return, Space, Tab,
        UpArrow, DownArrow, LeftArrow, RightArrow, X, Z
    }

    public enum Mouse { None, LeftButton, RightButton, MiddleButton }

    public class KeyboardProvider
    {
        public bool GetKeyIsPressed(Key key) => StandIns.GameInput.IsHeld(key);
    }

    public class MouseProvider
    {
        public float GetDeltaScroll() => StandIns.GameInput.ScrollDelta;
        public bool GetButtonIsPressed(Mouse button) => StandIns.GameInput.IsHeld(button);
        public bool GetButtonWasPressed(Mouse button) => StandIns.GameInput.WasPressed(button);
        public Vector2 GetPosition() => StandIns.GameInput.MousePosition;
    }

    public static class InputManager
    {
        public static KeyboardProvider KeyboardProvider { get; } = new KeyboardProvider();
        public static MouseProvider MouseProvider { get; } = new MouseProvider();
    }

    /// <summary>The UI input module; the map's filter panel turns mouse input on.</summary>
    public class InControlInputModule : MonoBehaviour
    {
        /// <summary>
        /// This stub holds only the flag. InControl's InControlInputModule is a working UI input
        /// module that processes events, and this class does none of that.
        /// </summary>
        public bool allowMouseInput;
    }
}

namespace HutongGames.PlayMaker
{
    public static class ActionHelpers
    {
        public static Vector3 GetMousePosition() => StandIns.GameInput.MousePosition;
    }
}
