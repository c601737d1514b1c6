// Stand-in only: boots the stand-in game, holds its content (prefabs, music, environments) and
// starts and leaves worlds. Art is blank placeholders.
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Boot fills a fresh Localization table, builds every prefab under one inactive holder kept across
/// scene loads, starts a MusicMan with silent clips of the given lengths (Music("morning", 30, 20)
/// gives two clips of 30 s and 20 s at 22050 Hz, and "empty" gets none), and shows the menu. Make
/// adds a component while its object is inactive and runs the setup before activating it.
/// StartWorld needs Boot first: it removes the menu, creates the singletons with WorldGenerator
/// ready before TerrainComp and ZNetScene before Spawn, then places a row of breakables, a Wood
/// item, a Boar and the local Player on the ground height. Logout unloads through Engine and
/// returns to the menu.
/// </summary>
public static class StandIn
{
    private static GameObject holder;
    private static readonly System.Collections.Generic.List<GameObject> prefabs = new System.Collections.Generic.List<GameObject>();

    public static void Boot()
    {
        Localization.instance = new Localization();
        foreach (string pair in ("item_coal=Coal|item_wood=Wood|item_hammer=Hammer|item_sword=Sword|item_stafffireball=Fire staff|item_torch=Torch"
            + "|item_helmet=Helmet|item_mead=Mead|item_trophyboar=Boar trophy|enemy_boar=Boar|enemy_dragon=Dragon|piece_woodwall=Wood wall"
            + "|piece_stonewall=Stone wall").Split('|'))
            Localization.instance.m_translations[pair.Split('=')[0]] = pair.Split('=')[1];

        holder = new GameObject("StandInPrefabs");
        holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(holder);
        Make<MusicMan>(m =>
        {
            UnityEngine.Object.DontDestroyOnLoad(m);
            m.m_music.Add(Music("morning", 30, 20));
            m.m_music.Add(Music("boss_fight", 25));
            m.m_music.Add(Music("empty"));
        });
        BuildContent();
        ShowMenu();
    }

    private static MusicMan.NamedMusic Music(string name, params int[] seconds) => new MusicMan.NamedMusic
    {
        m_name = name,
        m_clips = seconds.Select((s, i) => AudioClip.Create(name + i, s * 22050, 1, 22050, false)).ToArray()
    };

    private static T Make<T>(Action<T> setup) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    private static GameObject Prefab(string name, params Type[] types)
    {
        var go = new GameObject(name);
        go.transform.SetParent(holder.transform, false);
        foreach (Type t in types) go.AddComponent(t);
        prefabs.Add(go);
        return go;
    }

    private static GameObject Solid(string name, Type kind, int tier = 0)
    {
        GameObject go = Prefab(name, kind, typeof(ZNetView), typeof(BoxCollider));
        go.GetComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        go.GetComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
        if (go.GetComponent<Breakable>() is Breakable b) b.m_minToolTier = tier;
        return go;
    }

    private static void Creature(string name, bool boss = false)
    {
        GameObject go = Prefab(name, typeof(Character), typeof(ZNetView), typeof(Rigidbody), typeof(CapsuleCollider));
        go.GetComponent<Character>().m_name = "$enemy_" + name.ToLowerInvariant();
        go.GetComponent<Character>().m_boss = boss;
        go.GetComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
    }

    private static GameObject Item(string name, ItemDrop.ItemData.ItemType type, int stack = 1)
    {
        GameObject go = Prefab(name, typeof(ItemDrop), typeof(ZNetView), typeof(Rigidbody), typeof(BoxCollider));
        go.GetComponent<BoxCollider>().size = Vector3.one * 0.3f;
        ItemDrop.ItemData.SharedData s = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        s.m_name = "$item_" + name.ToLowerInvariant();
        s.m_itemType = type;
        s.m_maxStackSize = stack;
        s.m_icons = new[] { Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100f) };
        return go;
    }

    private static void BuildContent()
    {
        GameObject table = Prefab("_HammerPieceTable", typeof(PieceTable));
        foreach (string wall in new[] { "wood_wall", "stone_wall" })
        {
            GameObject piece = Solid(wall, typeof(WearNTear));
            piece.AddComponent<Piece>().m_name = "$piece_" + wall.Replace("_", "");
            piece.GetComponent<Piece>().m_category = Piece.PieceCategory.Building;
            table.GetComponent<PieceTable>().m_pieces.Add(piece);
        }
        Solid("Rock", typeof(Destructible), 2);
        Solid("Tree", typeof(TreeBase));
        Solid("Log", typeof(TreeLog));
        Solid("Ore", typeof(MineRock5), 2);
        Solid("Boulder", typeof(MineRock), 2);
        Creature("Boar");
        Creature("Wolf");
        Creature("Dragon", true);
        GameObject player = Prefab("Player", typeof(Player), typeof(PlayerController), typeof(ZNetView), typeof(Rigidbody), typeof(CapsuleCollider));
        player.GetComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);

        Item("Coal", ItemDrop.ItemData.ItemType.Material, 50);
        Item("Wood", ItemDrop.ItemData.ItemType.Material, 50);
        Item("Hammer", ItemDrop.ItemData.ItemType.Tool).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table.GetComponent<PieceTable>();
        Item("Sword", ItemDrop.ItemData.ItemType.OneHandedWeapon).GetComponent<ItemDrop>().m_itemData.m_shared.m_damages.m_damage = 50f;
        Item("StaffFireball", ItemDrop.ItemData.ItemType.TwoHandedWeapon);
        Item("Torch", ItemDrop.ItemData.ItemType.Torch);
        Item("Helmet", ItemDrop.ItemData.ItemType.Helmet);
        Item("Mead", ItemDrop.ItemData.ItemType.Consumable, 10);
        Item("TrophyBoar", ItemDrop.ItemData.ItemType.Trophy, 20);
    }

    public static void ShowMenu() => new GameObject("Menu").AddComponent<FejdStartup>();

    public static void StartWorld(string name)
    {
        World world = World.GetCreateWorld(name);
        if (FejdStartup.instance != null) UnityEngine.Object.DestroyImmediate(FejdStartup.instance.gameObject);
        Make<ZNet>(z => z.m_world = world);
        Make<ZNetScene>(s => s.m_prefabs.AddRange(prefabs.Where(p => p.GetComponent<PieceTable>() == null)));
        Make<ObjectDB>(d => d.m_items.AddRange(prefabs.Where(p => p.GetComponent<ItemDrop>() != null)));
        Make<ZoneSystem>(null);
        WorldGenerator.Initialize(world);
        Make<TerrainComp>(t => t.gameObject.AddComponent<HeightmapCollider>());
        Make<EnvMan>(e => e.m_environments.AddRange(new[] { "Clear", "Misty", "Rain", "ThunderStorm" }.Select(n => new EnvSetup { m_name = n })));
        Make<GameCamera>(c => c.gameObject.AddComponent<Camera>());
        Make<Chat>(null);
        Make<MessageHud>(null);
        string[] row = { "Log", "Tree", "wood_wall", "Rock", "Ore", "Boulder" };
        for (int i = 0; i < row.Length; i++) Spawn(row[i], -7.5f + 3f * i, 6f);
        Spawn("Wood", 0f, 3f);
        Spawn("Boar", 0f, 20f);
        Player.m_localPlayer = Spawn("Player", 0f, 0f).GetComponent<Player>();
        Player.m_localPlayer.OnSpawned();
    }

    private static GameObject Spawn(string prefab, float x, float z) =>
        UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), new Vector3(x, TerrainComp.GetHeight(x, z), z), Quaternion.identity);

    public static void Logout()
    {
        Engine.Unload();
        Player.m_localPlayer = null;
        ShowMenu();
    }
}
