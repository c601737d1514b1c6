// Stand-in for the game's build pieces, build menu and destructible objects (pieces, rocks,
// trees, logs, ore): health, minimum tool tier, destruction at zero health.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Damage reaches each breakable kind's RPC handler by a direct call with sender 0, where the game
/// routes it over the network, and the health lost is a plain sum of the damage types that kind
/// counts, with no resistances, hit effects or drops; a hit whose tool tier is below m_minToolTier
/// does nothing. PieceTable rebuilds each category's list from m_pieces on every call.
/// </summary>
public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, Building, Furniture }

    [Serializable]
    public class Requirement { }

    public string m_name = "", m_description = "";
    public Sprite m_icon;
    public bool m_enabled = true, m_canBeRemoved = true, m_allowedInDungeons;
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    private int m_selectedCategory;
    private Vector2Int m_selectedPiece;

    // Pieces are laid out ten a row within their category.
    private List<Piece> InCategory(int category) =>
        m_pieces.Select(p => p.GetComponent<Piece>()).Where(p => (int)p.m_category == category).ToList();

    public bool GetPieceIndex(Piece piece, out Vector2Int index, out int category)
    {
        category = (int)piece.m_category;
        int i = InCategory(category).IndexOf(piece);
        index = new Vector2Int(i % 10, i / 10);
        return i >= 0;
    }

    public void SetCategory(int category) => m_selectedCategory = category;
    public void SetSelected(Vector2Int p) => m_selectedPiece = p;

    public Piece GetSelectedPiece()
    {
        List<Piece> pieces = InCategory(m_selectedCategory);
        int i = m_selectedPiece.x + m_selectedPiece.y * 10;
        return i < pieces.Count ? pieces[i] : null;
    }
}

// Stand-in only: what the destructible kinds share.
public abstract class Breakable : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public int m_minToolTier;

    public abstract void Damage(HitData hit);

    protected void Take(HitData hit, float amount)
    {
        if (hit.m_toolTier < m_minToolTier) return;
        m_health -= amount;
        if (m_health <= 0f) Destroy(gameObject);
    }
}

public class WearNTear : Breakable
{
    public override void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit) => Take(hit, hit.m_damage.m_damage + hit.m_damage.m_chop + hit.m_damage.m_pickaxe);
}

public class Destructible : Breakable
{
    public override void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit) => Take(hit, hit.m_damage.m_pickaxe);
}

public class TreeBase : Breakable
{
    public override void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit) => Take(hit, hit.m_damage.m_chop);
}

public class TreeLog : Breakable
{
    public override void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit) => Take(hit, hit.m_damage.m_chop);
}

public class MineRock5 : Breakable
{
    public override void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit) => Take(hit, hit.m_damage.m_pickaxe);
}

public class MineRock : Breakable
{
    public override void Damage(HitData hit) => RPC_Hit(0L, hit, 0);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Hit(long sender, HitData hit, int hitAreaIndex) => Take(hit, hit.m_damage.m_pickaxe);
}
