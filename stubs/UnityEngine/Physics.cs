// Stand-in for the game engine's physics: colliders as world boxes, ray and sphere queries, and
// rigid bodies that fall with gravity and stop on the ground.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public Vector3 center;
        internal virtual Vector3 Size => Vector3.one;

        // World bounds: the eight corners of the local box, through the transform.
        internal void Bounds(out Vector3 min, out Vector3 max)
        {
            min = Vector3.one * float.MaxValue;
            max = -min;
            Vector3 half = Size * 0.5f;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                Vector3 w = transform.TransformPoint(center + corner);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
        }

        internal virtual bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Bounds(out Vector3 min, out Vector3 max);
            float near = 0f, far = maxDistance;
            Vector3 normal = -dir;
            for (int a = 0; a < 3; a++)
            {
                if (Mathf.Abs(dir[a]) < 1e-6f)
                {
                    if (origin[a] < min[a] || origin[a] > max[a]) return false;
                    continue;
                }
                float t1 = (min[a] - origin[a]) / dir[a], t2 = (max[a] - origin[a]) / dir[a];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; normal = Vector3.zero; normal[a] = -Mathf.Sign(dir[a]); }
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            // A ray that starts inside a box hits it at distance 0 in this stub. Unity does not
            // report colliders that a ray starts inside.
            hit = new RaycastHit { point = origin + dir * near, distance = near, normal = normal, collider = this };
            return true;
        }

        internal virtual bool Overlaps(Vector3 point, float radius)
        {
            Bounds(out Vector3 min, out Vector3 max);
            return (Vector3.Max(min, Vector3.Min(point, max)) - point).sqrMagnitude <= radius * radius;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 Size => size;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// Sphere, capsule and mesh colliders are tested as the world box around this size, a unit
        /// box for meshes, unlike Unity, which uses their real shapes.
        /// </summary>
        internal override Vector3 Size => Vector3.one * radius * 2f;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;
        internal override Vector3 Size => new Vector3(radius * 2f, height, radius * 2f);
    }

    public class MeshCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public bool useGravity = true, isKinematic;
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        // Stand-in only: the ground height under a point, set by the game's terrain.
        public static Func<Vector3, float> Ground = p => float.MinValue;

        private static IEnumerable<Collider> Live() => Engine.FindAll<Collider>().Where(c => c.enabled);

        /// <summary>
        /// layerMask and query are ignored here, unlike Unity, which skips colliders outside the
        /// mask.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = ~0,
            QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Live())
                if (c.Raycast(origin, direction, maxDistance, out RaycastHit hit)) hits.Add(hit);
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Live().Where(c => c.Overlaps(position, radius)).ToArray();

        /// <summary>
        /// Bodies stop only at Ground, never on colliders, unlike Unity's simulation.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Engine.FindAll<Rigidbody>().Where(r => !r.isKinematic))
            {
                if (rb.useGravity) rb.linearVelocity += gravity * dt;
                Vector3 p = rb.position + rb.linearVelocity * dt;
                float ground = Ground(p);
                if (p.y <= ground)
                {
                    p.y = ground;
                    rb.linearVelocity = Vector3.zero;
                }
                rb.position = p;
            }
        }
    }
}
