// Stand-in for the modding library (Jotunn): its items, item configs, the manager that raises the
// items-available event and keeps the added items, and the GUI input block.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name, Description, CraftingStation;
        public Sprite[] Icons;
        public RequirementConfig[] Requirements;
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount;

        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
        }
    }
}

namespace Jotunn.Entities
{
    // The library copies the base prefab of the game; here the item is made new.
    public class CustomItem
    {
        public readonly GameObject ItemPrefab;
        public readonly ItemDrop ItemDrop;
        public readonly ItemConfig ItemConfig;

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = new GameObject(name);
            ItemDrop = ItemPrefab.AddComponent<ItemDrop>();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
            ItemDrop.m_itemData.m_shared.m_icons = itemConfig.Icons;
            ItemConfig = itemConfig;
        }
    }
}

namespace Jotunn.Managers
{
    public class ItemManager
    {
        public static readonly ItemManager Instance = new ItemManager();
        public readonly List<CustomItem> Items = new List<CustomItem>();
        public static event Action OnVanillaItemsAvailable;

        // The game calls this once its own items are loaded.
        public static void InvokeOnVanillaItemsAvailable() => OnVanillaItemsAvailable?.Invoke();
        public void AddItem(CustomItem item) => Items.Add(item);
    }

    public static class GUIManager
    {
        public static bool InputBlocked { get; private set; }

        public static void BlockInput(bool block) => InputBlocked = block;
    }
}
