// Stand-in for the game's characters, the local player, items and inventory, and hits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface IDestructible { void Damage(HitData hit); }

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class HitData
{
    [Serializable]
    public struct DamageTypes { public float m_damage, m_chop, m_pickaxe; }

    public DamageTypes m_damage;
    public int m_toolTier;
    public ZDOID m_attacker;
    public Vector3 m_point;
}

public class StatusEffect : UnityEngine.Object { }

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Helmet, Trophy, TwoHandedWeapon, Torch, Misc, Tool }

        [Serializable]
        public class SharedData
        {
            public string m_name = "", m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1, m_maxQuality = 1, m_variants, m_value, m_toolTier;
            public float m_weight = 1f;
            public bool m_questItem, m_useDurability = true;
            public ItemType m_itemType;
            public StatusEffect m_equipStatusEffect;
            public PieceTable m_buildPieces;
            public HitData.DamageTypes m_damages;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1, m_quality = 1;
        public Vector2Int m_gridPos;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
        public bool IsEquipable() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.TwoHandedWeapon or ItemType.Torch or ItemType.Tool;
    }
}

public class Inventory
{
    public int m_width = 8, m_height = 4;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    // Stacks onto a stack with room, else takes the first free slot; null when nothing fits.
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName,
        bool pickedUp = false, bool isNew = false)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
        if (prefab == null) return null;
        ItemDrop.ItemData template = prefab.GetComponent<ItemDrop>().m_itemData;
        int max = template.m_shared.m_maxStackSize;
        ItemDrop.ItemData item = m_inventory.Find(i => i.m_dropPrefab == prefab && i.m_stack < max);
        if (item != null)
        {
            item.m_stack = Mathf.Min(max, item.m_stack + stack);
            return item;
        }
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null)
                {
                    item = template.Clone();
                    item.m_stack = stack;
                    item.m_quality = quality;
                    item.m_gridPos = new Vector2Int(x, y);
                    item.m_dropPrefab = prefab;
                    m_inventory.Add(item);
                    return item;
                }
        return null;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }
}

public class Character : MonoBehaviour, IDestructible
{
    public string m_name = "";
    public bool m_boss;
    public float m_health = 100f, m_walkSpeed = 5f;
    internal Vector3 m_moveDir;
    protected Rigidbody m_body;
    protected ZNetView m_nview;
    private float m_maxAirAltitude;

    protected virtual void Awake()
    {
        m_body = GetComponent<Rigidbody>();
        m_nview = GetComponent<ZNetView>();
    }

    private void FixedUpdate() => CustomFixedUpdate(Time.fixedDeltaTime);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float dt)
    {
        // Walking needs the ground under the feet.
        m_body.useGravity = true;
        float y = m_body.position.y;
        bool grounded = y <= Physics.Ground(m_body.position) + 0.01f;
        if (grounded) m_body.linearVelocity = new Vector3(m_moveDir.x * m_walkSpeed, m_body.linearVelocity.y, m_moveDir.z * m_walkSpeed);
        m_maxAirAltitude = grounded ? y : Mathf.Max(m_maxAirAltitude, y);
    }

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (this is Player player && player.InGodMode()) return;
        // Only m_damage lowers health in this stub; chop, pickaxe, tool tier and attacker are
        // ignored, whereas the game weighs each damage type against the target's modifiers.
        m_health -= hit.m_damage.m_damage;
        if (m_health <= 0f) Destroy(gameObject);
    }

    public ZDOID GetZDOID() => m_nview.IsValid() ? m_nview.GetZDO().m_uid : default;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == Player.m_localPlayer) MessageHud.instance.ShowMessage(type, msg);
    }
}

public class Humanoid : Character
{
    protected Inventory m_inventory = new Inventory();
    protected ItemDrop.ItemData m_rightItem;

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    // The Interactable under the crosshair gets the item first; else a weapon or tool is equipped.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        Interactable target = (this as Player)?.GetHoverObject()?.GetComponentInParent<Interactable>();
        if (target != null && target.UseItem(this, item)) return;
        if (item.IsEquipable()) EquipItem(item);
    }

    protected virtual void EquipItem(ItemDrop.ItemData item) => m_rightItem = item;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public float m_stamina = 100f;
    // Stand-in only: where the player looks (the host's aim); the camera follows it.
    public Vector3 m_lookDir = Vector3.forward;
    private PieceTable m_buildPieces;
    private GameObject m_hovering, m_placementGhost;

    internal static bool InputFree() => !Console.IsVisible() && !InventoryGui.IsVisible() && !Menu.IsVisible()
        && (Chat.instance == null || !Chat.instance.HasFocus());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveStamina(float amount = 0f) => m_stamina >= amount;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);

    /// <summary>
    /// NoCostCheat and InGodMode are fixed at false in this stub; in the game they report whether
    /// the player has those cheats on.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool NoCostCheat() => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool InGodMode() => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() => m_lookDir = transform.forward;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput() => InputFree();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupPlacementGhost() => m_placementGhost = GetSelectedPiece()?.gameObject;

    public GameObject GetHoverObject() => m_hovering;
    public Piece GetSelectedPiece() => m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;

    protected override void EquipItem(ItemDrop.ItemData item)
    {
        base.EquipItem(item);
        m_buildPieces = item.m_shared.m_buildPieces;
        SetupPlacementGhost();
    }

    private IEnumerable<RaycastHit> LookHits(float range)
    {
        Transform cam = Camera.main.transform;
        return Physics.RaycastAll(cam.position, cam.forward, range).Where(h => h.collider.transform.root != transform.root).OrderBy(h => h.distance);
    }

    private void Update()
    {
        if (this != m_localPlayer || Camera.main == null) return;
        m_hovering = LookHits(10f).Select(h => h.collider.gameObject).FirstOrDefault();
        if (!TakeInput()) return;
        for (int i = 0; i < 8; i++)
        {
            ItemDrop.ItemData item = m_inventory.GetItemAt(i, 0);
            if (Input.GetKeyDown(KeyCode.Alpha1 + i) && item != null) UseItem(m_inventory, item, false);
        }
        if (Input.GetKeyDown(KeyCode.E) && m_hovering != null) m_hovering.GetComponentInParent<Interactable>()?.Interact(this, false, false);
        if (Input.GetKeyDown(KeyCode.Space) && HaveStamina(10f))
        {
            UseStamina(10f);
            m_body.linearVelocity += Vector3.up * 6f;
        }
        if (!Input.GetKeyDown(KeyCode.Mouse0) || m_rightItem == null) return;
        // The first thing within reach takes the hit, if it is destructible.
        foreach (RaycastHit h in LookHits(3f).Take(1))
        {
            ItemDrop.ItemData.SharedData s = m_rightItem.m_shared;
            h.collider.GetComponentInParent<IDestructible>()?.Damage(
                new HitData { m_damage = s.m_damages, m_toolTier = s.m_toolTier, m_attacker = GetZDOID(), m_point = h.point });
        }
    }
}

public class PlayerController : MonoBehaviour
{
    private Player m_character;

    private void Awake() => m_character = GetComponent<Player>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput() => Player.InputFree();

    // W/A/S/D walk along the flat look direction.
    private void FixedUpdate()
    {
        if (m_character != Player.m_localPlayer) return;
        Vector3 f = m_character.m_lookDir, move = Vector3.zero;
        f.y = 0f;
        f.Normalize();
        var r = new Vector3(f.z, 0f, -f.x);
        if (TakeInput())
        {
            if (Input.GetKey(KeyCode.W)) move += f;
            if (Input.GetKey(KeyCode.S)) move -= f;
            if (Input.GetKey(KeyCode.D)) move += r;
            if (Input.GetKey(KeyCode.A)) move -= r;
        }
        m_character.m_moveDir = move.normalized;
    }
}
