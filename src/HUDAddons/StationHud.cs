using System.Collections.Generic;
using MuckModsShared;
using UnityEngine;

namespace HUDAddons;

/// <summary>
/// A small panel above each furnace and cauldron near the player: the station's name, what is in
/// it, and how far along the item that is cooking is (the first entry cooks).
/// </summary>
internal static class StationHud
{
    private sealed class Station
    {
        public CookingStation Obj;
        public string Name;
        public Color Accent;
        public float Distance;
    }

    private static readonly List<Station> Stations = new();
    /// <summary>
    /// The current panel's non-empty entries, refilled per panel so no list is allocated per frame.
    /// </summary>
    private static readonly List<InventoryItem> Held = new();
    private static float _nextScan;

    // Entries past this many fold into one "+N MORE" row, so a full station stays compact.
    private const int MaxRows = 4;

    static StationHud()
    {
        // A new world has new stations, so the next Draw scans at once instead of waiting out the
        // cadence. The first world needs no hook: _nextScan starts at 0.
        Hud.NewWorld += () => { Stations.Clear(); _nextScan = 0f; };
    }

    public static void Draw()
    {
        if (!Plugin.StationProgress.Value || Event.current.type != EventType.Repaint) return;
        Scan();
        if (Stations.Count == 0) return;

        Vector3 me = Hud.MyPosition;
        float range = Plugin.StationRange.Value;
        foreach (Station s in Stations) s.Distance = Vector3.Distance(me, s.Obj.transform.position);
        // Far panels draw first, so nearer ones cover them where they overlap.
        Stations.Sort((a, b) => b.Distance.CompareTo(a.Distance));
        foreach (Station s in Stations)
        {
            if (s.Distance > range || !s.Obj.gameObject.activeInHierarchy) continue;
            // The panel hangs 2 m above the station's base; behind the camera there is no panel.
            if (!Hud.WorldToGui(s.Obj.transform.position + Vector3.up * 2f, out Vector2 gui)) continue;
            // Fades out over the last 15 % of the range instead of popping. At 12 m range, 11 m
            // gives 0.56 and anything within 10.2 m is fully opaque.
            float alpha = Mathf.Clamp01((range - s.Distance) / (range * 0.15f));
            DrawPanel(s, gui, alpha);
        }
    }

    /// <summary>
    /// FindObjectsOfType walks the whole scene, so it runs at most every two seconds. A station
    /// built between scans shows up within two seconds; destroyed ones drop out on every call.
    /// </summary>
    private static void Scan()
    {
        if (Time.unscaledTime >= _nextScan)
        {
            _nextScan = Time.unscaledTime + 2f;
            Stations.Clear();
            foreach (Furnace f in UnityEngine.Object.FindObjectsOfType<Furnace>())
                Stations.Add(new Station { Obj = f, Name = "Furnace", Accent = Ob.Ember });
            foreach (Cauldron c in UnityEngine.Object.FindObjectsOfType<Cauldron>())
                Stations.Add(new Station { Obj = c, Name = "Cauldron", Accent = Ob.Teal });
        }
        // Unity's == reports a destroyed station as null.
        Stations.RemoveAll(s => s.Obj == null);
    }

    private static string Line(InventoryItem item) => item.name + " ×" + item.amount;

    private static Color Faded(Color c, float alpha) => new(c.r, c.g, c.b, c.a * alpha);

    /// <summary>
    /// Header (name left, percent or EMPTY right), the progress bar, then one row per entry with
    /// its icon. The panel's bottom edge sits just above the anchor point, with a small pointer
    /// down to it.
    /// </summary>
    private static void DrawPanel(Station s, Vector2 gui, float alpha)
    {
        Ob.Ensure();
        float k = Hud.Scale, pad = 10f * k, rowH = 22f * k, icon = 18f * k, barH = Mathf.Max(3f, 4f * k);
        GUIStyle title = Ob.HudText(true, Hud.Font(14), TextAnchor.MiddleLeft);
        GUIStyle pct = Ob.HudText(true, Hud.Font(14), TextAnchor.MiddleRight);
        GUIStyle row = Ob.HudText(false, Hud.Font(13), TextAnchor.MiddleLeft, FontStyle.Normal);

        // Null entries and entries with nothing left in them don't count as contents.
        Held.Clear();
        if (s.Obj.items != null)
            foreach (InventoryItem item in s.Obj.items)
                if (item != null && item.amount > 0) Held.Add(item);
        bool empty = Held.Count == 0;
        int shown = Mathf.Min(Held.Count, MaxRows);
        int rows = shown + (Held.Count > MaxRows ? 1 : 0);
        string name = Ob.Caps(s.Name);
        // Rounded, so 0.42 reads "42%"; progress outside 0..1 is clamped.
        string right = empty ? "EMPTY" : Mathf.RoundToInt(Mathf.Clamp01(s.Obj.progress) * 100f) + "%";

        // Wide enough for the header's two labels and the widest row, and never under 150 px.
        float width = title.CalcSize(new GUIContent(name)).x + pct.CalcSize(new GUIContent(right)).x + pad * 3f;
        for (int i = 0; i < shown; i++)
            width = Mathf.Max(width, row.CalcSize(new GUIContent(Line(Held[i]))).x + icon + 6f * k + pad * 2f);
        width = Mathf.Max(width, 150f * k);
        float headH = title.fontSize + 8f * k;
        float height = pad * 1.2f + headH + (empty ? 0f : 2f * k + barH + 4f * k + rows * rowH);
        float tip = 8f * k;
        Rect r = new(gui.x - width * 0.5f, gui.y - tip - height, width, height);

        Color fill = new(0.047f, 0.059f, 0.078f, 0.86f);
        Ob.Panel9(r, Ob.Chamfer(fill, 7), 9, alpha);
        Ob.Tint(new Rect(gui.x - tip, r.yMax, tip * 2f, tip), Ob.TriangleDown(), Faded(fill, alpha));
        // Accent rule along the top: ember for a furnace, teal for a cauldron.
        Ob.Tint(new Rect(r.x + 8f * k, r.y, r.width - 16f * k, 2f * k), Hud.White, Faded(s.Accent, alpha));

        Rect head = new(r.x + pad, r.y + pad * 0.6f, r.width - pad * 2f, headH);
        Ob.Outlined(head, name, title, Ob.Text, alpha);
        Ob.Outlined(head, right, pct, empty ? Ob.Dim : Ob.Gold, alpha);
        if (empty) return;

        Rect bar = new(head.x, head.yMax + 2f * k, head.width, barH);
        Ob.Tint(bar, Hud.White, new Color(1f, 1f, 1f, 0.12f * alpha));
        Ob.Tint(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(s.Obj.progress), barH), Hud.White, Faded(s.Accent, alpha));

        float y = bar.yMax + 4f * k;
        for (int i = 0; i < shown; i++, y += rowH)
        {
            Hud.DrawSprite(new Rect(head.x, y + (rowH - icon) * 0.5f, icon, icon), Held[i].sprite, alpha);
            // The cooking entry reads bright, the ones waiting behind it dimmer.
            Ob.Outlined(new Rect(head.x + icon + 6f * k, y, head.width - icon - 6f * k, rowH), Line(Held[i]), row, i == 0 ? Ob.Text : Ob.Dim, alpha);
        }
        if (Held.Count > MaxRows)
            Ob.Outlined(new Rect(head.x + icon + 6f * k, y, head.width - icon - 6f * k, rowH), "+" + (Held.Count - MaxRows) + " MORE", row, Ob.Dim, alpha);
    }
}
