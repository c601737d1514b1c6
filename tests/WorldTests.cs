/*
 * Checks the mod's startup, per-world flag files and terrain changes in a running game. Worlds are
 * made through the menu with NewWorld, whose extra arguments name the toggles to click, then
 * started with Run. The tests read the config file and the flag files from the config folder: one
 * text file lists creative worlds and another lists super flat worlds.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static CreativeMode.Tests.Game;

namespace CreativeMode.Tests
{
    public class WorldTests
    {
        [Fact]
        public void LoadWritesEverySettingReadsTheEditedOneAndPatches()
        {
            Enter("Load");
            // Every setting must appear in the written config with the value these tests expect,
            // including Speed = 20.
            string cfg = File.ReadAllText(Config(Plugin.Guid + ".cfg"));
            foreach (string key in new[] { "ToggleCreative = F6", "ToggleFly = F7", "ToggleItemMenu = F8", "PickBlock = Mouse2", "Speed = 20",
                         "BlastRadius = 120", "CraterDepth = 30", "MaxEditDepth = 40" })
                Assert.Contains(key, cfg);
            Assert.Equal(20f, Plugin.FlySpeed.Value);
            // Patched methods are matched by declaring type and name only, so overloads are not
            // told apart.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            foreach (string method in new[] { "Player.HaveStamina", "Player.UseStamina", "Player.NoCostCheat", "Player.InGodMode", "Player.TakeInput",
                         "Player.OnSpawned", "GameCamera.LateUpdate", "GameCamera.UpdateMouseCapture", "PlayerController.TakeInput",
                         "FejdStartup.OnNewWorldDone", "FejdStartup.Awake", "WorldGenerator.Initialize", "WorldGenerator.GetBiomeHeight",
                         "ZNetScene.Awake", "ObjectDB.Awake", "TerrainComp.LevelTerrain", "TerrainComp.RaiseTerrain", "TerrainComp.ApplyToHeightmap",
                         "Character.CustomFixedUpdate", "Humanoid.UseItem", "WearNTear.RPC_Damage", "Destructible.RPC_Damage", "TreeBase.RPC_Damage",
                         "TreeLog.RPC_Damage", "MineRock5.RPC_Damage", "MineRock.RPC_Hit" })
                Assert.Contains(method, patched);
            Assert.True(P.NoCostCheat());
            Assert.Contains("[Info   :Creative Mode] Creative Mode 1.0.1 loaded", Out.ToString());
        }

        [Fact]
        public void CreateWorldTogglesStoreFlagsOnlyForNewWorlds()
        {
            // Only a world created with the Creative mode toggle on is added to the creative flag
            // file.
            NewWorld("Made", "Creative mode");
            NewWorld("Plain");
            string flags = Config("CreativeMode.creativeworlds.txt");
            Assert.Contains("Made", File.ReadAllLines(flags));
            Assert.DoesNotContain("Plain", File.ReadAllLines(flags));
            Run("start Made", "F6");
            Assert.True(Plugin.Creative);

            // Done with an existing name stores nothing and keeps the ticks, also after a logout.
            NewWorld("Plain", "Creative mode", "Super flat world");
            Assert.DoesNotContain("Plain", File.ReadAllLines(flags));
            Assert.False(WorldFlags.IsFlat("Plain"));
            Run("start Plain", "logout", "click New world");
            Assert.True(Obj("Creative mode").GetComponent<UnityEngine.UI.Toggle>().isOn);
            Assert.True(MenuOptions.NewFlat);
            Run("click Creative mode", "click Super flat world");
            Assert.False(MenuOptions.NewCreative || MenuOptions.NewFlat);
        }

        [Fact]
        public void CreativeIsKeptPerWorldAndFlightIsOffAfterEntry()
        {
            Enter("Keep");
            // Entering a creative world announces the restored state.
            Assert.Equal("Creative mode ON", Messages.Last());
            Run("F7");
            Assert.True(Plugin.Flying);
            Enter("Other", creative: false);
            Assert.False(Plugin.Creative);
            // Starting Keep again after visiting a non-creative world restores creative mode but
            // not flight.
            Run("logout", "start Keep");
            Assert.True(Plugin.Creative);
            Assert.False(Plugin.Flying);
            Run("F6");
            Assert.Equal("Creative mode OFF", Messages.Last());
            // Switching creative off with F6 is also kept for the world, so the next start stays
            // off.
            Run("logout", "start Keep");
            Assert.False(Plugin.Creative);

            NewWorld("Refused");
            // A world made without the toggle is refused when F6 is pressed, and creative stays
            // off.
            Run("start Refused", "F6");
            Assert.Equal("Creative mode isn't enabled for this world", Messages.Last());
            Assert.False(Plugin.Creative);
        }

        [Fact]
        public void FlagFilesAreReadWithBlankAndBrokenLines()
        {
            // Preset is listed with spaces in the flag file and its UID after a broken line.
            Run("logout", "start Preset");
            Assert.True(Plugin.Creative);
        }

        [Fact]
        public void SuperFlatWorldFlattensLandButNotOcean()
        {
            Enter("Hilly", creative: false);
            // Land height is taken at the spawn point and ocean height at x = 400 in a normal
            // world, for comparison with the flat world.
            float land = P.transform.position.y, ocean = WorldGenerator.instance.GetHeight(400f, 0f);
            NewWorld("Flat", "Super flat world");
            Assert.Contains("Flat", File.ReadAllLines(Config("CreativeMode.flatworlds.txt")));
            Run("start Flat", "wait 2");
            // Land above 31 keeps 12% of its rise. A spawn at 81 would become 31 + 50 × 0.12 = 37,
            // checked to two decimal places.
            Assert.Equal(31f + (land - 31f) * 0.12f, P.transform.position.y, 2);
            Assert.Equal(ocean, WorldGenerator.instance.GetHeight(400f, 0f));
        }

        [Fact]
        public void TerrainGoesDeeperOnlyInCreativeWorlds()
        {
            float Level(float x, float z)
            {
                float before = Ground(x, z);
                var go = new GameObject("Hoe");
                // The object stays inactive while the TerrainOp is added and set up, so its Unity
                // startup callbacks run only once level mode and the 2 m radius are in place.
                go.SetActive(false);
                TerrainOp op = go.AddComponent<TerrainOp>();
                op.m_settings.m_level = true;
                op.m_settings.m_levelRadius = 2f;
                // Placing it 30 below the ground asks for a 30 m cut. The function returns how far
                // the ground actually dropped.
                go.transform.position = new Vector3(x, before - 30f, z);
                go.SetActive(true);
                Run("wait 1");
                return before - Ground(x, z);
            }
            NewWorld("Deep", "Creative mode");
            Run("start Deep");
            // A creative world allows the full 30 m, within the configured MaxEditDepth of 40,
            // while a normal world stops at 8 m.
            Assert.Equal(30f, Level(10f, 10f), 1);
            Enter("Shallow", creative: false);
            Assert.Equal(8f, Level(10f, 10f), 1);
        }
    }
}
