/*
 * Harmony patches that act for the local player only while Plugin.Creative is on: stamina checks
 * pass, UseStamina is skipped, and the no-cost and god-mode checks report true. Player_TakeInput
 * carries no HarmonyPatch attribute, so PatchAll skips it; Plugin.Awake attaches it by hand, and
 * it reports no input while the creative menu is open.
 */
using HarmonyLib;
using UnityEngine;

namespace CreativeMode
{
    [HarmonyPatch(typeof(Player), "HaveStamina")]
    internal static class Player_HaveStamina
    {
        private static void Postfix(Player __instance, ref bool __result)
        {
            if (Plugin.Creative && __instance == Player.m_localPlayer) __result = true;
        }
    }

    [HarmonyPatch(typeof(Player), "UseStamina")]
    internal static class Player_UseStamina
    {
        /// <summary>
        /// Returning false skips the original method, so no stamina is spent.
        /// </summary>
        private static bool Prefix(Player __instance) { return !(Plugin.Creative && __instance == Player.m_localPlayer); }
    }

    [HarmonyPatch(typeof(Player), "NoCostCheat")]
    internal static class Player_NoCostCheat
    {
        private static void Postfix(Player __instance, ref bool __result)
        {
            if (Plugin.Creative && __instance == Player.m_localPlayer) __result = true;
        }
    }

    [HarmonyPatch(typeof(Player), "InGodMode")]
    internal static class Player_InGodMode
    {
        private static void Postfix(Player __instance, ref bool __result)
        {
            if (Plugin.Creative && __instance == Player.m_localPlayer) __result = true;
        }
    }

    internal static class Player_TakeInput
    {
        public static void Postfix(ref bool __result) { if (CreativeMenu.Open) __result = false; }
    }
}
