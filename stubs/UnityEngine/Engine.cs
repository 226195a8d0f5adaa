// Stand-in for Unity engine: the player loop that the host and the tests drive (frames, reset, screen, IMGUI clicks, pointer events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace StandIns
{
    public static class Engine
    {
        // Rolls per-frame input state; raised after OnGUI, before pending destroys.
        public static event Action FrameEnded;

        // Buttons drawn by GUI.Button during the last frame's OnGUI, in screen pixels (y down, as IMGUI).
        public static List<(string label, Rect rect)> GuiButtons { get; private set; } = new();

        // Exceptions thrown by game or plug-in code inside engine callbacks; Unity logs them and carries on, so do we.
        public static List<Exception> Errors { get; } = new();

        public static void RunFrame()
        {
            Time.Advance();
            foreach (var canvas in Object.All<Canvas>()) canvas.Layout();

            foreach (var b in MonoBehaviour._behaviours.ToArray())
            {
                if (b._dead || !b._running || b._started) continue;
                b._started = true;
                if (b.Call(MonoBehaviour.Msg.Start) is IEnumerator routine && b && b._go.activeInHierarchy) b.StartCoroutine(routine);
            }

            var behaviours = MonoBehaviour._behaviours.ToArray();
            Each(behaviours, MonoBehaviour.Msg.Update);
            foreach (var b in behaviours)
            {
                if (b._dead || !b._go.activeInHierarchy) continue;
                foreach (var c in b._routines.ToArray()) if (c.Ready && !b._dead) c.Step();
                b._routines.RemoveAll(c => c._done);
            }
            Each(behaviours, MonoBehaviour.Msg.LateUpdate);

            GUI.BeginPass();
            Each(behaviours, MonoBehaviour.Msg.OnGUI);
            GuiButtons = GUI.EndPass();

            Guard(() => FrameEnded?.Invoke(), null);
            Object.DestroyPending();
            MonoBehaviour._behaviours.RemoveAll(b => b._dead);
        }

        private static void Each(MonoBehaviour[] behaviours, MonoBehaviour.Msg message)
        {
            foreach (var b in behaviours)
                if (!b._dead && b._running && b._started && b.Has(message)) b.Call(message);
        }

        // Destroys every object (their OnDisable/OnDestroy run) and puts time, screen, IMGUI and pointer state back.
        // FrameEnded subscribers are kept (the input stand-ins subscribe once).
        public static void Reset()
        {
            Object.ResetAll();
            MonoBehaviour._behaviours.Clear();
            Time.Reset();
            Screen.width = 1920;
            Screen.height = 1080;
            GUI.Reset();
            GuiButtons = new();
            EventSystem.current = null;
            EventSystem._hovered = EventSystem._pressed = null;
            Errors.Clear();
        }

        // During the next OnGUI pass the first GUI.Button with this text returns true (once).
        public static void ClickGui(string label) => GUI._armed = label;

        public static void PointerEnter(GameObject target, PointerEventData.InputButton? heldButton = null)
        {
            EventSystem._hovered = target;
            var data = Data(heldButton ?? PointerEventData.InputButton.Left);
            if (heldButton != null) data.pointerPress = EventSystem._pressed ? EventSystem._pressed : target;
            Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
        }

        public static void PointerExit(GameObject target)
        {
            if (EventSystem._hovered == target) EventSystem._hovered = null;
            Send<IPointerExitHandler>(target, h => h.OnPointerExit(Data(PointerEventData.InputButton.Left)));
        }

        public static void PointerDown(GameObject target, PointerEventData.InputButton button)
        {
            var data = Data(button);
            EventSystem._pressed = Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
        }

        private static PointerEventData Data(PointerEventData.InputButton button) => new(EventSystem.current) { button = button };

        // Like ExecuteEvents.ExecuteHierarchy: the first object up from target with a handler gets the event.
        private static GameObject Send<T>(GameObject target, Action<T> deliver) where T : class
        {
            for (var t = target ? target._transform : null; t is not null; t = t._parent)
            {
                var handlers = t._go._components.OfType<T>().Where(h => h is not Behaviour b || b.isActiveAndEnabled).ToArray();
                if (handlers.Length == 0) continue;
                foreach (var h in handlers) Guard(() => deliver(h), h as Object);
                return t._go;
            }
            return null;
        }

        internal static void Guard(Action action, Object context)
        {
            try { action(); }
            catch (Exception e) { Report(e, context); }
        }

        internal static void Report(Exception e, Object context)
        {
            Errors.Add(e);
            Console.Error.WriteLine($"[Error  : Unity Log] {e.GetType().Name}: {e.Message}{(context is null ? "" : $" (in {context})")}\n{e.StackTrace}");
        }
    }
}
