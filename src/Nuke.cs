using System.Collections.Generic;
using UnityEngine;

namespace CreativeMode
{
    /// <summary>
    /// The nuke: Launch drops a bomb over the point the player looks at, and the bomb calls
    /// Detonate when it reaches the ground.
    /// </summary>
    internal static class Nuke
    {
        public static bool Launch(Player player)
        {
            Vector3 target = Targeting.LookPoint(player, 1000f);
            // 450 m up, so the fall takes about as long as the 6 s whistle.
            new GameObject("CM_NukeBomb").AddComponent<NukeBomb>().Init(target + Vector3.up * 450f, target.y);
            player.Message(MessageHud.MessageType.TopLeft, "Nuke incoming!");
            return true;
        }

        /// <summary>
        /// A hit that destroys or kills anything, whatever its health and tool tier.
        /// </summary>
        internal static HitData Lethal()
        {
            HitData hit = new HitData();
            hit.m_damage.m_damage = 100000f;
            hit.m_damage.m_chop = 100000f;
            hit.m_damage.m_pickaxe = 100000f;
            hit.m_toolTier = 100;
            return hit;
        }

        public static void Detonate(Vector3 center)
        {
            NukeEffect.Spawn(center);
            float radius = Plugin.NukeRadius.Value;
            float depth = Plugin.NukeDepth.Value;

            // The crater is a bowl on a 10 m grid: deepest at the centre, level with the ground at
            // the rim; then the same grid is smoothed.
            List<Vector3> grid = new List<Vector3>();
            for (float x = -radius; x <= radius; x += 10f)
            {
                for (float z = -radius; z <= radius; z += 10f)
                {
                    float r = Mathf.Sqrt(x * x + z * z) / radius;
                    if (r <= 1f) grid.Add(new Vector3(center.x + x, center.y - depth * (1f - r * r), center.z + z));
                }
            }
            foreach (Vector3 p in grid) Object.Instantiate(Registry.CraterOp.gameObject, p, Quaternion.identity);
            foreach (Vector3 p in grid) Object.Instantiate(Registry.SmoothOp.gameObject, p, Quaternion.identity);

            // Destruction reaches 1.5x the crater radius. An object with several colliders is
            // handled once.
            float reach = radius * 1.5f;
            HashSet<object> done = new HashSet<object>();
            foreach (Collider c in Physics.OverlapSphere(center, reach))
            {
                IDestructible target = c.GetComponentInParent<IDestructible>();
                if (target != null)
                {
                    if (done.Add(target)) target.Damage(Lethal());
                    continue;
                }
                Rigidbody rb = c.GetComponentInParent<Rigidbody>();
                if (rb == null || rb.isKinematic || !done.Add(rb)) continue;
                // Away from the centre and upwards, stronger nearer the centre.
                Vector3 away = rb.position - center;
                away.y = 0f;
                Vector3 velocity = (away.normalized + Vector3.up).normalized * Mathf.Lerp(40f, 8f, away.magnitude / reach);
                rb.linearVelocity = velocity;
                FlingTracker.Track(rb, velocity);
            }
        }
    }
}
