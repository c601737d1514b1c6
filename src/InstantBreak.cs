/*
 * Harmony prefixes run before each listed damage or hit handler. When the hit comes from the local
 * player in Creative, they raise the damage, chop and pickaxe values and the tool tier so the
 * target breaks in one blow.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;

namespace CreativeMode
{
    /// <summary>
    /// In Creative, the local player's hits on builds, rocks, trees, logs and ore break them at once.
    /// </summary>
    [HarmonyPatch]
    internal static class InstantBreak
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(WearNTear), "RPC_Damage");
            yield return AccessTools.Method(typeof(Destructible), "RPC_Damage");
            yield return AccessTools.Method(typeof(TreeBase), "RPC_Damage");
            yield return AccessTools.Method(typeof(TreeLog), "RPC_Damage");
            yield return AccessTools.Method(typeof(MineRock5), "RPC_Damage");
            yield return AccessTools.Method(typeof(MineRock), "RPC_Hit");
        }

        private static void Prefix(HitData hit)
        {
            Player local = Player.m_localPlayer;
            if (!Plugin.Creative || local == null || hit == null) return;
            // Hits from anyone else pass through unchanged.
            if (hit.m_attacker != local.GetZDOID()) return;

            hit.m_damage.m_damage = 100000f;
            hit.m_damage.m_chop = 100000f;
            hit.m_damage.m_pickaxe = 100000f;
            hit.m_toolTier = 100;
        }
    }
}
