using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CreativeMode.Tests
{
    // The example host's way in, once a process: the stand-in booted, the plugin loaded by the
    // loader stand-in, then lines of keys, clicks and frames.
    internal static class Game
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "creativemode-tests-" + System.Guid.NewGuid().ToString("N"));
        public static readonly StringWriter Out = new StringWriter();

        static Game()
        {
            string config = Path.Combine(Root, "BepInEx", "config");
            Directory.CreateDirectory(config);
            Directory.CreateDirectory(Path.Combine(Root, "worlds"));
            // An edited setting, and hand-edited flag files with stray spaces, blank and broken lines.
            File.WriteAllText(Path.Combine(config, Plugin.Guid + ".cfg"), "[Flight]\nSpeed = 20\n");
            File.WriteAllText(Path.Combine(config, "CreativeMode.creativeworlds.txt"), "\n  Preset  \n\n");
            File.WriteAllText(Path.Combine(config, "CreativeMode.worlds.txt"), "junk\n\n 4242 \n");
            File.WriteAllText(Path.Combine(Root, "worlds", "Preset.txt"), "4242");
            System.Console.SetOut(Out);
            Host.Boot(Root);
        }

        public static void Run(params string[] lines)
        {
            foreach (string line in lines) Host.Run(line);
        }

        public static Player P => Player.m_localPlayer;
        public static List<string> Messages => MessageHud.instance.m_messages;
        public static GameObject Obj(string name) => Engine.Objects.FirstOrDefault(o => o.name == name);
        public static float Ground(float x, float z) => TerrainComp.GetHeight(x, z);
        public static string Config(string file) => Path.Combine(Root, "BepInEx", "config", file);

        public static void NewWorld(string name, params string[] ticks)
        {
            if (P != null) Run("logout");
            Run("click New world", "type " + name);
            foreach (string tick in ticks) Run("click " + tick);
            Run("click Done");
        }

        // Enters a world (made through the menu, with the creative tick, unless it exists), past
        // the plugin's 0.4 s item-use wait.
        public static void Enter(string name, bool creative = true)
        {
            if (!World.HaveWorld(name)) NewWorld(name, creative ? new[] { "Creative mode" } : new string[0]);
            if (P != null) Run("logout");
            Run("start " + name, "wait 25");
            if (creative && !Plugin.Creative) Run("F6");
        }

        public static void Give(params string[] items)
        {
            Run("F8", "click Tab_All");
            foreach (string item in items) Run("click " + item);
            Run("Escape");
        }

        public static void Aim(float x, float y, float z) => Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "aim {0} {1} {2}", x, y, z));

        // Walks (W) along the ground to about the given point.
        public static void WalkTo(float x, float z)
        {
            Vector3 p = P.transform.position;
            Aim(x, p.y + 1.6f, z);
            Run("hold W", "wait " + Mathf.RoundToInt(new Vector3(x - p.x, 0f, z - p.z).magnitude / P.m_walkSpeed / 0.02f), "release W", "wait 2");
        }
    }
}
