using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using BepInEx;
using System.Runtime.CompilerServices;

namespace CreativeMode
{
    // Menu Create World: the options chosen in the menu are remembered per
    // world name in its flag file (WorldFlags).
    [HarmonyPatch(typeof(FejdStartup), "OnNewWorldDone")]
    internal static class FejdStartup_OnNewWorldDone
    {
        static void Prefix(FejdStartup __instance, out string __state)
        {
            // Copied before the handler clears its name field. A duplicate
            // name creates nothing, so the postfix must strike nothing:
            // __state stays null for duplicates, preserving the existing
            // world's flags.
            string name = __instance.m_newWorldName.text;
            // Checked before the handler runs, since afterwards the new world would exist and look
            // like a duplicate.
            bool created = !World.HaveWorld(name);
            __state = created ? name : null;
        }

        static void Postfix(string __state)
        {
            if (__state == null)
                return;
            if (MenuOptions.NewCreative)
                WorldFlags.SetCreativeAllowed(__state, true);
            if (MenuOptions.NewFlat)
                WorldFlags.AddFlat(__state);
            // Cleared only after a real creation, so a rejected duplicate name keeps the menu
            // choices.
            MenuOptions.ResetNew();
        }
    }

    // Flat world generation for worlds marked in the flat flag file. Menu
    // worlds and unmarked worlds are untouched.
    internal static class FlatWorld
    {
        // Set for each world as its generator is initialized.
        public static bool Active;

        // Name-only test, for callers that have no active world.
        public static bool IsFlatName(string world)
        {
            return WorldFlags.IsFlat(world);
        }

        public static void Refresh(World world)
        {
            // Menu worlds never count as flat, even if their name is listed.
            Active = world != null && !world.m_menu &&
                     WorldFlags.IsFlat(world.m_name);
            if (Active) Plugin.Log.LogInfo("Super flat world generation active for " + world.m_name);
        }

    }

    [HarmonyPatch(typeof(WorldGenerator), "Initialize")]
    internal static class WorldGenerator_Initialize
    {
        static void Prefix(World world)
        {
            // Runs before each generator setup, so the flag follows the world being generated
            // rather than the last one.
            FlatWorld.Refresh(world);
        }
    }

    // Flat world: only the part of a biome's height above sea level is
    // scaled, so land stays low while the ocean keeps its depth.
    [HarmonyPatch(typeof(WorldGenerator), "GetBiomeHeight")]
    internal static class WorldGenerator_GetBiomeHeight
    {
        private const float SeaLevel = 31f;

        static void Postfix(Heightmap.Biome biome, ref float __result)
        {
            // The ocean is left as it is.
            if (!FlatWorld.Active || biome == Heightmap.Biome.Ocean) return;
            // Only height above 31 is scaled. Example: 81 becomes 31 + 50 * 0.12 = 37; 20 stays
            // 20.
            if (__result > SeaLevel) __result = SeaLevel + (__result - SeaLevel) * 0.12f;
        }
    }
}
