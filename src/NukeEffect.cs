/*
 * Builds and animates a nuclear blast effect out of camera-facing quads. Visuals finds and caches
 * shaders and two procedural soft textures, and it builds a new material on every call.
 * NukeEffect.Spawn creates an object whose Init adds 961 inactive puffs, a light, an optional
 * screen flash and a delayed boom. Each frame, Update derives the stem height, cap ring and tube
 * radii from elapsed time, and UpdatePuff places, sizes, tints and shows or hides every puff from
 * those values. Update also drives the light, the flash and the static Shake read by the camera
 * patch, and after 55 seconds the effect destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CreativeMode;

/// <summary>
/// The shader and the two textures are cached in static fields, but every material method returns a
/// new material that the caller must destroy.
/// </summary>
internal static class Visuals
{
    private static Shader unlit;
    private static Texture2D softTex;
    private static Texture2D lumpyTex;

    /// <summary>
    /// Names are tried in the given order, and the first shader that resolves is returned, or null
    /// if none does.
    /// </summary>
    private static Shader Find(params string[] names)
    {
        foreach (string n in names)
        {
            Shader s = Shader.Find(n);
            if (s != null) return s;
        }

        return null;
    }

    public static Shader Unlit()
    {
        if (unlit != null) return unlit;

        // If no listed name resolves, any loaded shader whose name contains "Default" or "Unlit"
        // is taken. The internal error shader is the last resort.
        unlit = Find("Sprites/Default", "UI/Default", "Legacy Shaders/Particles/Alpha Blended",
            "Mobile/Particles/Alpha Blended", "Standard");
        if (unlit == null)
            foreach (Shader s in Resources.FindObjectsOfTypeAll<Shader>())
                if (s.name.Contains("Default") || s.name.Contains("Unlit"))
                {
                    unlit = s;
                    break;
                }

        return unlit = unlit != null ? unlit : Shader.Find("Hidden/InternalErrorShader");
    }

    /// <summary>
    /// Each call creates a new material. NukeBomb destroys the ones it gets when it detonates.
    /// </summary>
    public static Material NewMaterial(Color c) => new Material(Unlit()) { color = c };

    public static Material PixelMaterial(Texture2D tex)
    {
        // Lit diffuse shaders are preferred here, and the colour is white so the texture shows
        // unchanged.
        Shader s = Find("Legacy Shaders/Diffuse", "Mobile/Diffuse", "Standard") ?? Unlit();
        return new Material(s) { mainTexture = tex, color = Color.white };
    }

    // Soft glow sprite shared by every puff — a round alpha falloff.
    public static Texture2D SoftTexture(bool lumpy)
    {
        // The lumpy flag picks which cache slot is checked and which one is filled below.
        if (lumpy ? lumpyTex != null : softTex != null)
            return lumpy ? lumpyTex : softTex;

        int size = 64;
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;

        Color32[] px = new Color32[size * size];
        for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
        {
            // Pixel centres are mapped to -1..1. For example, x = 0 gives 0.5/64·2−1 ≈ −0.984.
            // Distance 1 is the inscribed circle, so the corners clamp to zero alpha.
            float u = (x + 0.5f) / size * 2f - 1f;
            float v = (y + 0.5f) / size * 2f - 1f;
            float dist = Mathf.Sqrt(u * u + v * v);
            float falloff = Mathf.Clamp01(1f - dist);
            // For example, at distance 0.5 the falloff is 0.5, and smoothstep maps it to 0.25·2 =
            // 0.5. The centre stays at 1 and the rim at 0.
            falloff = falloff * falloff * (3f - 2f * falloff); // smoothstep

            if (lumpy)
            {
                // wobble the edge so the whole cloud isn't a perfect ball
                float ang = Mathf.Atan2(v, u);
                // The three sines sum to a wobble between 0 and 1. Below, the falloff is boosted
                // by 1.6 and cut by up to 0.35 where the wobble is low. A falloff of 0.2 becomes 0
                // at wobble 0 and 0.32 at wobble 1.
                float wobble = 0.5f + 0.25f * Mathf.Sin(ang * 3f + 1f) + 0.15f * Mathf.Sin(ang * 7f + 2f) +
                               0.1f * Mathf.Sin(ang * 13f);
                falloff = Mathf.Clamp01(falloff * 1.6f - (1f - wobble) * 0.35f);
            }

            byte a = (byte)(falloff * 255f);
            // The colour channels are white, so every puff's colour comes from its material tint
            // and only alpha comes from the texture.
            px[y * size + x] = new Color32(255, 255, 255, a);
        }

        tex.SetPixels32(px);
        // Apply uploads the pixels, and it must run before the texture is used.
        tex.Apply();

        if (lumpy) lumpyTex = tex;
        else softTex = tex;
        return tex;
    }

    /// <summary>
    /// A new material is made per call and shares the cached texture. If no particle shader of the
    /// requested blend is found, it falls back to Unlit.
    /// </summary>
    public static Material Particle(bool additiveBlend, bool lumpy)
    {
        // Prefer a real particle shader over bare "Sprites/Default".
        Shader s = additiveBlend
            ? Find("Legacy Shaders/Particles/Additive", "Mobile/Particles/Additive", "Particles/Additive")
            : Find("Legacy Shaders/Particles/Alpha Blended", "Mobile/Particles/Alpha Blended");

        if (s == null) s = Unlit();
        return new Material(s) { mainTexture = SoftTexture(lumpy) };
    }

    public static void SetTint(Material m, Color c, bool additiveBlend)
    {
        if (m.HasProperty("_TintColor"))
        {
            // Legacy particle shaders with _TintColor double the tint, so RGB is halved while
            // alpha is kept. For example, (1, 0.5, 0.08, 0.4) becomes (0.5, 0.25, 0.04, 0.4).
            Color scaled = new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f, c.a);
            m.SetColor("_TintColor", scaled);
        }
        else m.color = c;
    }
}

// The fireball, the mushroom cloud and the mushroom's cap are all made of puffs — round, soft
// blobs that are either hot and glowing or dark smoke.
internal class NukeEffect : MonoBehaviour
{
    /// <summary>
    /// The kind picks the motion formula in UpdatePuff. CraterFlame is reached through the default
    /// branch.
    /// </summary>
    private enum PuffKind
    {
        Fireball,
        StemFire,
        StemSmoke,
        CapFire,
        CapSmoke,
        RingFire,
        RingDust,
        Ember,
        CraterFlame
    }

    /// <summary>
    /// Per-quad state. Which fields matter depends on the kind: dir and rho for Fireball, az and
    /// frac for the stem, az, phi0 and rho for the cap, az, speed and frac for the rings, and vel
    /// for Ember.
    /// </summary>
    private class Puff
    {
        public PuffKind kind;
        public Transform transform;
        public Material mat;
        public bool additive; // additive puffs glow from a temperature; the rest are dark smoke

        public Vector3 dir, vel;
        public float az, frac, phi0, rho, size, speed, roll;
        public float phase;
    }

    /// <summary>
    /// This value is written by Update, zeroed when the effect ends, and read each frame by the
    /// camera postfix.
    /// </summary>
    public static float Shake;
    /// <summary>
    /// Seconds before the effect destroys itself.
    /// </summary>
    private const float Life = 55f;

    /// <summary>
    /// The list holds every puff, and through it every puff material that OnDestroy frees.
    /// </summary>
    private readonly List<Puff> puffs = new();
    private Vector3 basePos;
    private float t0;
    private Light light;
    private Image flash;
    private float flashStrength, shakeStrength;
    /// <summary>
    /// The first fireball puff, which UpdatePuff recognises by reference and gives its own formula.
    /// </summary>
    private Puff core;
    /// <summary>
    /// Clips synthesised on first use and then reused by every effect and bomb.
    /// </summary>
    private static AudioClip boom, whistle;

    /// <summary>
    /// The object is placed at the blast centre, and Init records that centre and the start time.
    /// </summary>
    public static void Spawn(Vector3 center)
    {
        GameObject go = new GameObject("CM_NukeEffect");
        go.transform.position = center;
        go.AddComponent<NukeEffect>().Init(center);
    }

    // An effect destroyed early, by leaving the world, ends its shake too. Each puff's own
    // material goes with the effect, since the engine does not free it.
    private void OnDestroy()
    {
        Shake = 0f;
        foreach (Puff p in puffs) Destroy(p.mat);
    }

    /// <summary>
    /// Every puff is created inactive, and the first Update decides which ones show. The start time
    /// t0 is the zero point for all of the timing.
    /// </summary>
    private void Init(Vector3 center)
    {
        basePos = center;
        t0 = Time.time;

        core = Add(PuffKind.Fireball, true, false, new Puff { size = 1f });
        for (int i = 0; i < 70; i++)
            Add(PuffKind.Fireball, true, false,
                new Puff
                {
                    dir = Random.onUnitSphere,
                    rho = Mathf.Sqrt(Random.value),
                    size = Random.Range(0.7f, 1.3f),
                    phase = Random.value
                });

        for (int i = 0; i < 110; i++)
            Add(PuffKind.StemFire, true, false,
                new Puff { az = Random.value * 6.2832f, frac = Random.value, size = Random.Range(0.8f, 1.3f) });
        for (int i = 0; i < 90; i++)
            Add(PuffKind.StemSmoke, false, true,
                new Puff { az = Random.value * 6.2832f, frac = Random.value, size = Random.Range(0.85f, 1.25f) });

        // the mushroom cap is a toroidal core of fire around a darker smoke hull.
        // Ring-doughnut geometry: major R, tube r, theta θ
        for (int i = 0; i < 130; i++)
            Add(PuffKind.CapFire, true, false,
                new Puff { az = Random.value * 6.2832f, phi0 = Random.value * 6.2832f, rho = Random.Range(0.35f, 1f), size = Random.Range(0.8f, 1.3f) });
        // The smoke rho range of 0.5–1.15 sits farther out on the tube than the fire's 0.35–1, so
        // the smoke wraps around the fire.
        for (int i = 0; i < 130; i++)
            Add(PuffKind.CapSmoke, false, true,
                new Puff { az = Random.value * 6.2832f, phi0 = Random.value * 6.2832f, rho = Random.Range(0.5f, 1.15f), size = Random.Range(0.8f, 1.3f) });
        for (int i = 0; i < 110; i++)
            Add(PuffKind.RingFire, true, false,
                new Puff
                {
                    az = Random.value * 6.2832f,
                    speed = Random.Range(0.75f, 1.2f),
                    size = Random.Range(0.8f, 1.4f),
                    frac = Random.value
                });
        for (int i = 0; i < 70; i++)
            Add(PuffKind.RingDust, false, true,
                new Puff
                {
                    az = Random.value * 6.2832f,
                    speed = Random.Range(0.6f, 1f),
                    size = Random.Range(0.8f, 1.4f),
                    frac = Random.value
                });

        // embers: outward, up, falling back down
        for (int i = 0; i < 180; i++)
        {
            Vector3 d = Random.onUnitSphere;
            // Forcing y to 0.25–1.15 before normalising makes every ember start upward. For
            // example, (1, 0, 0) becomes about (0.97, 0.24, 0).
            d.y = Mathf.Abs(d.y) * 0.9f + 0.25f;
            Add(PuffKind.Ember, true, false,
                new Puff { vel = d.normalized * Random.Range(45f, 150f), size = Random.Range(1.5f, 3.5f), phase = Random.value });
        }

        // fire burning on the crater, not only in the air above it
        for (int i = 0; i < 70; i++)
            Add(PuffKind.CraterFlame, true, false,
                new Puff
                {
                    az = Random.value * 6.2832f,
                    rho = Mathf.Sqrt(Random.value),
                    phase = Random.value,
                    size = Random.Range(0.8f, 1.4f),
                    speed = Random.Range(0.4f, 0.9f)
                });

        // one light, high over the crater
        light = new GameObject("Light").AddComponent<Light>();
        light.transform.SetParent(transform, false);
        // The light sits 70 units above the centre. Its intensity is replaced by the decaying
        // formula on the first Update.
        light.transform.localPosition = Vector3.up * 70f;
        light.type = LightType.Point;
        light.color = new Color(1f, 0.75f, 0.45f);
        light.range = 700f;
        light.intensity = 14f;

        // scale the flash and the shake by proximity, but never cut distant sound off
        Player pl = Player.m_localPlayer;
        // With no local player, the distance of 9999 gives zero flash and shake, a boom volume of
        // 0.35 and the maximum 3.5 s delay.
        float distance = pl != null ? Vector3.Distance(pl.transform.position, center) : 9999f;
        // The flash is full within 180 units and gone beyond 1080. The shake is full within 70 and
        // gone beyond 770.
        flashStrength = Mathf.Clamp01(1.2f - distance / 900f);
        shakeStrength = Mathf.Clamp01(1.1f - distance / 700f);
        // The overlay is built only when the flash would be seen. Otherwise flash stays null, and
        // Update checks for that.
        if (flashStrength > 0.01f) BuildFlashOverlay();

        // 2D boom, delayed by the speed of sound
        AudioSource boomSrc = gameObject.AddComponent<AudioSource>();
        boomSrc.clip = BoomClip();
        boomSrc.spatialBlend = 0f;
        // The volume ranges from 0.35 to 1 with proximity, so a distant blast is still heard.
        boomSrc.volume = Mathf.Lerp(0.35f, 1f, shakeStrength);
        // The delay uses 343 units per second. For example, 686 units away gives 2 s, and the cap
        // of 3.5 s applies from about 1200 units.
        boomSrc.PlayDelayed(Mathf.Min(distance / 343f, 3.5f));
    }

    /// <summary>
    /// Stamps the kind and a random roll angle, creates a quad with its own material and leaves it
    /// hidden.
    /// </summary>
    private Puff Add(PuffKind kind, bool additive, bool lumpy, Puff p)
    {
        p.kind = kind;
        p.additive = additive;
        p.roll = Random.value * 360f;

        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
        go.name = "Puff";
        Destroy(go.GetComponent<Collider>());
        go.transform.SetParent(transform, false);

        p.mat = Visuals.Particle(additive, lumpy);
        Renderer r = go.GetComponent<Renderer>();
        r.sharedMaterial = p.mat;
        // Shadows are turned off for the soft quads.
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;

        p.transform = go.transform;
        go.SetActive(false);
        puffs.Add(p);
        return p;
    }

    // A full-screen screen-space overlay flash that fades out.
    private void BuildFlashOverlay()
    {
        GameObject ov = new GameObject("CM_NukeFlash", typeof(Canvas));
        // Parenting the canvas to the effect means it is destroyed along with it.
        ov.transform.SetParent(transform, false);
        Canvas canvas = ov.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // The high sorting order draws the flash above overlay canvases that have a lower order.
        canvas.sortingOrder = 900;

        GameObject img = new GameObject("Img", typeof(Image));
        img.transform.SetParent(ov.transform, false);
        flash = img.GetComponent<Image>();
        flash.raycastTarget = false;
        // The flash starts fully transparent, and Update sets its alpha.
        flash.color = new Color(1f, 1f, 1f, 0f);

        RectTransform rt = flash.rectTransform;
        // Anchors spanning 0..1 with zero offsets stretch the image over the whole screen.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Callers pass (t − start) / duration. For example, Smooth((t − 3) / 5) is 0 until 3 s, 0.5 at
    /// 5.5 s and 1 from 8 s.
    /// </summary>
    private static float Smooth(float x)
    {
        x = Mathf.Clamp01(x);
        return x * x * (3f - 2f * x);
    }

    // how "hot" a puff is: white-yellow → orange → red → black
    private static Color Heat(float heat)
    {
        Color dim = new Color(0.25f, 0.04f, 0.02f);
        Color red = new Color(0.9f, 0.15f, 0.04f);
        Color orange = new Color(1f, 0.5f, 0.08f);
        Color yellow = new Color(1f, 0.85f, 0.3f);
        Color white = new Color(1f, 0.97f, 0.85f);

        // Four bands are blended. For example, heat 0.65 lies halfway between orange and yellow,
        // giving (1, 0.675, 0.19).
        heat = Mathf.Clamp01(heat);
        if (heat > 0.8f) return Color.Lerp(yellow, white, (heat - 0.8f) / 0.2f);
        if (heat > 0.5f) return Color.Lerp(orange, yellow, (heat - 0.5f) / 0.3f);
        if (heat > 0.25f) return Color.Lerp(red, orange, (heat - 0.25f) / 0.25f);
        return Color.Lerp(dim, red, heat / 0.25f);
    }

    // smoke: dark grey, lerped toward a warm orange
    private static Color Smoke(float warmth, float shade)
    {
        // UpdatePuff always passes a shade of 1, which makes cold (0.2, 0.19, 0.18).
        Color cold = new Color(0.16f * shade + 0.04f, 0.15f * shade + 0.04f, 0.14f * shade + 0.04f);
        Color hot = new Color(0.55f, 0.22f, 0.07f);
        return Color.Lerp(cold, hot, Mathf.Clamp01(warmth));
    }

    private void Update()
    {
        float t = Time.time - t0;
        // Shake is zeroed here as well as in OnDestroy, so the camera stops moving on the final
        // frame.
        if (t > Life)
        {
            Shake = 0f;
            Destroy(gameObject);
            return;
        }

        // Both curves rise toward a limit. The height reaches about 177 of its 280 at 7 s. The
        // ring radius goes from 30 toward 125 and is about 90 at 9 s, and the tube grows from 26
        // toward 52.
        float height = 280f * (1f - Mathf.Exp(-t / 7f));   // stem keeps rising…
        float ringR = 30f + 95f * (1f - Mathf.Exp(-t / 9f)); // …and the cap widens
        float tubeR = 26f + 26f * (1f - Mathf.Exp(-t / 9f));
        // The cap is centred 20 units above the stem's current top.
        Vector3 capCenter = basePos + Vector3.up * (height + 20f);

        Camera cam = Camera.main;
        // rotate every quad to face the camera
        Quaternion faceCam = cam != null ? cam.transform.rotation : Quaternion.identity;

        foreach (Puff p in puffs)
            UpdatePuff(p, t, height, ringR, tubeR, capCenter, faceCam);

        // The intensity decays from 16 and flickers ±15%. At 2 s it is about 7.9.
        light.intensity = Mathf.Max(0f, 16f * Mathf.Exp(-t * 0.35f)) *
                          (0.85f + 0.15f * Mathf.Sin(t * 37f));
        // The colour goes from near-white to orange over the first 4 seconds.
        light.color = Color.Lerp(new Color(1f, 0.95f, 0.85f), new Color(1f, 0.4f, 0.1f), Smooth(t / 4f));

        if (flash != null)
            flash.color = new Color(1f, 0.97f, 0.9f, flashStrength * Mathf.Exp(-t * 2.2f));

        // camera shake for the first 14s, fading out
        Shake = t < 14f ? shakeStrength * Mathf.Exp(-t * 0.28f) : 0f;
    }

    /// <summary>
    /// Each branch sets a position, size, alpha and either heat (glowing puffs) or warmth (smoke).
    /// Alpha defaults to 0, so a branch that leaves early hides its puff.
    /// </summary>
    private void UpdatePuff(Puff p, float t, float height, float ringR, float tubeR, Vector3 capCenter,
        Quaternion camRot)
    {
        float alpha = 0f;
        float size = 0f;
        float heat = 1f; // 1 = white-yellow, 0 = dark
        float warmth = 0f; // smoke only: 1 = warm orange, 0 = cold grey
        Vector3 pos = basePos;

        switch (p.kind)
        {
            case PuffKind.Fireball:
            {
                // the ball swells hugely, hangs, then churns/boils
                float fr = 12f + 68f * Smooth(t / 3.6f);
                if (p == core)
                {
                    pos = basePos + Vector3.up * (fr * 0.5f);
                    // The core grows from nothing over 0.6 s to 5.5 times the fireball radius,
                    // which is 440 once the fireball is full.
                    size = fr * 5.5f * (t < 0.6f ? Smooth(t / 0.6f) : 1f);
                    // the core cools only a little
                    heat = 1f - 0.45f * Smooth(t / 6f);
                    // The core is fully opaque for the first 0.4 s, then 0.85, and it fades out
                    // between 3 and 8 s.
                    alpha = (t < 0.4f ? 1f : 0.85f) * (1f - Smooth((t - 3f) / 5f));
                }
                else
                {
                    float boil = 0.85f + 0.15f * Mathf.Sin(t * 9f + p.phase * 40f);
                    // Outer puffs scatter inside a sphere of 0.85 times the radius, centred a
                    // little above the core.
                    pos = basePos + Vector3.up * (fr * 0.55f) + p.dir * (p.rho * fr * 0.85f);
                    size = (30f + 20f * p.size) * (0.4f + 0.6f * Smooth(t / 1.8f)) * boil;
                    // Outer puffs cool more. At rho 1 and t ≥ 9, heat is 1 − 0.75 − 0.25 = 0,
                    // which is the dim red.
                    heat = 1f - 0.75f * Smooth(t / 9f) - 0.25f * p.rho;
                    alpha = 0.55f * (1f - Smooth((t - 4f) / 7f));
                }

                break;
            }
            case PuffKind.StemFire:
            {
                // wider at the base, thinner above
                float flareIn = Smooth((t - 0.2f) / 1f);
                // The orbit radius narrows from 30 at the base to 11 at the top, and it grows from
                // 55% to full over 5 seconds.
                float R = Mathf.Lerp(30f, 11f, p.frac) * (0.55f + 0.45f * Smooth(t / 5f));
                // Lower puffs orbit faster: 0.6 rad/s at the base and 0.3 at the top.
                float a = p.az + t * 0.6f * (1f - 0.5f * p.frac);
                // Until the height passes 20 (about 0.52 s), every stem puff sits at the base. The
                // |sin 3az| factor of 0.3–1 makes the column lobed rather than round.
                pos = basePos + Vector3.up * (4f + p.frac * Mathf.Max(0f, height - 20f)) +
                      new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * R *
                      (0.3f + 0.7f * Mathf.Abs(Mathf.Sin(p.az * 3f)));
                size = (20f + 16f * (1f - p.frac)) * p.size * (0.85f + 0.15f * Mathf.Sin(t * 7f + p.az * 5f));
                // Upper puffs and later times are cooler. A top puff starts at 0.4 heat.
                heat = 0.95f - t / 18f - p.frac * 0.55f;
                // The stem fire appears from 0.2 s over 1 s and fades out between 9 and 20 s.
                alpha = flareIn * 0.4f * (1f - Smooth((t - 9f) / 11f));
                break;
            }
            case PuffKind.StemSmoke:
            {
                // The smoke appears between 1.2 and 3.2 s and outlives the fire, fading between 36
                // and 50 s.
                float flareIn = Smooth((t - 1.2f) / 2f);
                float R = Mathf.Lerp(32f, 13f, p.frac) * (0.55f + 0.45f * Smooth(t / 5f));
                // The smoke orbits the opposite way to the fire.
                float a = p.az - t * 0.45f;
                pos = basePos + Vector3.up * (6f + p.frac * Mathf.Max(0f, height - 20f)) +
                      new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * R *
                      (0.4f + 0.6f * Mathf.Abs(Mathf.Sin(p.az * 2f + 1f)));
                size = (24f + 18f * (1f - p.frac)) * p.size;
                // Smoke is warmest at the base, and all of its warmth is gone by 14 s.
                warmth = Mathf.Clamp01(1f - t / 14f) * (1f - p.frac);
                alpha = flareIn * 0.6f * (1f - Smooth((t - 36f) / 14f));
                break;
            }
            case PuffKind.CapFire:
            {
                // bright fire spinning round the torus, just inside the dark hull
                float gather = Smooth((t - 1.8f) / 2f);
                float spin = p.phi0 + t * 0.5f;
                Vector3 ring = new Vector3(Mathf.Cos(p.az), 0f, Mathf.Sin(p.az));
                // This is a point on a torus whose major radius is 0.9 of the ring, just inside
                // the smoke hull. The vertical axis is squashed to 0.65 and the whole ring is
                // lowered by 6.
                pos = capCenter + ring * (ringR * 0.9f + p.rho * tubeR * Mathf.Cos(spin)) +
                      Vector3.up * (0.65f * p.rho * tubeR * Mathf.Sin(spin) - 6f);
                size = (32f + 18f * p.rho) * p.size * (0.85f + 0.15f * Mathf.Sin(t * 6f + p.az * 4f));
                // The upper half of the tube is up to 0.2 cooler, and the whole cap cools over
                // time.
                heat = 0.95f - t / 26f - 0.2f * (0.5f + 0.5f * Mathf.Sin(spin));
                alpha = gather * 0.38f * (1f - Smooth((t - 18f) / 14f));
                break;
            }
            case PuffKind.CapSmoke:
            {
                // the hull of the cap — large, dark smoke rolling round the torus
                float gather = Smooth((t - 2.4f) / 2.4f);
                float spin = p.phi0 + t * 0.45f;
                Vector3 ring = new Vector3(Mathf.Cos(p.az), 0f, Mathf.Sin(p.az));
                pos = capCenter + ring * (ringR + p.rho * tubeR * Mathf.Cos(spin)) +
                      Vector3.up * (0.75f * p.rho * tubeR * Mathf.Sin(spin));
                size = (40f + 20f * p.rho) * p.size;
                float top = 0.5f + 0.5f * Mathf.Sin(spin); // 1 at the cap's crown, 0 underneath
                // The underside glows warm, and the glow fades over 30 s.
                warmth = Mathf.Clamp01((1f - top) * (1f - t / 30f));
                // The hull gathers between 2.4 and 4.8 s and fades between 36 and 51 s.
                alpha = gather * 0.62f * (1f - Smooth((t - 36f) / 15f));
                break;
            }
            case PuffKind.RingFire:
            {
                // ground-level fire ring racing outward
                float R = Mathf.Min(210f, 75f * Mathf.Pow(Mathf.Max(t, 0f), 0.85f)) * p.speed;
                Vector3 ring = new Vector3(Mathf.Cos(p.az), 0f, Mathf.Sin(p.az));
                pos = basePos + ring * R + Vector3.up * (6f + 16f * p.frac);
                size = (26f + 24f * Smooth(t / 5f)) * p.size;
                heat = 0.85f - t / 8f;
                // The fire ring fades in over 0.4 s and out between 1 and 8 s.
                alpha = Smooth(t / 0.4f) * 0.5f * (1f - Smooth((t - 1f) / 7f));
                break;
            }
            case PuffKind.RingDust:
            {
                // The dust ring expands more slowly, as 55·t^0.8, up to 190, and it stays visible
                // until about 28 s.
                float R = Mathf.Min(190f, 55f * Mathf.Pow(Mathf.Max(t, 0f), 0.8f)) * p.speed;
                Vector3 ring = new Vector3(Mathf.Cos(p.az), 0f, Mathf.Sin(p.az));
                pos = basePos + ring * R + Vector3.up * (8f + 18f * p.frac);
                size = (34f + 26f * Smooth(t / 8f)) * p.size;
                warmth = Mathf.Clamp01(1f - t / 5f);
                alpha = Smooth(t / 0.8f) * 0.6f * (1f - Smooth((t - 6f) / 22f));
                break;
            }
            case PuffKind.Ember:
            {
                // Each ember runs on its own slower clock, at 0.6 to 1.0 of real time.
                float tt = t * (0.6f + 0.4f * p.phase);
                // Ballistic flight from 5 units above the centre under a downward acceleration of
                // 28, since 14·tt² is ½·28·tt².
                pos = basePos + Vector3.up * 5f + p.vel * tt + Vector3.down * (14f * tt * tt);
                // Every ember starts upward, so once it is below the base it keeps falling and
                // stays hidden.
                if (pos.y < basePos.y) // fell back to earth — gone
                {
                    alpha = 0f;
                    break;
                }

                size = p.size * (1f - 0.5f * Smooth(tt / 9f));
                heat = 0.95f - tt / 10f;
                alpha = 0.95f * (1f - Smooth((tt - 5f) / 6f));
                break;
            }
            default: // CraterFlame
            {
                // patches of flame licking across the crater, long after everything else
                float cycle = Mathf.Repeat(t * p.speed * 0.35f + p.phase, 1f);
                // The flames spread to 70% of the configured NukeRadius, which is read every
                // frame.
                float rr = p.rho * Plugin.NukeRadius.Value * 0.7f;
                pos = basePos + new Vector3(Mathf.Cos(p.az) * rr, 2f + cycle * 38f,
                    Mathf.Sin(p.az) * rr);
                size = (22f + 16f * p.size) * Mathf.Sin(cycle * Mathf.PI);
                heat = 0.8f - cycle * 0.5f;
                // Crater flames start after 4 s, ramp in over 3 s and fade between 40 and 55 s.
                alpha = (t > 4f ? Smooth((t - 4f) / 3f) : 0f) * 0.45f * Mathf.Sin(cycle * Mathf.PI) *
                        (1f - Smooth((t - 40f) / 15f));
                break;
            }
        }

        // hide fully transparent or zero-sized quads
        bool visible = alpha > 0.01f && size > 0.1f;
        // SetActive is only called when visibility actually changes.
        if (p.transform.gameObject.activeSelf != visible)
            p.transform.gameObject.SetActive(visible);
        if (!visible) return;

        p.transform.position = pos;
        // Matching the camera rotation makes the quad face the view. The per-puff roll turns each
        // copy of the same texture differently.
        p.transform.rotation = camRot * Quaternion.Euler(0f, 0f, p.roll);
        // The quad is scaled to size × size world units.
        p.transform.localScale = new Vector3(size, size, 1f);

        Color c;
        if (p.additive)
        {
            // Glowing puffs take their colour from heat, and smoke takes its colour from warmth.
            c = Heat(heat);
            c.a = alpha;
        }
        else
        {
            c = Smoke(warmth, 1f);
            c.a = alpha;
        }

        Visuals.SetTint(p.mat, c, p.additive);
    }

    // ------------------------------------------------------------------------
    // audio — a synthesized boom and a descending whistle, no files needed
    // ------------------------------------------------------------------------

    public static AudioClip BoomClip()
    {
        // A 9-second mono clip at 22050 Hz. The fixed seed of 7 makes it the same every time.
        if (boom != null) return boom;

        const int rate = 22050;
        float[] data = new float[rate * 9];
        float low = 0f, lower = 0f;
        System.Random rng = new System.Random(7);
        for (int i = 0; i < data.Length; i++)
        {
            float t = i / (float)rate;
            float noise = (float)(rng.NextDouble() * 2 - 1);
            // Two chained one-pole low-pass filters turn white noise into a deep rumble.
            low += (noise - low) * 0.06f;
            lower += (low - lower) * 0.12f;
            // filtered rumble, a low tone and a short crack, all decaying over 9 seconds
            float sub = lower * 9f * Mathf.Exp(-t * 0.55f);
            // A 34 Hz tone that decays more slowly than the rumble.
            float wave = Mathf.Sin(2f * Mathf.PI * 34f * t) * 0.55f * Mathf.Exp(-t * 0.38f);
            // The crack is raw noise that is nearly gone by 0.2 s, where exp(−2.8) ≈ 0.06.
            float crack = noise * 0.8f * Mathf.Exp(-t * 14f);
            // Clamping keeps the summed parts within the sample range of −1..1.
            data[i] = Mathf.Clamp(sub + wave + crack, -1f, 1f);
        }

        return boom = MakeClip("CM_Boom", data, rate);
    }

    public static AudioClip WhistleClip()
    {
        if (whistle != null) return whistle;

        const int rate = 22050;
        float[] data = new float[rate * 6];
        // descending whistle: tone falls as the bomb approaches
        float phase = 0f;
        for (int i = 0; i < data.Length; i++)
        {
            float t = i / (float)rate;
            // The pitch falls linearly from 2200 to 500 Hz over 6 seconds.
            float f = Mathf.Lerp(2200f, 500f, t / 6f);
            // Phase is accumulated from the current frequency, so the pitch changes smoothly.
            // Computing sin(2π f t) directly would jump as f changes.
            phase += 2f * Mathf.PI * f / rate;
            // Amplitude is 0.25, faded in over the first third of a second.
            data[i] = Mathf.Sin(phase) * 0.25f * Mathf.Clamp01(t * 3f);
        }

        return whistle = MakeClip("CM_Whistle", data, rate);
    }

    public static AudioClip MakeClip(string name, float[] data, int rate)
    {
        // A streaming clip. The read callback copies samples from pos and pads with zeros past the
        // end, and the seek callback moves pos. Both callbacks share this captured counter.
        int pos = 0;
        return AudioClip.Create(name, data.Length, 1, rate, true,
            buffer =>
            {
                for (int i = 0; i < buffer.Length; i++) buffer[i] = pos < data.Length ? data[pos++] : 0f;
            },
            newPos => pos = newPos);
    }
}
