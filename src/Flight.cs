using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace CreativeMode
{
    /// <summary>
    /// Creative flight. Runs after Character.CustomFixedUpdate and overwrites the local
    /// player's body velocity there, with gravity switched off.
    /// </summary>
    [HarmonyPatch(typeof(Character), "CustomFixedUpdate")]
    internal static class Flight
    {
        private static readonly FieldInfo Body = AccessTools.Field(typeof(Character), "m_body");
        private static readonly FieldInfo MaxAir = AccessTools.Field(typeof(Character), "m_maxAirAltitude");

        private static void Postfix(Character __instance)
        {
            if (!Plugin.Flying || !Plugin.Creative) return;
            // Only the local player is driven, and not while the creative menu is open, so typing
            // there does not move the player.
            if (__instance != Player.m_localPlayer || CreativeMenu.Open) return;

            Rigidbody rb = Body.GetValue(__instance) as Rigidbody;
            Camera cam = Camera.main;
            if (rb == null || cam == null) return;

            // WASD is relative to where the camera is looking, flattened so "forward" stays on
            // the horizontal plane.
            Vector3 forward = cam.transform.forward;
            forward.y = 0f;
            // Looking straight up or down leaves a near-zero vector here, so movement from those
            // keys becomes little or nothing.
            forward.Normalize();
            Vector3 right = cam.transform.right;
            right.y = 0f;
            right.Normalize();

            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) move += forward;
            if (Input.GetKey(KeyCode.S)) move -= forward;
            if (Input.GetKey(KeyCode.D)) move += right;
            if (Input.GetKey(KeyCode.A)) move -= right;
            // Clamps diagonals: W and D together give length √2 and are scaled back to 1, so
            // diagonal flight is not faster.
            if (move.sqrMagnitude > 1f) move.Normalize();

            float vertical = 0f;
            if (Input.GetKey(KeyCode.Space)) vertical += 1f;
            if (Input.GetKey(KeyCode.LeftControl)) vertical -= 1f;

            // Shift triples speed; with FlySpeed 10 that is 30 on both the horizontal and vertical
            // axes.
            float speed = Plugin.FlySpeed.Value * (Input.GetKey(KeyCode.LeftShift) ? 3f : 1f);

            // Horizontal velocity is ramped towards the target rather than snapped.
            Vector3 current = rb.linearVelocity;
            // A factor of 0.35 per physics step closes about a third of the gap each tick, so
            // releasing the keys slows down over a few steps rather than halting at once.
            Vector3 horizontal = Vector3.Lerp(
                new Vector3(current.x, 0f, current.z),
                move * speed,
                0.35f);

            // Set every step because the game's own update may restore gravity; vertical speed is
            // snapped, so releasing Space and Ctrl holds altitude.
            rb.useGravity = false;
            rb.linearVelocity = new Vector3(horizontal.x, vertical * speed, horizontal.z);

            // Keep fall damage from counting the altitude left behind while flying.
            MaxAir?.SetValue(__instance, rb.position.y);
        }
    }
}
