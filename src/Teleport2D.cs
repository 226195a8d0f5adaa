/*
 * Moves the hero to the nearest point around a target where its collider box overlaps no solid
 * foreign collider. The exact target is tested first. Then rings 0.2 units apart out to 10 units
 * are sampled counterclockwise from the +x direction, and the first clear sample wins. If nothing
 * is clear, the hero is not moved.
 */
using UnityEngine;

namespace Meltavio.CompletionistMap
{
    public static class Teleport2D
    {
        /// <summary>
        /// OverlapBoxNonAlloc fills at most these 64 slots; further overlaps are not reported.
        /// </summary>
        private static readonly Collider2D[] _overlapBuffer = new Collider2D[64];

        public static void TeleportToNearestClearSpot(GameObject myCharacter, Vector2 targetPosition)
        {
            // Only the transform is set; the rigidbody's velocity is left as it is.
            void ApplyTeleport(Rigidbody2D rigidbody, Vector2 target) =>
                rigidbody.transform.SetPosition2D(target);
                
            // The hero's rigidbody, bounds and collider are used; myCharacter supplies only the
            // rotation.
            var rb = HeroController.instance.rb2d;
            var bounds = HeroController.instance.Bounds;
            Vector3 padding = new Vector3(0.02f, 0.02f, 0f);
            // Adds 0.02 to each axis of the bounds size, so colliders just touching the hero still
            // count as overlaps.
            Vector2 size = bounds.size + padding;

            float angleZ = myCharacter.transform.eulerAngles.z;
            Collider2D[] selfColliders = {HeroController.instance.col2d};

            // Direct hit: the exact target position
            if (IsClear(targetPosition, size, angleZ, selfColliders)) {
                ApplyTeleport(rb, targetPosition);
                return;
            }

            // Concentric rings around the target
            float step = 0.2f;
            int maxRadiusSteps = 50;

            for (int ringIndex = 1; ringIndex <= maxRadiusSteps; ringIndex++)
            {
                float radius = ringIndex * step;

                // Number of samples on this ring
                int samples = Mathf.Max(12, Mathf.CeilToInt(2f * Mathf.PI * radius / step));
                float angleStep = (2f * Mathf.PI) / samples;

                for (int k = 0; k < samples; k++)
                {
                    float a = angleStep * k;
                    Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                    Vector2 candidate = targetPosition + dir * radius;

                    if (IsClear(candidate, size, angleZ, selfColliders))
                    {
                        ApplyTeleport(rb, candidate);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if position+size does NOT overlap any non-trigger collider that isn't
        /// considered part of our own character (self or children).
        /// </summary>
        private static bool IsClear(Vector2 position, Vector2 size, float angleZ, Collider2D[] selfColliders)
        {
            int count = Physics2D.OverlapBoxNonAlloc(position, size, angleZ, _overlapBuffer);

            if (count == 0)
                return true;

            for (int i = 0; i < count; i++)
            {
                Collider2D hit = _overlapBuffer[i];
                if (hit == null)
                    continue;
                
                // Triggers never block a spot.
                if (hit.isTrigger)
                    continue;

                // A hit counts as self when it is a self collider, shares its rigidbody, or either
                // transform is a child of the other.
                bool belongsToSelf = false;

                for (int j = 0; j < selfColliders.Length; j++)
                {
                    Collider2D self = selfColliders[j];

                    if (hit == self)
                    {
                        belongsToSelf = true;
                        break;
                    }

                    Rigidbody2D hitRb  = hit.attachedRigidbody;
                    Rigidbody2D selfRb = self.attachedRigidbody;

                    if (hitRb != null && selfRb != null && hitRb == selfRb)
                    {
                        belongsToSelf = true;
                        break;
                    }

                    if (hit.transform.IsChildOf(self.transform) ||
                        self.transform.IsChildOf(hit.transform))
                    {
                        belongsToSelf = true;
                        break;
                    }
                }

                // The first foreign solid collider marks the spot as occupied.
                if (!belongsToSelf)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
