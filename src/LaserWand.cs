using UnityEngine;

namespace CreativeMode
{
    /// <summary>
    /// The laser wand: while it is in the right hand and the left mouse button is held, a beam
    /// from the camera destroys or kills everything destructible along it and digs the terrain
    /// where it ends.
    /// </summary>
    internal static class LaserWand
    {
        private const float Range = 200f;
        private static GameObject beam;
        private static float nextDig;

        public static void Tick(Player player, bool ingame)
        {
            ItemDrop.ItemData item = player.GetRightItem();
            bool firing = ingame && item != null && item.m_dropPrefab != null && item.m_dropPrefab.name == Registry.WandName
                && Input.GetKey(KeyCode.Mouse0) && Camera.main != null;
            if (!firing)
            {
                if (beam != null) beam.SetActive(false);
                return;
            }

            Transform cam = Camera.main.transform;
            Vector3 end = cam.position + cam.forward * Range;
            RaycastHit[] hits = Physics.RaycastAll(cam.position, cam.forward, Range, ~0, QueryTriggerInteraction.Ignore);
            // Nearest first, so the beam stops at the first thing it can't destroy.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider.transform.root == player.transform.root) continue;
                IDestructible target = hit.collider.GetComponentInParent<IDestructible>();
                if (target != null)
                {
                    HitData blast = Nuke.Lethal();
                    blast.m_attacker = player.GetZDOID();
                    target.Damage(blast);
                    continue;
                }
                end = hit.point;
                // Digs at most every 0.1 s, half a metre below the hit, so holding the beam on
                // the ground digs a hole.
                if (Time.time >= nextDig && Registry.DigOp != null)
                {
                    nextDig = Time.time + 0.1f;
                    Object.Instantiate(Registry.DigOp.gameObject, end + Vector3.down * 0.5f, Quaternion.identity);
                }
                break;
            }
            Show(player.transform.position + Vector3.up * 1.4f, end);
        }

        // One thin cube without collider, stretched from the hand to the beam's end.
        private static void Show(Vector3 from, Vector3 to)
        {
            if (beam == null)
            {
                beam = GameObject.CreatePrimitive(PrimitiveType.Cube);
                beam.name = "CM_LaserBeam";
                Object.DestroyImmediate(beam.GetComponent<Collider>());
                beam.GetComponent<Renderer>().sharedMaterial = Visuals.NewMaterial(new Color(1f, 0.15f, 0.1f, 0.9f));
            }
            beam.SetActive(true);
            beam.transform.position = (from + to) * 0.5f;
            beam.transform.rotation = Quaternion.LookRotation(to - from);
            beam.transform.localScale = new Vector3(0.08f, 0.08f, Vector3.Distance(from, to));
        }
    }
}
