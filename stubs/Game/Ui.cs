// Stand-in for the game's own classes around items, UI and input: the inventory and its cells,
// items, the vanilla pickup popups, the hotbar, item use and building, pause, map, chat and the
// boss bar with its mob. Plain data and the game's plain part of each patched method.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class InventoryItem : ScriptableObject
{
    public enum ItemTag { Material, Food, Tool, Armor, Gem }

    public int id;
    public int amount;
    public ItemTag tag;
    public Sprite sprite;
}

public class InventoryCell : MonoBehaviour
{
    public InventoryItem currentItem;
}

public class InventoryUI : MonoBehaviour
{
    public static InventoryUI Instance;
    public List<InventoryCell> cells = new();
    public GameObject backDrop;

    private void Awake() => Instance = this;

    // Stacks onto the cell that holds the same id, else a copy goes into the first empty cell;
    // then the vanilla popup shows. Nothing happens when no cell takes it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddItemToInventory(InventoryItem item)
    {
        InventoryCell target = cells.Find(c => c != null && c.currentItem != null && c.currentItem.id == item.id);
        if (target != null) target.currentItem.amount += item.amount;
        else
        {
            target = cells.Find(c => c != null && c.currentItem == null);
            if (target == null) return;
            InventoryItem copy = ScriptableObject.CreateInstance<InventoryItem>();
            copy.name = item.name;
            copy.id = item.id;
            copy.amount = item.amount;
            copy.tag = item.tag;
            copy.sprite = item.sprite;
            target.currentItem = copy;
        }
        if (UiEvents.Instance != null) UiEvents.Instance.AddPickup(item);
    }
}

public class UiEvents : MonoBehaviour
{
    public static UiEvents Instance;
    private Transform pickupParent;

    private void Awake()
    {
        Instance = this;
        pickupParent = new GameObject("Pickups").transform;
        pickupParent.SetParent(transform);
    }

    // The vanilla popup: one new child carrying ItemPickedupUI under pickupParent.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddPickup(InventoryItem item)
    {
        var go = new GameObject("Pickup");
        go.transform.SetParent(pickupParent);
        go.AddComponent<ItemPickedupUI>().item = item;
    }
}

public class ItemPickedupUI : MonoBehaviour
{
    public InventoryItem item;
}

// Slots 1..7: the number keys pick one, the wheel steps through them; UpdateHotbar applies it.
public class Hotbar : MonoBehaviour
{
    public int currentActive;
    private int _next;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        _next = currentActive;
        for (int i = 0; i < 7; i++)
            if (Input.GetKeyDown(KeyCode.Alpha1 + i)) _next = i;
        float wheel = Input.mouseScrollDelta.y;
        if (wheel > 0f) _next = (_next + 6) % 7;
        else if (wheel < 0f) _next = (_next + 1) % 7;
        if (_next != currentActive) UpdateHotbar();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHotbar() => currentActive = _next;
}

public class UseInventory : MonoBehaviour
{
    public int useCount;   // trace: how often Use ran

    private void Update()
    {
        if (Input.GetMouseButtonDown(0)) Use();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Use() => useCount++;
}

public class BuildManager : MonoBehaviour
{
    public int buildRequests;   // trace: how often RequestBuildItem ran

    private void Update()
    {
        if (Input.GetMouseButtonDown(1)) RequestBuildItem();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RequestBuildItem() => buildRequests++;
}

public class OtherInput : MonoBehaviour
{
    public static OtherInput Instance;
    public static bool lockCamera;
    public bool paused;

    private void Awake() => Instance = this;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) Pause();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Pause() => paused = !paused;
}

public class Map : MonoBehaviour
{
    public static Map Instance;
    public bool active;

    private void Awake() => Instance = this;
}

public class ChatBox : MonoBehaviour
{
    public static ChatBox Instance;
    public bool typing;

    private void Awake() => Instance = this;
}

public class MobType : ScriptableObject { }

public class Mob : MonoBehaviour
{
    public MobType mobType;
}

public class Hitable : MonoBehaviour
{
    public int hp;
    public string entityName;
}

// The boss bar: SetBoss holds the boss and shows the bar (the layout's object goes active).
public class BossUI : MonoBehaviour
{
    public static BossUI Instance;
    public Transform layout;
    private Mob currentBoss;

    // The bar's layout is a RectTransform child, hidden until a boss shows.
    private void Awake()
    {
        Instance = this;
        var bar = new GameObject("Boss Bar", typeof(RectTransform));
        bar.transform.SetParent(transform);
        bar.SetActive(false);
        layout = bar.transform;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBoss(Mob b)
    {
        currentBoss = b;
        if (layout != null) layout.gameObject.SetActive(true);
    }
}
