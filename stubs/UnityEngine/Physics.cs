// Stand-in for the Unity engine: colliders as axis-aligned boxes, raycasts and the character controller.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool isTrigger;

        internal abstract Vector3 Center { get; }

        internal abstract Vector3 Extents { get; }

        internal bool Overlaps(Collider other)
        {
            var gap = Center - other.Center;
            var reach = Extents + other.Extents;
            return MathF.Abs(gap.x) < reach.x && MathF.Abs(gap.y) < reach.y && MathF.Abs(gap.z) < reach.z;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Only position moves the box. center and size are neither rotated nor scaled, unlike
        /// Unity's BoxCollider.
        /// </summary>
        internal override Vector3 Center => transform.position + center;

        internal override Vector3 Extents => size * 0.5f;
    }

    public class CharacterController : Collider
    {
        internal float radius = 0.5f;
        internal float height = 2f;

        internal override Vector3 Center => transform.position;

        internal override Vector3 Extents => new(radius, height / 2f, radius);

        /// <summary>
        /// Applies the full motion with no collision and returns nothing. Unity's Move stops at
        /// colliders and returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion) => transform.position += motion;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public Vector3 point { get; internal set; }

        public Vector3 normal { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest non-trigger collider in the mask within maxDistance; a collider that holds the origin
        /// is not hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask)
        {
            hitInfo = default;
            var dir = direction.normalized;
            var nearest = maxDistance;
            foreach (var collider in Engine.FindAll<Collider>())
            {
                // Triggers are always skipped, while Unity by default follows
                // Physics.queriesHitTriggers, which starts true.
                if (collider.isTrigger || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }

                var min = collider.Center - collider.Extents;
                var max = collider.Center + collider.Extents;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                var axis = -1;
                for (var i = 0; i < 3 && enter <= exit; i++)
                {
                    if (MathF.Abs(dir[i]) < 1e-8f)
                    {
                        exit = origin[i] < min[i] || origin[i] > max[i] ? float.NegativeInfinity : exit;
                        continue;
                    }

                    var t1 = (min[i] - origin[i]) / dir[i];
                    var t2 = (max[i] - origin[i]) / dir[i];
                    if (Math.Min(t1, t2) > enter)
                    {
                        enter = Math.Min(t1, t2);
                        axis = i;
                    }

                    exit = Math.Min(exit, Math.Max(t1, t2));
                }

                if (enter < 0f || enter > exit || enter > nearest)
                {
                    continue;
                }

                nearest = enter;
                var normal = Vector3.zero;
                normal.x = axis == 0 ? -MathF.Sign(dir.x) : 0f;
                normal.y = axis == 1 ? -MathF.Sign(dir.y) : 0f;
                normal.z = axis == 2 ? -MathF.Sign(dir.z) : 0f;
                hitInfo = new RaycastHit { collider = collider, point = origin + dir * enter, normal = normal };
            }

            return hitInfo.collider;
        }
    }
}
