// The example host: plays the game's part on the stand-ins in stubs/. It loads the mod as the plugin
// loader does, raises the items-available event, then carries out one typed command a frame.
using System;
using System.Globalization;
using System.Linq;
using HomewardStone;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using static System.FormattableString;

/// <summary>
/// Host owns the one plugin instance for the whole run, and Frame drives it by sending messages to
/// Loader.
/// </summary>
public class Host
{
    public readonly GameObject Loader = new GameObject("BepInEx_Manager");
    public Player Player;

    public Host()
    {
        // Start runs first, so the local player and the inventory and chat instances exist before
        // the plugin component is added and before the items-available event fires.
        Start();
        Loader.AddComponent<HomewardStonePlugin>();
        // The plugin registers its items while this event is raised, and Main then lists them from
        // ItemManager.Instance.Items.
        ItemManager.InvokeOnVanillaItemsAvailable();
    }

    public static void Main()
    {
        Host host = new Host();
        foreach (CustomItem item in ItemManager.Instance.Items)
        {
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            Console.WriteLine($"Registered {item.ItemPrefab.name}: \"{shared.m_name}\", {shared.m_description} Stacks to "
                + $"{shared.m_maxStackSize}; crafted at {item.ItemConfig.CraftingStation} from "
                + string.Join(" and ", item.ItemConfig.Requirements.Select(r => r.Amount + " " + r.Item)));
        }
        // Reads one command per line until input ends, when ReadLine gives null.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            try
            {
                host.Run(line);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine("Can't read: " + line);
            }
            GUI.Screen.ForEach(drawn => Console.WriteLine("  | " + drawn));
            Vector3 at = host.Player.transform.position;
            // Invariant keeps the coordinates printed with a dot whatever the current culture is.
            Console.WriteLine(Invariant($"[at {at.x} {at.y} {at.z}; inventory: ")
                + string.Join(", ", host.Player.GetInventory().m_inventory.Select(i => i.m_dropPrefab.name + " x" + i.m_stack))
                + $"; input {(GUIManager.InputBlocked ? "blocked" : "free")}]");
        }
    }

    // A new local player at the origin with an empty inventory, and no bases.
    public void Start()
    {
        Player.m_localPlayer = Player = new GameObject("Player").AddComponent<Player>();
        InventoryGui.instance = new InventoryGui();
        Chat.instance = new Chat();
        // Earlier base objects still exist, but they stop counting once they leave this list.
        EffectArea.m_allAreas.Clear();
    }

    /// <summary>
    /// One simulated frame: input advances, the plugin's Update runs, then a new GUI pass starts
    /// before OnGUI draws into it. GUI.Screen afterwards holds only this frame's drawing.
    /// </summary>
    public void Frame()
    {
        Input.NextFrame();
        Loader.SendMessage("Update");
        GUI.NextPass();
        Loader.SendMessage("OnGUI");
    }

    public void Run(string line)
    {
        // Runs of spaces split as one. An empty line leaves no words, so it falls to the default
        // case.
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "base":
                // "base 10 0 10 30" puts a PlayerBase of radius 30 at (10, 0, 10). Adding the
                // component registers it in EffectArea.m_allAreas.
                EffectArea area = new GameObject("PlayerBase").AddComponent<EffectArea>();
                area.m_type = EffectArea.Type.PlayerBase;
                area.transform.position = At(words);
                area.m_radius = Number(words[4]);
                break;
            case "at":
                Player.transform.position = At(words);
                break;
            case "give":
                // A registered item is handed out as registered; any other name is a plain item.
                CustomItem registered = ItemManager.Instance.Items.Find(i => i.ItemPrefab.name == words[1]);
                ItemDrop.ItemData item = new ItemDrop.ItemData { m_dropPrefab = registered?.ItemPrefab ?? new GameObject(words[1]), m_stack = int.Parse(words[2]) };
                item.m_shared = registered?.ItemDrop.m_itemData.m_shared ?? new ItemDrop.ItemData.SharedData { m_name = words[1] };
                // An optional fourth word "noteleport" can only clear the flag. A missing word
                // gives null and leaves the flag as it was.
                item.m_shared.m_teleportable &= words.ElementAtOrDefault(3) != "noteleport";
                Player.GetInventory().m_inventory.Add(item);
                break;
            case "use":
                ItemDrop.ItemData used = Player.GetInventory().m_inventory.Find(i => i.m_dropPrefab.name == words[1]);
                if (used == null)
                {
                    Console.WriteLine("No " + words[1] + " in the inventory");
                    break;
                }
                // Items are used from the open inventory.
                InventoryGui.instance.m_shown = true;
                Player.UseItem(used);
                break;
            case "press":
                // A name that is not a KeyCode throws ArgumentException, which Main catches.
                Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                break;
            case "click":
                // "click X 2" is the second "X"; a number that ends a button's text is its text.
                string text = string.Join(" ", words.Skip(1));
                int nth = 1;
                // "click Go: Home 1" with "[Go: Home 1]" on screen clicks that button, the first
                // one. Without it, the text becomes "Go: Home" and nth becomes 1. When TryParse
                // fails it sets nth to 0, so Math.Max brings it back to 1.
                if (!GUI.Screen.Contains("[" + text + "]") && int.TryParse(words.Last(), out nth))
                {
                    text = string.Join(" ", words.Skip(1).Take(words.Length - 2));
                }
                GUI.Click(text, Math.Max(nth, 1));
                break;
            case "chat":
                // Any word other than "on" removes focus.
                Chat.instance.m_focus = words[1] == "on";
                break;
            case "die":
                Player.m_dead = true;
                break;
            default:
                Console.WriteLine("Unknown command: " + line);
                break;
        }
        Frame();
    }

    /// <summary>
    /// Words 1 to 3 are x, y and z. Number parses with the invariant culture, so "1.5" reads the
    /// same under a decimal-comma culture.
    /// </summary>
    private static Vector3 At(string[] words) => new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
}
