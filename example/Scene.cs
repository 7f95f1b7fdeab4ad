// The game's part of the start: the world the plug-in is loaded into. A 1920x1080 screen, a camera
// at the local player's eyes looking north, two teammates (Alice ahead, Bob far behind), a small
// inventory and the game's UI objects; then the plug-in is loaded as the loader would load it.
using BepInEx;
using BepInEx.Bootstrap;
using Steamworks;
using UnityEngine;

public sealed class Scene
{
    public GameManager Game;
    public Camera Camera;
    public PlayerStatus Status;
    public InventoryUI Inventory;
    public PlayerManager Alice, Bob;
    public BossUI BossUI;
    public OtherInput OtherInput;
    public Hotbar Hotbar;
    public UseInventory Use;
    public BuildManager Build;
    public BaseUnityPlugin Plugin;

    /// <summary>
    /// Sets global state before building anything: the config path first, as the plug-in's config
    /// file goes under it when it loads, then screen, local identity, ping and day clock, so every
    /// Load starts from the same values.
    /// </summary>
    public static Scene Load(string configPath)
    {
        Paths.ConfigPath = configPath;
        Screen.SetResolution(1920, 1080, true);
        SteamStandIn.LocalId = 100;
        SteamStandIn.LocalName = "You";
        // GameManager.players is static and outlives a Scene; emptying it drops players that an
        // earlier Load registered.
        GameManager.players.Clear();
        LocalClient.serverOwner = false;
        NetStatus.ping = 45;
        DayCycle.time = 0.3f;
        DayCycle.dayDuration = 600f;

        var s = new Scene();
        var game = new GameObject("GameManager");
        s.Game = game.AddComponent<GameManager>();
        game.AddComponent<LocalClient>().myId = 0;

        var player = new GameObject("Player");
        player.AddComponent<PlayerMovement>();
        s.Status = player.AddComponent<PlayerStatus>();
        // Tagged MainCamera so Unity's main-camera lookup finds it; y 1.7 puts it at eye height
        // above the local player at the origin.
        var eyes = new GameObject("Main Camera") { tag = "MainCamera" };
        eyes.transform.position = new Vector3(0f, 1.7f, 0f);
        s.Camera = eyes.AddComponent<Camera>();
        Mate(player, 0, "You", 100, Color.white);
        s.Alice = Mate(new GameObject("Alice"), 1, "Alice", 101, new Color(0.2f, 0.6f, 1f));
        // With the camera's default rotation facing +z, (4, 0, 30) is 30 units ahead; the other
        // teammate at (-60, 0, -400) is sqrt(60² + 400²) ≈ 404.5 units away, behind.
        s.Alice.transform.position = new Vector3(4f, 0f, 30f);
        s.Bob = Mate(new GameObject("Bob"), 2, "Bob", 102, new Color(0.3f, 0.9f, 0.3f));
        s.Bob.transform.position = new Vector3(-60f, 0f, -400f);

        var ui = new GameObject("UI");
        s.Inventory = ui.AddComponent<InventoryUI>();
        s.Inventory.backDrop = new GameObject("Backdrop");
        s.Inventory.backDrop.SetActive(false);
        // Of the eight cells only the first two get an item below; the other six keep the
        // currentItem they start with.
        for (int i = 0; i < 8; i++) s.Inventory.cells.Add(ui.AddComponent<InventoryCell>());
        s.Inventory.cells[0].currentItem = Item(1, "Wood", 12, InventoryItem.ItemTag.Material);
        s.Inventory.cells[1].currentItem = Item(50, "Blue Gem", 1, InventoryItem.ItemTag.Gem);
        ui.AddComponent<UiEvents>();
        s.OtherInput = ui.AddComponent<OtherInput>();
        s.Hotbar = ui.AddComponent<Hotbar>();
        s.Use = ui.AddComponent<UseInventory>();
        s.Build = ui.AddComponent<BuildManager>();
        ui.AddComponent<ChatBox>();
        ui.AddComponent<Map>();
        ui.AddComponent<Canvas>();
        // The layout rect set next is 800x40 at x 560, which centres it on the 1920-wide screen
        // ((1920 - 800) / 2 = 560), and spans y 1010 to 1050.
        s.BossUI = ui.AddComponent<BossUI>();
        ((RectTransform)s.BossUI.layout).rect = new Rect(560f, 1010f, 800f, 40f);

        s.Plugin = Chainloader.LoadPlugin(typeof(HUDAddons.Plugin));
        return s;
    }

    /// <summary>
    /// Gives go a PlayerManager and an OnlinePlayer, stores the manager in GameManager.players
    /// under id and returns it; callers set the position.
    /// </summary>
    static PlayerManager Mate(GameObject go, int id, string name, ulong steamId, Color color)
    {
        PlayerManager pm = go.AddComponent<PlayerManager>();
        pm.id = id;
        pm.username = name;
        pm.steamId = steamId;
        pm.color = color;
        pm.onlinePlayer = go.AddComponent<OnlinePlayer>();
        GameManager.players[id] = pm;
        return pm;
    }

    public static InventoryItem Item(int id, string name, int amount, InventoryItem.ItemTag tag)
    {
        InventoryItem item = ScriptableObject.CreateInstance<InventoryItem>();
        item.id = id;
        item.name = name;
        item.amount = amount;
        item.tag = tag;
        return item;
    }
}
