// Stands in for the Unity engine's player loop and input (UnityEngine): Time, Screen, Input, Cursor, KeyCode,
// and Engine, the stand-in-only driver that runs frames and feeds them input.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Time
{
    public static float time { get; private set; }
    public static float unscaledTime { get; private set; }
    public static float deltaTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static float timeScale { get; set; } = 1f;
    public static int frameCount { get; private set; }
    internal static void Advance(float dt)
    {
        unscaledDeltaTime = dt;
        unscaledTime += dt;
        deltaTime = dt * timeScale;
        time += deltaTime;
        frameCount++;
    }
}

public static class Screen
{
    public static int width { get; private set; } = 1920;
    public static int height { get; private set; } = 1080;
    public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
}

public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

public static class Cursor
{
    public static bool visible { get; set; } = true;
    public static CursorLockMode lockState { get; set; }
}

public static class Input
{
    internal static readonly HashSet<KeyCode> down = new();
    public static Vector3 mousePosition { get; internal set; }   // screen pixels from the bottom-left
    public static Vector2 mouseScrollDelta { get; internal set; }
    // Keys pressed through the stand-in are taps: down for the frame they go down in.
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
}

/// <summary>Stand-in only: one thing the last Repaint drew.</summary>
public sealed class DrawCall
{
    public string Kind;   // "label", "button", "texture", "field", "slider", "toggle"
    public string Text;
    public Rect Rect;     // screen GUI coordinates, top-left origin
    public Texture Texture;
    public Color Color;
    public override string ToString() => $"{Kind} \"{Text}\" {Rect} {Color}";
}

/// <summary>Stand-in only: runs frames (Update, then OnGUI per IMGUI event) and queues input for the next one.</summary>
public static class Engine
{
    static readonly List<Event> Queued = new();
    static readonly HashSet<KeyCode> Pressed = new();
    static readonly List<DrawCall> DrawnList = new();
    static float _scroll;
    static Vector2 _mouse;   // GUI coordinates, top-left origin

    public static IReadOnlyList<DrawCall> Drawn => DrawnList;
    internal static void Record(DrawCall c) => DrawnList.Add(c);

    public static void Press(KeyCode key)
    {
        if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6) { Click(_mouse, key - KeyCode.Mouse0); return; }
        Pressed.Add(key);
        Queued.Add(new Event { type = EventType.KeyDown, keyCode = key, character = '\0', mousePosition = _mouse });
    }

    public static void Click(Vector2 guiPoint, int button = 0)
    {
        _mouse = guiPoint;
        Pressed.Add(KeyCode.Mouse0 + button);
        Queued.Add(new Event { type = EventType.MouseDown, button = button, mousePosition = guiPoint });
        Queued.Add(new Event { type = EventType.MouseUp, button = button, mousePosition = guiPoint });
    }

    public static void Type(string text)
    {
        foreach (char c in text) Queued.Add(new Event { type = EventType.KeyDown, keyCode = KeyCode.None, character = c, mousePosition = _mouse });
    }

    public static void Scroll(float dy)
    {
        _scroll += dy;
        Queued.Add(new Event { type = EventType.ScrollWheel, delta = new Vector2(0f, -dy * 3f), mousePosition = _mouse });
    }

    public static void Frame(float deltaTime = 1f / 60f)
    {
        Time.Advance(deltaTime);
        Input.down.UnionWith(Pressed);
        Input.mouseScrollDelta = new Vector2(0f, _scroll);
        Input.mousePosition = new Vector3(_mouse.x, Screen.height - _mouse.y, 0f);
        Pressed.Clear();
        _scroll = 0f;
        Event[] events = Queued.ToArray();
        Queued.Clear();

        // Behaviours added while Update runs wait for the next frame.
        foreach (MonoBehaviour mb in Object.Live.OfType<MonoBehaviour>().ToArray())
            if (mb.isActiveAndEnabled) mb.Tick();

        foreach (Event e in events)
        {
            Gui(new Event { type = EventType.Layout, mousePosition = e.mousePosition });
            Gui(e);
        }
        Gui(new Event { type = EventType.Layout, mousePosition = _mouse });
        DrawnList.Clear();
        Gui(new Event { type = EventType.Repaint, mousePosition = _mouse });

        Object.FlushDestroyed();
        Input.down.Clear();
        Input.mouseScrollDelta = Vector2.zero;
    }

    static void Gui(Event e)
    {
        Event.current = e;
        IMGUI.BeginEvent();
        foreach (MonoBehaviour mb in Object.Live.OfType<MonoBehaviour>().ToArray())
        {
            if (!mb.isActiveAndEnabled || !mb.Has("OnGUI")) continue;
            IMGUI.BeginOnGUI();
            try { mb.Send("OnGUI"); }
            finally { IMGUI.EndOnGUI(); }
        }
        IMGUI.EndEvent();
    }

    // For tests: destroys every GameObject (OnDestroy runs; components and children go with them) and every
    // ScriptableObject, and puts input, cursor, screen and records back (time runs on, as in one game process). Textures, fonts, sprites and
    // clips live on, as assets the plug-in caches would.
    public static void Reset()
    {
        foreach (Object o in Object.Live.ToArray())
            if (o is GameObject || o is ScriptableObject) o.Kill();
        Object.FlushDestroyed(forget: true);
        Queued.Clear();
        Pressed.Clear();
        DrawnList.Clear();
        Input.down.Clear();
        Input.mouseScrollDelta = Vector2.zero;
        Input.mousePosition = Vector3.zero;
        _scroll = 0f;
        _mouse = Vector2.zero;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        Screen.SetResolution(1920, 1080, true);
        IMGUI.Reset();
    }
}

// Unity's key codes, names and numbers (config files store keys by name). Joystick buttons are left out.
public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
    Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
    LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
    LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
    Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
    KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
    KeypadEnter = 271, KeypadEquals = 272,
    UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
    F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
    Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304,
    RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
    RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
    Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
    Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
}
