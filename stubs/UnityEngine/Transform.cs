// Stand-in for Unity engine: Transform hierarchy and maths, RectTransform and RectTransformUtility.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent is null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            var r = localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent is null ? r : _parent.TransformPoint(r);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent is not null) p = _parent.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(_localRotation) * (p - localPosition), _localScale);
        }

        internal static Vector3 Divide(Vector3 a, Vector3 b) =>
            new(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            _localRotation = localRotation;
        }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent is null ? this : _parent.root;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Live();
            if (ReferenceEquals(parent, _parent) || (parent is not null && parent.IsChildOf(this))) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            Attach(parent);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                _localScale = parent is null ? ws : Divide(ws, parent.lossyScale);
            }
            GameObject.Refresh(_go);
        }

        internal void Attach(Transform parent)
        {
            Detach();
            _parent = parent;
            parent?._children.Add(this);
        }

        internal void Detach()
        {
            _parent?._children.Remove(this);
            _parent = null;
        }

        // Children by name, "a/b/c" walking down; inactive children count.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t._children.FirstOrDefault(c => c._go._name == part);
                if (t is null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t is not null; t = t._parent) if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        internal virtual void CopyLocal(Transform s)
        {
            _localPosition = s._localPosition;
            _localRotation = s._localRotation;
            _localScale = s._localScale;
        }
    }

    // localPosition follows anchoredPosition, measured from the anchor point inside the parent's rect.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), pivot = new(0.5f, 0.5f);
        public Vector2 sizeDelta = new(100, 100), anchoredPosition;

        public override Vector3 localPosition
        {
            get { var p = AnchorRef() + anchoredPosition; return new Vector3(p.x, p.y, _localPosition.z); }
            set { anchoredPosition = (Vector2)value - AnchorRef(); _localPosition.z = value.z; }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        public Rect rect
        {
            get
            {
                var parentSize = _parent is RectTransform p ? p.rect.size : Vector2.zero;
                var size = Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 AnchorRef()
        {
            if (_parent is not RectTransform p) return Vector2.zero;
            var r = p.rect;
            return r.position + Vector2.Scale(r.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
        }

        internal override void CopyLocal(Transform s)
        {
            base.CopyLocal(s);
            var r = (RectTransform)s;
            (anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition) = (r.anchorMin, r.anchorMax, r.pivot, r.sizeDelta, r.anchoredPosition);
        }
    }

    public static class RectTransformUtility
    {
        // Screen-space overlay (cam null): the screen point is a world point; it is brought into rect's local space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            rect.root.GetComponent<Canvas>()?.Layout();
            Vector3 world = screenPoint;
            if (cam != null)
                world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, Vector3.Dot(rect.position - cam.transform.position, cam.transform.forward)));
            localPoint = rect.InverseTransformPoint(world);
            // Here the result is always true, whatever the point and camera; Unity returns false
            // when the ray through the screen point does not meet the rect's plane.
            return true;
        }
    }
}
