// Stand-in for the game's worlds and terrain: world files, the height generator, terrain edits
// (per 1 m cell offsets), the terrain collider, the water level and the environment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;

/// <summary>
/// World files in this stub are text files under the game root holding only a random UID, and
/// heights come from rings around the origin (Meadows under 100 m, Black Forest to 200 m, Mountain
/// to 300 m, then Ocean) plus one Perlin octave, not from the game's generator. LevelTerrain and
/// RaiseTerrain record deltas clamped to ±8 m that only ApplyToHeightmap moves into the offsets
/// GetHeight reads, so TerrainOp applies between levelling and smoothing. HeightmapCollider steps
/// 0.25 m along the ray, then bisects twelve times. Weather changes wait 3 s; a day lasts 1200 s.
/// </summary>
public class World
{
    public string m_name;
    public long m_uid;
    public bool m_menu;

    private static string PathOf(string name) => Path.Combine(Paths.GameRootPath, "worlds", name + ".txt");
    public static bool HaveWorld(string name) => File.Exists(PathOf(name));

    // A file per world holding its UID.
    public static World GetCreateWorld(string name)
    {
        string path = PathOf(name);
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, new System.Random().NextInt64(1, long.MaxValue).ToString());
        }
        return new World { m_name = name, m_uid = long.Parse(File.ReadAllText(path)) };
    }
}

public class Heightmap : MonoBehaviour
{
    public enum Biome { None = 0, Meadows = 1, Mountain = 4, BlackForest = 8, Ocean = 256 }
}

public class WorldGenerator
{
    public static WorldGenerator instance;
    private World m_world;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Initialize(World world) => instance = new WorldGenerator { m_world = world };

    // Rings by distance from the spawn point.
    public Heightmap.Biome GetBiome(float wx, float wy)
    {
        float d = Mathf.Sqrt(wx * wx + wy * wy);
        return d < 100f ? Heightmap.Biome.Meadows : d < 200f ? Heightmap.Biome.BlackForest : d < 300f ? Heightmap.Biome.Mountain : Heightmap.Biome.Ocean;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetBiomeHeight(Heightmap.Biome biome, float wx, float wy)
    {
        float n = Mathf.PerlinNoise(wx * 0.01f + 100f, wy * 0.01f + 100f);
        switch (biome)
        {
            case Heightmap.Biome.Meadows: return 34f + 6f * n;
            case Heightmap.Biome.BlackForest: return 38f + 12f * n;
            case Heightmap.Biome.Mountain: return 60f + 30f * n;
            default: return 5f + 20f * n;
        }
    }

    public float GetHeight(float wx, float wy) => GetBiomeHeight(GetBiome(wx, wy), wx, wy);
}

public class TerrainModifier : MonoBehaviour
{
    public enum PaintType { Dirt, Cultivate, Paved, Reset }
}

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData { public GameObject m_prefab; }

    public EffectData[] m_effectPrefabs = new EffectData[0];
}

// The terrain's edits: each 1 m cell's offset from the generated height.
public class TerrainComp : MonoBehaviour
{
    public static TerrainComp instance;
    private readonly Dictionary<(int, int), float> m_levelDelta = new Dictionary<(int, int), float>(), m_offsets = new Dictionary<(int, int), float>();
    private readonly List<(int, int)> m_modified = new List<(int, int)>();

    private void Awake()
    {
        instance = this;
        Physics.Ground = p => GetHeight(p.x, p.z);
    }

    public static float GetHeight(float x, float z) => WorldGenerator.instance.GetHeight(x, z)
        + (instance != null && instance.m_offsets.TryGetValue((Mathf.FloorToInt(x), Mathf.FloorToInt(z)), out float o) ? o : 0f);

    private static float Base((int x, int z) c) => WorldGenerator.instance.GetHeight(c.x + 0.5f, c.z + 0.5f);

    private static List<(int, int)> Cells(Vector3 p, float radius)
    {
        var cells = new List<(int, int)>();
        for (int x = Mathf.FloorToInt(p.x - radius); x <= Mathf.CeilToInt(p.x + radius); x++)
            for (int z = Mathf.FloorToInt(p.z - radius); z <= Mathf.CeilToInt(p.z + radius); z++)
                if ((x + 0.5f - p.x) * (x + 0.5f - p.x) + (z + 0.5f - p.z) * (z + 0.5f - p.z) <= radius * radius) cells.Add((x, z));
        return cells;
    }

    private void SetDelta((int, int) c, float v)
    {
        m_levelDelta[c] = v;
        m_modified.Add(c);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LevelTerrain(Vector3 worldPos, float radius)
    {
        foreach (var c in Cells(worldPos, radius)) SetDelta(c, Mathf.Clamp(worldPos.y - Base(c), -8f, 8f));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseTerrain(Vector3 worldPos, float radius, float delta)
    {
        foreach (var c in Cells(worldPos, radius))
            SetDelta(c, Mathf.Clamp((m_levelDelta.TryGetValue(c, out float d) ? d : 0f) + delta, -8f, 8f));
    }

    // Each cell moves towards the mean height of its neighbours.
    public void SmoothTerrain(Vector3 worldPos, float radius, float power)
    {
        var deltas = new List<(Vector3, float)>();
        foreach (var (x, z) in Cells(worldPos, radius))
        {
            float sum = 0f;
            for (int i = -1; i <= 1; i++)
                for (int j = -1; j <= 1; j++) sum += GetHeight(x + i + 0.5f, z + j + 0.5f);
            deltas.Add((new Vector3(x + 0.5f, 0f, z + 0.5f), (sum / 9f - GetHeight(x + 0.5f, z + 0.5f)) / Mathf.Max(1f, power)));
        }
        foreach (var (p, d) in deltas) RaiseTerrain(p, 0.5f, d);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyToHeightmap()
    {
        foreach (var c in m_modified) m_offsets[c] = Mathf.Clamp(m_levelDelta[c], -8f, 8f);
        m_modified.Clear();
    }
}

public class TerrainOp : MonoBehaviour
{
    [Serializable]
    public class Settings
    {
        public bool m_level, m_smooth, m_paintCleared, m_paintHeightCheck;
        public float m_levelOffset, m_levelRadius, m_smoothRadius, m_smoothPower, m_paintRadius, m_paintStrength;
        public TerrainModifier.PaintType m_paintType;
        public AnimationCurve m_paintCurve;
    }

    public Settings m_settings = new Settings();
    public EffectList m_onPlacedEffect = new EffectList();

    private void Awake()
    {
        TerrainComp comp = TerrainComp.instance;
        Vector3 p = transform.position;
        if (m_settings.m_level) comp.LevelTerrain(p + Vector3.up * m_settings.m_levelOffset, m_settings.m_levelRadius);
        comp.ApplyToHeightmap();
        if (m_settings.m_smooth) comp.SmoothTerrain(p, m_settings.m_smoothRadius, m_settings.m_smoothPower);
        comp.ApplyToHeightmap();
        Destroy(gameObject);
    }
}

// The terrain's collider: a ray walks the ground height.
public class HeightmapCollider : Collider
{
    internal override bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
    {
        hit = default;
        float prev = 0f;
        for (float t = 0f; t <= maxDistance + 0.25f; t += 0.25f)
        {
            float d = Mathf.Min(t, maxDistance);
            if (Above(origin + dir * d)) { prev = d; continue; }
            for (int i = 0; i < 12 && d > 0f; i++)
            {
                float mid = (prev + d) * 0.5f;
                if (Above(origin + dir * mid)) prev = mid; else d = mid;
            }
            hit = new RaycastHit { point = origin + dir * d, distance = d, normal = Vector3.up, collider = this };
            return true;
        }
        return false;
    }

    private static bool Above(Vector3 p) => p.y > TerrainComp.GetHeight(p.x, p.z);

    internal override bool Overlaps(Vector3 point, float radius) => point.y - radius <= TerrainComp.GetHeight(point.x, point.z);
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;

    private void Awake() => instance = this;
}

[Serializable]
public class EnvSetup
{
    public string m_name;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public List<EnvSetup> m_environments = new List<EnvSetup>();
    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f, m_dayLengthSec = 1200f;
    private string m_forceEnv = "";
    private EnvSetup m_currentEnv;
    private float m_switchTime;

    private void Awake()
    {
        instance = this;
        m_currentEnv = m_environments[0];
    }

    // Automatic weather is the first environment; a change takes 3 s unless forced at once.
    private EnvSetup Target() => m_environments.Find(e => e.m_name == m_forceEnv) ?? m_environments[0];
    public void SetForceEnvironment(string env)
    {
        m_forceEnv = env;
        m_switchTime = Time.time + 3f;
    }
    public void ForceInstantEnvironmentSwitch() => m_currentEnv = Target();
    private void Update()
    {
        if (Time.time >= m_switchTime) m_currentEnv = Target();
    }

    public EnvSetup GetCurrentEnvironment() => m_currentEnv;
    public float GetDayFraction() => m_debugTimeOfDay ? m_debugTime : Mathf.Repeat(Time.time / m_dayLengthSec + 0.25f, 1f);
}
