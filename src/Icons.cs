using System;
using UnityEngine;

namespace CreativeMode
{
    /// <summary>
    /// Icons are drawn in code rather than bundled as PNGs: a small deterministic painter
    /// gives the same result on every machine.
    /// </summary>
    internal static class Icons
    {
        private const int Size = 64;

        /// <summary>
        /// Samples the shader once per pixel centre in a -1..1 square; a 64-pixel icon maps to a
        /// 100 pixels-per-unit sprite.
        /// </summary>
        private static Sprite Draw(Func<float, float, Color> shader)
        {
            Texture2D tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            Color32[] pixels = new Color32[Size * Size];

            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    // -1..1 with +y pointing up
                    float u = ((x + 0.5f) / Size) * 2f - 1f;
                    float v = ((y + 0.5f) / Size) * 2f - 1f;
                    pixels[y * Size + x] = shader(u, v);
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>Stable hue for a string, so every icon of a kind is recognisable by colour alone.</summary>
        public static Color ColorFor(string key, float sat = 0.55f, float val = 0.9f)
        {
            uint h = 2166136261;
            // FNV-1a over the string's chars; the low 16 bits pick the hue, so equal keys always
            // give the same colour.
            foreach (char c in key) h = (h ^ c) * 16777619;
            return Color.HSVToRGB((h & 65535) / 65535f, sat, val);
        }

        /// <summary>
        /// An egg: a body colour from the key, spots in a darker shade of that same colour,
        /// and a gold ring for bosses.
        /// </summary>
        public static Sprite Egg(string key, bool boss)
        {
            Color body = ColorFor(key, 0.55f, 0.9f);
            Color spot = Color.Lerp(body, Color.black, 0.35f);

            return Draw((u, v) =>
            {
                float r = Mathf.Sqrt(u * u + v * v);

                // The boss ring is tested before the egg shape, so it shows even where it overlaps
                // the shell.
                if (boss && r > 0.86f && r < 0.97f) return new Color(1f, 0.82f, 0.2f, 1f);

                // Taller than it is wide: a little wider at the base, tapering slightly at the top.
                float upper = 0.62f * (1f - 0.22f * v);
                float d = (u * u) / (upper * upper) + (v * v) / (0.82f * 0.82f);
                if (d > 1f) return new Color(0, 0, 0, 0);

                // Dark outline just inside the silhouette, then the egg itself.
                if (d > 0.88f) return Color.Lerp(body, Color.black, 0.6f);

                // Lighting falls off to the right and down, so the egg looks lit from the upper
                // left.
                float shade = Mathf.Clamp01(0.75f + 0.35f * (-u * 0.6f + v * 0.5f));
                Color c = Color.Lerp(Color.black, body, shade);

                // Two sine products at mismatched frequencies keep the spots irregular rather
                // than a tiling that obviously repeats across the shell.
                float pattern = Mathf.Sin(u * 17f + 3f) * Mathf.Cos(v * 13f - 1f)
                                + Mathf.Sin((u + v) * 9f);
                // Pattern reaches up to 2, so only its peaks above 1.15 become spots.
                if (pattern > 1.15f) c = spot;

                return c;
            });
        }

        /// <summary>
        /// A music-disc silhouette: dark disc with concentric groove rings and a small
        /// colour-coded label.
        /// </summary>
        public static Sprite Disc(string key)
        {
            Color label = ColorFor(key, 0.7f, 0.95f);

            return Draw((u, v) =>
            {
                float r = Mathf.Sqrt(u * u + v * v);

                float outer = 0.92f, centreHole = 0.07f;
                if (r > outer) return new Color(0, 0, 0, 0);
                // Both the area outside the disc and the centre hole are transparent.
                if (r < centreHole) return new Color(0, 0, 0, 0);

                // Small centre label.
                if (r < 0.36f) return label;

                // Groove rings as subtle dark lines.
                float groove = 0.5f + 0.5f * Mathf.Sin(r * 90f);

                // Specular arc for a gloss highlight (upper-right band).
                float glint = Mathf.Clamp01(Mathf.Cos(Mathf.Atan2(v, u) * 2f - 0.8f)) * 0.25f;

                float shade = 0.06f + 0.06f * groove + glint * 0.5f;
                return new Color(shade, shade, shade * 1.1f, 1f);
            });
        }

        /// <summary>
        /// A warning sigil, not an explosive graphic: black on bright yellow, readable as
        /// a hazard marker at tool-icon size.
        /// </summary>
        public static Sprite Nuke()
        {
            return Draw((u, v) =>
            {
                float r = Mathf.Sqrt(u * u + v * v);

                if (r > 0.92f) return new Color(0, 0, 0, 0);
                if (r > 0.86f) return Color.black;           // outer ring
                if (r < 0.16f) return Color.black;           // hub
                // Three slices between the hub and the ring, separated by yellow gaps.
                if (r > 0.26f && r < 0.78f)
                {
                    float ang = Mathf.Atan2(v, u) * Mathf.Rad2Deg;
                    // Shifting by 30° and taking the angle mod 120 makes three 60° black slices
                    // with 60° yellow gaps between them.
                    if (Mathf.Repeat(ang + 360f - 30f, 120f) < 60f) return Color.black;
                }
                return new Color(1f, 0.85f, 0.1f, 1f);
            });
        }

        /// <summary>
        /// A glowing star with a diagonal bar, for the wand.
        /// </summary>
        public static Sprite Wand()
        {
            return Draw((u, v) =>
            {
                // Distance from the point (0.5, 0.5), so the star sits in the upper-right quarter.
                float r = Mathf.Sqrt((u - 0.5f) * (u - 0.5f) + (v - 0.5f) * (v - 0.5f));

                // Bright white core
                if (r < 0.20f) return Color.Lerp(new Color(1, 1, 1), new Color(1f, 0.15f, 0.10f), r / 0.20f);

                // Glowing halo: red fading to transparent.
                if (r < 0.34f)
                {
                    float t = 1f - (r - 0.20f) / (0.34f - 0.20f);  // 1 at core edge, 0 at outer edge
                    return new Color(1f, 0.20f, 0.10f, t * 0.7f);
                }

                // A bar along the u = v diagonal.
                float h = 0.07f;  // half-width of the bar
                float len = 0.65f;  // upper end of the bar
                // 45° rotation: (u - v) and (u + v), normalised by √2
                float du = Mathf.Abs(u - v) / 1.4142f;
                float dv = (u + v) / 1.4142f;
                if (du < h && dv > -1f && dv < len)
                {
                    // Pixels inside the star and halo have already returned, so the bar only shows
                    // outside them.
                    return du < 0.03f
                        ? new Color(0.62f, 0.40f, 0.20f)  // lighter near the bar centre
                        : new Color(0.38f, 0.22f, 0.10f);  // darker edges
                }

                return new Color(0, 0, 0, 0);
            });
        }

        private static float Hash(int x, int y, int seed)
        {
            int h = (x * 73856093) ^ (y * 19349663) ^ (seed * 83492791);
            // The >>> operator needs C# 11; with int arithmetic the products wrap on overflow,
            // which the hash relies on.
            uint u = (uint)((h ^ (h >>> 13)) * 1274126177);
            return ((u ^ (u >>> 16)) & 0xffff) / 65535f;
        }

        /// <summary>
        /// A wood plank pixel with grain noise and darker seams.
        /// </summary>
        private static Color Plank(int x, int y)
        {
            Color wood = new Color(0.62f, 0.46f, 0.26f);
            float grain = (Hash(x, y, 1) - 0.5f) * 0.14f + (Hash(x / 4, y, 2) - 0.5f) * 0.1f;
            Color c = new Color(wood.r + grain, wood.g + grain, wood.b + grain * 0.7f);
            // Every fourth row is darkened into a seam, giving planks four pixels high.
            if ((y % 4) == 3) c = Color.Lerp(c, new Color(0.30f, 0.20f, 0.10f), 0.55f);
            // Vertical joints are shifted by 7 per plank row so they stagger like laid boards.
            if ((x + (y / 4) * 7) % 16 == 0) c = Color.Lerp(c, new Color(0.30f, 0.20f, 0.10f), 0.4f);
            c.a = 1f;
            return c;
        }

        /// <summary>
        /// Builds a 16×16 point-filtered texture from a per-pixel function.
        /// </summary>
        private static Texture2D PixelTexture(Func<int, int, Color> pixel)
        {
            Texture2D tex = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            // SetPixel uses a bottom-left origin, so y = 0 is the bottom row.
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 16; y++)
                    tex.SetPixel(x, y, pixel(x, y));
            tex.Apply();
            return tex;
        }

        public static Texture2D JukeboxSideTexture()
        {
            return PixelTexture((x, y) =>
            {
                bool border = x == 0 || y == 0 || x == 15 || y == 15;
                if (border) return new Color(0.28f, 0.18f, 0.09f, 1f);
                float dx = x - 7.5f, dy = y - 7.5f;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                if (r < 2.6f) return new Color(0.06f, 0.04f, 0.03f, 1f);
                if (r < 3.6f) return new Color(0.2f, 0.12f, 0.06f, 1f);
                return Plank(x, y);
            });
        }
        public static Texture2D JukeboxTopTexture()
        {
            return PixelTexture((x, y) =>
            {
                if (x == 0 || y == 0 || x == 15 || y == 15) return new Color(0.28f, 0.18f, 0.09f, 1f);
                float dx = x - 7.5f, dy = y - 7.5f;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                if (r < 1.2f) return new Color(0.7f, 0.2f, 0.2f, 1f);  // red spindle
                if (r < 4.2f) return new Color(0.08f, 0.07f, 0.07f, 1f);  // turntable
                if (r < 5.2f) return new Color(0.22f, 0.14f, 0.07f, 1f);  // outer rim
                return Plank(x, y);
            });
        }

       
        public static Sprite Jukebox()
        {
            Texture2D tex = JukeboxSideTexture();
            // 16 pixels per unit gives the same one-unit size as the 64-pixel icons at 100 per
            // unit.
            return Sprite.Create(tex, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);
        }

        /// <summary>
        /// A small retro wooden jukebox: dark walnut cabinet with a record in the window and a
        /// brass panel below it.
        /// </summary>
        private static Sprite JukeboxOld()
        {
            return Draw((u, v) =>
            {
                float cab = 0.78f;  // cabinet half-width in -1..1 units
                float panel = 0.88f;
                if (Mathf.Abs(u) > cab || Mathf.Abs(v) > panel) return new Color(0, 0, 0, 0);

                // Cabinet walls: a dark ring all round, then the walnut body.
                if (Mathf.Abs(u) > 0.7f || Mathf.Abs(v) > 0.8f)
                    return new Color(0.25f, 0.14f, 0.06f, 1f);

                // Record: black disc with a red hub, raised a bit above centre.
                float rr = Mathf.Sqrt(u * u + (v - 0.3f) * (v - 0.3f));
                if (rr < 0.38f) return rr < 0.1f ? new Color(0.9f, 0.3f, 0.3f) : new Color(0.08f, 0.08f, 0.1f);

                // Brass-ish panel under the record so it reads as a lit window.
                if (v < -0.35f && v > -0.6f && Mathf.Abs(u) < 0.5f) return new Color(1f, 0.8f, 0.2f);

                return new Color(0.5f, 0.3f, 0.14f, 1f);
            });
        }
    }
}
