/*
 * Two Harmony postfixes: one jitters the game camera by a random offset whenever NukeEffect.Shake
 * is above 0.01, and the other calls Plugin.OnWorldEntered when the spawning player is the local
 * one.
 */
using HarmonyLib;
using UnityEngine;

namespace CreativeMode;

internal static class CameraShakePatch
{
    public static void Postfix(GameCamera __instance)
    {
        if (NukeEffect.Shake > 0.01f)
            __instance.transform.position += Random.insideUnitSphere * NukeEffect.Shake * 0.35f;
    }
}

[HarmonyPatch(typeof(Player), "OnSpawned")]
internal static class Player_OnSpawned
{
    private static void Postfix(Player __instance)
    {
        if (__instance == Player.m_localPlayer)
            Plugin.OnWorldEntered();
    }
}
