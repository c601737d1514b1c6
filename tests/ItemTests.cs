/*
 * Exercises the plugin's items end to end through the Game helpers. Each test enters its own
 * creative world, gives items through the menu and aims the camera at a ground point. It then
 * drives keys and frame waits and checks scene objects, inventory stacks, terrain heights and
 * messages. A wait counts frames, which Game.WalkTo takes as 0.02 s each, so wait 20 is 0.4 s.
 * Tests share one booted process and run one at a time, and each uses a world name of its own.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static CreativeMode.Tests.Game;

namespace CreativeMode.Tests
{
    public class ItemTests
    {
        /// <summary>
        /// Names match exactly, so "Boar(Clone)" counts spawned clones and no other object whose
        /// name merely contains Boar.
        /// </summary>
        private static int Count(string name) => Engine.Objects.Count(o => o.name == name);

        [Fact]
        public void SpawnEggSpawnsWhereLookedOncePerUseWait()
        {
            Enter("Eggs");
            Give("CM_Egg_Boar");
            Aim(0f, Ground(0f, 10f), 10f);
            // Both presses come in one use wait, while the later Alpha1 after wait 20 (0.4 s) must
            // add exactly one more boar, as the count of 3 shows.
            Run("Alpha1", "Alpha1");
            Assert.Equal(2, Count("Boar(Clone)"));
            Assert.Equal("Spawned Boar", Messages.Last());
            Vector3 spawned = Engine.Objects.Last(o => o.name == "Boar(Clone)").transform.position;
            // The newest boar must stand within 0.3 of the aimed z of 10, so it spawns where the
            // camera looks.
            Assert.Equal(10f, spawned.z, 0.3f);
            Run("wait 20", "Alpha1");
            Assert.Equal(3, Count("Boar(Clone)"));
            Assert.Equal(20, P.GetInventory().GetAllItems()[0].m_stack);
        }

        [Fact]
        public void JukeboxIsPlacedPlaysDiscsAndMutesTheWorldNearby()
        {
            Enter("Juke");
            Give("CM_JukeboxItem", "CM_Disc_morning");
            Aim(0f, Ground(0f, 4f), 4f);
            Run("Alpha1", "wait 1");
            GameObject box = Obj("CM_Jukebox(Clone)");
            // The jukebox lands at the aimed point 4 ahead and faces negative z, with forward.z of
            // -1.
            Assert.Equal(4f, box.transform.position.z, 0.5f);
            Assert.Equal(-1f, box.transform.forward.z, 0.01f);
            // After one placement, the stack in slot (0, 0) must read 9.
            Assert.Equal(9, P.GetInventory().GetItemAt(0, 0).m_stack);

            AudioSource world = MusicMan.instance.GetComponent<AudioSource>();
            // Aiming half a unit above the ground hits the jukebox rather than the terrain, so
            // Alpha2 with the disc starts it playing.
            Aim(0f, Ground(0f, 4f) + 0.5f, 4f);
            Run("wait 20", "Alpha2", "wait 2");
            Assert.Contains("Playing: Morning", box.GetComponent<Jukebox>().GetHoverText());
            Assert.True(box.GetComponent<AudioSource>().isPlaying);
            Assert.True(world.mute);
            // E on the aimed jukebox must stop it and unmute the world music.
            Run("E", "wait 2");
            Assert.False(box.GetComponent<AudioSource>().isPlaying);
            Assert.False(world.mute);

            Run("Alpha2", "wait 2");
            // At z = -60 the player is about 64 units from the box. The disc keeps playing but the
            // world music is unmuted, so the mute holds only near the box.
            WalkTo(0f, -60f);
            Assert.True(box.GetComponent<AudioSource>().isPlaying);
            Assert.False(world.mute);
        }

        [Fact]
        public void PickBlockSelectsTheLookedAtPiece()
        {
            Enter("Pick");
            // Without the Hammer equipped, the pick key Mouse2 must only warn.
            Run("Mouse2");
            Assert.Equal("Equip the Hammer to pick a piece", Messages.Last());
            Give("Hammer", "CM_JukeboxItem");
            Aim(0f, Ground(0f, 4f), 4f);
            // The jukebox placed at (0, 4) gives a piece to pick. Wait 20 keeps the second key
            // press outside the 0.4 s use wait.
            Run("Alpha1", "wait 20", "Alpha2");
            Aim(0f, Ground(0f, 4f) + 0.5f, 4f);
            Run("Mouse2");
            Assert.Equal("Jukebox", P.GetSelectedPiece().m_name);
            Aim(-1.5f, Ground(-1.5f, 6f) + 1f, 6f);
            Run("Mouse2");
            // Picking at (-1.5, 6) must select the wood wall piece standing there.
            Assert.Equal("$piece_woodwall", P.GetSelectedPiece().m_name);

            // A cube with its own Piece is not listed in the Hammer's build menu, so picking it
            // must warn and leave the wall selected.
            var other = GameObject.CreatePrimitive(PrimitiveType.Cube);
            other.AddComponent<Piece>().m_name = "$piece_other";
            other.transform.position = new Vector3(3f, Ground(3f, 3f) + 0.5f, 3f);
            Aim(3f, Ground(3f, 3f) + 0.5f, 3f);
            Run("Mouse2");
            Assert.Equal("That piece isn't in this build menu", Messages.Last());
            Assert.Equal("$piece_woodwall", P.GetSelectedPiece().m_name);
        }

        [Fact]
        public void NukeDigsACraterDestroysAndFlings()
        {
            Enter("Nuke");
            Give("CM_Nuke");
            // The first Wood object's position before the blast, used to measure how far it is
            // flung.
            Vector3 wood = Obj("Wood(Clone)").transform.position;
            // After the blast the target must sit 30 lower, within 1, and the point 160 units
            // beyond must stay exactly as it was.
            float center = Ground(0f, 30f), beyond = Ground(0f, 30f + 160f);
            Aim(0f, center, 30f);
            // At 200 frames (4 s) the bomb still exists and slot (0, 0) holds 9. Its materials are
            // kept to check that they are destroyed with it.
            Run("Alpha1", "wait 200");
            Assert.NotNull(Obj("CM_NukeBomb"));
            var materials = Obj("CM_NukeBomb").GetComponentsInChildren<Renderer>().Select(r => r.sharedMaterial).ToList();
            Assert.Equal(9, P.GetInventory().GetItemAt(0, 0).m_stack);
            Run("wait 150");
            // At 150 frames later the bomb is gone and its materials compare equal to null, which
            // means destroyed. The effect object now exists.
            Assert.Null(Obj("CM_NukeBomb"));
            Assert.DoesNotContain(materials, m => m != null);
            Assert.NotNull(Obj("CM_NukeEffect"));
            materials = Obj("CM_NukeEffect").GetComponentsInChildren<Renderer>(true).Select(r => r.sharedMaterial).ToList();
            Assert.Equal(center - 30f, Ground(0f, 30f), 1f);
            Assert.Equal(beyond, Ground(0f, 30f + 160f));
            // No clone of any listed kind is left anywhere in the scene, yet the player survives.
            foreach (string name in new[] { "Log", "Tree", "wood_wall", "Rock", "Ore", "Boulder", "Boar" }) Assert.Null(Obj(name + "(Clone)"));
            Assert.NotNull(P);
            // After 600 more frames (12 s) the wood must lie over 20 units away across the ground.
            // It must be at rest on Ground, which the stub physics gives by zeroing velocity where
            // a body meets it.
            Run("wait 600");
            Rigidbody flung = Obj("Wood(Clone)").GetComponent<Rigidbody>();
            Assert.True(new Vector3(flung.position.x - wood.x, 0f, flung.position.z - wood.z).magnitude > 20f);
            Assert.Equal(Vector3.zero, flung.linearVelocity);
            Assert.Equal(Ground(flung.position.x, flung.position.z), flung.position.y, 0.01f);
            // Logging out must reset NukeEffect.Shake to 0 and destroy the effect's materials,
            // inactive renderers included.
            Run("logout");
            Assert.Equal(0f, NukeEffect.Shake);
            Assert.DoesNotContain(materials, m => m != null);
        }

        [Fact]
        public void LaserWandDestroysAlongTheBeamAndDigs()
        {
            Enter("Laser");
            Give("CM_LaserWand");
            Run("Alpha1");
            WalkTo(-12f, 6f);
            Aim(16f, Ground(16f, 6f), 6f);
            // The camera ray must hit exactly one HeightmapCollider. Its point is where the beam
            // meets the terrain.
            Vector3 dug = Physics.RaycastAll(Camera.main.transform.position, Camera.main.transform.forward, 200f).Single(h => h.collider is HeightmapCollider).point;
            // F6 switches creative mode off, so the held beam must neither destroy the rock nor
            // change the ground.
            Run("F6", "hold Mouse0", "wait 5", "release Mouse0");
            Assert.NotNull(Obj("Rock(Clone)"));
            Assert.Equal(dug.y, Ground(dug.x, dug.z), 0.01f);
            // F6 switches creative mode back on, and the beam object shows only while Mouse0 is
            // held.
            Run("F6", "hold Mouse0", "wait 2");
            Assert.True(Obj("CM_LaserBeam").activeSelf);
            Run("wait 10", "release Mouse0", "wait 1");
            Assert.False(Obj("CM_LaserBeam").activeSelf);
            foreach (string name in new[] { "Log", "Tree", "wood_wall", "Rock", "Ore", "Boulder" }) Assert.Null(Obj(name + "(Clone)"));
            // Every listed kind along the beam is destroyed, and the ground at the hit point ends
            // more than 0.4 lower.
            Assert.True(Ground(dug.x, dug.z) < dug.y - 0.4f);

            // Held on the ground near by, the beam digs a hole, at most every 0.1 s.
            Vector3 p = P.transform.position + Vector3.right;
            float before = Ground(p.x, p.z);
            Aim(p.x, before, p.z);
            // 24 frames is 0.48 s, room for about five digs at that rate, and the total drop must
            // lie between 1.6 and 3.5.
            Run("hold Mouse0", "wait 24", "release Mouse0");
            float after = Ground(p.x, p.z);
            Assert.InRange(before - after, 1.6f, 3.5f);
            Run("wait 20");
            // Once the button is released no more digging happens, so the height holds exactly.
            Assert.Equal(after, Ground(p.x, p.z));
        }
    }
}
