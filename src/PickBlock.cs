/*
 * Selects, in the equipped build tool's menu, the piece the camera is aimed at. It reads the
 * player's private m_buildPieces table by reflection and raycasts up to 50 m from the main camera.
 * It matches the first hit outside the player to a table prototype by m_name, then switches
 * category, selects that piece and rebuilds the placement ghost through the private
 * SetupPlacementGhost.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CreativeMode
{
    internal static class PickBlock
    {
        private static readonly FieldInfo BuildPieces = AccessTools.Field(typeof(Player), "m_buildPieces");

        public static void TryPick(Player player)
        {
            var table = BuildPieces.GetValue(player) as PieceTable;
            if (table == null)
            {
                player.Message(MessageHud.MessageType.Center, "Equip the Hammer to pick a piece");
                return;
            }
            Camera cam = Camera.main;
            if (cam == null) return;
            // All hits along the ray, nearest first, so the player's own colliders can be skipped.
            var hits = Physics.RaycastAll(cam.transform.position, cam.transform.forward, 50f, ~0, QueryTriggerInteraction.Ignore);
            System.Array.Sort(hits, delegate (RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); });
            Piece hit = null;
            foreach (var h in hits)
            {
                // The loop stops at the first collider outside the player's hierarchy even when it
                // has no Piece parent, so terrain in front of a piece gives null and nothing is
                // picked.
                if (h.collider.transform.root == player.transform.root) continue;
                hit = h.collider.GetComponentInParent<Piece>();
                break;
            }
            if (hit == null) return;

            // Map the hit piece back to the build menu's prototype by name.
            Piece proto = null;
            foreach (var pf in table.m_pieces)
            {
                var p = pf != null ? pf.GetComponent<Piece>() : null;
                if (p != null && p.m_name == hit.m_name) { proto = p; break; }
            }
            if (proto == null)
            {
                player.Message(MessageHud.MessageType.Center, "That piece isn't in this build menu");
                return;
            }
            // A prototype the table can't index ends the pick without a message.
            if (!table.GetPieceIndex(proto, out var index, out var cat)) return;
            table.SetCategory(cat);
            table.SetSelected(index);
            // If SetupPlacementGhost isn't found, the selection still changes but the ghost isn't
            // rebuilt.
            AccessTools.Method(typeof(Player), "SetupPlacementGhost")?.Invoke(player, null);
        }
    }
}
