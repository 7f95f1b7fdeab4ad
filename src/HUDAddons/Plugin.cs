/*
 * Entry point of a BepInEx plugin that adds HUD overlays to the game. Awake binds every setting
 * into the static ConfigEntry fields that the HUD classes and the settings window read. It then
 * initialises the keybind hub, sounds and waypoints, and applies the Harmony patches. Update ticks
 * the HUD and waypoint sync every frame, then handles hotkeys unless a text field or the keybind
 * hub has focus. OnGUI draws the overlays only on Repaint events while in game, and hides the
 * world-anchored ones when the inventory is open or the game is paused. OnDestroy removes the
 * patches.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace HUDAddons
{
    /// <summary>
    /// HUD Addons: little things that are annoying to be without.
    ///  - Teammate indicators: where your teammates are, with a marker or an edge arrow.
    ///  - Compass bar: headings for teammates, waypoints, graves and the boss.
    ///  - Shared waypoints: markers the whole team sees.
    ///  - Station panels: what is cooking and how far along (furnace / cauldron).
    ///  - Low health / hunger alert.
    ///  - Revive prompt: a grave marker for a teammate who died.
    ///  - Item pickup feed, boss alert, FPS / ping readout, boat & gems progress.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id in Awake and OnDestroy, so changing it changes which patches
        /// UnpatchAll removes.
        /// </summary>
        public const string PluginGuid = "com.hudaddons.muck";
        public const string PluginName = "HUD Addons";
        public const string PluginVersion = "1.2.1";

        /// <summary>
        /// Assigned in Awake; the settings window saves through Instance.Config, so it needs Awake
        /// to have run first.
        /// </summary>
        internal static Plugin Instance { get; private set; }
        internal static ManualLogSource LogSource { get; private set; }

        /// <summary>
        /// KeyCode.None turns the hotkey off, because Update checks for None before polling the
        /// key.
        /// </summary>
        internal static ConfigEntry<KeyCode> SettingsKey;

        /// <summary>
        /// Read as a multiplier; the AcceptableValueRange bound in Awake clamps any value assigned
        /// to the 0.6–1.8 range.
        /// </summary>
        internal static ConfigEntry<float> HudScale;

        // Friend indicators
        internal static ConfigEntry<bool> FriendIndicator;
        internal static ConfigEntry<bool> FriendEdgeArrows;
        internal static ConfigEntry<float> FriendMaxDistance;
        /// <summary>
        /// A value of 0 means the marker is always shown, whatever the distance.
        /// </summary>
        internal static ConfigEntry<float> FriendHideWithin;
        internal static ConfigEntry<float> FriendMarkerHeight;

        // Compass
        internal static ConfigEntry<bool> Compass;
        internal static ConfigEntry<float> CompassWidth;

        // Waypoints
        internal static ConfigEntry<bool> Waypoints;
        internal static ConfigEntry<bool> WaypointsShowOthers;
        /// <summary>
        /// Pressing this while aiming at one of your own waypoints removes it instead of placing a
        /// new one.
        /// </summary>
        internal static ConfigEntry<KeyCode> WaypointPlaceKey;
        internal static ConfigEntry<KeyCode> WaypointListKey;

        // Station panels
        internal static ConfigEntry<bool> StationProgress;
        internal static ConfigEntry<float> StationRange;

        // Vitals, pickup feed and alerts
        internal static ConfigEntry<bool> VitalsAlert;
        internal static ConfigEntry<bool> VitalsSound;
        internal static ConfigEntry<float> LowHpThreshold;
        internal static ConfigEntry<float> LowHungerThreshold;

        internal static ConfigEntry<bool> RevivePrompt;
        internal static ConfigEntry<bool> ReviveSound;

        internal static ConfigEntry<bool> PickupFeed;
        internal static ConfigEntry<bool> HideVanillaPickups;

        internal static ConfigEntry<bool> BossAlert;
        internal static ConfigEntry<bool> BossSound;
        internal static ConfigEntry<bool> BossAlertOnLeft;

        internal static ConfigEntry<bool> NetPerfHud;
        internal static ConfigEntry<bool> ShowFps;

        // Boat & Gems Progress HUD
        internal static ConfigEntry<bool> BoatProgressHud;
        /// <summary>
        /// Handled in Update, which flips BoatProgressHud and saves the config; KeyCode.None turns
        /// it off.
        /// </summary>
        internal static ConfigEntry<KeyCode> BoatProgressKey;

        /// <summary>
        /// A 0–1 range, shown as a percentage in the settings window.
        /// </summary>
        internal static ConfigEntry<float> SoundVolume;

        private Harmony _harmony;

        /// <summary>
        /// Set to a HUDAddons folder under the BepInEx config path, and shown in the Sound settings
        /// section.
        /// </summary>
        internal static string SoundFolder { get; private set; }

        private void Awake()
        {
            Instance = this;
            LogSource = Logger;

            SoundFolder = Path.Combine(Paths.ConfigPath, "HUDAddons");
            // A failure here only logs a warning; SoundFolder keeps its path and loading goes on.
            try { Directory.CreateDirectory(SoundFolder); }
            catch (Exception ex) { LogSource.LogWarning("Could not create sound folder: " + ex.Message); }

            // Config.Bind returns the value saved in the config file when one exists, and uses the
            // default given here only when the key is missing.
            SettingsKey = Config.Bind("General", "SettingsKey", KeyCode.F8, "Opens the HUD Addons settings window.");
            // Through the AcceptableValueRange, BepInEx clamps values from the file or from code
            // into 0.6–1.8.
            HudScale = Config.Bind("General", "HudScale", 1.0f, new ConfigDescription("Size of all HUD Addons elements.", new AcceptableValueRange<float>(0.6f, 1.8f)));
            SoundVolume = Config.Bind("General", "SoundVolume", 0.8f, new ConfigDescription("Volume of HUD Addons sounds.", new AcceptableValueRange<float>(0f, 1f)));

            FriendIndicator = Config.Bind("FriendIndicator", "Enabled", true, "Shows where your teammates are: a marker above their head, or an arrow on the screen edge when they are out of view.");
            FriendEdgeArrows = Config.Bind("FriendIndicator", "EdgeArrows", true, "Show arrows on the screen edge for teammates you can't see.");
            FriendMaxDistance = Config.Bind("FriendIndicator", "MaxDistance", 2000f, new ConfigDescription("Teammates further than this (meters) are hidden.", new AcceptableValueRange<float>(50f, 5000f)));
            FriendHideWithin = Config.Bind("FriendIndicator", "HideWithinMeters", 8f, new ConfigDescription("The marker disappears when a teammate is closer than this (meters). 0 = always show.", new AcceptableValueRange<float>(0f, 40f)));
            FriendMarkerHeight = Config.Bind("FriendIndicator", "MarkerHeight", 3.4f, new ConfigDescription("How high above the teammate's feet the marker floats (meters). Raise it if it overlaps their name.", new AcceptableValueRange<float>(2f, 6f)));

            Compass = Config.Bind("Compass", "Enabled", true, "Compass bar at the top of the screen with teammates, waypoints, graves and the boss.");
            CompassWidth = Config.Bind("Compass", "Width", 560f, new ConfigDescription("Compass width in pixels (before HUD scale).", new AcceptableValueRange<float>(300f, 1200f)));

            Waypoints = Config.Bind("Waypoints", "Enabled", true, "Shared waypoints: place markers that every player with HUD Addons sees.");
            WaypointsShowOthers = Config.Bind("Waypoints", "ShowOthers", true, "Show waypoints placed by other players.");
            WaypointPlaceKey = Config.Bind("Waypoints", "PlaceKey", KeyCode.B, "Place a waypoint where you look. Press it while aiming at one of your waypoints to remove it.");
            WaypointListKey = Config.Bind("Waypoints", "ListKey", KeyCode.N, "Opens the waypoint list (rename / delete).");

            StationProgress = Config.Bind("Stations", "Enabled", true, "Shows furnace / cauldron progress and contents above them when you are near.");
            StationRange = Config.Bind("Stations", "Range", 12f, new ConfigDescription("How close (meters) you must be to see a station panel.", new AcceptableValueRange<float>(4f, 40f)));

            VitalsAlert = Config.Bind("Vitals", "Enabled", true, "Screen-edge warning when health or hunger is low.");
            VitalsSound = Config.Bind("Vitals", "Sound", true, "Play a warning sound with the low health / hunger alert.");
            LowHpThreshold = Config.Bind("Vitals", "LowHealthPercent", 30f, new ConfigDescription("Alert below this health percent.", new AcceptableValueRange<float>(5f, 80f)));
            LowHungerThreshold = Config.Bind("Vitals", "LowHungerPercent", 20f, new ConfigDescription("Alert below this hunger percent.", new AcceptableValueRange<float>(5f, 80f)));

            RevivePrompt = Config.Bind("Revive", "Enabled", true, "Big message when a teammate dies, and a marker to their grave.");
            ReviveSound = Config.Bind("Revive", "Sound", true, "Play a sound when a teammate dies (replace with your own death.wav in the HUDAddons config folder).");

            PickupFeed = Config.Bind("PickupFeed", "Enabled", true, "Shows what you picked up (merged per item, with your total).");
            HideVanillaPickups = Config.Bind("PickupFeed", "HideVanillaPopups", true, "Hide the game's own pickup popups while the feed is on.");

            BossAlert = Config.Bind("BossAlert", "Enabled", true, "Side-screen warning with the boss name and direction when a boss appears.");
            BossSound = Config.Bind("BossAlert", "Sound", true, "Play a danger sound with the boss alert (replace with your own boss.wav).");
            BossAlertOnLeft = Config.Bind("BossAlert", "OnLeftSide", false, "Show the boss alert on the left side instead of the right.");

            NetPerfHud = Config.Bind("Performance", "Enabled", true, "Shows live FPS and Ping ms in the corner of the screen.");
            ShowFps = Config.Bind("Performance", "ShowFps", true, "Include FPS alongside Ping ms.");

            BoatProgressHud = Config.Bind("BoatProgress", "Enabled", true, "Shows Guardian Gems count, day/night timer, and boat materials.");
            BoatProgressKey = Config.Bind("BoatProgress", "ToggleKey", KeyCode.F3, "Toggles the Boat & Gems Progress HUD.");

            // Every ConfigEntry above is bound before these Init calls and before patching, so no
            // static setting is null by the time Update or OnGUI reads it.
            MuckModsShared.KeybindHub.Init(this);
            Sounds.Init(gameObject);
            WaypointManager.Init();

            // The Harmony id is the plugin GUID, so UnpatchAll(PluginGuid) in OnDestroy removes only the
            // patches made under this id.
            _harmony = new Harmony(PluginGuid);
            // PatchAll applies every [HarmonyPatch] class in this assembly, including
            // SettingsWindowPatches.
            _harmony.PatchAll();

            LogSource.LogInfo($"{PluginName} v{PluginVersion} loaded. {SettingsKey.Value} = settings. Custom sounds folder: {SoundFolder}");
        }

        private void Update()
        {
            // These three ticks come before the early return below, so they still run while typing
            // or while the keybind hub is open.
            MuckModsShared.KeybindHub.Update();
            Hud.Tick();
            WaypointSync.Tick();

            // The early return keeps letters typed into text fields, or keys being captured as
            // bindings, from firing the hotkeys below. It also skips the per-frame updates of
            // waypoints, vitals, net perf and boat progress for that frame.
            if (Hud.Typing() || MuckModsShared.KeybindHub.IsOpen || MuckModsShared.KeybindHub.IsCapturing())
                return;

            if (SettingsKey.Value != KeyCode.None && Input.GetKeyDown(SettingsKey.Value))
                SettingsWindow.Toggle();

            // Works only in game. Saving right away keeps the toggled state across restarts.
            if (BoatProgressKey.Value != KeyCode.None && Input.GetKeyDown(BoatProgressKey.Value) && Hud.InGame())
            {
                // Inside Plugin, BoatProgressHud is the static config field. That is why the calls
                // below fully qualify HUDAddons.BoatProgressHud and HUDAddons.NetPerfHud to reach
                // the classes of the same name.
                BoatProgressHud.Value = !BoatProgressHud.Value;
                Config.Save();
            }

            WaypointManager.OnUpdate();
            VitalsAlertHud.OnUpdate();
            HUDAddons.NetPerfHud.OnUpdate();
            HUDAddons.BoatProgressHud.OnUpdate();
        }

        private void OnGUI()
        {
            // OnGUI runs several times a frame, once per layout, input and repaint event. Drawing
            // overlays only on Repaint avoids doing that work for events that draw nothing.
            EventType evt = Event.current.type;
            bool repaint = evt == EventType.Repaint;

            if (Hud.InGame())
            {
                if (repaint)
                {
                    // OtherInput.Instance is checked for null before reading paused.
                    bool hidden = Hud.InventoryOpen() || (OtherInput.Instance != null && OtherInput.Instance.paused);
                    if (!hidden)
                    {
                        StationHud.Draw();
                        WaypointManager.DrawWorld();
                        FriendIndicatorHud.Draw();
                        CompassHud.Draw();
                        HUDAddons.BoatProgressHud.Draw();
                    }

                    // These screen-space alerts still draw while the inventory is open or the game
                    // is paused.
                    VitalsAlertHud.Draw();
                    PickupFeedHud.Draw();
                    RevivePromptHud.Draw();
                    BossAlertHud.Draw();
                    HUDAddons.NetPerfHud.Draw();
                }

                // Called outside the Repaint check, so the waypoint list also gets layout and
                // input events and can take clicks.
                WaypointManager.DrawList();
            }

            // Drawn whether or not in game, matching the settings hotkey in Update, which is not
            // gated on InGame.
            SettingsWindow.Draw();
            MuckModsShared.KeybindHub.Draw();
        }

        /// <summary>
        /// The null-conditional covers the case where Awake never got as far as creating the
        /// Harmony instance.
        /// </summary>
        private void OnDestroy() => _harmony?.UnpatchAll(PluginGuid);
    }
}
