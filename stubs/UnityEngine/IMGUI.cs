// Stands in for Unity's immediate-mode GUI (UnityEngine IMGUI): Event, GUI, GUILayout, GUIStyle, GUISkin
// and friends. Controls answer the current Event; GUILayout is a plain one-pass flow; nothing is
// rendered: while Repaint runs, what is drawn is recorded with Engine.Record.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine;

public enum EventType
{
    MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
    Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12,
}

public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
public enum TextClipping { Overflow, Clip }
public enum FocusType { Keyboard = 1, Passive = 2 }

public sealed class Event
{
    public static Event current { get; set; }
    public EventType type { get; set; }
    public KeyCode keyCode { get; set; }
    public char character { get; set; }
    public Vector2 mousePosition { get; set; }
    public Vector2 delta { get; set; }
    public int button { get; set; }
    public bool isMouse => type is EventType.MouseDown or EventType.MouseUp or EventType.MouseMove or EventType.MouseDrag;

    // As in Unity, Layout and Repaint can't be used up.
    public void Use()
    {
        if (type != EventType.Repaint && type != EventType.Layout) type = EventType.Used;
    }
}

public class GUIContent
{
    public static readonly GUIContent none = new("");
    public string text = "";
    public Texture image;
    public GUIContent() { }
    public GUIContent(string text) { this.text = text; }
}

public class GUIStyleState
{
    public Texture2D background;
    public Color textColor = Color.black;
}

public sealed class GUIStyle
{
    static GUIStyle _none;
    public static GUIStyle none => _none ??= new GUIStyle { name = "none" };

    public string name = "";
    public GUIStyleState normal = new(), hover = new(), active = new(), focused = new();
    public Font font;
    public int fontSize;
    public FontStyle fontStyle;
    public TextAnchor alignment;
    public TextClipping clipping;
    public RectOffset padding = new(), margin = new(), border = new(), overflow = new();
    public float fixedWidth, fixedHeight;
    public bool stretchWidth = true, stretchHeight, wordWrap;

    public GUIStyle() { }

    // Copies everything; the states and offsets are copied by value, not shared.
    public GUIStyle(GUIStyle other)
    {
        if (other == null) return;
        name = other.name;
        normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
        font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
        alignment = other.alignment; clipping = other.clipping;
        padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border); overflow = Copy(other.overflow);
        fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight; wordWrap = other.wordWrap;
    }

    static GUIStyleState Copy(GUIStyleState s) => new() { background = s?.background, textColor = s?.textColor ?? Color.black };
    static RectOffset Copy(RectOffset o) => o == null ? new RectOffset() : new RectOffset(o.left, o.right, o.top, o.bottom);

    /// <summary>
    /// A fontSize of 0 means 13 here; Unity instead uses the default size of the style's font and
    /// measures real glyphs rather than a fixed width per character.
    /// </summary>
    float Size => fontSize > 0 ? fontSize : 13;

    // Text measure: characters x fontSize x 0.55 wide, fontSize x 1.3 per line, plus padding.
    public Vector2 CalcSize(GUIContent content)
    {
        string[] lines = (content?.text ?? "").Split('\n');
        int len = 0;
        foreach (string l in lines) len = Math.Max(len, l.Length);
        return new Vector2(
            fixedWidth > 0 ? fixedWidth : len * Size * 0.55f + padding.horizontal,
            fixedHeight > 0 ? fixedHeight : lines.Length * Size * 1.3f + padding.vertical);
    }

    public float CalcHeight(GUIContent content, float width)
    {
        if (fixedHeight > 0) return fixedHeight;
        string text = content?.text ?? "";
        int lines = 0, per = Math.Max(1, (int)((width - padding.horizontal + 0.01f) / (Size * 0.55f)));
        foreach (string para in text.Split('\n'))
        {
            if (!wordWrap) { lines++; continue; }
            int len = 0;
            lines++;
            foreach (string word in para.Split(' '))
            {
                if (len > 0 && len + 1 + word.Length > per) { lines++; len = word.Length; }
                else len += (len > 0 ? 1 : 0) + word.Length;
                while (len > per) { lines++; len -= per; }
            }
        }
        return lines * Size * 1.3f + padding.vertical;
    }

    /// <summary>
    /// The on flag is ignored in this stub, while Unity draws from the style's on-states (onNormal
    /// and the rest) when it is set.
    /// </summary>
    public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) =>
        IMGUI.DrawStyle(position, this, isHover, isActive, hasKeyboardFocus);

    internal GUIStyleState State(bool isHover, bool isActive, bool focus) =>
        isActive && active.background != null ? active
        : focus && focused.background != null ? focused
        : isHover && hover.background != null ? hover
        : normal;
}

public sealed class GUISkin
{
    public Font font;
    /// <summary>
    /// These styles have no background textures, so the default skin's boxes, buttons, fields and
    /// windows record no texture draw, while Unity's built-in skin gives them textured backgrounds.
    /// </summary>
    public GUIStyle box = S("box", 4, 4), label = S("label", 2, 4), button = S("button", 6, 4),
        textField = S("textfield", 3, 4), window = S("window", 8, 0),
        horizontalScrollbar = S("horizontalscrollbar", 0, 0), verticalScrollbar = S("verticalscrollbar", 0, 0);

    static GUIStyle S(string name, int pad, int mar) => new()
    {
        name = name,
        padding = new RectOffset(pad, pad, pad, pad),
        margin = new RectOffset(mar, mar, mar, mar),
        normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) },
    };
}

public sealed class GUILayoutOption
{
    internal readonly int t;
    internal readonly float v;
    internal GUILayoutOption(int t, float v) { this.t = t; this.v = v; }
}

public static class GUIUtility
{
    public static int hotControl { get; set; }
    public static int keyboardControl { get; set; }
    public static int GetControlID(FocusType focus) => ++IMGUI.ids;
    /// <summary>
    /// Hint and focus type are ignored and ids just count up from the current base; Unity takes
    /// both into account when handing out ids.
    /// </summary>
    public static int GetControlID(int hint, FocusType focus) => ++IMGUI.ids;

    public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
    {
        var p = new Vector3(pivotPoint.x + IMGUI.offset.x, pivotPoint.y + IMGUI.offset.y, 0f);
        GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), new Vector3(1f, 1f, 1f))
            * Matrix4x4.Translate(new Vector3(-p.x, -p.y, 0f)) * GUI.matrix;
    }
}

public static class GUI
{
    public delegate void WindowFunction(int id);

    static GUISkin _skin;
    public static GUISkin skin { get => _skin ??= new GUISkin(); set => _skin = value; }
    public static Color color { get; set; } = Color.white;
    public static Color contentColor { get; set; } = Color.white;
    public static Color backgroundColor { get; set; } = Color.white;
    public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
    public static bool enabled { get; set; } = true;

    public static void Label(Rect position, string text) => Label(position, new GUIContent(text), skin.label);
    public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
    public static void Label(Rect position, GUIContent content, GUIStyle style)
    {
        if (Event.current?.type != EventType.Repaint) return;
        style ??= GUIStyle.none;
        IMGUI.DrawStyle(position, style, false, false, false);
        IMGUI.Rec("label", content?.text ?? "", position, null, IMGUI.Ink(style.normal));
    }

    public static bool Button(Rect position, string text) => IMGUI.Button(position, new GUIContent(text), skin.button);
    public static bool Button(Rect position, string text, GUIStyle style) => IMGUI.Button(position, new GUIContent(text), style);
    public static bool Button(Rect position, GUIContent content, GUIStyle style) => IMGUI.Button(position, content, style);

    public static void DrawTexture(Rect position, Texture image)
    {
        if (image != null) IMGUI.Rec("texture", null, position, image, color);
    }

    /// <summary>
    /// texCoords is ignored and the whole texture is recorded; Unity draws only the part of the
    /// texture that the coordinates select.
    /// </summary>
    public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => DrawTexture(position, image);

    public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => Window(id, clientRect, func, text, skin.window);

    // Runs func with the window's position as the origin (mouse and recorded rects shifted) and a layout
    // root of the window's width. Mouse events over a window drawn later in the last Repaint are hidden.
    public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
    {
        style ??= GUIStyle.none;
        Event e = Event.current;
        if (e?.type == EventType.Repaint)
        {
            IMGUI.DrawStyle(clientRect, style, false, false, false);
            if (!string.IsNullOrEmpty(text)) IMGUI.Rec("label", text, clientRect, null, IMGUI.Ink(style.normal));
        }

        bool hidden = e != null && IMGUI.Covered(id, e);
        EventType type = e?.type ?? EventType.Ignore;
        Vector2 mouse = e?.mousePosition ?? default;
        var outer = (IMGUI.stack, IMGUI.offset, IMGUI.win, IMGUI.last);
        var w = new IMGUI.Win { id = id, rect = clientRect, mouse = mouse };
        IMGUI.stack = new Stack<IMGUI.Group>();
        IMGUI.offset = new Vector2(outer.offset.x + clientRect.x, outer.offset.y + clientRect.y);
        IMGUI.win = w;
        if (e != null)
        {
            if (hidden) e.type = EventType.Ignore;
            e.mousePosition = new Vector2(mouse.x - clientRect.x, mouse.y - clientRect.y);
        }
        RectOffset pad = style.padding;
        IMGUI.Root(pad.left, pad.top, clientRect.width - pad.horizontal, clientRect.height - pad.bottom);
        try { func?.Invoke(id); }
        finally
        {
            IMGUI.Seal();
            (IMGUI.stack, IMGUI.offset, IMGUI.win, IMGUI.last) = outer;
            if (e != null)
            {
                if (hidden) e.type = type;
                e.mousePosition = mouse;
            }
        }
        // A click on the window that no control took is the window's.
        if (e != null && !hidden && e.type == EventType.MouseDown && clientRect.Contains(mouse)) e.Use();
        IMGUI.order.Add((id, w.rect));
        return w.rect;
    }

    public static void DragWindow() => DragWindow(new Rect(0f, 0f, 10000f, 10000f));

    // position is window-relative: a MouseDown there, then MouseDrag, moves the window being drawn.
    public static void DragWindow(Rect position)
    {
        int id = GUIUtility.GetControlID(FocusType.Passive);
        Event e = Event.current;
        IMGUI.Win w = IMGUI.win;
        if (e == null || w == null) return;
        if (e.type == EventType.MouseDown && position.Contains(e.mousePosition))
        {
            GUIUtility.hotControl = id;
            IMGUI.dragMouse = w.mouse;
            IMGUI.dragPos = new Vector2(w.rect.x, w.rect.y);
            e.Use();
        }
        else if (GUIUtility.hotControl == id && e.type == EventType.MouseDrag)
        {
            w.rect.x = IMGUI.dragPos.x + w.mouse.x - IMGUI.dragMouse.x;
            w.rect.y = IMGUI.dragPos.y + w.mouse.y - IMGUI.dragMouse.y;
            e.Use();
        }
        else if (GUIUtility.hotControl == id && e.type == EventType.MouseUp)
        {
            GUIUtility.hotControl = 0;
            e.Use();
        }
    }
}

public static class GUILayout
{
    public static GUILayoutOption Width(float width) => new(0, width);
    public static GUILayoutOption Height(float height) => new(1, height);
    public static GUILayoutOption ExpandWidth(bool expand) => new(4, expand ? 1 : 0);
    public static GUILayoutOption ExpandHeight(bool expand) => new(5, expand ? 1 : 0);

    public static void Label(string text, params GUILayoutOption[] options) => Label(text, GUI.skin.label, options);
    public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
    {
        var c = new GUIContent(text);
        GUI.Label(IMGUI.Layout(c, style, options), c, style);
    }

    public static bool Button(string text, params GUILayoutOption[] options) => Button(text, GUI.skin.button, options);
    public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
    {
        var c = new GUIContent(text);
        return IMGUI.Button(IMGUI.Layout(c, style, options), c, style ?? GUIStyle.none);
    }

    public static string TextField(string text, params GUILayoutOption[] options) => TextField(text, 0, GUI.skin.textField, options);
    public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => TextField(text, maxLength, GUI.skin.textField, options);
    public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => TextField(text, 0, style, options);
    public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
    {
        style ??= GUIStyle.none;
        return IMGUI.Field(IMGUI.Layout(new GUIContent(text ?? ""), style, options, stretch: true), text, maxLength, style);
    }

    public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options)
    {
        slider ??= GUIStyle.none;
        return IMGUI.Slider(IMGUI.Layout(new GUIContent("mmmm"), slider, options, stretch: true), value, leftValue, rightValue, slider, thumb);
    }

    public static void Space(float pixels)
    {
        IMGUI.Group g = IMGUI.Top;
        if (g.h) g.cx += pixels; else g.cy += pixels;
    }

    // Zero-sized in this one-pass layout.
    public static void FlexibleSpace() { }

    public static void BeginHorizontal(params GUILayoutOption[] options) => IMGUI.Begin(true, null, options);
    public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => IMGUI.Begin(true, style, options);
    public static void EndHorizontal() => IMGUI.End(true);
    public static void BeginVertical(params GUILayoutOption[] options) => IMGUI.Begin(false, null, options);
    public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => IMGUI.Begin(false, style, options);
    public static void EndVertical() => IMGUI.End(true);

    public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) =>
        BeginScrollView(scrollPosition, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar, options);

    // Takes the remaining width, and the remaining height or less when the content is shorter; the
    // content is laid out shifted by -scroll. The wheel over the view (as laid out by the last event) scrolls.
    public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options)
    {
        int id = GUIUtility.GetControlID(FocusType.Passive);
        Event e = Event.current;
        if (e != null && e.type == EventType.ScrollWheel && IMGUI.views.TryGetValue(id, out var view) && view.r.Contains(e.mousePosition))
        {
            scrollPosition.y = Math.Clamp(scrollPosition.y + e.delta.y * 20f, 0f, Math.Max(0f, view.over));
            e.Use();
        }
        IMGUI.Group g = IMGUI.Begin(false, null, options);
        if (g.fw < 0) { g.fw = g.w; g.wide = true; }
        g.scroll = id;
        g.vb = g.bottom;
        g.bottom = float.MaxValue;
        g.y -= scrollPosition.y;
        g.cy = g.y;
        return scrollPosition;
    }

    public static void EndScrollView()
    {
        IMGUI.Group g = IMGUI.Top;
        if (g.scroll == 0) return;
        float content = g.cy - g.y;
        if (g.fh < 0) g.fh = Math.Max(0f, Math.Min(content, g.vb - g.oy));
        IMGUI.views[g.scroll] = (IMGUI.End(false), content - g.fh);
    }
}

public static class GUILayoutUtility
{
    public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => IMGUI.Layout(null, null, options, width, height);
    public static Rect GetRect(float width, float height, GUIStyle style, params GUILayoutOption[] options) => IMGUI.Layout(null, style, options, width, height);
    public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => IMGUI.Layout(content ?? GUIContent.none, style, options);
    public static Rect GetLastRect() => IMGUI.last;
}

// The hooks the frame loop calls around each IMGUI event and each OnGUI, and the shared state behind GUI.
internal static class IMGUI
{
    // A layout group: outer position and fixed size (-1 = from content), content origin, available
    // width, bottom limit, cursor and content extents. A child that grows along the group (ExpandWidth or
    // a stretched control in a row, a scroll view in a column) leaves room for what followed it in the
    // previous event (tail); mark is the cursor right after that child.
    internal sealed class Group
    {
        public bool h, wide, tall;
        public GUIStyle s;
        public float ox, oy, fw = -1, fh = -1, x, y, w, bottom, cx, cy, ew, eh, vb, tail, mark = -1;
        public int key, scroll;
    }

    internal sealed class Win { public int id; public Rect rect; public Vector2 mouse; }

    internal static Stack<Group> stack = new();
    internal static Vector2 offset, dragMouse, dragPos;
    internal static Win win;
    internal static Rect last;
    internal static int ids, pass;
    internal static readonly List<(int id, Rect r)> order = new();
    internal static List<(int id, Rect r)> previous = new();
    internal static readonly Dictionary<int, (Rect r, float over)> views = new();
    static readonly Dictionary<int, float> tails = new();
    static EventType kind;
    static bool claimed;

    internal static void BeginEvent()
    {
        pass = 0;
        order.Clear();
        claimed = false;
        kind = Event.current?.type ?? EventType.Ignore;
        Fresh();
    }

    internal static void BeginOnGUI()
    {
        Fresh();
        // Each behaviour numbers its controls from its own base, so its ids match from event to event.
        ids = ++pass * 100000;
    }

    internal static void EndOnGUI()
    {
        Seal();
        Fresh();
    }

    // Groups left open at the end (the root, or ones the code didn't end) keep their tails too.
    internal static void Seal()
    {
        foreach (Group g in stack) Tail(g);
    }

    static void Tail(Group g)
    {
        if (g.mark >= 0) tails[g.key] = (g.h ? g.cx : g.cy) - g.mark;
        else tails.Remove(g.key);
    }

    // For Engine.Reset: no focus, no hot control, nothing remembered from earlier events.
    internal static void Reset()
    {
        GUIUtility.hotControl = GUIUtility.keyboardControl = 0;
        previous.Clear();
        views.Clear();
        tails.Clear();
        Fresh();
    }

    internal static void EndEvent()
    {
        if (kind == EventType.Repaint) previous = new(order);
        if (kind == EventType.MouseDown && !claimed) GUIUtility.keyboardControl = 0;
        if (kind == EventType.MouseUp) GUIUtility.hotControl = 0;
    }

    static void Fresh()
    {
        GUI.color = GUI.contentColor = GUI.backgroundColor = Color.white;
        GUI.matrix = Matrix4x4.identity;
        GUI.enabled = true;
        stack = new Stack<Group>();
        offset = default;
        win = null;
        last = default;
    }

    internal static Group Top => stack.Count > 0 ? stack.Peek() : Root(0f, 0f, Screen.width, Screen.height);

    internal static Group Root(float x, float y, float w, float bottom)
    {
        var g = new Group { s = GUIStyle.none, ox = x, oy = y, x = x, y = y, cx = x, cy = y, w = w, bottom = bottom, key = ++ids };
        g.tail = tails.GetValueOrDefault(g.key);
        stack.Push(g);
        return g;
    }

    static float Avail(Group g) => g.h ? g.x + g.w - g.cx - (g.mark < 0 ? g.tail : 0f) : g.w;
    static float Bottom(Group g) => g.h ? g.bottom : g.bottom - (g.mark < 0 ? g.tail : 0f);

    // Places a w x h rect (plus margins) at the cursor of the current group and advances it.
    internal static Rect Next(float w, float h, RectOffset m, bool wide = false, bool tall = false)
    {
        Group g = Top;
        Rect r;
        if (g.h)
        {
            r = new Rect(g.cx + m.left, g.y + m.top, w, h);
            g.cx += m.horizontal + w;
            g.eh = Math.Max(g.eh, h + m.vertical);
        }
        else
        {
            r = new Rect(g.x + m.left, g.cy + m.top, w, h);
            g.cy += m.vertical + h;
            g.ew = Math.Max(g.ew, w + m.horizontal);
        }
        if (g.h ? wide : tall) g.mark = g.h ? g.cx : g.cy;
        g.wide |= wide;
        g.tall |= tall;
        return last = r;
    }

    struct Opts { public float w, h; public int ew, eh; }

    static Opts Parse(GUILayoutOption[] options)
    {
        var o = new Opts { w = -1, h = -1, ew = -1, eh = -1 };
        if (options != null)
            foreach (GUILayoutOption x in options)
                switch (x?.t)
                {
                    case 0: o.w = x.v; break;
                    case 1: o.h = x.v; break;
                    case 4: o.ew = (int)x.v; break;
                    case 5: o.eh = (int)x.v; break;
                }
        return o;
    }

    // A control's rect: Width/Height options, else fixed sizes, else the content's size (or nw x nh when
    // there is no content). ExpandWidth (or stretch, for fields and sliders) takes the width available;
    // word-wrapped text wraps to it. Both count as growing children (see Group).
    internal static Rect Layout(GUIContent c, GUIStyle s, GUILayoutOption[] options, float nw = 0f, float nh = 0f, bool stretch = false)
    {
        s ??= GUIStyle.none;
        Group g = Top;
        RectOffset m = s.margin;
        Opts o = Parse(options);
        float aw = Math.Max(0f, Avail(g) - m.horizontal);
        Vector2 n = c != null ? s.CalcSize(c) : new Vector2(nw, nh);
        bool wrap = c != null && s.wordWrap;
        bool fill = o.w < 0 && s.fixedWidth <= 0 && (o.ew == 1 || (stretch && o.ew != 0));
        float w = o.w >= 0 ? o.w : fill ? aw : wrap && s.fixedWidth <= 0 ? Math.Min(n.x, aw) : n.x;
        float h = o.h >= 0 ? o.h : wrap ? s.CalcHeight(c, w) : n.y;
        if (o.eh == 1 && g.h) h = Math.Max(h, g.eh - m.vertical);
        return Next(w, h, m, fill || (wrap && o.w < 0 && s.fixedWidth <= 0));
    }

    internal static Group Begin(bool horizontal, GUIStyle s, GUILayoutOption[] options)
    {
        s ??= GUIStyle.none;
        Group p = Top;
        RectOffset m = s.margin, pad = s.padding;
        Opts o = Parse(options);
        float aw = Math.Max(0f, Avail(p) - m.horizontal);
        float fw = o.w >= 0 ? o.w : s.fixedWidth > 0 ? s.fixedWidth : o.ew == 1 ? aw : -1;
        float fh = o.h >= 0 ? o.h : s.fixedHeight > 0 ? s.fixedHeight : -1;
        float ox = (p.h ? p.cx : p.x) + m.left, oy = (p.h ? p.y : p.cy) + m.top;
        var g = new Group
        {
            h = horizontal, s = s, ox = ox, oy = oy, fw = fw, fh = fh,
            x = ox + pad.left, y = oy + pad.top, w = (fw >= 0 ? fw : aw) - pad.horizontal,
            bottom = (fh >= 0 ? oy + fh : Bottom(p)) - pad.bottom,
            key = GUIUtility.GetControlID(FocusType.Passive), wide = o.w < 0 && s.fixedWidth <= 0 && o.ew == 1,
        };
        g.tail = tails.GetValueOrDefault(g.key);
        g.cx = g.x;
        g.cy = g.y;
        stack.Push(g);
        return g;
    }

    // Closes the current group, places it in its parent and (on Repaint) draws its style's background.
    internal static Rect End(bool draw)
    {
        // An end with no open group is silently ignored here; Unity reports an error for an
        // unmatched end of a layout group.
        if (stack.Count < 2) return last;
        Group g = stack.Pop();
        RectOffset pad = g.s.padding;
        float w = g.fw >= 0 ? g.fw : (g.h ? g.cx - g.x : g.ew) + pad.horizontal;
        float h = g.fh >= 0 ? g.fh : (g.h ? g.eh : g.cy - g.y) + pad.vertical;
        Tail(g);
        Rect r = Next(w, h, g.s.margin, g.wide, g.tall || g.scroll != 0);
        if (draw) DrawStyle(r, g.s, false, false, false);
        return r;
    }

    internal static bool Covered(int id, Event e)
    {
        if (!e.isMouse && e.type != EventType.ScrollWheel) return false;
        int i = previous.FindIndex(p => p.id == id);
        if (i < 0) return false;
        for (int j = i + 1; j < previous.Count; j++)
            if (previous[j].r.Contains(e.mousePosition)) return true;
        return false;
    }

    internal static Color Ink(GUIStyleState st) => st.textColor * GUI.color * GUI.contentColor;

    // Rect in screen GUI coordinates: window offset, then GUI.matrix (the bounds of the turned corners).
    static Rect ToScreen(Rect r)
    {
        r.x += offset.x;
        r.y += offset.y;
        Matrix4x4 m = GUI.matrix;
        if (m.m00 == 1f && m.m01 == 0f && m.m10 == 0f && m.m11 == 1f)
            return new Rect(r.x + m.m03, r.y + m.m13, r.width, r.height);
        float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
        for (int i = 0; i < 4; i++)
        {
            Vector3 p = m.MultiplyPoint3x4(new Vector3(r.x + (i % 2) * r.width, r.y + (i / 2) * r.height, 0f));
            x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y);
            x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
        }
        return new Rect(x0, y0, x1 - x0, y1 - y0);
    }

    internal static void Rec(string kind, string text, Rect r, Texture t, Color c)
    {
        if (Event.current?.type != EventType.Repaint) return;
        Engine.Record(new DrawCall { Kind = kind, Text = text, Rect = ToScreen(r), Texture = t, Color = c });
    }

    internal static void DrawStyle(Rect r, GUIStyle s, bool hover, bool act, bool focus)
    {
        Texture2D bg = s?.State(hover, act, focus).background;
        if (bg == null) return;
        RectOffset o = s.overflow;
        Rec("texture", null, new Rect(r.x - o.left, r.y - o.top, r.width + o.horizontal, r.height + o.vertical), bg, GUI.color * GUI.backgroundColor);
    }

    internal static bool Button(Rect r, GUIContent c, GUIStyle s)
    {
        int id = GUIUtility.GetControlID(FocusType.Passive);
        Event e = Event.current;
        if (e == null) return false;
        switch (e.type)
        {
            case EventType.MouseDown:
                if (GUI.enabled && r.Contains(e.mousePosition)) { GUIUtility.hotControl = id; e.Use(); }
                break;
            case EventType.MouseDrag:
                if (GUIUtility.hotControl == id) e.Use();
                break;
            case EventType.MouseUp:
                if (GUIUtility.hotControl != id) break;
                GUIUtility.hotControl = 0;
                e.Use();
                return r.Contains(e.mousePosition);
            case EventType.Repaint:
                bool hover = r.Contains(e.mousePosition), act = GUIUtility.hotControl == id;
                DrawStyle(r, s, hover, act, false);
                Rec("button", c?.text ?? "", r, null, Ink(s.State(hover, act, false)));
                break;
        }
        return false;
    }

    /// <summary>
    /// Only typing at the end and Backspace from the end are handled: there is no caret, selection,
    /// arrow keys, Delete or clipboard, all of which Unity's text field supports.
    /// </summary>
    internal static string Field(Rect r, string text, int maxLength, GUIStyle s)
    {
        text ??= "";
        s ??= GUIStyle.none;
        int id = GUIUtility.GetControlID(FocusType.Keyboard);
        Event e = Event.current;
        if (e == null) return text;
        bool focus = GUIUtility.keyboardControl == id;
        switch (e.type)
        {
            case EventType.MouseDown:
                if (GUI.enabled && r.Contains(e.mousePosition)) { GUIUtility.keyboardControl = id; claimed = true; e.Use(); }
                break;
            case EventType.KeyDown when focus:
                if (e.keyCode == KeyCode.Backspace || e.character == '\b')
                {
                    if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                    e.Use();
                }
                else if (e.character != '\0' && !char.IsControl(e.character))
                {
                    if (maxLength <= 0 || text.Length < maxLength) text += e.character;
                    e.Use();
                }
                break;
            case EventType.Repaint:
                bool hover = r.Contains(e.mousePosition);
                DrawStyle(r, s, hover, false, focus);
                Rec("field", text, r, null, Ink(s.State(hover, false, focus)));
                break;
        }
        return text;
    }

    // Value from the mouse x (left edge = min, right edge = max); the clickable band is at least the
    // thumb's height, centred on the track.
    internal static float Slider(Rect r, float value, float min, float max, GUIStyle s, GUIStyle thumb)
    {
        s ??= GUIStyle.none;
        thumb ??= GUIStyle.none;
        int id = GUIUtility.GetControlID(FocusType.Passive);
        Event e = Event.current;
        if (e == null) return value;
        float tw = thumb.fixedWidth > 0 ? thumb.fixedWidth : 12f;
        float th = thumb.fixedHeight > 0 ? Math.Max(thumb.fixedHeight, r.height) : r.height;
        float mid = r.y + r.height / 2f;
        var hit = new Rect(r.x, mid - th / 2f, r.width, th);
        float At() => r.width > 0 ? min + Math.Clamp((e.mousePosition.x - r.x) / r.width, 0f, 1f) * (max - min) : min;
        switch (e.type)
        {
            case EventType.MouseDown:
                if (GUI.enabled && hit.Contains(e.mousePosition)) { GUIUtility.hotControl = id; value = At(); e.Use(); }
                break;
            case EventType.MouseDrag:
                if (GUIUtility.hotControl == id) { value = At(); e.Use(); }
                break;
            case EventType.MouseUp:
                if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
                break;
            case EventType.Repaint:
                float t = max != min ? Math.Clamp((value - min) / (max - min), 0f, 1f) : 0f;
                var tr = new Rect(r.x + t * Math.Max(0f, r.width - tw), mid - th / 2f, tw, th);
                bool act = GUIUtility.hotControl == id;
                DrawStyle(r, s, hit.Contains(e.mousePosition), act, false);
                DrawStyle(tr, thumb, tr.Contains(e.mousePosition), act, false);
                Rec("slider", value.ToString("0.###", CultureInfo.InvariantCulture), r, null, GUI.color);
                break;
        }
        return value;
    }
}
