// Stand-in for the game: the global extension methods on engine types.
using UnityEngine;

public static class Extensions
{
    public static void SetPosition2D(this Transform t, Vector2 position) =>
        t.position = new Vector3(position.x, position.y, t.position.z);

    public static Vector2 MultiplyElements(this Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);

    public static bool IsBitSet(this long value, int bit) => bit >= 0 && bit < 64 && (value & (1L << bit)) != 0;
}
