/*
 * Provides one shared keybinding panel for a family of plugins that each compile their own copy of
 * this class. The first installed plugin in a fixed GUID list becomes the leader, and only the
 * leader's copy toggles, draws and owns the key-capture state; other copies forward toggle
 * requests and capture queries to the leader's copy by reflecting over its assembly. Each plugin
 * calls Init first to record its GUID and bind the menu key, then Update each frame and Draw from
 * OnGUI. While the panel is open, Draw rebuilds the list of every KeyCode config entry from the
 * installed members and checks those keys for collisions with each other and with the game's fixed
 * bindings. Captured or reset keys are written straight back to each owning plugin's config file.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace MuckModsShared
{
    internal static class KeybindHub
    {
        // ---- registry (process-wide, shared by this whole family) ----
        private static readonly string[] KnownGuids = new string[]
        {
            "com.smartsort.muck",
            "com.hudaddons.muck",
            "com.lobbybrowser.muck",
            "com.separatechest.muck",
        };

        private const string MenuKeyName = "KeybindsMenuKey";
        private const string MenuSection = "Keybinds";

        /// <summary>
        /// Derived from a constant string, so the same id is passed to GUI.Window on every frame
        /// within the process.
        /// </summary>
        private static readonly int WindowId = "MuckModsKeybindHub".GetHashCode();

        /// <summary>
        /// Set by Init; compared with LeaderGuid to decide whether this copy leads, and used as the
        /// leader when no listed plugin is loaded.
        /// </summary>
        private static string _ownGuid;
        private static ConfigEntry<KeyCode> _menuKey;
        private static bool _open;
        private static bool _cursorForced;
        private static Rect _rect;
        private static Vector2 _scroll;
        private static ConfigEntryBase _capturing;    // entry awaiting a keypress
        /// <summary>
        /// Starts well in the past, so the first LeaderGuid call always rescans.
        /// </summary>
        private static float _leaderCacheTime = -10f;
        private static string _leaderCache;
        /// <summary>
        /// The leader GUID that _leaderIsCapturing was built for; a change of leader forces the
        /// delegate to be rebuilt.
        /// </summary>
        private static string _capturingMethodOwner;
        private static Func<bool> _leaderIsCapturing;
        /// <summary>
        /// Text typed into the header search field.
        /// </summary>
        private static string _search = string.Empty;
        private static string _filter;                // null = all mods

        public static bool IsOpen { get { return _open; } }

        public static void Init(BaseUnityPlugin plugin)
        {
            // Prefers the GUID from the plugin's Info metadata; when that is not set yet, falls
            // back to reading the BepInPlugin attribute through MetadataHelper.
            _ownGuid = plugin.Info?.Metadata?.GUID;
            if (_ownGuid == null)
            {
                BepInPlugin info = MetadataHelper.GetMetadata(plugin);
                _ownGuid = info?.GUID;
            }
            // Every member binds the same section and key in its own config, so each plugin file
            // gets a menu key entry. Only the leader's entry is acted on in Update and listed in
            // the panel.
            _menuKey = plugin.Config.Bind(MenuSection, MenuKeyName, KeyCode.F9,
                "Opens the shared Keybinds menu (one menu for all installed mods from this collection).");
        }

        // The first installed mod in KnownGuids order leads; the result is
        // cached for two seconds.
        private static string LeaderGuid()
        {
            // Example: a call at unscaledTime 5.0, after a scan at 4.0, returns the cached GUID; a
            // call at 6.5 rescans. Scanning in the fixed order lets every copy reading the same
            // Chainloader table pick the same leader.
            if (Time.unscaledTime - _leaderCacheTime < 2f && _leaderCache != null) return _leaderCache;
            _leaderCacheTime = Time.unscaledTime;

            foreach (string guid in KnownGuids)
            {
                PluginInfo info;
                // A plugin counts only when it is registered and its instance exists.
                if (Chainloader.PluginInfos.TryGetValue(guid, out info) && info.Instance != null)
                {
                    _leaderCache = guid;
                    return guid;
                }
            }
            // No listed plugin is loaded, so this copy treats itself as the leader.
            _leaderCache = _ownGuid;
            return _ownGuid;
        }

        /// <summary>
        /// Ordinal GUID comparison. When both the own GUID and the leader GUID are null they
        /// compare equal, so this copy leads.
        /// </summary>
        public static bool IsLeader { get { return string.Equals(LeaderGuid(), _ownGuid, StringComparison.Ordinal); } }

        /// <summary>
        /// The leader toggles its own state. A follower's static fields are separate from the
        /// leader's, so it has to reach the leader's copy of this class instead.
        /// </summary>
        public static void RequestToggle()
        {
            if (IsLeader)
            {
                Toggle();
                return;
            }

            // Ask the leader's own copy of this class by name, by string.
            try
            {
                // The follower loads the leader's assembly, finds this class by its full name and
                // invokes its public static Toggle. If the lookup throws, the catch toggles this
                // copy instead; a missing type or method makes the null-conditional calls do
                // nothing.
                PluginInfo info = Chainloader.PluginInfos[LeaderGuid()];
                Type t = info.Instance.GetType().Assembly.GetType("MuckModsShared.KeybindHub");
                t?.GetMethod("Toggle", BindingFlags.Static | BindingFlags.Public)?.Invoke(null, null);
            }
            catch (Exception) { Toggle(); }
        }

        /// <summary>
        /// Flips the open flag and always drops any pending capture. On open, the window is
        /// re-centred and limited to 940 by 660 with a 20 pixel margin. On a 1280 by 600 screen it
        /// becomes 940 by 560 at (170, 20).
        /// </summary>
        public static void Toggle()
        {
            _open = !_open;
            _capturing = null;
            if (_open)
            {
                float w = Mathf.Min(940f, Screen.width - 40f);
                float h = Mathf.Min(660f, Screen.height - 40f);
                _rect = new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);
            }
        }

        /// <summary>
        /// Returns true when the panel used Escape, so the caller can skip its own Escape handling.
        /// A follower, or a panel that is not open, returns false.
        /// </summary>
        public static bool TryConsumeEscape()
        {
            if (!IsLeader || !_open) return false;
            if (_capturing != null) { _capturing = null; return true; }   // first Esc only cancels the capture
            _open = false;
            // Runs at once so the cursor is restored in the same frame as the close.
            MaintainCursor();
            return true;
        }

        // ---- lifecycle ----
        public static void Update()
        {
            // Followers return here, so only the leader's Update watches the menu key.
            if (!IsLeader) return;
            MaintainCursor();
            if (_capturing != null) return;            // the capture loop owns the keyboard
            // No toggle while the chat box is taking text, so typing the menu key into chat does
            // not open the panel.
            if (ChatBox.Instance != null && ChatBox.Instance.typing) return;
            // A None binding disables the hotkey.
            if (_menuKey != null && _menuKey.Value != KeyCode.None && Input.GetKeyDown(_menuKey.Value))
            {
                Toggle();
            }
        }

        // Asks whether the leader is waiting for a keypress.
        public static bool IsCapturing()
        {
            // A follower resolves the leader copy's IsCapturing once per leader, binds it to a
            // Func<bool> and calls that delegate on later checks. Any failure, during lookup or
            // during the call, yields false.
            if (IsLeader) return _capturing != null;
            string owner = LeaderGuid();
            if (_leaderIsCapturing == null || _capturingMethodOwner != owner)
            {
                _capturingMethodOwner = owner;
                _leaderIsCapturing = null;
                try
                {
                    PluginInfo info = Chainloader.PluginInfos[owner];
                    Type t = info.Instance.GetType().Assembly.GetType("MuckModsShared.KeybindHub");
                    MethodInfo m = t?.GetMethod("IsCapturing", BindingFlags.Static | BindingFlags.Public);
                    // CreateDelegate gives a direct call on later checks instead of a
                    // MethodInfo.Invoke.
                    if (m != null) _leaderIsCapturing = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), m);
                }
                catch (Exception) { _leaderIsCapturing = null; }
            }
            try { return _leaderIsCapturing != null && _leaderIsCapturing(); }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Acts only when an InventoryUI instance exists. While the panel is open it forces a free,
        /// visible cursor, locks the camera and records that it did so. After the panel closes it
        /// hides and locks the cursor and unlocks the camera, unless the inventory backdrop is
        /// active, in which case the cursor is left to the inventory.
        /// </summary>
        private static void MaintainCursor()
        {
            bool invOpen = InventoryUI.Instance != null;
            if (_open && invOpen)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                OtherInput.lockCamera = true;
                _cursorForced = true;
            }
            else if (_cursorForced)
            {
                // Clearing the flag first makes the restore run once per close rather than every
                // frame.
                _cursorForced = false;
                bool ownsCursor = invOpen && InventoryUI.Instance.backDrop != null
                                  && InventoryUI.Instance.backDrop.activeInHierarchy;
                if (!ownsCursor && invOpen)
                {
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.Locked;
                    OtherInput.lockCamera = false;
                }
            }
        }

        // ---- every registered KeyCode binding across the family ----
        private sealed class Row
        {
            /// <summary>
            /// One listed binding: the owning plugin's display name and its KeyCode config entry.
            /// </summary>
            public string Mod;
            public ConfigEntryBase Entry;
        }

        /// <summary>
        /// Walks the listed plugins in registry order and reads each loaded one's ConfigFile,
        /// keeping only entries whose setting type is KeyCode. Rows therefore stay grouped by mod,
        /// which the section titles in DrawWindow rely on.
        /// </summary>
        private static List<Row> CollectRows()
        {
            var rows = new List<Row>();
            foreach (string guid in KnownGuids)
            {
                PluginInfo info;
                if (!Chainloader.PluginInfos.TryGetValue(guid, out info) || info.Instance == null) continue;
                // The metadata name, not the GUID, is the label used for grouping, nav items and
                // conflict text.
                string name = info.Metadata.Name;
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> kv in info.Instance.Config)
                {
                    ConfigEntryBase entry = kv.Value;
                    if (entry == null || entry.SettingType != typeof(KeyCode)) continue;
                    // Only the leader's menu key opens this panel, so only
                    // that one is listed.
                    if (kv.Key.Key == MenuKeyName && guid != LeaderGuid()) continue;
                    rows.Add(new Row { Mod = name, Entry = entry });
                }
            }
            return rows;
        }

        // KeyCode -> the action labels that use it. The game's own bindings
        // are folded in as well, so the hub catches collisions against them.
        private static Dictionary<KeyCode, List<string>> BuildUsage(List<Row> rows)
        {
            // Each label has the form "Mod: Pretty Key", the same form that Others rebuilds in
            // order to leave out a row's own label.
            var usage = new Dictionary<KeyCode, List<string>>();
            foreach (Row r in rows)
            {
                Add((KeyCode)r.Entry.BoxedValue, r.Mod + ": " + Pretty(r.Entry.Definition.Key), usage);
            }
            // The game's bindings are read from InputManager on every rebuild, so their current
            // values are used.
            Add(InputManager.forward, "Muck: Forward", usage);
            Add(InputManager.backwards, "Muck: Backwards", usage);
            Add(InputManager.left, "Muck: Left", usage);
            Add(InputManager.right, "Muck: Right", usage);
            Add(InputManager.jump, "Muck: Jump", usage);
            Add(InputManager.sprint, "Muck: Sprint", usage);
            Add(InputManager.interact, "Muck: Interact", usage);
            Add(InputManager.inventory, "Muck: Inventory", usage);
            Add(InputManager.map, "Muck: Map", usage);
            // i = 0 adds Alpha1 as Hotbar 1, and i = 6 adds Alpha7 as Hotbar 7.
            for (int i = 0; i < 7; i++)
                Add(KeyCode.Alpha1 + i, "Muck: Hotbar " + (i + 1), usage);
            Add(KeyCode.Escape, "Muck: Pause", usage);
            Add(KeyCode.Return, "Muck: Chat", usage);
            return usage;
        }

        /// <summary>
        /// Appends a label under its key and creates the list on first use. A None key is never
        /// recorded, so unbound entries cannot collide. Duplicate labels are kept, so two identical
        /// labels on one key count as a conflict.
        /// </summary>
        private static void Add(KeyCode k, string who, Dictionary<KeyCode, List<string>> usage)
        {
            if (k == KeyCode.None) return;
            List<string> list;
            if (!usage.TryGetValue(k, out list)) { list = new List<string>(); usage[k] = list; }
            list.Add(who);
        }

        // ---- OnGUI ----
        public static void Draw()
        {
            // Runs from OnGUI. Followers, and a panel that is not open, draw nothing.
            if (!_open || !IsLeader) return;
            Ob.Ensure();

            // Capture is handled before the window is drawn, so Use marks the key event as
            // consumed before any window control sees it.
            if (_capturing != null)
            {
                Event e = Event.current;
                if (e.type == EventType.KeyDown && e.keyCode != KeyCode.None)
                {
                    // Escape cancels without writing, Backspace or Delete stores None, and any
                    // other key is stored. Each write is saved at once to the entry's own config
                    // file.
                    if (e.keyCode == KeyCode.Escape)
                        _capturing = null;
                    else if (e.keyCode == KeyCode.Backspace || e.keyCode == KeyCode.Delete)
                    {
                        _capturing.BoxedValue = KeyCode.None;
                        _capturing.ConfigFile.Save();
                        _capturing = null;
                    }
                    else
                    {
                        _capturing.BoxedValue = e.keyCode;
                        _capturing.ConfigFile.Save();
                        _capturing = null;
                    }
                    e.Use();
                }
                else if (e.type == EventType.MouseDown && (e.button == 3 || e.button == 4))
                {
                    // Only buttons 3 and 4 are captured, as Mouse3 and Mouse4. Other clicks are
                    // left to the window's controls, such as clicking the same key cap again to
                    // cancel.
                    _capturing.BoxedValue = e.button == 3 ? KeyCode.Mouse3 : KeyCode.Mouse4;
                    _capturing.ConfigFile.Save();
                    _capturing = null;
                    e.Use();
                }
            }

            // GUI.Window returns the rectangle after dragging, and storing it back keeps the
            // window's position from frame to frame.
            _rect = GUI.Window(WindowId, _rect, DrawWindow, string.Empty, Ob.Window);
        }

        /// <summary>
        /// Rebuilds the rows and the usage table on every GUI event, so edits show at once. Lays
        /// out a side nav with per-mod counts and a conflict summary, a scrolling list filtered by
        /// the nav choice and the search text, and a footer.
        /// </summary>
        private static void DrawWindow(int id)
        {
            // A true result from the header call closes the panel and skips the rest of this pass.
            if (Ob.Header("Muck mods", MenuSection, DrawSearch)) { Toggle(); return; }

            List<Row> rows = CollectRows();
            Dictionary<KeyCode, List<string>> usage = BuildUsage(rows);

            // order keeps the first-seen mod order for the nav. counts and conflicts are taken
            // before any filtering, so the nav numbers and the summary ignore search and
            // selection.
            var order = new List<string>();
            var counts = new Dictionary<string, int>();
            int conflicts = 0;
            foreach (Row r in rows)
            {
                if (!counts.ContainsKey(r.Mod)) { order.Add(r.Mod); counts[r.Mod] = 0; }
                counts[r.Mod]++;
                if (IsConflict(r, usage)) conflicts++;
            }

            if (_filter != null && !counts.ContainsKey(_filter)) _filter = null;   // its mod went away

            GUILayout.BeginHorizontal();

            // ---- side nav ----
            GUILayout.BeginVertical(GUILayout.Width(220));
            GUILayout.Space(14);
            NavItem(null, "All", rows.Count);
            foreach (string m in order) NavItem(m, m, counts[m]);

            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            GUILayout.Space(14);
            GUILayout.BeginVertical(Ob.Box);
            // Conflicts count rows, not keys. Two mod rows on one key count as 2, while a mod row
            // colliding with a game key counts as 1. Example: one such row reads "1 CONFLICT", and
            // three read "3 CONFLICTS".
            GUILayout.Label(conflicts == 0 ? "NO CONFLICTS" : (conflicts + (conflicts == 1 ? " CONFLICT" : " CONFLICTS")),
                conflicts == 0 ? Ob.Small : WarnTitle());
            GUILayout.Label(conflicts == 0
                ? "Every key does one thing."
                : "Keys in red are also used by another action. Only one will fire.", Ob.Muted);
            GUILayout.EndVertical();
            GUILayout.Space(8);
            GUILayout.EndHorizontal();
            GUILayout.Space(14);
            GUILayout.EndVertical();

            // A 1 pixel wide rect stretched to full height serves as the divider between the nav
            // and the list.
            GUI.DrawTexture(GUILayoutUtility.GetRect(1, 1, GUILayout.Width(1), GUILayout.ExpandHeight(true)),
                Ob.Solid(Ob.Line));

            // ---- binding list ----
            GUILayout.BeginVertical();
            GUILayout.Space(12);
            GUILayout.BeginHorizontal();
            GUILayout.Space(30);
            GUILayout.Label("ACTION", Ob.Small, GUILayout.ExpandWidth(true));
            GUILayout.Label("KEY", CenterSmall(), GUILayout.Width(160));
            GUILayout.Space(96);
            GUILayout.EndHorizontal();

            _scroll = GUILayout.BeginScrollView(_scroll, GUIStyle.none, GUI.skin.verticalScrollbar);
            string lastMod = null;
            // Search text is trimmed. A row stays when the text occurs, ignoring case, in its
            // action label, its KeyCode name or its mod name. Example: "f" keeps a row bound to F
            // as well as any action containing an f.
            string filter = (_search ?? string.Empty).Trim();

            foreach (Row row in rows)
            {
                if (_filter != null && row.Mod != _filter) continue;
                string action = Pretty(row.Entry.Definition.Key);
                KeyCode cur = (KeyCode)row.Entry.BoxedValue;
                if (filter.Length > 0
                    && action.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0
                    && cur.ToString().IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0
                    && row.Mod.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0) continue;
                // A section title is drawn whenever the mod changes; because rows arrive grouped
                // by mod, each mod gets one title.
                if (row.Mod != lastMod)
                {
                    lastMod = row.Mod;
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(18);
                    Ob.SectionTitle(lastMod);
                    GUILayout.EndHorizontal();
                }

                bool conflict = IsConflict(row, usage);
                bool listening = _capturing == row.Entry;

                // "Also used by: Muck: Jump, …" reads better than the default
                // blurb, so the warning line takes over when there is one.
                string help;
                if (listening)
                {
                    help = "Press a key…  Esc cancels, Backspace unbinds.";
                }
                else if (conflict)
                {
                    help = "Also used by: " + string.Join(", ", Others(row, cur, usage).ToArray());
                }
                else
                {
                    // Example: "Sorts the chest. Hold Shift to reverse." is shown as "Sorts the
                    // chest."; text without ". " is shown whole.
                    help = row.Entry.Description?.Description ?? string.Empty;
                    // Only the first sentence of the description is shown.
                    int split = help.IndexOf(". ", StringComparison.Ordinal);
                    if (split > 0) help = help.Substring(0, split + 1);
                }

                GUILayout.BeginHorizontal();
                GUILayout.Space(16);
                GUILayout.BeginHorizontal(listening ? Ob.RowActive : conflict ? Ob.RowConflict : Ob.Row);
                GUILayout.BeginVertical();
                GUILayout.Label(action, Ob.LabelStrong, GUILayout.Height(20));
                if (help.Length > 0)
                {
                    GUILayout.Label(help, listening ? GoldMuted() : conflict ? Ob.Warning : Ob.Muted);
                }
                GUILayout.EndVertical();
                GUILayout.Space(10);
                // The key cap shows an ellipsis while listening, a dash for None, and the KeyName
                // label otherwise.
                string capLabel = listening ? "…" : cur == KeyCode.None ? "—" : KeyName(cur);
                GUIStyle capStyle = listening ? Ob.KeyCapActive : conflict ? Ob.KeyCapConflict : Ob.KeyCap;
                if (GUILayout.Button(capLabel, capStyle, GUILayout.Width(160), GUILayout.Height(40)))
                {
                    // Clicking the cap of the row being captured cancels. Clicking another row
                    // moves the capture there and drops the earlier one.
                    _capturing = listening ? null : row.Entry;
                }
                if (GUILayout.Button("RESET", Ob.Ghost, GUILayout.Width(70), GUILayout.Height(40)))
                {
                    // Writes this entry's default and saves only its own plugin's file.
                    row.Entry.BoxedValue = row.Entry.DefaultValue;
                    row.Entry.ConfigFile.Save();
                }
                GUILayout.EndHorizontal();
                GUILayout.Space(14);
                GUILayout.EndHorizontal();
            }

            GUILayout.Space(10);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();

            // ---- footer ----
            Ob.Hairline();
            GUILayout.BeginHorizontal(GUILayout.Height(64));
            GUILayout.Space(24);
            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            Ob.KeyHint("Esc", "Cancel");
            Ob.KeyHint("Backspace", "Unbind");
            GUILayout.Label("Mouse 4 / 5 work too", Ob.Muted, GUILayout.Height(20));
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("RESET ALL", Ob.Ghost, GUILayout.Width(120), GUILayout.Height(40)))
            {
                // Every default is assigned before any save, so each file is written with all of
                // its resets already applied.
                foreach (Row r in rows) r.Entry.BoxedValue = r.Entry.DefaultValue;
                foreach (Row r in rows) r.Entry.ConfigFile.Save();
            }
            if (GUILayout.Button("DONE", Ob.Primary, GUILayout.Width(110), GUILayout.Height(40)))
            {
                Toggle();
            }
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.Space(20);
            GUILayout.EndHorizontal();

            // Only the top 72 pixels act as a drag handle; the large width covers any window
            // width.
            GUI.DragWindow(new Rect(0, 0, 10000, 72));
        }

        /// <summary>
        /// This style and the next two are built lazily from shared base styles and cached in
        /// static fields on first use.
        /// </summary>
        private static GUIStyle _warnTitle;
        private static GUIStyle WarnTitle()
        {
            return _warnTitle ?? (_warnTitle = new GUIStyle(Ob.Small) { normal = { textColor = Ob.DangerText } });
        }

        private static GUIStyle _centerSmall;
        private static GUIStyle CenterSmall()
        {
            return _centerSmall ?? (_centerSmall = new GUIStyle(Ob.Small) { alignment = TextAnchor.MiddleCenter });
        }

        private static GUIStyle _goldMuted;
        private static GUIStyle GoldMuted()
        {
            return _goldMuted ?? (_goldMuted = new GUIStyle(Ob.Muted) { normal = { textColor = Ob.Gold } });
        }

        /// <summary>
        /// Right-aligned and non-wrapping, so a nav count stays on one line at the right edge of
        /// its button.
        /// </summary>
        private static GUIStyle _count;
        private static GUIStyle CountStyle()
        {
            if (_count != null) return _count;
            _count = new GUIStyle(Ob.Muted);
            _count.alignment = TextAnchor.MiddleRight;
            _count.wordWrap = false;
            return _count;
        }

        /// <summary>
        /// Drawn inside the header; the field holds at most 40 characters.
        /// </summary>
        private static void DrawSearch()
        {
            _search = GUILayout.TextField(_search ?? string.Empty, 40, Ob.Field, GUILayout.Width(250), GUILayout.Height(40));
            Rect box = GUILayoutUtility.GetLastRect();
            // The placeholder is painted over the empty field during Repaint only, so it never
            // takes input.
            if (string.IsNullOrEmpty(_search) && Event.current.type == EventType.Repaint)
                GUI.Label(new Rect(box.x + 12, box.y, box.width - 12, box.height), "Search actions or keys", Ob.Muted);
            GUILayout.Space(8);
        }

        /// <summary>
        /// A null filter stands for All. Choosing an item sets the filter and scrolls the list back
        /// to the top.
        /// </summary>
        private static void NavItem(string filter, string label, int count)
        {
            bool on = _filter == filter;
            GUILayout.BeginHorizontal();
            GUILayout.Space(14);
            if (GUILayout.Button(label, on ? Ob.NavActive : Ob.Nav, GUILayout.ExpandWidth(true)))
            {
                _filter = filter;
                _scroll = Vector2.zero;
            }
            Rect r = GUILayoutUtility.GetLastRect();
            if (Event.current.type == EventType.Repaint)
                GUI.Label(new Rect(r.xMax - 40, r.y, 30, r.height), count.ToString(), CountStyle());
            GUILayout.Space(8);
            GUILayout.EndHorizontal();
        }

        // A key collides when more than one action uses it.
        private static bool IsConflict(Row row, Dictionary<KeyCode, List<string>> usage)
        {
            // Unbound rows never conflict. A row always finds its own label under its key, so a
            // count above one means another mod action, a game binding or a duplicate label shares
            // the key. Example: a row bound to Return conflicts with the chat binding.
            KeyCode k = (KeyCode)row.Entry.BoxedValue;
            if (k == KeyCode.None) return false;
            List<string> who;
            return usage.TryGetValue(k, out who) && who.Count > 1;
        }

        private static List<string> Others(Row row, KeyCode key, Dictionary<KeyCode, List<string>> usage)
        {
            // Rebuilds the row's own label in the same form BuildUsage used and returns every
            // other label under the key, for the "Also used by" line. It is called only for
            // conflicting rows, whose key is present in usage, so the indexer finds it.
            var others = new List<string>();
            string me = row.Mod + ": " + Pretty(row.Entry.Definition.Key);
            foreach (string w in usage[key])
                if (w != me) others.Add(w);
            return others;
        }

        // ---- shared helpers ----
        private static string KeyName(KeyCode k)
        {
            // Short cap labels for common keys. Mouse numbering is shifted by one, so Mouse3 shows
            // as MOUSE 4, matching the footer's "Mouse 4 / 5" hint.
            switch (k)
            {
                case KeyCode.Mouse2: return "MIDDLE MOUSE";
                case KeyCode.Mouse3: return "MOUSE 4";
                case KeyCode.Mouse4: return "MOUSE 5";
                case KeyCode.LeftShift: return "L SHIFT";
                case KeyCode.RightShift: return "R SHIFT";
                case KeyCode.LeftControl: return "L CTRL";
                case KeyCode.RightControl: return "R CTRL";
                case KeyCode.LeftAlt: return "L ALT";
                case KeyCode.RightAlt: return "R ALT";
                case KeyCode.Return: return "ENTER";
                case KeyCode.BackQuote: return "`";
            }
            // Top-row digits show as the bare digit: Alpha7 minus Alpha0 is 7, shown as "7". Any
            // other key shows its enum name upper-cased, such as KEYPADENTER.
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return (k - KeyCode.Alpha0).ToString();
            return k.ToString().ToUpperInvariant();
        }

        // "ToggleInventoryKey" reads better as "Toggle Inventory Key".
        private static string Pretty(string key)
        {
            // Null or empty keys are returned unchanged.
            if (string.IsNullOrEmpty(key)) return key;
            var sb = new System.Text.StringBuilder(key.Length + 8);
            for (int i = 0; i < key.Length; i++)
            {
                char c = key[i];
                // A space goes before an uppercase letter only when the previous character is not
                // uppercase, so runs of capitals stay together: "OpenUIKey" becomes "Open UIKey".
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(key[i - 1])) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
