/*
 * Drives the plugin's creative menu through the Game helpers by clicking named objects and typing.
 * It checks item filtering and giving, the blocking of player input while the menu is open, one
 * tab per item type, forced and released weather and time, music played from WAV files in the
 * plugin's music folder, and the custom items, piece and terrain ops registered in every world.
 * Tab filtering is observed through which named objects are active in the hierarchy.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static CreativeMode.Tests.Game;

namespace CreativeMode.Tests
{
    public class MenuTests
    {
        private static bool Shown(string name) => Engine.Objects.Any(o => o.name == name && o.activeInHierarchy);

        [Fact]
        public void ItemMenuFiltersGivesAndBlocksInput()
        {
            Enter("Menu");
            Give("Sword");
            // F8 opens the menu and must show the cursor.
            Run("F8");
            Assert.True(CreativeMenu.Open);
            Assert.True(Cursor.visible);
            Run("click Tab_Weapons");
            Assert.True(Shown("Sword") && Shown("Torch"));
            Assert.False(Shown("Coal"));
            // Typing goes into the focused search field: "fire" keeps StaffFireball and hides
            // Sword.
            Run("click Tab_All", "type fire");
            Assert.True(Shown("StaffFireball"));
            Assert.False(Shown("Sword"));
            // Setting the focused field's text fires onValueChanged, which clears the filter
            // before the items below are clicked.
            InputField.focused.text = "";

            Vector3 at = P.transform.position;
            // While the menu is open, holding W for 20 frames must not move the player, and Alpha1
            // must not equip the Sword.
            Run("hold W", "wait 20", "release W", "Alpha1");
            Assert.Equal(at, P.transform.position);
            Assert.Null(P.GetRightItem());

            // A left click gives Wood as one stack of 50, and a right click gives a single Mead.
            Run("click Wood", "click Mead right");
            Assert.Equal(50, P.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == "Wood").m_stack);
            Assert.Equal(1, P.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == "Mead").m_stack);
            // The 29 Coal clicks must add 29 entries. With Sword, Wood and Mead that makes 32,
            // which still fits without the full message, and the next give, a Helmet, must report
            // it.
            for (int i = 0; i < 29; i++) Run("click Coal");
            Assert.Equal(32, P.GetInventory().GetAllItems().Count);
            Assert.NotEqual("Inventory full", Messages.LastOrDefault());
            Run("click Helmet");
            Assert.Equal("Inventory full", Messages.Last());
            // Once the menu is closed, Alpha1 reaches the player again and equips the Sword.
            Run("Escape", "Alpha1");
            Assert.False(CreativeMenu.Open);
            Assert.Equal("Sword", P.GetRightItem().m_dropPrefab.name);
        }

        [Fact]
        public void EveryItemTypeHasItsTab()
        {
            Enter("Tabs");
            Run("F8");
            foreach (var (tab, item) in new[] { ("Weapons", "StaffFireball"), ("Armor", "Helmet"), ("Tools", "Hammer"), ("Food", "Mead"),
                         ("Materials", "Wood"), ("Trophies", "TrophyBoar"), ("Eggs", "CM_Egg_Wolf"), ("Discs", "CM_Disc_morning"), ("Special", "CM_Nuke") })
            {
                Run("click Tab_" + tab);
                Assert.True(Shown(item), item);
                // Exactly one of the nine sample items shows on each tab, so no sample appears on
                // two tabs.
                Assert.Equal(1, new[] { "StaffFireball", "Helmet", "Hammer", "Mead", "Wood", "TrophyBoar", "CM_Egg_Wolf", "CM_Disc_morning", "CM_Nuke" }.Count(Shown));
            }
            Run("click Tab_All", "Escape");
        }

        [Fact]
        public void WeatherAndTimeAreForcedAndReleased()
        {
            Enter("Weather");
            // Clicking Rain on the Weather tab forces that environment at once.
            Run("F8", "click Tab_Weather", "click Rain");
            Assert.Equal("Rain", EnvMan.instance.GetCurrentEnvironment().m_name);
            // Auto weather releases it, and 160 frames (3.2 s) later the environment is Clear
            // again.
            Run("click Auto weather", "wait 160");
            Assert.Equal("Clear", EnvMan.instance.GetCurrentEnvironment().m_name);
            // Noon holds the day fraction at 0.5 through 100 frames, and Resume time must let it
            // move off 0.5.
            Run("click Time: Noon", "wait 100");
            Assert.Equal(0.5f, EnvMan.instance.GetDayFraction());
            Run("click Resume time");
            Assert.NotEqual(0.5f, EnvMan.instance.GetDayFraction());
            Run("click Tab_All", "Escape");
        }

        /// <summary>
        /// Writes a 16-bit mono PCM WAV at 22050 Hz. It has a RIFF header whose size is 36 plus the
        /// data bytes and a 16-byte fmt chunk with byte rate 44100 and block align 2. A data chunk
        /// follows, holding sine samples of amplitude 8000 that step 0.1 radian each. For 0.3 s
        /// that is 6615 samples, 13230 data bytes and a RIFF size of 13266.
        /// </summary>
        private static void Wav(string path, float seconds)
        {
            int n = (int)(22050 * seconds);
            using var w = new BinaryWriter(File.Create(path));
            w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(22050); w.Write(44100); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(n * 2);
            for (int i = 0; i < n; i++) w.Write((short)(8000 * System.Math.Sin(i * 0.1)));
        }

        [Fact]
        public void CreativeMusicPlaysTheFolderAndMutesTheWorld()
        {
            Enter("Music");
            string folder = Path.Combine(Root, "BepInEx", "plugins", "CreativeMode", "music");
            Directory.CreateDirectory(folder);
            // The folder is emptied so the first toggle finds no tracks.
            foreach (string f in Directory.GetFiles(folder)) File.Delete(f);
            AudioSource world = MusicMan.instance.GetComponent<AudioSource>();
            // Tab_ is the music toggle, as its label checked below shows. With the folder empty it
            // must report that no tracks were found.
            Run("F8", "click Tab_Fun Stuff", "click Tab_", "wait 2");
            Assert.StartsWith("Creative music: no tracks found", Messages.Last());
            // A .wav that is not audio is found but fails to load, which gives the second message.
            File.WriteAllText(Path.Combine(folder, "broken.wav"), "not audio");
            Run("click Tab_", "wait 2");
            Assert.StartsWith("Creative music: none of your files could be loaded", Messages.Last());

            File.Delete(Path.Combine(folder, "broken.wav"));
            Wav(Path.Combine(folder, "one.wav"), 0.3f);
            Wav(Path.Combine(folder, "two.wav"), 0.3f);
            // Two 0.3 s files load as 2 tracks, the toggle's label reads ON and the world music is
            // muted.
            Run("click Tab_", "wait 4");
            Assert.Contains("Creative music ON (2 tracks)", Messages);
            Assert.Equal("Creative Music: ON", Obj("Tab_").GetComponentInChildren<Text>().text);
            Assert.True(world.mute);
            // 20 frames (0.4 s) cover both 0.3 s tracks, so the last two Now playing messages name
            // one and two, in either order.
            Run("wait 20");
            var played = Messages.Where(m => m.StartsWith("Now playing: ")).TakeLast(2).ToList();
            Assert.Equal(new[] { "Now playing: one", "Now playing: two" }, played.OrderBy(m => m));

            // Turning music off must unmute the world and stop every source playing one or two.
            Run("click Tab_", "wait 1");
            Assert.False(CreativeMusic.On);
            Assert.False(world.mute);
            Assert.DoesNotContain(Engine.FindAll<AudioSource>(), a => a.isPlaying && (a.clip.name == "one" || a.clip.name == "two"));
            // One source still holds a loaded clip. After another on and off, that clip must be
            // destroyed and compare equal to null.
            AudioClip loaded = Engine.FindAll<AudioSource>().Single(a => a.clip?.name == "one" || a.clip?.name == "two").clip;
            Run("click Tab_", "wait 4", "click Tab_", "wait 1");
            Assert.True(loaded == null);
            Run("click Tab_All", "Escape");
        }

        [Fact]
        public void CustomItemsAreRegisteredInEveryWorld()
        {
            Enter("Items");
            // Runs before and after logging out and starting the world again. The second run shows
            // the items stay registered, and the exact list of ops shows nothing was added twice.
            void Check()
            {
                string Name(string prefab) => Localization.instance.Localize(ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
                Assert.Equal("Boar Spawn Egg", Name("CM_Egg_Boar"));
                Assert.Equal("Wolf Spawn Egg", Name("CM_Egg_Wolf"));
                Assert.Equal("Dragon Spawn Egg [BOSS]", Name("CM_Egg_Dragon"));
                // No egg is registered for Player and no disc for empty, while the Dragon egg's
                // name carries [BOSS].
                Assert.Null(ObjectDB.instance.GetItemPrefab("CM_Egg_Player"));
                Assert.Equal("Music Disc: Boss fight", Name("CM_Disc_boss_fight"));
                Assert.NotNull(ObjectDB.instance.GetItemPrefab("CM_Disc_morning"));
                Assert.Null(ObjectDB.instance.GetItemPrefab("CM_Disc_empty"));
                Assert.Equal("Coal", Name("Coal"));
                foreach (string item in new[] { "CM_Nuke", "CM_JukeboxItem", "CM_LaserWand" }) Assert.NotNull(ObjectDB.instance.GetItemPrefab(item));
                Assert.Equal(new[] { "CM_CraterOp", "CM_DigOp", "CM_SmoothOp" }, ObjectDB.instance.m_terrainOps.Select(o => o.name));
                Assert.NotNull(ZNetScene.instance.GetPrefab("CM_Jukebox"));
                Assert.Contains(ZNetScene.instance.GetPrefab("CM_Jukebox"),
                    ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces);
            }
            Check();
            Run("logout", "start Items", "wait 60");
            Check();
            // At pixel (60, 32) the Dragon egg's icon must have the colour (1, 0.82, 0.2), rounded
            // to two places, while the Boar egg's icon is fully transparent there.
            Texture2D Icon(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0].texture;
            Color ring = Icon("CM_Egg_Dragon").GetPixel(60, 32);
            Assert.Equal((1f, 0.82f, 0.2f), (ring.r, (float)System.Math.Round(ring.g, 2), (float)System.Math.Round(ring.b, 2)));
            Assert.Equal(0f, Icon("CM_Egg_Boar").GetPixel(60, 32).a);
        }
    }
}
