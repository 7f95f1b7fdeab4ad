/*
 * Turns item pickups into a short on-screen feed that folds repeats together. The Harmony hooks
 * around InventoryUI.AddItemToInventory count the item in the inventory before and after the call,
 * and the difference becomes the "+N". PickupFeedHud.Add merges it into a live row or appends a
 * new one, and Draw prunes and lays out the rows each Repaint. The pickup prefix must run before
 * its postfix because _countBefore carries the count between them. The same patch class also hides
 * the vanilla popup and forwards the death, grave and boss hooks to the other HUD parts.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace HUDAddons;

internal static class PickupFeedHud
{
    private sealed class Entry
    {
        public int ItemId;
        public string Name;
        public Sprite Sprite;
        public int Amount;
        public int Total;
        /// <summary>
        /// Expiry time. It is pushed forward every time another pickup of the same item is folded
        /// in.
        /// </summary>
        public float Until;
        /// <summary>
        /// Time of the last increment. Draw uses it for a brief icon pop.
        /// </summary>
        public float Bump;
    }

    private static readonly List<Entry> Entries = new(); // newest last, drawn bottom-up
    private static Texture2D _bg;

    /// <summary>
    /// Seconds a row stays after its last increment.
    /// </summary>
    private const float Life = 4f;

    public static void Add(InventoryItem item, int amount, int total)
    {
        // A zero difference produces no row, for example when the inventory count does not change.
        if (!Plugin.PickupFeed.Value || item == null || amount <= 0) return;
        float now = Time.unscaledTime;
        // Fold repeats of the same item into one row instead of a wall of "+1 Stick" entries
        foreach (Entry e in Entries)
        {
            // Only rows that are still live absorb the pickup. An expired row with the same id
            // sits there until Draw prunes it, and a new row is added instead.
            if (e.ItemId == item.id && e.Until > now)
            {
                e.Amount += amount;
                e.Total = total;
                e.Until = now + Life;
                e.Bump = now;
                // Moving the row to the end makes it the newest. The return straight after is what
                // keeps the changed list from breaking the foreach.
                Entries.Remove(e);
                Entries.Add(e);
                return;
            }
        }
        Entries.Add(new Entry { ItemId = item.id, Name = item.name, Sprite = item.sprite, Amount = amount, Total = total, Until = now + Life, Bump = now });
        // Caps the feed at six rows by dropping the oldest, at index 0.
        if (Entries.Count > 6) Entries.RemoveAt(0);
    }

    public static void Draw()
    {
        if (Entries.Count == 0 || Event.current.type != EventType.Repaint) return;
        MuckModsShared.Ob.Ensure();
        if (_bg == null) _bg = MuckModsShared.Ob.Solid(new Color(0.047f, 0.059f, 0.078f, 0.78f));
        float now = Time.unscaledTime;
        // Removes expired rows before layout, so the row count and depth dimming only include
        // visible rows.
        Entries.RemoveAll(e => e.Until < now);

        float k = Hud.Scale;
        float rowH = 40f * k, margin = 18f * k;
        float y = Screen.height * 0.58f;
        GUIStyle name = MuckModsShared.Ob.HudText(false, Hud.Font(16), TextAnchor.MiddleLeft, FontStyle.Bold);
        GUIStyle total = MuckModsShared.Ob.HudText(false, Hud.Font(14), TextAnchor.MiddleLeft);

        int i = 0;
        for (int n = Entries.Count - 1; n >= 0; n--) // newest at the bottom, older rows stack upward
        {
            Entry e = Entries[n];
            bool newest = i == 0;
            // Fades over the last 0.6 s, and older rows dim by depth. With i = 1 the depth factor
            // is Lerp(1, 0.55, 0.33) ≈ 0.85, and from i = 3 onward it is 0.55.
            float alpha = Mathf.Clamp01((e.Until - now) / 0.6f) * Mathf.Lerp(1f, 0.55f, Mathf.Clamp01(i / 3f));
            // The scale is 1.12 at the moment of the bump and falls linearly to 1 over 0.2 s.
            float bump = 1 + 0.12f * Mathf.Clamp01(1 - (now - e.Bump) / 0.2f);
            string label = "+" + e.Amount + " " + e.Name;
            string count = e.Total.ToString();
            float nameW = name.CalcSize(new GUIContent(label)).x;
            float countW = total.CalcSize(new GUIContent(count)).x;
            float iconSize = rowH - 10f * k;
            // Sizes the row to fit its content. With k = 1 the icon is 30 px, so width = 6 + 30 +
            // 12 + nameW + 12 + countW + 16.
            float width = 6f * k + iconSize + 12f * k + nameW + 12f * k + countW + 16f * k;
            Rect r = new(margin, y, width, rowH);
            // Row background.
            MuckModsShared.Ob.Tint(r, _bg, new Color(1, 1, 1, alpha));
            if (newest) MuckModsShared.Ob.Tint(new Rect(r.xMax - 3 * k, r.y, 3 * k, r.height), Hud.White, new Color(MuckModsShared.Ob.Gold.r, MuckModsShared.Ob.Gold.g, MuckModsShared.Ob.Gold.b, alpha));
            float iconDraw = iconSize * bump;
            // The scaled icon is offset by half the size difference, so it grows around its
            // center.
            Hud.DrawSprite(new Rect(r.x + 6 * k + (iconSize - iconDraw) * 0.5f, r.y + (rowH - iconDraw) * 0.5f, iconDraw, iconDraw), e.Sprite, alpha);
            float x = r.x + 6 * k + iconSize + 12 * k;
            MuckModsShared.Ob.Outlined(new Rect(x, r.y, nameW + 4, rowH), label, name, MuckModsShared.Ob.Text, alpha); // 4px over for the outline's bleed
            MuckModsShared.Ob.Outlined(new Rect(x + nameW + 12 * k, r.y, countW + 8, rowH), count, total, newest ? MuckModsShared.Ob.Gold : MuckModsShared.Ob.Dim, alpha);
            // Steps the next, older row upward.
            y -= rowH + 6 * k;
            i++;
        }
    }
}

// Hooks for the pickup feed:
//  - InventoryUI.AddItemToInventory: the item's inventory count before and after gives the amount
//    actually added and the new total for the "+N" line.
//  - UiEvents.AddPickup = vanilla pickup event; we record the popups that exist before it so the
//    newly spawned vanilla popup can be removed when "Hide Vanilla Pickup Popup" is on.
[HarmonyPatch]
internal static class HudPatches
{
    /// <summary>
    /// Written by the prefix and read by the postfix of the same call.
    /// </summary>
    private static int _countBefore;

    /// <summary>
    /// Adds up the amounts in every cell holding this item id. Returns 0 when there is no inventory
    /// UI or cell list.
    /// </summary>
    private static int CountInInventory(int itemId)
    {
        int total = 0;
        InventoryUI ui = InventoryUI.Instance;
        if (ui?.cells == null) return 0;
        foreach (InventoryCell cell in ui.cells)
            if (cell != null && cell.currentItem != null && cell.currentItem.id == itemId) total += cell.currentItem.amount;
        return total;
    }

    [HarmonyPatch(typeof(InventoryUI), "AddItemToInventory")]
    [HarmonyPrefix]
    private static void BeforePickup(InventoryItem item) => _countBefore = item != null ? CountInInventory(item.id) : 0;

    [HarmonyPatch(typeof(InventoryUI), "AddItemToInventory")]
    [HarmonyPostfix]
    private static void AfterPickup(InventoryItem item)
    {
        if (item == null) return;
        // If there were 3 before and 8 now, the feed shows "+5" with total 8.
        int after = CountInInventory(item.id);
        PickupFeedHud.Add(item, after - _countBefore, after);
    }

    /// <summary>
    /// Reflection accessor for the UiEvents field named pickupParent, which holds the popup
    /// transforms.
    /// </summary>
    private static readonly AccessTools.FieldRef<UiEvents, Transform> PickupParentRef = AccessTools.FieldRefAccess<UiEvents, Transform>("pickupParent");

    [HarmonyPatch(typeof(UiEvents), "AddPickup")]
    [HarmonyPrefix]
    private static void BeforeVanillaPopup(UiEvents __instance, out HashSet<Transform> __state)
    {
        // A null state tells the postfix to do nothing.
        __state = null;
        if (!Plugin.PickupFeed.Value || !Plugin.HideVanillaPickups.Value) return;
        Transform parent = PickupParentRef(__instance);
        if (parent == null) return;
        __state = new HashSet<Transform>();
        // Snapshot of the popups that already exist, so only ones created by this call are
        // touched.
        foreach (Transform child in parent) __state.Add(child);
    }

    [HarmonyPatch(typeof(UiEvents), "AddPickup")]
    [HarmonyPostfix]
    private static void AfterVanillaPopup(UiEvents __instance, HashSet<Transform> __state)
    {
        if (__state == null) return;
        Transform parent = PickupParentRef(__instance);
        if (parent == null) return;
        foreach (Transform child in parent)
        {
            if (__state.Contains(child)) continue;
            // Destroys only new children that carry ItemPickedupUI, leaving any other new children
            // in place.
            if (child.GetComponent<ItemPickedupUI>() != null) UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    // ---- revive prompt hooks -------------------------------------------------
    [HarmonyPatch(typeof(GameManager), "KillPlayer")]
    [HarmonyPostfix]
    private static void AfterKillPlayer(int id) => RevivePromptHud.OnTeammateDied(id);

    [HarmonyPatch(typeof(GameManager), "SpawnGrave")]
    [HarmonyPostfix]
    private static void AfterSpawnGrave() => GraveTracker.MarkDirty(); // new grave — refresh the tracked graves

    // ---- boss alert hooks ----------------------------------------------------
    [HarmonyPatch(typeof(BossUI), "SetBoss")]
    [HarmonyPostfix]
    private static void AfterSetBoss(Mob b) => BossAlertHud.OnBossShown(b);
}
