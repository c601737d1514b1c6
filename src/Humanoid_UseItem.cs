/*
 * Runs before the game's item-use method. For the player's egg, nuke and jukebox items it replaces
 * that method: eggs spawn the creature named after the prefix, the jukebox is created where the
 * player looks, and the nuke goes to Nuke.Launch. The jukebox item and the nuke leave the
 * inventory only when placement or launch reports success; eggs are never removed. A shared
 * timestamp drops any use that comes within 0.4 seconds of the last accepted one.
 */
using HarmonyLib;
using UnityEngine;

namespace CreativeMode
{
    // Hooks the local player's item use for the custom eggs, the jukebox item and the nuke.
    [HarmonyPatch(typeof(Humanoid), "UseItem")]
    internal static class Humanoid_UseItem
    {
        /// <summary>
        /// Time of the last accepted use, shared by all three custom item kinds.
        /// </summary>
        private static float lastUse;

        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item)
        {
            Player player = Player.m_localPlayer;
            if (player == null || __instance != player || item == null || item.m_dropPrefab == null)
            {
                return true; // only intercept the local player's own custom items
            }
            string prefab = item.m_dropPrefab.name;
            bool egg = prefab.StartsWith(Registry.EggPrefix);
            bool nuke = prefab == Registry.NukeName;
            bool jukebox = prefab == Registry.JukeboxItemName;
            if (!egg && !nuke && !jukebox)
            {
                return true;
            }
            if (Time.time - lastUse < 0.4f)
            {
                return false; // debounce repeated use events
            }
            lastUse = Time.time;

            if (egg)
            {
                // The creature prefab name is the egg prefab name with the egg prefix removed.
                SpawnEgg(player, prefab.Substring(Registry.EggPrefix.Length));
            }
            else if (jukebox)
            {
                if (PlaceJukebox(player))
                {
                    player.GetInventory().RemoveOneItem(item);
                }
            }
            else
            {
                if (Nuke.Launch(player))
                {
                    player.GetInventory().RemoveOneItem(item);
                }
            }
            return false; // never runs the vanilla use for these items
        }

        // Places the jukebox at the point the player is looking at, turned to face the player.
        private static bool PlaceJukebox(Player player)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(Registry.JukeboxName);
            if (prefab == null)
            {
                player.Message(MessageHud.MessageType.Center, "Jukebox prefab missing");
                return false;
            }
            Vector3 point = Targeting.LookPoint(player, 12f);
            Vector3 toward = player.transform.position - point;
            toward.y = 0f;
            // A flat vector back toward the player. When the point is within 0.1 units of the
            // player horizontally, the default rotation is used instead of normalizing a near-zero
            // vector.
            Quaternion rotation = toward.sqrMagnitude > 0.01f ? Quaternion.LookRotation(toward.normalized) : Quaternion.identity;
            Object.Instantiate(prefab, point, rotation);
            player.Message(MessageHud.MessageType.TopLeft, "Jukebox placed");
            return true;
        }

        private static void SpawnEgg(Player player, string creature)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(creature);
            if (prefab == null)
            {
                player.Message(MessageHud.MessageType.Center, "Unknown creature " + creature);
                return;
            }
            // The creature appears at up to 100 units along the view, raised 0.3 units, facing a
            // random direction.
            Vector3 point = Targeting.LookPoint(player, 100f) + Vector3.up * 0.3f;
            Object.Instantiate(prefab, point, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
            player.Message(MessageHud.MessageType.TopLeft, "Spawned " + creature);
        }
    }
}
