using System.Collections.Generic;
using UnityEngine;

namespace CreativeMode
{
    /// <summary>
    /// Keeps flung objects moving. While a tracked object still has a live Rigidbody, its own
    /// physics is followed; once that is gone, a simple ballistic path is simulated and written
    /// to the object's ZDO until it lands.
    /// </summary>
    internal class FlingTracker : MonoBehaviour
    {
        private static FlingTracker instance;

        /// <summary>
        /// Objects without a valid network view are not tracked, since the ballistic path is
        /// written to the ZDO.
        /// </summary>
        public static void Track(Rigidbody rb, Vector3 velocity)
        {
            ZNetView znv = rb.GetComponentInParent<ZNetView>();
            if (znv == null || !znv.IsValid()) return;

            if (instance == null)
                instance = Plugin.Instance.gameObject.AddComponent<FlingTracker>();

            instance.entries.Add(new Entry { rb = rb, zdo = znv.GetZDO(), pos = rb.position, vel = velocity });
        }

        private readonly List<Entry> entries = new List<Entry>();

        private class Entry
        {
            public Rigidbody rb;
            public ZDO zdo;
            public Vector3 pos;
            public Vector3 vel;
            public float age;
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;

            // Iterates backwards so RemoveAt inside the loop does not skip the next entry.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                Entry e = entries[i];
                e.age += dt;

                // Any entry is dropped after 40 seconds or once its ZDO is gone, whatever its
                // state.
                if (e.age > 40f || e.zdo == null || !e.zdo.IsValid())
                {
                    entries.RemoveAt(i);
                    continue;
                }

                if (e.rb != null)
                {
                    // Follow what the physics did with it; stop once it has come to rest.
                    e.pos = e.rb.position;
                    e.vel = e.rb.linearVelocity;

                    // The two-second grace keeps a just-flung body that starts slow from being
                    // dropped before it moves.
                    if (e.age > 2f && e.vel.sqrMagnitude < 0.5f)
                        entries.RemoveAt(i);
                    continue;
                }

                // No tracked Rigidbody: hand the velocity to the instance's body if it has a live
                // one, otherwise keep the ballistic path going.
                ZNetView znv = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(e.zdo) : null;
                if (znv != null)
                {
                    // Picks up the body of a reloaded or remote instance and gives it the
                    // simulated velocity, so motion carries on under real physics.
                    Rigidbody rb = znv.GetComponentInChildren<Rigidbody>();
                    // A kinematic body is left alone.
                    if (rb != null && !rb.isKinematic)
                    {
                        rb.linearVelocity = e.vel;
                        e.rb = rb;
                        continue;    // followed through the rigidbody path from the next FixedUpdate
                    }
                }

                e.vel += Physics.gravity * dt;
                // A small per-step drag: at 50 steps per second about 22% of speed is lost each
                // second.
                e.vel *= 0.995f;
                e.pos += e.vel * dt;

                // Land on the terrain or the water surface, whichever is higher.
                float water = ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
                float floor = Mathf.Max(WorldGenerator.instance.GetHeight(e.pos.x, e.pos.z), water);
                bool landed = e.pos.y <= floor + 0.3f;
                // Landing is clamped to 0.3 above the floor so the object rests on the surface
                // instead of inside it.
                if (landed) e.pos.y = floor + 0.3f;

                // Take ownership if needed and write the new position.
                if (!e.zdo.IsOwner())
                    e.zdo.SetOwner(ZDOMan.GetSessionID());
                e.zdo.SetPosition(e.pos);

                if (landed)
                    entries.RemoveAt(i);
            }
        }
    }
}
