/*
 * Drives a running game through scripted key presses, waits and aim points, then checks stamina,
 * cheat flags, flight motion, one-hit breaking and the underwater camera with creative mode on and
 * off. Each test first enters its own named world; F6 switches creative mode and F7 switches
 * flight.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static CreativeMode.Tests.Game;

namespace CreativeMode.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Each jump is a Space press followed by 20 frames of waiting before the next press.
        /// </summary>
        private static void Jumps(int n)
        {
            for (int i = 0; i < n; i++) Run("Space", "wait 20");
        }

        [Fact]
        public void CreativeGivesEndlessStaminaFreeBuildingAndGodMode()
        {
            Enter("Perks");
            Jumps(10);
            Assert.Equal(100f, P.m_stamina);
            Assert.True(P.NoCostCheat());
            Assert.True(P.InGodMode());
            Run("F6");
            Jumps(1);
            // One jump with creative off costs 10, taking stamina from 100 to 90.
            Assert.Equal(90f, P.m_stamina);
            Assert.False(P.InGodMode());
        }

        [Fact]
        public void FlightTogglesAndFliesAlongTheCamera()
        {
            Enter("Fly");
            Run("Space", "Space");
            Assert.Equal("Flight ON", Messages.Last());
            Run("F7");
            Assert.Equal("Flight OFF", Messages.Last());
            Run("wait 25", "F7", "hold Space", "wait 49", "release Space", "wait 1");
            Vector3 start = P.transform.position;
            // 50 frames of Space at the edited speed of 20 m/s.
            Assert.Equal(Ground(0f, 0f) + 20f, start.y, 0.5f);
            // The aim point lies far along +x at the start height plus 1.6, so W drives along x
            // only and z stays near 0.
            Aim(100f, start.y + 1.6f, 0f);
            Run("hold W", "wait 30");
            Rigidbody body = P.GetComponent<Rigidbody>();
            Assert.Equal(20f, body.linearVelocity.x, 0.1f);
            Run("hold LeftShift", "wait 30");
            // LeftShift triples the flight speed: 20 × 3 = 60 m/s.
            Assert.Equal(60f, body.linearVelocity.x, 0.1f);
            Run("release W", "release LeftShift", "wait 30");
            float y = P.transform.position.y;
            Run("wait 20");
            // With no keys held the player hovers and keeps the height it had when Space was
            // released.
            Assert.Equal(y, P.transform.position.y);
            Assert.Equal(start.y, y);
            Assert.Equal(0f, P.transform.position.z, 0.01f);
        }

        [Fact]
        public void OneHitBreaksAnythingOnlyInCreative()
        {
            Enter("Break");
            Give("Sword");
            Run("F6", "Alpha1");
            void HitAll()
            {
                foreach (string name in new[] { "Rock", "Ore", "Tree" })
                {
                    Vector3 at = Obj(name + "(Clone)").transform.position;
                    WalkTo(at.x, at.z - 2f);
                    Aim(at.x, at.y + 1f, at.z);
                    Run("Mouse0");
                }
            }
            // Creative is off here after the earlier F6, so every target survives one hit.
            HitAll();
            Assert.All(new[] { "Rock", "Ore", "Tree" }, n => Assert.NotNull(Obj(n + "(Clone)")));
            Run("F6");
            HitAll();
            Assert.All(new[] { "Rock", "Ore", "Tree" }, n => Assert.Null(Obj(n + "(Clone)")));
        }

        [Fact]
        public void CameraGoesUnderWaterOnlyInCreative()
        {
            Enter("Dive");
            Run("Space", "Space", "hold LeftShift", "hold Space", "wait 60", "release Space");
            Aim(0f, P.transform.position.y + 1.6f, 1000f);
            Run("hold W", "wait 300", "release W", "hold LeftControl", "wait 150", "release LeftControl", "release LeftShift", "wait 2");
            Assert.True(P.transform.position.z > 320f);
            // After 150 frames of sinking with LeftControl, the camera may go below 29 in
            // creative. Outside creative it stays at 30.3 or above, with 0.001 allowed for float
            // error.
            Assert.True(Camera.main.transform.position.y < 29f);
            Run("F6", "wait 2");
            Assert.True(Camera.main.transform.position.y >= 30.3f - 0.001f);
        }
    }
}
