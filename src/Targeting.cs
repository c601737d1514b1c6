using UnityEngine;

namespace CreativeMode
{
    /// <summary>
    /// Shared by creature spawning and jukebox placement, so both aim at the same spot the camera
    /// looks at.
    /// </summary>
    internal static class Targeting
    {
        // World point straight ahead of the camera (used for spawning creatures and placing the jukebox);
        // hits on the player's own body are skipped.
        public static Vector3 LookPoint(Player player, float maxDistance)
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                // Without a main camera, this falls back to a point 6 units in front of the
                // player.
                return player.transform.position + player.transform.forward * 6f;
            }
            RaycastHit[] hits = Physics.RaycastAll(cam.transform.position, cam.transform.forward, maxDistance, ~0, QueryTriggerInteraction.Ignore);
            // RaycastAll returns hits in no set order, so they are sorted to take the nearest
            // non-player hit.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider.transform.root == player.transform.root)
                {
                    continue;
                }
                return hit.point;
            }
            // If nothing but the player was hit, this uses a point along the view, capped at 40
            // units.
            return cam.transform.position + cam.transform.forward * Mathf.Min(maxDistance, 40f);
        }
    }
}
