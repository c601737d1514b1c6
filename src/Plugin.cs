/*
 * BepInEx entry point that binds the settings, applies the Harmony patches and handles the
 * creative hotkeys each frame. Creative mode is stored per world as a set of world UIDs, loaded
 * once in Awake and rewritten to a text file in the config folder after every toggle. Creative
 * needs both a UID in that set and WorldFlags.CreativeAllowed for the world name; OnWorldEntered
 * recomputes it and SetCreative changes it. Update first runs the registry retry, the water-camera
 * override and the music tick, then, only for a local player in creative, the flight, laser wand,
 * menu and pick-block keys.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CreativeMode
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.valravel.valheim.creativemode";
        public const string Name = "Creative Mode";
        public const string Version = "1.0.1";

        internal static Plugin Instance;
        internal static ConfigEntry<KeyCode> ToggleKey;
        internal static ConfigEntry<KeyCode> FlyKey;
        internal static ConfigEntry<KeyCode> MenuKey;
        internal static ConfigEntry<KeyCode> PickKey;
        internal static ConfigEntry<float> FlySpeed;
        internal static ConfigEntry<float> NukeRadius;
        internal static ConfigEntry<float> NukeDepth;
        internal static ConfigEntry<float> TerrainDepthLimit;

        /// <summary>
        /// Valid only once Awake has set Instance.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log => Instance.Logger;

        /// <summary>
        /// UIDs of the worlds where creative was switched on; LoadWorlds fills this set and
        /// SaveWorlds writes it out.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<long> CreativeWorlds =
            new System.Collections.Generic.HashSet<long>();

        private static string SavePath => Path.Combine(Paths.ConfigPath, "CreativeMode.worlds.txt");

        private void Awake()
        {
            Instance = this;
            ToggleKey = Config.Bind("Keys", "ToggleCreative", KeyCode.F6,
                "Turn creative mode on/off for the current world.");
            FlyKey = Config.Bind("Keys", "ToggleFly", KeyCode.F7,
                "Turn flight on/off (creative mode only).");
            MenuKey = Config.Bind("Keys", "ToggleItemMenu", KeyCode.F8,
                "Open/close the creative item menu (creative mode only).");
            PickKey = Config.Bind("Keys", "PickBlock", KeyCode.Mouse2,
                "Pick the piece you're looking at into the hammer's build menu (creative mode only).");
            FlySpeed = Config.Bind("Flight", "Speed", 12f, "Flight speed in m/s (hold Left Shift for x3).");
            NukeRadius = Config.Bind("Nuke", "BlastRadius", 120f,
                "Radius of the nuke's terrain crater in metres (destruction reaches 1.5x this).");
            NukeDepth = Config.Bind("Nuke", "CraterDepth", 30f,
                "Depth of the nuke crater in metres at its centre.");
            TerrainDepthLimit = Config.Bind("Terrain", "MaxEditDepth", 40f,
                "How far terrain may be dug/raised from its original height in creative-enabled worlds (vanilla: 8).");

            LoadWorlds();
            MenuOptions.Ensure();
            var harmony = new Harmony(Guid);
            harmony.PatchAll();
            // TakeInput and GameCamera.LateUpdate are patched by hand after a null check, so a
            // missing method gives a warning or is skipped rather than being handed to Harmony.
            var takeInput = AccessTools.Method(typeof(Player), "TakeInput");
            if (takeInput != null)
                harmony.Patch(takeInput, postfix: new HarmonyMethod(typeof(Player_TakeInput), nameof(Player_TakeInput.Postfix)));
            else
                Logger.LogWarning("Player.TakeInput not found; hotkeys may fire while the item menu is open");
            var camLateUpdate = AccessTools.Method(typeof(GameCamera), "LateUpdate");
            if (camLateUpdate != null)
                harmony.Patch(camLateUpdate, postfix: new HarmonyMethod(typeof(CameraShakePatch), nameof(CameraShakePatch.Postfix)));
            Logger.LogInfo(Name + " " + Version + " loaded");
        }

        public static bool Creative { get; private set; }
        public static bool Flying { get; private set; }

        internal static void OnWorldEntered()
        {
            // Both tests must pass: a UID saved from an earlier toggle still gives false if the
            // world name is no longer allowed. Flight always starts off on entering a world.
            Creative = ZNet.instance != null
                && CreativeWorlds.Contains(ZNet.instance.GetWorldUID())
                && WorldFlags.CreativeAllowed(ZNet.instance.GetWorldName());
            Flying = false;
        }

        /// <summary>
        /// Starts at -10 so the first Space press can't count as the second tap of a pair.
        /// </summary>
        private float lastSpaceTap = -10f;
        /// <summary>
        /// Holds the camera's own m_minWaterDistance, read once on the first frame a GameCamera
        /// exists, so it can be written back whenever creative is off.
        /// </summary>
        private float? defaultMinWaterDistance;

        private void Update()
        {
            Registry.EnsureThrottled();
            UpdateWaterCamera();
            WorldMusicMute.Tick();
            var player = Player.m_localPlayer;
            if (player == null || ZNet.instance == null) return;

            if (Input.GetKeyDown(ToggleKey.Value)) SetCreative(player, !Creative);
            // Outside creative the item menu is closed on every frame.
            if (!Creative) { CreativeMenu.Close(); return; }

            // The menu key below uses a looser test, without the CreativeMenu.Open, inventory and
            // game-menu checks, so the same key can also close the menu.
            bool ingame = !CreativeMenu.Open && !Console.IsVisible() && !InventoryGui.IsVisible() && !Menu.IsVisible()
                && (Chat.instance == null || !Chat.instance.HasFocus());
            if (ingame && Input.GetKeyDown(KeyCode.Space))
            {
                // Two presses under 0.3 s apart toggle flight: taps at 5.00 and 5.20 give 0.20 <
                // 0.3. Resetting to -10 keeps a third tap at 5.35 from toggling again, since 5.35
                // - (-10) isn't under 0.3.
                if (Time.time - lastSpaceTap < 0.3f) { ToggleFlight(player); lastSpaceTap = -10f; }
                else lastSpaceTap = Time.time;
            }
            if (ingame && Input.GetKeyDown(FlyKey.Value)) ToggleFlight(player);
            LaserWand.Tick(player, ingame);
            if (Input.GetKeyDown(MenuKey.Value) && (Chat.instance == null || !Chat.instance.HasFocus()) && !Console.IsVisible()) CreativeMenu.Toggle();
            if (!CreativeMenu.Open && Input.GetKeyDown(PickKey.Value)) PickBlock.TryPick(player);
        }

        private void UpdateWaterCamera()
        {
            var cam = GameCamera.instance;
            if (cam == null) return;
            if (!defaultMinWaterDistance.HasValue) defaultMinWaterDistance = cam.m_minWaterDistance;
            cam.m_minWaterDistance = Creative ? -100000f : defaultMinWaterDistance.Value;
        }

        private static void ToggleFlight(Player player)
        {
            Flying = !Flying;
            player.Message(MessageHud.MessageType.TopLeft, "Flight " + (Flying ? "ON" : "OFF"));
        }

        private static void SetCreative(Player player, bool on)
        {
            // Only switching on is gated by the world flag; switching off always goes through and
            // also ends flight.
            if (on && !WorldFlags.CreativeAllowed(ZNet.instance.GetWorldName()))
            {
                player.Message(MessageHud.MessageType.Center, "Creative mode isn't enabled for this world");
                return;
            }
            long uid = ZNet.instance.GetWorldUID();
            Creative = on;
            if (!on) Flying = false;
            if (on) CreativeWorlds.Add(uid); else CreativeWorlds.Remove(uid);
            SaveWorlds();
            player.Message(MessageHud.MessageType.Center, "Creative mode " + (on ? "ON" : "OFF"));
        }

        private static void LoadWorlds()
        {
            // Lines that don't parse as a long after trimming, such as blank ones, are skipped;
            // with no file the set stays empty.
            CreativeWorlds.Clear();
            if (!File.Exists(SavePath)) return;
            foreach (var line in File.ReadAllLines(SavePath))
                if (long.TryParse(line.Trim(), out long uid)) CreativeWorlds.Add(uid);
        }

        private static void SaveWorlds()
        {
            var lines = new System.Collections.Generic.List<string>();
            foreach (long uid in CreativeWorlds) lines.Add(uid.ToString());
            File.WriteAllLines(SavePath, lines);
        }
    }
}
