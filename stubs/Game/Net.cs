// Stand-in for the game's network layer: one local session, a ZDO per networked object, and the
// prefab and item databases.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Networking is reduced to one local session in this stub: each ZDO is created already owned by
/// that session and keeps only string values, and there are no peers, RPCs or syncing as the game's
/// network layer has. ZNetScene.FindInstance finds only views still alive, since ZNetView.OnDestroy
/// drops its ZDO from the shared table and marks it invalid.
/// </summary>
public static class StableHash
{
    public static int GetStableHashCode(this string s)
    {
        unchecked
        {
            int h = (int)2166136261;
            foreach (char c in s) h = (h ^ c) * 16777619;
            return h;
        }
    }
}

public readonly record struct ZDOID(long UserID, uint ID);

public class ZDO
{
    public enum ObjectType { Default, Prioritized, Solid, Terrain }

    public ZDOID m_uid;
    internal Vector3 m_position;
    internal long m_owner;
    internal bool m_valid = true;
    private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();

    public bool IsValid() => m_valid;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    public void SetOwner(long uid) => m_owner = uid;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public string GetString(string name, string defaultValue = "") => m_strings.TryGetValue(name, out string v) ? v : defaultValue;
    public void Set(string name, string value) => m_strings[name] = value;
}

public class ZDOMan
{
    private static readonly long session = new System.Random().NextInt64(1, long.MaxValue);
    private static uint next;

    public static long GetSessionID() => session;
    internal static ZDO Create(Vector3 pos) => new ZDO { m_uid = new ZDOID(session, ++next), m_position = pos, m_owner = session };
}

public class ZNetView : MonoBehaviour
{
    internal static readonly Dictionary<ZDO, ZNetView> instances = new Dictionary<ZDO, ZNetView>();

    public bool m_persistent;
    public ZDO.ObjectType m_type;
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = ZDOMan.Create(transform.position);
        instances[m_zdo] = this;
    }

    private void OnDestroy()
    {
        m_zdo.m_valid = false;
        instances.Remove(m_zdo);
    }

    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public ZDO GetZDO() => m_zdo;
    public void ClaimOwnership() => m_zdo.SetOwner(ZDOMan.GetSessionID());
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public World m_world;

    private void Awake() => instance = this;
    public long GetWorldUID() => m_world.m_uid;
    public string GetWorldName() => m_world.m_name;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out GameObject p) ? p : null;
    public ZNetView FindInstance(ZDO zdo) => ZNetView.instances.TryGetValue(zdo, out ZNetView v) ? v : null;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<TerrainOp> m_terrainOps = new List<TerrainOp>();
    public Dictionary<int, TerrainOp> m_terrainOpsByHash = new Dictionary<int, TerrainOp>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject item in m_items) m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject GetItemPrefab(string name) => m_itemByHash.TryGetValue(name.GetStableHashCode(), out GameObject p) ? p : null;
}
