// Stand-in for the game's own classes that the mod uses: the player and its save data, items,
// the inventory, base areas and the HUD. Messages go to the console.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : MonoBehaviour
{
    // The game's own use of an item, which the mod's Harmony patch intercepts.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(ItemDrop.ItemData item) => Console.WriteLine("Used " + item.m_shared.m_name);
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public bool m_dead;
    private readonly Inventory m_inventory = new Inventory();

    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine(msg);
    public bool IsDead() => m_dead;
    public bool IsTeleportable() => m_inventory.m_inventory.TrueForAll(item => item.m_shared.m_teleportable);
    public Inventory GetInventory() => m_inventory;

    /// <summary>
    /// Here the move is immediate and distantTeleport is ignored. In the game, a teleport runs over
    /// several frames behind a loading screen.
    /// </summary>
    public void TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;

        public class SharedData
        {
            public string m_name, m_description;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons;
            public bool m_teleportable = true;
        }
    }
}

public class Inventory
{
    public readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public void RemoveOneItem(ItemDrop.ItemData item)
    {
        if (--item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
    }
}

public class EffectArea : MonoBehaviour
{
    public enum Type
    {
        PlayerBase
    }

    public static readonly List<EffectArea> m_allAreas = new List<EffectArea>();
    public Type m_type;
    public float m_radius;

    private void Awake() => m_allAreas.Add(this);

    public static bool IsPointInsideArea(Vector3 point, Type type, float radius) =>
        m_allAreas.Exists(area => area.m_type == type && Vector3.Distance(area.transform.position, point) < area.m_radius + radius);
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }
}

public class InventoryGui
{
    public static InventoryGui instance;
    public bool m_shown;

    public void Hide() => m_shown = false;
}

public class Chat
{
    public static Chat instance;
    public bool m_focus;

    public bool HasFocus() => m_focus;
}
