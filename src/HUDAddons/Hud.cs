using System;
using HarmonyLib;
using UnityEngine;

namespace HUDAddons
{
    /// Shared helpers: viewport math, screen/world conversion, and the little
    /// vector textures the widgets are built from (all generated at runtime —
    /// the mod ships no texture assets).
    internal static class Hud
    {
        /// <summary>
        /// Reaches MoveCamera's private mainCam field; Cam uses it only when Camera.main comes back
        /// null.
        /// </summary>
        private static readonly AccessTools.FieldRef<MoveCamera, Camera> MainCamRef = AccessTools.FieldRefAccess<MoveCamera, Camera>("mainCam");

        public static Texture2D White;
        public static Texture2D Circle;
        public static Texture2D Ring;
        public static Texture2D Arrow;
        public static Texture2D Diamond;
        public static Texture2D Vignette;
        public static Texture2D Cross;
        public static Texture2D Warning;

        private static bool _texReady;
        private static bool _cursorForced;
        private static GameManager _lastGameManager;
        private static Camera _camCache;
        private static MoveCamera _moveCamera;
        private static float _nextCameraSearch;
        /// <summary>
        /// Raised from Tick only when GameManager.instance becomes a different, non-null object.
        /// </summary>
        public static event Action NewWorld;

        /// Multiplier applied to widget sizes (config × percent of screen height).
        public static float Scale =>
            Mathf.Clamp(Plugin.HudScale.Value * Mathf.Clamp(Screen.height / 1080f, 0.7f, 2f), 0.4f, 3f);

        /// True while a chat message is being typed — our Space/M/J switches then stand back.
        public static bool Typing()
        {
            return ChatBox.Instance != null && ChatBox.Instance.typing;
        }

        // ------------------------------------------------------------------ camera / screen

        /// Cached; falls back to a two-second scan until the engine has a Camera.main.
        public static Camera Cam
        {
            get
            {
                // A destroyed or disabled cached camera fails this test, so the lookup runs again
                // on the same call.
                if (_camCache != null && _camCache.isActiveAndEnabled)
                    return _camCache;
                Camera main = Camera.main;
                if (main != null)
                {
                    _camCache = main;
                    return main;
                }
                // FindObjectOfType searches the whole scene, so it runs at most once every two
                // seconds, and only until a MoveCamera is found.
                if (_moveCamera == null && Time.unscaledTime >= _nextCameraSearch)
                {
                    _nextCameraSearch = Time.unscaledTime + 2f;
                    _moveCamera = UnityEngine.Object.FindObjectOfType<MoveCamera>();
                }
                // This can store null; the next get then retries from the top.
                _camCache = _moveCamera != null ? MainCamRef(_moveCamera) : null;
                return _camCache;
            }
        }

        public static bool InGame()
        {
            // Widgets call Cam without a null check, so they must only run after this returns
            // true.
            return GameManager.instance != null && PlayerMovement.Instance != null && Cam != null;
        }

        public static bool InventoryOpen()
        {
            return InventoryUI.Instance != null && InventoryUI.Instance.backDrop != null
                && InventoryUI.Instance.backDrop.activeInHierarchy;
        }

        public static bool MapOpen()
        {
            return Map.Instance != null && Map.Instance.active;
        }

        /// <summary>
        /// -1 means there is no local client yet.
        /// </summary>
        public static int MyId => LocalClient.instance != null ? LocalClient.instance.myId : -1;

        public static Vector3 MyPosition =>
            PlayerMovement.Instance != null ? PlayerMovement.Instance.transform.position : Vector3.zero;

        public static void Tick()
        {
            // The test compares references. Going back to the menu (null) updates the stored
            // reference without raising the event, so the next world raises it again.
            if (GameManager.instance != _lastGameManager)
            {
                _lastGameManager = GameManager.instance;
                if (_lastGameManager != null)
                {
                    // The catch keeps a throwing subscriber from stopping grave tracking and
                    // cursor handling this frame. A throw still skips any subscribers registered
                    // after it.
                    try { NewWorld?.Invoke(); } catch (Exception e) { Plugin.LogSource.LogError(e); }
                }
            }
            GraveTracker.Tick();
            MaintainCursor(SettingsWindow.IsOpen || WaypointManager.ListOpen);
        }

        /// Cursor release through the game's own switch: while one of our windows
        /// is open, free the cursor and set OtherInput.lockCamera every frame; once
        /// it closes, restore the game's locked cursor a single time.
        private static void MaintainCursor(bool windowOpen)
        {
            // Here InventoryUI.Instance being present is what counts as in game.
            bool inGame = InventoryUI.Instance != null;
            // This is reapplied every frame while the window is open. _cursorForced records that
            // the cursor was taken, so the restore below runs once.
            if (windowOpen && inGame)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                OtherInput.lockCamera = true;
                _cursorForced = true;
                return;
            }
            if (_cursorForced)
            {
                _cursorForced = false;
                // The flag is cleared even when the restore is skipped. If the inventory or a
                // KeybindHub window is open, that window keeps the free cursor.
                if (inGame && !InventoryOpen() && !MuckModsShared.KeybindHub.IsOpen)
                {
                    // No KeybindHub window holds it either — put the game's cursor state back.
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.Locked;
                    OtherInput.lockCamera = false;
                }
            }
        }

        /// World point → GUI point (top-left origin). Returns false when behind the camera.
        public static bool WorldToGui(Vector3 world, out Vector2 gui)
        {
            // Cam can be null outside a game, so call this only after InGame().
            Vector3 p = Cam.WorldToScreenPoint(world);
            // Screen y grows upward and GUI y grows downward. At a height of 1080, screen y 100
            // becomes GUI y 980.
            gui = new Vector2(p.x, Screen.height - p.y);
            // z is the depth in front of the camera. Points at or behind it project mirrored, so
            // they report false.
            return p.z > 0.05f;
        }

        public static bool OnScreen(Vector2 gui, float margin)
        {
            return gui.x >= margin && gui.x <= Screen.width - margin
                && gui.y >= margin && gui.y <= Screen.height - margin;
        }

        /// Direction from screen center toward a world point, as a unit vector in
        /// GUI space. Points behind the camera are flipped so the marker still
        /// rotates the right way instead of mirroring across the screen.
        public static Vector2 ScreenDirection(Vector3 world)
        {
            // Camera-local x is right and y is up. y is negated for GUI space, and z is ignored,
            // so a point behind and to the right still points right.
            Vector3 local = Cam.transform.InverseTransformPoint(world);
            var dir = new Vector2(local.x, -local.y);
            // A point straight ahead of or behind the camera gives a zero vector. It falls back to
            // (0,1), which points at the bottom edge in GUI space.
            if (dir.sqrMagnitude < 0.0001f)
                dir = new Vector2(0f, 1f);
            return dir.normalized;
        }

        /// Where a ray from screen center along `dir` crosses the inset rectangle.
        public static Vector2 EdgePoint(Vector2 dir, float margin)
        {
            var center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            float hx = center.x - margin;
            float hy = center.y - margin;
            // Each t is the ray length needed to reach a vertical or horizontal edge, and the
            // nearer one wins. For 1920×1080 with margin 40 and dir (0.8,0.6): tx=1150, ty≈833,
            // point ≈ (1627,1040).
            float tx = Mathf.Abs(dir.x) > 0.0001f ? hx / Mathf.Abs(dir.x) : float.MaxValue;
            float ty = Mathf.Abs(dir.y) > 0.0001f ? hy / Mathf.Abs(dir.y) : float.MaxValue;
            return center + dir * Mathf.Min(tx, ty);
        }

        /// Compass heading, 0 = north, 90 = east.
        public static float Heading(Vector3 from, Vector3 to)
        {
            Vector3 d = to - from;
            // Atan2(x, z) with the arguments swapped measures clockwise from +z. (1,0,0) gives 90
            // and (-1,0,0) gives -90.
            float deg = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            // Maps -180..180 onto 0..360, so -90 becomes 270.
            return (deg + 360f) % 360f;
        }

        public static string Direction8(float heading)
        {
            string[] names = { "North", "North-East", "East", "South-East", "South", "South-West", "West", "North-West" };
            // Expects 0..360, as Heading returns. Each name covers ±22.5°, and % 8 folds 350°
            // (which rounds to 8) back to North.
            int i = Mathf.RoundToInt(heading / 45f) % 8;
            return names[i];
        }

        public static string FormatDistance(float meters)
        {
            // Rounding happens after the threshold, so 999.6 prints "1000m" and 1500 prints
            // "1.5km".
            return meters >= 1000f ? $"{meters / 1000f:0.0}km" : $"{Mathf.RoundToInt(meters)}m";
        }

        /// Live player-list rows, excluding me and disconnected players.
        public static System.Collections.Generic.IEnumerable<PlayerManager> Teammates()
        {
            // This is an iterator, so the null check and MyId run when enumeration starts, not
            // when the method is called.
            if (GameManager.players == null)
                yield break;
            int me = MyId;
            foreach (var kv in GameManager.players)
            {
                PlayerManager pm = kv.Value;
                // Dead players are still yielded; GraveTracker relies on this to detect a downed
                // teammate.
                if (pm == null || pm.id == me || pm.disconnected)
                    continue;
                yield return pm;
            }
        }

        /// The player's assigned colour, desaturated and lifted so it always reads
        /// against the dark HUD.
        public static Color PlayerColor(PlayerManager pm)
        {
            Color raw = pm != null ? pm.color : Color.white;
            Color.RGBToHSV(raw, out float h, out float s, out float v);
            // Saturation is clamped to 0.35..0.9 and value is floored at 0.85. Even the white
            // fallback (s=0) comes out as a light red.
            return Color.HSVToRGB(h, Mathf.Clamp(s, 0.35f, 0.9f), Mathf.Max(v, 0.85f));
        }

        /// Deterministic colour fallback for when the roster doesn't have a player.
        public static Color ColorFromName(string name)
        {
            // Lets the hash wrap on overflow instead of throwing in a checked build.
            unchecked
            {
                int hash = 17;
                // A null name hashes like an empty one, giving 17.
                foreach (char c in name ?? string.Empty)
                    hash = hash * 31 + c;
                // The low 16 bits become the hue, so equal names always get the same colour.
                return Color.HSVToRGB((hash & 0xffff) / 65535f, 0.6f, 1f);
            }
        }

        // ------------------------------------------------------------------ textures

        public static void EnsureTextures()
        {
            if (_texReady)
                return;
            // The flag is set before building, so a throw partway through is not retried on each
            // call.
            _texReady = true;
            White = Solid(Color.white);
            Circle = MakeCircle(64, 0f, soft: false);
            // The hole radius is 62% of the outer radius.
            Ring = MakeCircle(64, 0.62f, soft: false);
            Arrow = MakeArrow(64);
            Diamond = MakeDiamond(48);
            Vignette = MakeVignette(256);
            Cross = MakeCrossIcon(48);
            Warning = MakeWarning(64);
        }

        public static Texture2D Solid(Color c)
        {
            // HideAndDontSave also keeps the texture through scene loads and unused-asset unloads.
            // Nothing here destroys these textures, so they are built once per process.
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
            };
            t.SetPixel(0, 0, c);
            t.Apply();
            return t;
        }

        private static Texture2D NewTex(int w, int h)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            t.hideFlags = HideFlags.HideAndDontSave;
            // Clamp keeps bilinear sampling from pulling the opposite edge into the border when
            // the texture is drawn scaled.
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            return t;
        }

        private static Texture2D MakeCircle(int size, float inner, bool soft)
        {
            var t = NewTex(size, size);
            float c = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(c, c)) / c;
                    // (1-d)*c is the distance to the rim in pixels, so alpha fades over about 1.1
                    // px. At size 64, a pixel 1 px inside the rim gets 0.9.
                    float a = Mathf.Clamp01((1f - d) * c * 0.9f);   // outer edge
                    if (inner > 0f)
                        a *= Mathf.Clamp01((d - inner) * c * 0.9f); // inner hole edge
                    // The pixels are white so that GUI.color alone decides the tint.
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            t.Apply();
            return t;
        }

        /// Chevron pointing up (GUI space), tip at the top, tail flat at the bottom.
        private static Texture2D MakeArrow(int size)
        {
            var t = NewTex(size, size);
            float s = size;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float nx = (x + 0.5f) / s - 0.5f;           // -0.5..0.5
                    float ny = (y + 0.5f) / s;                  //  0..1, 0 = bottom
                    // Triangle: apex at ny = 0.95, widening linearly to the base at ny = 0.1.
                    float half = (0.95f - ny) * 0.55f;
                    // The base at ny=0.1 has a half-width of 0.85×0.55 ≈ 0.47.
                    bool tri = ny >= 0.1f && ny <= 0.95f && Mathf.Abs(nx) <= half;
                    // Carve a notch into the tail so the shape reads as a chevron.
                    float notchHalf = (0.5f - ny) * 0.55f;
                    // The notch is 0.22 half-wide at the base and closes at ny=0.5, leaving two
                    // tail prongs.
                    bool notch = ny < 0.5f && Mathf.Abs(nx) < notchHalf;
                    float a = tri && !notch ? 1f : 0f;
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            t.Apply();
            return t;
        }

        private static Texture2D MakeDiamond(int size)
        {
            var t = NewTex(size, size);
            float c = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Manhattan distance, so the d=1 contour is a diamond.
                    float d = (Mathf.Abs(x + 0.5f - c) + Mathf.Abs(y + 0.5f - c)) / c;
                    float a = Mathf.Clamp01((1f - d) * c * 0.8f);
                    // Darker rim around a bright core.
                    float mark = d > 0.72f ? 0.55f : 1f;
                    t.SetPixel(x, y, new Color(mark, mark, mark, a));
                }
            t.Apply();
            return t;
        }

        private static Texture2D MakeVignette(int size)
        {
            var t = NewTex(size, size);
            float c = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) / c;
                    float dy = Mathf.Abs(y + 0.5f - c) / c;
                    // Alpha is zero inside about 0.61 of the half-size. It reaches full at the
                    // corners and about 0.47 at the edge midpoints; squaring makes the fade start
                    // slowly.
                    float edge = Mathf.Clamp01((Mathf.Sqrt(dx * dx * 0.8f + dy * dy * 0.8f) - 0.55f) / 0.5f);
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, edge * edge));
                }
            t.Apply();
            return t;
        }

        /// Heavy upright cross, used as the death mark.
        private static Texture2D MakeCrossIcon(int size)
        {
            var t = NewTex(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float nx = (x + 0.5f) / size;
                    float ny = (y + 0.5f) / size;
                    bool vertical = Mathf.Abs(nx - 0.5f) < 0.10f && ny > 0.08f && ny < 0.92f;
                    // Texture y runs upward, so a crossbar at 0.66 sits above the centre.
                    bool horizontal = Mathf.Abs(ny - 0.66f) < 0.10f && nx > 0.22f && nx < 0.78f;
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, vertical || horizontal ? 1f : 0f));
                }
            t.Apply();
            return t;
        }

        /// High-contrast triangular warning plate, built at runtime from vector
        /// coordinates so the mod still ships no artwork or asset bundle.
        private static Texture2D MakeWarning(int size)
        {
            var t = NewTex(size, size);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float nx = (x + 0.5f) / size - 0.5f;
                    float ny = (y + 0.5f) / size;
                    float half = (0.92f - ny) * 0.58f;
                    bool plate = ny >= 0.08f && ny <= 0.92f && Mathf.Abs(nx) <= half;
                    bool stroke = Mathf.Abs(nx) < 0.055f && ny > 0.36f && ny < 0.72f;
                    bool dot = Mathf.Abs(nx) < 0.055f && ny > 0.18f && ny < 0.28f;
                    Color c = new Color(0.0f, 0.0f, 0.0f, 0.0f);
                    // The stroke and dot are only drawn inside the plate, as dark marks;
                    // everything else stays transparent.
                    if (plate)
                        c = stroke || dot ? new Color(0.10f, 0.05f, 0.05f, 1f) : Color.white;
                    t.SetPixel(x, y, c);
                }
            }
            t.Apply();
            return t;
        }

        public static void DrawRotated(Rect rect, Texture tex, float angleDegrees, Color color)
        {
            // RotateAroundPivot multiplies into GUI.matrix, so both the matrix and the colour are
            // restored afterwards.
            Matrix4x4 saved = GUI.matrix;
            Color savedColor = GUI.color;
            GUIUtility.RotateAroundPivot(angleDegrees, rect.center);
            GUI.color = color;
            GUI.DrawTexture(rect, tex);
            GUI.matrix = saved;
            GUI.color = savedColor;
        }

        public static void DrawTinted(Rect rect, Texture tex, Color color)
        {
            Color savedColor = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, tex);
            GUI.color = savedColor;
        }

        /// `sprite.texture` is the whole atlas; `textureRect` is this sprite's
        /// pixel rect inside it — draw with normalised texture coordinates.
        public static void DrawSprite(Rect rect, Sprite sprite, float alpha = 1f)
        {
            if (sprite == null || sprite.texture == null)
                return;
            Texture2D tex = sprite.texture;
            Rect r = sprite.textureRect;
            // For a 512×256 atlas and textureRect (128,64,64,64), uv = (0.25,0.25,0.125,0.25).
            var uv = new Rect(r.x / tex.width, r.y / tex.height, r.width / tex.width, r.height / tex.height);
            Color savedColor = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTextureWithTexCoords(rect, tex, uv);
            GUI.color = savedColor;
        }

        /// Text with a black drop — readable over bright terrain and dark water alike.
        public static void OutlinedLabel(Rect rect, string text, GUIStyle style, Color color, float alpha = 1f)
        {
            // Styles from Label() are shared, so the colour is put back after drawing.
            Color saved = style.normal.textColor;
            style.normal.textColor = new Color(0f, 0f, 0f, 0.85f * alpha);
            // Four 1 px offsets give an outline all around, not only a drop shadow.
            GUI.Label(new Rect(rect.x - 1f, rect.y, rect.width, rect.height), text, style);
            GUI.Label(new Rect(rect.x + 1f, rect.y, rect.width, rect.height), text, style);
            GUI.Label(new Rect(rect.x, rect.y - 1f, rect.width, rect.height), text, style);
            GUI.Label(new Rect(rect.x, rect.y + 1f, rect.width, rect.height), text, style);
            style.normal.textColor = new Color(color.r, color.g, color.b, color.a * alpha);
            GUI.Label(rect, text, style);
            style.normal.textColor = saved;
        }

        private static readonly System.Collections.Generic.Dictionary<int, GUIStyle> LabelCache
            = new System.Collections.Generic.Dictionary<int, GUIStyle>();

        // GUIStyles are persistent engine objects — cache per (size, style, anchor)
        // instead of allocating one per label, per frame.
        public static GUIStyle Label(int fontSize, FontStyle fontStyle = FontStyle.Bold,
                                     TextAnchor anchor = TextAnchor.MiddleCenter)
        {
            // FontStyle (0..3) and TextAnchor (0..8) each fit in one decimal digit, so keys don't
            // collide. For size 14, Bold, MiddleCenter the key is 1414.
            int key = fontSize * 100 + (int)fontStyle * 10 + (int)anchor;
            if (!LabelCache.TryGetValue(key, out GUIStyle style))
            {
                style = new GUIStyle
                {
                    fontSize = fontSize,
                    fontStyle = fontStyle,
                    alignment = anchor,
                    clipping = TextClipping.Overflow,
                    wordWrap = false,
                };
                LabelCache[key] = style;
            }
            return style;
        }

        /// Font size scaled by the HUD scale, floored at a legible minimum.
        public static int Font(float baseSize)
        {
            // At 1080p with HudScale 1, Scale is 1. The floor applies when base 14 scales below 8
            // (for example Scale 0.5 gives 7, raised to 8).
            return Mathf.Max(8, Mathf.RoundToInt(baseSize * Scale));
        }
    }
}
