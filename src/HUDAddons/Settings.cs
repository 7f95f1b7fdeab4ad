/*
 * Draws the plugin's IMGUI settings window: a category list on the left and, on the right, the
 * switches and sliders for the selected category. Each control writes straight into its
 * ConfigEntry and saves the config file only when the value changed. "Reset section" restores
 * defaults for the entries EntriesOf lists under the same index. Harmony prefixes route Escape to
 * the keybind hub or this window instead of the pause menu. They also stop hotbar updates, item
 * use and build requests while this window, the waypoint list or the keybind hub is open.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using MuckModsShared;
using UnityEngine;

namespace HUDAddons
{
    internal static class SettingsWindow
    {
        /// <summary>
        /// Used as the GUI.Window id. IMGUI tells windows apart by id, so it has to differ from the
        /// ids of other windows drawn in the same OnGUI.
        /// </summary>
        private static readonly int WindowId = "HUDAddonsSettings".GetHashCode();
        /// <summary>
        /// Keeps the window position across frames; Draw stores the rect GUI.Window returns, so a
        /// dragged position sticks until Toggle opens the window again.
        /// </summary>
        private static Rect _rect;
        private static Vector2 _scroll;
        /// <summary>
        /// Index into Categories. It must match the case numbers in both DrawCategory and
        /// EntriesOf.
        /// </summary>
        private static int _category;

        /// <summary>
        /// The order here sets the indices 0–9 that DrawCategory and EntriesOf switch on;
        /// reordering one without the others shows or resets the wrong settings.
        /// </summary>
        private static readonly string[] Categories =
        {
            "Friend indicator",
            "Compass",
            "Waypoints",
            "Furnace & cauldron",
            "Health & hunger",
            "Revive prompt",
            "Pickup feed",
            "Boss alert",
            "Sound",
            "General",
        };

        public static bool IsOpen { get; private set; }

        /// <summary>
        /// On opening, the window is centred and capped at 1000×680 with a 20 px margin on each
        /// side. On a 1280×720 screen: w = min(1000, 1240) = 1000, h = min(680, 680) = 680, giving
        /// position (140, 20).
        /// </summary>
        public static void Toggle()
        {
            IsOpen = !IsOpen;
            if (IsOpen)
            {
                float w = Mathf.Min(1000f, Screen.width - 40f);
                float h = Mathf.Min(680f, Screen.height - 40f);
                _rect = new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);
            }
        }

        public static void Close() => IsOpen = false;

        /// <summary>
        /// GUI.Window calls DrawWindow for the window's contents and returns the rect, which may
        /// have moved by dragging.
        /// </summary>
        public static void Draw()
        {
            if (!IsOpen) return;
            Ob.Ensure();
            _rect = GUI.Window(WindowId, _rect, DrawWindow, string.Empty, Ob.Window);
        }

        /// <summary>
        /// Passed as a callback to the header call, and asks the keybind hub to toggle.
        /// </summary>
        private static void DrawKeybindsButton()
        {
            if (GUILayout.Button("KEYBINDS", Ob.Ghost, GUILayout.Width(120f), GUILayout.Height(40f)))
                MuckModsShared.KeybindHub.RequestToggle();
            GUILayout.Space(8f);
        }

        private static void DrawWindow(int id)
        {
            // A true result from the header call closes the window, and the early return skips the
            // rest of the layout for this pass.
            if (Ob.Header(Plugin.PluginName + " · " + Plugin.SettingsKey.Value, "Interface", DrawKeybindsButton))
            {
                IsOpen = false;
                return;
            }

            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(GUILayout.Width(230f));
            GUILayout.Space(14f);
            for (int i = 0; i < Categories.Length; i++)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Space(14f);
                // Choosing a category also resets the scroll position, so the new section opens at
                // its top.
                if (GUILayout.Button(Categories[i], i == _category ? Ob.NavActive : Ob.Nav, GUILayout.ExpandWidth(true)))
                {
                    _category = i;
                    _scroll = Vector2.zero;
                }
                GUILayout.Space(8f);
                GUILayout.EndHorizontal();
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            // One-pixel-wide rect that stretches to the full height, drawn as a vertical divider
            // between the list and the content.
            GUI.DrawTexture(GUILayoutUtility.GetRect(1f, 1f, GUILayout.Width(1f), GUILayout.ExpandHeight(true)), Ob.Solid(Ob.Line));

            GUILayout.BeginVertical();
            GUILayout.Space(10f);
            _scroll = GUILayout.BeginScrollView(_scroll, GUIStyle.none, GUI.skin.verticalScrollbar);
            GUILayout.BeginHorizontal();
            GUILayout.Space(24f);
            GUILayout.BeginVertical();
            Ob.SectionTitle(Categories[_category]);
            DrawCategory(_category);
            GUILayout.Space(10f);
            GUILayout.EndVertical();
            GUILayout.Space(20f);
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            Ob.Hairline();
            GUILayout.BeginHorizontal(GUILayout.Height(64f));
            GUILayout.Space(24f);
            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            GUILayout.Label("Changes apply instantly.", Ob.Muted, GUILayout.Height(20f));
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            // Resets only the entries of the category on screen.
            if (GUILayout.Button("RESET SECTION", Ob.Ghost, GUILayout.Width(150f), GUILayout.Height(40f)))
                ResetCategory(_category);
            if (GUILayout.Button("DONE", Ob.Primary, GUILayout.Width(110f), GUILayout.Height(40f)))
                IsOpen = false;
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.Space(20f);
            GUILayout.EndHorizontal();

            // The drag handle spans the top 72 px; the width of 10000 goes past any window width,
            // so the whole header strip can be grabbed.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 72f));
        }

        /// <summary>
        /// The slider bounds here repeat the AcceptableValueRange given to each entry in
        /// Plugin.Awake; BepInEx clamps to that range anyway when Value is set.
        /// </summary>
        private static void DrawCategory(int category)
        {
            switch (category)
            {
                case 0:
                    Switch(Plugin.FriendIndicator, "Show teammates", "Marker above each teammate, sized by distance.");
                    Switch(Plugin.FriendEdgeArrows, "Edge arrows", "Arrow on the screen edge when a teammate is out of view.");
                    // The "0" format rounds the text only; the stored value keeps its fraction.
                    Slider(Plugin.FriendHideWithin, 0f, 40f, "Hide when closer than", Plugin.FriendHideWithin.Value.ToString("0") + " m", "0 = always show the marker.");
                    Slider(Plugin.FriendMarkerHeight, 2f, 6f, "Marker height", Plugin.FriendMarkerHeight.Value.ToString("0.0") + " m", "Raise it if the marker overlaps the player's name.");
                    Slider(Plugin.FriendMaxDistance, 50f, 5000f, "Max distance", Plugin.FriendMaxDistance.Value.ToString("0") + " m", "Teammates further away are hidden.");
                    break;
                case 1:
                    Switch(Plugin.Compass, "Compass bar", "Top of the screen, with teammates, waypoints, graves and the boss.");
                    Slider(Plugin.CompassWidth, 300f, 1200f, "Compass width", Plugin.CompassWidth.Value.ToString("0") + " px", null);
                    break;
                case 2:
                    // The description shows the current place and list keys, so it follows
                    // rebinds.
                    Switch(Plugin.Waypoints, "Shared waypoints", $"{Plugin.WaypointPlaceKey.Value}: place where you aim (again on it to remove).  {Plugin.WaypointListKey.Value}: list.");
                    Switch(Plugin.WaypointsShowOthers, "Show teammates' waypoints", "Waypoints shared by players who also have HUD Addons.");
                    break;
                case 3:
                    Switch(Plugin.StationProgress, "Station panels", "Contents and progress above furnaces and cauldrons near you.");
                    Slider(Plugin.StationRange, 4f, 40f, "Panel range", Plugin.StationRange.Value.ToString("0") + " m", null);
                    break;
                case 4:
                    Switch(Plugin.VitalsAlert, "Low health / hunger alert", "Screen-edge glow and a small warning chip.");
                    Switch(Plugin.VitalsSound, "Alert sound", "Heartbeat for health, a beep for hunger.");
                    Slider(Plugin.LowHpThreshold, 5f, 80f, "Low health below", Plugin.LowHpThreshold.Value.ToString("0") + "%", null);
                    Slider(Plugin.LowHungerThreshold, 5f, 80f, "Hungry below", Plugin.LowHungerThreshold.Value.ToString("0") + "%", null);
                    break;
                case 5:
                    Switch(Plugin.RevivePrompt, "Revive prompt", "Message when a teammate dies, with the grave's direction and revive timer.");
                    Switch(Plugin.ReviveSound, "Death sound", "Replace it with your own death.wav (see Sound).");
                    break;
                case 6:
                    Switch(Plugin.PickupFeed, "Item pickup feed", "What you picked up, merged per item, with your total.");
                    Switch(Plugin.HideVanillaPickups, "Hide the game's pickup popups", "Only while the feed is on.");
                    break;
                case 7:
                    Switch(Plugin.BossAlert, "Boss alert", "Side-of-screen warning with the boss name and direction.");
                    Switch(Plugin.BossSound, "Danger sound", "Replace it with your own boss.wav (see Sound).");
                    Switch(Plugin.BossAlertOnLeft, "Show on the left side", "Off = right side.");
                    break;
                case 8:
                    // Volume is stored as 0–1 and shown as a percentage: 0.8 is shown as "80%".
                    Slider(Plugin.SoundVolume, 0f, 1f, "Volume", (Plugin.SoundVolume.Value * 100f).ToString("0") + "%", null);
                    GUILayout.BeginVertical(Ob.Row);
                    GUILayout.Label("Custom sounds", Ob.LabelStrong, GUILayout.Height(20f));
                    GUILayout.Label("Put death.wav, boss.wav, lowhealth.wav, hunger.wav or waypoint.wav in this folder, then press Reload:", Ob.Muted);
                    GUILayout.Space(6f);
                    // The TextField's return value is discarded, so it only shows the path for
                    // copying; typed edits are not kept.
                    GUILayout.TextField(Plugin.SoundFolder ?? string.Empty, Ob.Field, GUILayout.Height(36f));
                    GUILayout.Space(8f);
                    GUILayout.BeginHorizontal();
                    if (GUILayout.Button("RELOAD SOUNDS", Ob.Button, GUILayout.Height(36f))) Sounds.Reload();
                    // The test buttons play without checking ReviveSound or BossSound, so they
                    // work even with those switches off.
                    if (GUILayout.Button("TEST DEATH", Ob.Button, GUILayout.Height(36f))) Sounds.Play(Sounds.Death, 1f);
                    if (GUILayout.Button("TEST BOSS", Ob.Button, GUILayout.Height(36f))) Sounds.Play(Sounds.Boss, 1f);
                    GUILayout.EndHorizontal();
                    GUILayout.EndVertical();
                    break;
                case 9:
                    Slider(Plugin.HudScale, 0.6f, 1.8f, "HUD size", Plugin.HudScale.Value.ToString("0.00") + "x", "Size of every HUD Addons element.");
                    Switch(Plugin.NetPerfHud, "Ping & FPS HUD", "Shows live FPS and Ping ms in the corner of the screen.");
                    Switch(Plugin.ShowFps, "Show FPS next to Ping", "Include FPS alongside Ping ms.");
                    Switch(Plugin.BoatProgressHud, $"Boat & Gems HUD  ·  {Plugin.BoatProgressKey.Value}", "Shows the 5 Guardian Gems, day/night countdown, and boat materials.");
                    GUILayout.BeginVertical(Ob.Row);
                    GUILayout.Label("Keys", Ob.LabelStrong, GUILayout.Height(20f));
                    GUILayout.Label($"Settings {Plugin.SettingsKey.Value}  ·  Place waypoint {Plugin.WaypointPlaceKey.Value}  ·  Waypoint list {Plugin.WaypointListKey.Value}. Change them in Keybinds.", Ob.Muted);
                    GUILayout.EndVertical();
                    break;
            }
        }

        /// <summary>
        /// Must list exactly the entries that DrawCategory shows under the same index. Key bindings
        /// are not listed, so a reset never changes keys. An unknown index yields an empty array,
        /// and the reset then only saves.
        /// </summary>
        private static IEnumerable<ConfigEntryBase> EntriesOf(int category)
        {
            switch (category)
            {
                case 0: return new ConfigEntryBase[] { Plugin.FriendIndicator, Plugin.FriendEdgeArrows, Plugin.FriendHideWithin, Plugin.FriendMarkerHeight, Plugin.FriendMaxDistance };
                case 1: return new ConfigEntryBase[] { Plugin.Compass, Plugin.CompassWidth };
                case 2: return new ConfigEntryBase[] { Plugin.Waypoints, Plugin.WaypointsShowOthers };
                case 3: return new ConfigEntryBase[] { Plugin.StationProgress, Plugin.StationRange };
                case 4: return new ConfigEntryBase[] { Plugin.VitalsAlert, Plugin.VitalsSound, Plugin.LowHpThreshold, Plugin.LowHungerThreshold };
                case 5: return new ConfigEntryBase[] { Plugin.RevivePrompt, Plugin.ReviveSound };
                case 6: return new ConfigEntryBase[] { Plugin.PickupFeed, Plugin.HideVanillaPickups };
                case 7: return new ConfigEntryBase[] { Plugin.BossAlert, Plugin.BossSound, Plugin.BossAlertOnLeft };
                case 8: return new ConfigEntryBase[] { Plugin.SoundVolume };
                case 9: return new ConfigEntryBase[] { Plugin.HudScale, Plugin.NetPerfHud, Plugin.ShowFps, Plugin.BoatProgressHud };
                default: return new ConfigEntryBase[0];
            }
        }

        private static void ResetCategory(int category)
        {
            foreach (ConfigEntryBase entry in EntriesOf(category))
                if (entry != null) entry.BoxedValue = entry.DefaultValue;
            // Saved once after all entries in the section are reset, rather than once per entry.
            Plugin.Instance.Config.Save();
        }

        /// <summary>
        /// Writes and saves only when the switch changed, so repaints that change nothing don't
        /// rewrite the config file.
        /// </summary>
        private static void Switch(ConfigEntry<bool> entry, string title, string description)
        {
            bool next = Ob.SwitchRow(entry.Value, title, description);
            if (next != entry.Value) { entry.Value = next; Plugin.Instance.Config.Save(); }
        }

        private static void Slider(ConfigEntry<float> entry, float min, float max, string title, string valueText, string description)
        {
            float next = Ob.SliderRow(entry.Value, min, max, title, valueText, description);
            // Mathf.Approximately keeps tiny float differences between the returned value and the
            // stored one from causing a save on every pass.
            if (!Mathf.Approximately(next, entry.Value)) { entry.Value = next; Plugin.Instance.Config.Save(); }
        }
    }

    [HarmonyPatch]
    internal static class SettingsWindowPatches
    {
        /// <summary>
        /// Priority.First makes this prefix run before other prefixes.
        /// Escape first goes to the keybind hub, then closes this window. In both cases it returns
        /// false, so the game does not open its pause menu.
        /// </summary>
        [HarmonyPatch(typeof(OtherInput), "Pause"), HarmonyPrefix, HarmonyPriority(Priority.First)]
        private static bool PausePrefix()
        {
            if (MuckModsShared.KeybindHub.TryConsumeEscape()) return false;
            if (SettingsWindow.IsOpen) { SettingsWindow.Close(); return false; }
            // Returning true lets the game's own Pause run when neither the hub nor this window
            // took the Escape.
            return true;
        }

        /// <summary>
        /// Skips Hotbar.Update entirely while the settings window, the waypoint list or the keybind
        /// hub is open.
        /// </summary>
        [HarmonyPatch(typeof(Hotbar), "Update"), HarmonyPrefix, HarmonyPriority(Priority.First)]
        private static bool HotbarUpdatePrefix() => !SettingsWindow.IsOpen && !WaypointManager.ListOpen && !MuckModsShared.KeybindHub.IsOpen;

        /// <summary>
        /// Skips the original only when one of those panels is open and the wheel moved by more
        /// than 0.001. With a panel open, a delta of 0 returns true and the original runs; a delta
        /// of 1 returns false, so scrolling inside a panel doesn't change the slot.
        /// </summary>
        [HarmonyPatch(typeof(Hotbar), "UpdateHotbar"), HarmonyPrefix, HarmonyPriority(Priority.First)]
        private static bool HotbarUpdateHotbarPrefix() => (!SettingsWindow.IsOpen && !WaypointManager.ListOpen && !MuckModsShared.KeybindHub.IsOpen) || !(Mathf.Abs(Input.mouseScrollDelta.y) > 0.001f);

        /// <summary>
        /// Blocks using the held item while any of the three panels is open, so clicks in them
        /// don't reach the game.
        /// </summary>
        [HarmonyPatch(typeof(UseInventory), "Use"), HarmonyPrefix]
        private static bool UsePrefix() => !SettingsWindow.IsOpen && !WaypointManager.ListOpen && !MuckModsShared.KeybindHub.IsOpen;

        /// <summary>
        /// Same rule for build requests: nothing is placed while a panel is open.
        /// </summary>
        [HarmonyPatch(typeof(BuildManager), "RequestBuildItem"), HarmonyPrefix]
        private static bool BuildPrefix() => !SettingsWindow.IsOpen && !WaypointManager.ListOpen && !MuckModsShared.KeybindHub.IsOpen;
    }
}
