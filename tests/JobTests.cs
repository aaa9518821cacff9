/*
 * Every test drives the mod through one static Host with command lines passed to Run. Afterwards
 * it checks the captured console messages, the drawn GUI.Screen, the player's save string and
 * position. The constructor first runs a frame with no local player, which closes any menu left
 * open by an earlier test. It then starts a fresh player and redirects the console. It also
 * switches to de-DE, so saving and loading must not depend on the culture.
 */
using System;
using System.Globalization;
using System.IO;
using HarmonyLib;
using HomewardStone;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

// The mod is loaded once and played through the example host. Each test starts with a new player
// without bases, in a culture with a decimal comma.
public class JobTests
{
    /// <summary>
    /// Static, so the plugin is loaded and patched once, while xUnit builds a new JobTests for each
    /// test.
    /// </summary>
    private static readonly Host Game = new Host();
    private readonly StringWriter _console = new StringWriter();

    public JobTests()
    {
        Player.m_localPlayer = null;
        Game.Frame();
        Game.Start();
        Console.SetOut(_console);
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
    }

    /// <summary>
    /// The save string holds ';'-separated entries of the form "name|x|y|z". It throws if nothing
    /// has been saved yet.
    /// </summary>
    private static string Saved => Game.Player.m_customData["HomewardStone_Homes"];

    private string[] Messages => _console.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

    private static void Play(params string[] lines) => Array.ForEach(lines, Game.Run);

    private static void GoHome(params string[] gifts)
    {
        Play(gifts);
        // Two stones are given, a base of radius 30 is placed at (10, 0, 10), and F7 saves Home 1
        // at (10, 2, 10). The player then moves 500 away, uses a stone and clicks the "[Go: Home
        // 1]" button.
        Play("give HomewardStone 2", "base 10 0 10 30", "at 10 2 10", "press F7", "at 500 0 0", "use HomewardStone", "click Go: Home 1");
    }

    private static void AssertMenuClosed()
    {
        // One more frame lets a closing menu stop drawing and release the input block.
        Game.Frame();
        Assert.Empty(GUI.Screen);
        Assert.False(GUIManager.InputBlocked);
    }

    [Fact]
    public void LoadingPatchesUseItem()
    {
        Patches patches = Harmony.GetPatchInfo(typeof(Humanoid).GetMethod(nameof(Humanoid.UseItem)));
        Assert.Equal(new[] { HomewardStonePlugin.PluginGUID }, patches.Owners);
    }

    [Fact]
    public void StoneIsRegisteredOnceWithItsRecipe()
    {
        // Raising the event a second time must still leave exactly one registered item.
        ItemManager.InvokeOnVanillaItemsAvailable();
        CustomItem stone = Assert.Single(ItemManager.Instance.Items);
        ItemDrop.ItemData.SharedData shared = stone.ItemDrop.m_itemData.m_shared;
        Assert.Equal(("HomewardStone", "Homeward Stone", 10, "piece_workbench"),
            (stone.ItemPrefab.name, shared.m_name, shared.m_maxStackSize, stone.ItemConfig.CraftingStation));
        Assert.StartsWith("A rune-etched stone.", shared.m_description);
        Assert.Equal(new[] { "3 Resin", "3 GreydwarfEye" }, Array.ConvertAll(stone.ItemConfig.Requirements, r => r.Amount + " " + r.Item));
    }

    [Fact]
    public void IconIsARuneOnAStone()
    {
        Texture2D icon = Assert.Single(ItemManager.Instance.Items[0].ItemDrop.m_itemData.m_shared.m_icons).texture;
        Assert.Equal(new Color(0.45f, 0.92f, 1f, 1f), icon.GetPixel(50, 60));
        Color gap = icon.GetPixel(64, 45);
        Assert.True(gap.r == gap.g && gap.r > 0.3f && gap.r < 0.58f && gap.a == 1f);
        Assert.Equal(Color.clear, icon.GetPixel(64, 12));
    }

    [Fact]
    public void MarkKeySavesHomesInBasesAtLeast40ApartUnlessChattingOrInTheMenu()
    {
        // At 100 with no base, the save is refused. Chat focus and the open menu make F7 do
        // nothing. At 1.5, F7 saves Home 1. At 35 the player is 33.5 away, which is refused. At
        // 41.5 the player is exactly 40 away, which is accepted. Coordinates are saved with a dot
        // despite de-DE.
        Play("at 100 0 0", "press F7", "base 0 0 0 60", "at 1.5 0 0", "chat on", "press F7", "chat off", "give HomewardStone 1",
            "use HomewardStone", "press F7", "press Escape", "press F7", "at 35 0 0", "press F7", "at 41.5 0 0", "press F7");
        Assert.Equal("Home 1|1.5|0|0;Home 2|41.5|0|0", Saved);
        Assert.Equal(new[]
        {
            "You can only save a home inside an established base (near a workbench).", "Saved as Home 1",
            "You already saved a home here.", "Saved as Home 2"
        }, Messages);
    }

    [Fact]
    public void SaveDataSkipsMalformedEntries()
    {
        // "Short" has only three fields, "Bad" has a non-number and the trailing ';' leaves an
        // empty entry. All three are dropped on the next save, and only "Far" is kept.
        Game.Player.m_customData["HomewardStone_Homes"] = "Far|500.5|0|0;Short|1|2;Bad|x|0|0;";
        Play("base 0 0 0 60", "press F7", "give HomewardStone 1", "use HomewardStone");
        Assert.Equal("Far|500.5|0|0;Home 2|0|0|0", Saved);
        // The range skips the title and the notice line.
        Assert.Equal(new[] { "[Go: Far]", "[X]", "[Go: Home 2]", "[X]", "[Close]" }, GUI.Screen.GetRange(2, 5));
    }

    [Fact]
    public void UsingTheStoneOpensTheMenu()
    {
        Play("give HomewardStone 1", "use HomewardStone");
        Assert.True(GUIManager.InputBlocked);
        // Using the stone from the open inventory hides the inventory and blocks input while the
        // menu is up.
        Assert.False(InventoryGui.instance.m_shown);
        Assert.Equal(new[]
        {
            "Homeward Stone - choose a home", "Teleporting uses up one stone.",
            "No homes saved yet. Close this and press F7 at a base to save it.", "[Close]"
        }, GUI.Screen);
    }

    [Fact]
    public void OtherItemsAndHumanoidsGetTheGamesOwnUse()
    {
        Play("give HomewardStone 1", "give Wood 1", "use Wood");
        // Inventory entry 0 is the stone. A humanoid that is not the player gets the game's own
        // use even for the stone.
        new GameObject("Troll").AddComponent<Humanoid>().UseItem(Game.Player.GetInventory().m_inventory[0]);
        Assert.Equal(new[] { "Used Wood", "Used Homeward Stone" }, Messages);
        AssertMenuClosed();
    }

    [Fact]
    public void GoTeleportsHomeForOneStone()
    {
        GoHome();
        // The saved height was 2, and the player lands at 2.5. One of the two stones is used up.
        Assert.Equal(new Vector3(10f, 2.5f, 10f), Game.Player.transform.position);
        Assert.Equal(1, Game.Player.GetInventory().m_inventory[0].m_stack);
        AssertMenuClosed();
    }

    [Fact]
    public void TeleportIsRefusedForFreeWhileCarryingUnteleportableItems()
    {
        GoHome("give Ore 1 noteleport");
        Assert.Contains("You are carrying something too heavy with magic to teleport!", Messages);
        Assert.Equal(500f, Game.Player.transform.position.x);
        // Entry 1 is the stone, given after the Ore, and its stack is still 2.
        Assert.Equal(2, Game.Player.GetInventory().m_inventory[1].m_stack);
        AssertMenuClosed();
    }

    [Fact]
    public void XDeletesAHome()
    {
        Play("base 0 0 0 100", "press F7", "at 50 0 0", "press F7", "give HomewardStone 1", "use HomewardStone", "click X 1");
        // A frame is needed so the menu is drawn again without the deleted home.
        Game.Frame();
        Assert.Equal(new[] { "[Go: Home 2]", "[X]", "[Close]" }, GUI.Screen.GetRange(2, 3));
        Play("click Close", "at 0 0 0", "press F7");
        // After Home 1 is deleted, the new save is named Home 3, not Home 1 or Home 2.
        Assert.Equal("Home 2|50|0|0;Home 3|0|0|0", Saved);
    }

    [Fact]
    public void MenuClosesByCloseEscapeDeathOrThePlayerLeaving()
    {
        Play("give HomewardStone 1");
        foreach (string close in new[] { "click Close", "press Escape", "die" })
        {
            Play("use HomewardStone", close);
            AssertMenuClosed();
        }
        Game.Start();
        Play("give HomewardStone 1", "use HomewardStone");
        // The player leaving is simulated by clearing the local player while the menu is open.
        Player.m_localPlayer = null;
        AssertMenuClosed();
    }
}
