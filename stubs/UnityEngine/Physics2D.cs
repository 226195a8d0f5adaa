// Stand-in for Unity engine: 2D colliders, Rigidbody2D and the Physics2D box query.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public virtual Bounds bounds => new(transform.position, Vector3.zero);

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t is not null; t = t._parent)
                    if (t._go.GetComponent<Rigidbody2D>() is { } rb) return rb;
                return null;
            }
        }
    }

    // Axis-aligned: the box's size scaled by the transform's lossy scale, centred on its offset point.
    public sealed class BoxCollider2D : Collider2D
    {
        internal static readonly System.Collections.Generic.List<BoxCollider2D> _live = new();
        public Vector2 size = Vector2.one;
        public BoxCollider2D() => _live.Add(this);

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new(transform.TransformPoint(offset), new Vector3(System.Math.Abs(size.x * s.x), System.Math.Abs(size.y * s.y), 0f));
            }
        }
    }

    public sealed class Rigidbody2D : Component { }

    public static class Physics2D
    {
        // Live, active, enabled BoxCollider2Ds whose box overlaps the query box (angle ignored: boxes are axis-aligned).
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results)
        {
            Vector2 min = point - size / 2f, max = point + size / 2f;
            int n = 0;
            BoxCollider2D._live.RemoveAll(c => c._dead);
            foreach (var c in BoxCollider2D._live)
            {
                if (n >= results.Length) break;
                if (!c.isActiveAndEnabled) continue;
                var b = c.bounds;
                if (b.min.x < max.x && b.max.x > min.x && b.min.y < max.y && b.max.y > min.y) results[n++] = c;
            }
            return n;
        }
    }
}
