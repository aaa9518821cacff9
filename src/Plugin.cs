/*
 * Adds a craftable, consumable teleport stone and a per-character list of saved home positions.
 * Awake binds the mark-home key, registers the item once vanilla items are available, and applies
 * the Harmony patches; the patch below turns the stone's use action into a call to OpenMenu, which
 * reloads the homes and shows an IMGUI window. Pressing the key inside a player base runs
 * MarkHome, which adds a home unless one is already within 40 units. Homes are stored in the local
 * player's custom data as one delimited string, so LoadHomes and SaveHomes surround every change,
 * and choosing a home removes one stone and teleports.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace HomewardStone
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class HomewardStonePlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.yourname.homewardstone";
        public const string PluginName = "Homeward Stone";
        public const string PluginVersion = "1.0.0";

        public const string ItemPrefabName = "HomewardStone";
        private const string SaveKey = "HomewardStone_Homes";
        private const float MinHomeDistance = 40f;

        /// <summary>
        /// Set in Awake and read by the static OpenMenu, so the patch can reach this component's
        /// state.
        /// </summary>
        private static HomewardStonePlugin _instance;

        private ConfigEntry<KeyboardShortcut> _markKey;
        private bool _menuOpen;
        /// <summary>
        /// The stack that opened the menu; TeleportHome removes one item from it.
        /// </summary>
        private ItemDrop.ItemData _stoneItem;
        private Vector2 _scroll;
        private readonly List<Home> _homes = new List<Home>();
        /// <summary>
        /// Reassigned each frame from GUI.Window, so a dragged window keeps its position when
        /// reopened.
        /// </summary>
        private Rect _window = new Rect(200f, 150f, 340f, 400f);

        private class Home
        {
            public string Name;
            public Vector3 Pos;
        }

        private void Awake()
        {
            _instance = this;

            _markKey = Config.Bind("Controls", "MarkHomeKey",
                new KeyboardShortcut(KeyCode.F7), "Press this to save your current location as a home base.");

            ItemManager.OnVanillaItemsAvailable += AddStoneItem;
            new Harmony(PluginGUID).PatchAll();
        }

        // ---------------- items ----------------

        private void AddStoneItem()
        {
            // Unsubscribing first means the item is registered only on the first vanilla-items
            // event.
            ItemManager.OnVanillaItemsAvailable -= AddStoneItem;

            ItemConfig stoneConfig = new ItemConfig();
            stoneConfig.Name = PluginName;
            stoneConfig.Description = "A rune-etched stone. Use it to teleport to one of your saved home bases. Consumed on use.";
            stoneConfig.CraftingStation = "piece_workbench";
            stoneConfig.Icons = new[] { CreateIcon() };
            // Three Resin and three GreydwarfEye per craft, with no extra amount per level.
            stoneConfig.Requirements = new[]
            {
                new RequirementConfig("Resin", 3, 0, true),
                new RequirementConfig("GreydwarfEye", 3, 0, true)
            };

            CustomItem stone = new CustomItem(ItemPrefabName, "Stone", stoneConfig);
            // Lets up to 10 stones share one inventory slot.
            stone.ItemDrop.m_itemData.m_shared.m_maxStackSize = 10;
            ItemManager.Instance.AddItem(stone);
        }

        private static Sprite CreateIcon()
        {
            int size = 128;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color glyph = new Color(0.45f, 0.92f, 1f, 1f);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The stone is an ellipse centred at x 64, y 62 with radii 54 and 48; for
                    // example pixel (118, 62) gives u 1 and dist 1, exactly on its edge, and every
                    // pixel with dist above 1 stays transparent.
                    float u = (x - size / 2f) / 54f;
                    float v = (y - 62f) / 48f;
                    float dist = u * u + v * v;
                    Color c = Color.clear;
                    if (dist <= 1f)
                    {
                        // grey stone base with a dark rim
                        float n = Mathf.Lerp(0.30f, 0.58f, y / (float)size) - dist * 0.12f;
                        // Shading rises from 0.30 at the bottom row to 0.58 at the top and darkens
                        // toward the edge by up to 0.12; pixels with dist past 0.88 are then
                        // overwritten with the rim colour.
                        c = new Color(n, n, n * 1.05f, 1f);
                        if (dist > 0.88f)
                        {
                            c = new Color(0.12f, 0.12f, 0.14f, 1f);
                        }
                        // rune glyph
                        bool vertical = y >= 66 && y <= 94 && Mathf.Abs(x - size / 2) <= 94 - y;
                        // The glyph is a triangle narrowing from half-width 28 at y 66 to a point
                        // at y 94, plus a band 36 wide over y 38 to 65, with a notch x 58 to 70, y
                        // 38 to 54 cut out of that band.
                        bool horizontal = x >= size / 2 - 18 && x <= size / 2 + 18 && y >= 38 && y < 66;
                        bool stroke = x >= size / 2 - 6 && x <= size / 2 + 6 && y >= 38 && y <= 54;
                        if ((vertical || horizontal) && !stroke)
                        {
                            c = glyph;
                        }
                    }
                    tex.SetPixel(x, y, c);
                }
            }
            // SetPixel changes are only uploaded to the texture by Apply, so the sprite would not
            // show them without it.
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        // ---------------- save data ----------------

        private void LoadHomes()
        {
            // Clearing first means a missing player or empty save leaves no homes from an earlier
            // call.
            _homes.Clear();
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            if (!player.m_customData.TryGetValue(SaveKey, out string raw) || string.IsNullOrEmpty(raw))
            {
                return;
            }
            // Entries are split on ';' and fields on '|', e.g. "Home 1|12.5|30|-4" becomes Home 1
            // at (12.5, 30, -4); entries without exactly four fields are dropped silently.
            foreach (string entry in raw.Split(';'))
            {
                string[] parts = entry.Split('|');
                if (parts.Length != 4)
                {
                    continue;
                }
                try
                {
                    // InvariantCulture matches SaveHomes, so a locale with decimal commas cannot
                    // misread the stored numbers.
                    _homes.Add(new Home
                    {
                        Name = parts[0],
                        Pos = new Vector3(
                            float.Parse(parts[1], CultureInfo.InvariantCulture),
                            float.Parse(parts[2], CultureInfo.InvariantCulture),
                            float.Parse(parts[3], CultureInfo.InvariantCulture))
                    });
                }
                catch (FormatException)
                {
                    // skip malformed entry
                }
            }
        }

        private void SaveHomes()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            List<string> entries = new List<string>();
            foreach (Home home in _homes)
            {
                // Delimiter characters are stripped from names so a name cannot split into extra
                // entries or fields when loaded.
                entries.Add(string.Join("|", new[]
                {
                    home.Name.Replace("|", "").Replace(";", ""),
                    home.Pos.x.ToString(CultureInfo.InvariantCulture),
                    home.Pos.y.ToString(CultureInfo.InvariantCulture),
                    home.Pos.z.ToString(CultureInfo.InvariantCulture)
                }));
            }
            // Overwrites the whole key; an empty list stores an empty string, which LoadHomes
            // treats as no homes.
            player.m_customData[SaveKey] = string.Join(";", entries);
        }

        private void MarkHome()
        {
            // Only called from Update after its null check, so the player exists here.
            Player player = Player.m_localPlayer;
            if (!EffectArea.IsPointInsideArea(player.transform.position, EffectArea.Type.PlayerBase, 0f))
            {
                player.Message(MessageHud.MessageType.Center, "You can only save a home inside an established base (near a workbench).");
                return;
            }
            // Reloading first brings the list in line with the saved string before the duplicate
            // check and append.
            LoadHomes();
            foreach (Home home in _homes)
            {
                // Distance is straight-line in 3D, so a spot 40 or more units above another home
                // still counts as new.
                if (Vector3.Distance(home.Pos, player.transform.position) < MinHomeDistance)
                {
                    player.Message(MessageHud.MessageType.Center, "You already saved a home here.");
                    return;
                }
            }
            // Starts at count + 1 and skips taken names: with Home 1 and Home 3 saved, 3 is taken,
            // so the new one is Home 4.
            int number = _homes.Count + 1;
            while (_homes.Exists(h => h.Name == "Home " + number)) number++;
            _homes.Add(new Home { Name = "Home " + number, Pos = player.transform.position });
            SaveHomes();
            player.Message(MessageHud.MessageType.Center, "Saved as Home " + number);
        }

        // ---------------- menu + teleport ----------------

        public static void OpenMenu(ItemDrop.ItemData item)
        {
            // Relies on Awake having set _instance.
            _instance._stoneItem = item;
            _instance.LoadHomes();
            _instance._menuOpen = true;
            // Blocks game input while the window is shown; every closing path goes through
            // CloseMenu to release it.
            GUIManager.BlockInput(true);
            if (InventoryGui.instance != null)
            {
                InventoryGui.instance.Hide();
            }
        }

        private void CloseMenu()
        {
            _menuOpen = false;
            GUIManager.BlockInput(false);
        }

        private void Update()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                // Releases the input block if the player disappears while the menu is open.
                if (_menuOpen) CloseMenu();
                return;
            }
            if (_menuOpen)
            {
                if (Input.GetKeyDown(KeyCode.Escape) || player.IsDead())
                {
                    CloseMenu();
                }
                // While the menu is open the mark key is ignored.
                return;
            }
            // The key is ignored while chat has focus, so typing in chat does not save a home.
            bool chatting = Chat.instance != null && Chat.instance.HasFocus();
            if (!chatting && _markKey.Value.IsDown())
            {
                MarkHome();
            }
        }

        private void OnGUI()
        {
            if (!_menuOpen)
            {
                return;
            }
            // Drawn only while open; the returned rect carries any drag.
            _window = GUI.Window(94817, _window, DrawWindow, "Homeward Stone - choose a home");
        }

        private void DrawWindow(int id)
        {
            GUILayout.Label("Teleporting uses up one stone.");
            if (_homes.Count == 0)
            {
                // Shows whatever key the config binding currently holds.
                GUILayout.Label("No homes saved yet. Close this and press " + _markKey.Value + " at a base to save it.");
            }
            _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.Height(280f));
            for (int i = 0; i < _homes.Count; i++)
            {
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("Go: " + _homes[i].Name, GUILayout.Height(30f)))
                {
                    // After a click the loop stops and the open horizontal and scroll groups are
                    // ended before returning, keeping GUILayout Begin and End calls paired; for
                    // deletion this also avoids reading the shortened list.
                    TeleportHome(_homes[i]);
                    GUILayout.EndHorizontal();
                    GUILayout.EndScrollView();
                    return;
                }
                if (GUILayout.Button("X", GUILayout.Width(30f), GUILayout.Height(30f)))
                {
                    // Deleting saves at once and leaves the window open.
                    _homes.RemoveAt(i);
                    SaveHomes();
                    GUILayout.EndHorizontal();
                    GUILayout.EndScrollView();
                    return;
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndScrollView();
            if (GUILayout.Button("Close", GUILayout.Height(30f)))
            {
                CloseMenu();
            }
            // Called last so the whole window area acts as a drag handle.
            GUI.DragWindow();
        }

        private void TeleportHome(Home home)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                CloseMenu();
                return;
            }
            // The menu closes without removing a stone when the player cannot teleport.
            if (!player.IsTeleportable())
            {
                player.Message(MessageHud.MessageType.Center, "You are carrying something too heavy with magic to teleport!");
                CloseMenu();
                return;
            }
            // consume one stone
            player.GetInventory().RemoveOneItem(_stoneItem);
            // The destination is half a unit above the saved position, keeping the current facing.
            player.TeleportTo(home.Pos + Vector3.up * 0.5f, player.transform.rotation, true);
            CloseMenu();
        }
    }

    // Intercept the stone's use action so we show our menu instead.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
    internal static class UseItemPatch
    {
        /// <summary>
        /// Returning false skips the original UseItem, so the stone opens the menu instead of its
        /// normal use; other items and non-local humanoids fall through with true.
        /// </summary>
        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item)
        {
            if (item == null || __instance != Player.m_localPlayer)
            {
                return true;
            }
            // Matches by drop prefab name, which is the name given to CustomItem in AddStoneItem.
            if (item.m_dropPrefab == null || item.m_dropPrefab.name != HomewardStonePlugin.ItemPrefabName)
            {
                return true;
            }
            HomewardStonePlugin.OpenMenu(item);
            return false;
        }
    }
}
