// The settings window (F8), the keybinds window (F9) and how the plug-in's windows hold the game back.
using System;
using System.Linq;
using HUDAddons;
using MuckModsShared;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test drives the game through Engine clicks, key presses and frames, then checks what was
/// drawn, the plug-in's entry values, and the text saved to Cfg.
/// </summary>
public class WindowTests : Play
{
    // A control on the same row as a label: the switch beside a title, the key cap or RESET beside an action.
    static DrawCall Beside(string label, string text = null) => Engine.Drawn.First(c =>
        c.Kind == "button" && (text == null || c.Text == text) && Math.Abs(c.Rect.y - Label(label).Rect.y) < 1f);

    /// <summary>
    /// Takes the first slider drawn below the title label and clicks at the given fraction of its
    /// width. For example, 0.5 on a slider at x 100 with width 400 clicks x 300. One frame follows
    /// so the value applies.
    /// </summary>
    static void SlideTo(string title, float fraction)
    {
        Rect r = Engine.Drawn.First(c => c.Kind == "slider" && c.Rect.y > Label(title).Rect.y).Rect;
        Engine.Click(new Vector2(r.x + fraction * r.width, r.center.y));
        Engine.Frame();
    }

    /// <summary>
    /// Keeps the text between "[section]" and the next line that starts with "[", so a check sees
    /// only that section's entries. If the section is missing, index 1 throws.
    /// </summary>
    string Saved(string section) => Cfg.Split("[" + section + "]")[1].Split("\n[")[0];

    /// <summary>
    /// Clicks a fixed point, (40, 1040), with the given mouse button (0 left, 1 right), then runs a
    /// frame. The tests expect no window to cover it.
    /// </summary>
    static void Outside(int button)
    {
        Engine.Click(new Vector2(40f, 1040f), button);
        Engine.Frame();
    }

    // Erases characters from the focused search field, then types.
    static void Search(int erase, string text)
    {
        // Each Backspace removes one character, so erase must equal the length of the text typed
        // before. Search(4, "f3") clears "list" first.
        for (int i = 0; i < erase; i++) Engine.Press(KeyCode.Backspace);
        Engine.Type(text);
        Frames();
    }

    [Fact]
    public void Settings_F8_opens_a_section_switch_saves_reset_section_restores_DONE_closes()
    {
        Press(KeyCode.F8);
        Assert.True(Shows("INTERFACE"));
        Click("Friend indicator");
        Assert.True(Shows("FRIEND INDICATOR") && Shows("Show teammates"));
        Click("Compass");
        Assert.True(Shows("COMPASS") && Shows("Compass bar"));
        Assert.False(Shows("Show teammates"));
        // An empty text picks the switch on the label's row rather than another button.
        ClickAt(Beside("Compass bar", "").Rect);
        Assert.False(Plugin.Compass.Value);
        // A switch writes the config at once, with no separate save step.
        Assert.Contains("Enabled = false", Saved("Compass"));
        Click("RESET SECTION");
        Assert.True(Plugin.Compass.Value);
        Assert.Contains("Enabled = true", Saved("Compass"));
        Click("DONE");
        Assert.False(Shows("INTERFACE"));
    }

    [Fact]
    public void Settings_slider_saves_and_reset_section_touches_only_its_own_entries()
    {
        // Non-default values in other sections show how far RESET SECTION reaches.
        Plugin.WaypointPlaceKey.Value = KeyCode.V;
        Plugin.FriendHideWithin.Value = 20f;
        Press(KeyCode.F8);
        Click("Compass");
        SlideTo("Compass width", 0.5f);
        // Halfway along the slider gives 750, compared to one decimal place.
        Assert.Equal(750f, Plugin.CompassWidth.Value, 1);
        Assert.True(Shows("750 PX"));
        Assert.Contains("Width = 750", Saved("Compass"));
        Click("Waypoints");
        ClickAt(Beside("Shared waypoints", "").Rect);
        Click("RESET SECTION");
        // The waypoint section resets its switches, not the keys; the compass and friend sections stay.
        Assert.True(Plugin.Waypoints.Value);
        Assert.Equal(KeyCode.V, Plugin.WaypointPlaceKey.Value);
        Assert.Equal(750f, Plugin.CompassWidth.Value, 1);
        Assert.Equal(20f, Plugin.FriendHideWithin.Value);
        Click("Friend indicator");
        Click("RESET SECTION");
        Assert.Equal(8f, Plugin.FriendHideWithin.Value);
        Assert.Contains("HideWithinMeters = 8", Saved("FriendIndicator"));
        Click("✕");
        Assert.False(SettingsWindow.IsOpen);
    }

    [Fact]
    public void Settings_open_in_the_menu_Escape_closes_keybinds_then_settings_without_pausing()
    {
        // With the game object gone, the scene stands for the menu, and the windows still open
        // there.
        UnityEngine.Object.Destroy(S.Game.gameObject);
        Frames();
        Press(KeyCode.F8);
        Assert.True(Shows("INTERFACE"));
        Assert.False(Shows("N"));   // no HUD in the menu
        Click("KEYBINDS");
        Assert.True(Shows("MUCK MODS") && Shows("Settings Key"));
        // Escape closes only the topmost window, so settings stays open under the closed keybinds
        // window.
        Press(KeyCode.Escape);
        Assert.False(Shows("MUCK MODS"));
        Assert.True(Shows("INTERFACE"));
        Press(KeyCode.Escape);
        Assert.False(Shows("INTERFACE"));
        // Escape spent on closing a window does not reach the game's pause.
        Assert.False(S.OtherInput.paused);
        Press(KeyCode.Escape);   // no window left: the game's pause runs
        Assert.True(S.OtherInput.paused);
    }

    [Fact]
    public void Window_keys_stand_back_while_chatting_F8_in_the_keybinds_window_and_follow_a_rebind()
    {
        // While chat has the keyboard, neither window key opens anything.
        ChatBox.Instance.typing = true;
        Press(KeyCode.F8);
        Press(KeyCode.F9);
        Assert.False(SettingsWindow.IsOpen || KeybindHub.IsOpen);
        ChatBox.Instance.typing = false;
        Press(KeyCode.F9);
        // F8 does not open settings on top of the open keybinds window.
        Press(KeyCode.F8);
        Assert.False(SettingsWindow.IsOpen);
        Press(KeyCode.F9);
        // The settings key follows a rebind at once, and the window title shows the current key.
        Plugin.SettingsKey.Value = KeyCode.F7;
        Press(KeyCode.F7);
        Assert.True(Shows("HUD ADDONS · F7"));
    }

    [Fact]
    public void Keybinds_F9_lists_keys_by_mod_a_key_cap_rebinds_and_saves_DONE_closes()
    {
        Press(KeyCode.F9);
        Assert.True(Shows("KEYBINDS") && Shows("HUD ADDONS") && Shows("NO CONFLICTS"));
        foreach (string action in new[] { "Settings Key", "Place Key", "List Key", "Toggle Key", "Keybinds Menu Key" })
            Assert.True(Shows(action), action);
        // With no text given, the first button on the row is the key cap.
        Assert.Equal("B", Beside("Place Key").Text);
        ClickAt(Beside("Place Key").Rect);
        Assert.True(Shows("Press a key…  Esc cancels, Backspace unbinds."));
        Press(KeyCode.V);
        Assert.Equal("V", Beside("Place Key").Text);
        Assert.Equal(KeyCode.V, Plugin.WaypointPlaceKey.Value);
        Assert.Contains("PlaceKey = V", Saved("Waypoints"));
        Click("DONE");
        Assert.False(Shows("KEYBINDS"));
    }

    [Fact]
    public void Keybinds_capture_Escape_cancels_first_Backspace_unbinds_Mouse4_binds_a_second_click_cancels()
    {
        Press(KeyCode.F9);
        ClickAt(Beside("Place Key").Rect);
        // The cap shows "…" while it waits for a key.
        Assert.Equal("…", Beside("Place Key").Text);
        // Escape ends the capture only, leaving the bind as it was and the window open.
        Press(KeyCode.Escape);
        Assert.Equal("B", Beside("Place Key").Text);
        Assert.True(Shows("MUCK MODS"));
        ClickAt(Beside("Place Key").Rect);
        Press(KeyCode.Backspace);
        // An unbound action shows "—", saves as None and counts in no conflict.
        Assert.Equal("—", Beside("Place Key").Text);
        Assert.Contains("PlaceKey = None", Saved("Waypoints"));
        Assert.True(Shows("NO CONFLICTS"));
        ClickAt(Beside("Place Key").Rect);
        // Mouse button 3 binds KeyCode.Mouse3, which the cap labels MOUSE 4.
        Engine.Click(Beside("Place Key").Rect.center, 3);
        Engine.Frame();
        Assert.Equal("MOUSE 4", Beside("Place Key").Text);
        Assert.Equal(KeyCode.Mouse3, Plugin.WaypointPlaceKey.Value);
        ClickAt(Beside("List Key").Rect);
        // A second click on the same cap cancels the capture, so the K that follows leaves List
        // Key on N.
        ClickAt(Beside("List Key").Rect);
        Press(KeyCode.K);
        Assert.Equal("N", Beside("List Key").Text);
        // With no capture running, Escape closes the window without pausing the game.
        Press(KeyCode.Escape);
        Assert.False(Shows("MUCK MODS"));
        Assert.False(S.OtherInput.paused);
    }

    [Fact]
    public void Keybinds_conflicts_with_the_game_and_each_other_RESET_and_RESET_ALL_restore_defaults()
    {
        Press(KeyCode.F9);
        ClickAt(Beside("Toggle Key").Rect);
        // E is also the game's Interact key, so Toggle Key now has one conflict.
        Press(KeyCode.E);
        Assert.True(Shows("Also used by: Muck: Interact") && Shows("1 CONFLICT"));
        // While capturing, the menu key is a key to bind, not the toggle.
        ClickAt(Beside("List Key").Rect);
        // During capture, F9 is bound as List Key and does not close the window. The count becomes
        // three: Toggle Key against Interact, plus List Key and Keybinds Menu Key, which both sit
        // on F9 and each name the other.
        Press(KeyCode.F9);
        Assert.True(KeybindHub.IsOpen);
        Assert.True(Shows("Also used by: HUD Addons: Keybinds Menu Key") && Shows("Also used by: HUD Addons: List Key"));
        Assert.True(Shows("3 CONFLICTS"));
        // RESET on one row restores only that action's default, F3, which drops the Interact
        // conflict.
        ClickAt(Beside("Toggle Key", "RESET").Rect);
        Assert.Equal(KeyCode.F3, Plugin.BoatProgressKey.Value);
        Assert.True(Shows("2 CONFLICTS"));
        // RESET ALL restores every action of the mod and saves them, which clears the F9 pair.
        Click("RESET ALL");
        Assert.Equal(KeyCode.N, Plugin.WaypointListKey.Value);
        Assert.True(Shows("NO CONFLICTS"));
        Assert.Contains("ListKey = N", Saved("Waypoints"));
        Assert.Contains("ToggleKey = F3", Saved("BoatProgress"));
    }

    [Fact]
    public void Keybinds_search_matches_action_key_name_or_mod_and_leaves_the_game_keys_working()
    {
        Press(KeyCode.F9);
        // The search box is the last field drawn, and clicking it gives it focus.
        ClickAt(Engine.Drawn.Last(c => c.Kind == "field").Rect);
        Search(0, "list");
        Assert.True(Shows("List Key"));
        // Once text is typed, the placeholder disappears and non-matching rows hide.
        Assert.False(Shows("Place Key") || Shows("Search actions or keys"));
        // "f3" matches the key name of Toggle Key, not an action name.
        Search(4, "f3");
        Assert.True(Shows("Toggle Key"));
        Assert.False(Shows("List Key"));
        // Typing "x" makes the text "f3x", which matches nothing, so even the mod header hides.
        Search(0, "x");
        Assert.False(Shows("HUD ADDONS"));
        // Three Backspaces clear "f3x", and "hud" matches the mod name, which lists all five
        // actions.
        Search(3, "hud");
        Assert.Equal(5, new[] { "Settings Key", "Place Key", "List Key", "Toggle Key", "Keybinds Menu Key" }.Count(Shows));
        Search(3, "");
        // Escape closes the window even though the cleared search field still had focus.
        Press(KeyCode.Escape);
        Press(KeyCode.N);   // the search field kept the keyboard: the waypoint keys must still act
        Assert.True(WaypointManager.ListOpen);
    }

    [Fact]
    public void Open_settings_hold_back_hotbar_use_and_build_and_free_the_cursor_until_closed()
    {
        // The cursor starts hidden and locked, as it is during play.
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        Press(KeyCode.F8);
        Press(KeyCode.Alpha3);
        Outside(0);
        Outside(1);
        // With a window open, Alpha3, a left click and a right click change nothing.
        Assert.Equal((0, 0, 0), (S.Hotbar.currentActive, S.Use.useCount, S.Build.buildRequests));
        // An open window frees the cursor and locks the camera.
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None && OtherInput.lockCamera);
        Click("DONE");
        // The frames after closing let the cursor lock and the camera free again.
        Frames();
        Assert.False(Cursor.visible || OtherInput.lockCamera);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Press(KeyCode.Alpha3);
        Outside(0);
        Outside(1);
        // Once closed, the same input works: Alpha3 selects slot 2, a left click uses and a right
        // click builds.
        Assert.Equal((2, 1, 1), (S.Hotbar.currentActive, S.Use.useCount, S.Build.buildRequests));
    }

    [Fact]
    public void Waypoint_list_and_keybinds_hold_the_game_back_too_and_leave_the_cursor_to_an_open_inventory()
    {
        // The waypoint list on N and the keybinds window on F9 each open and close with their own
        // key.
        foreach (KeyCode key in new[] { KeyCode.N, KeyCode.F9 })
        {
            Press(key);
            Press(KeyCode.Alpha3);
            Outside(0);
            Outside(1);
            Assert.Equal((0, 0, 0), (S.Hotbar.currentActive, S.Use.useCount, S.Build.buildRequests));
            Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None && OtherInput.lockCamera, key.ToString());
            Press(key);
            Frames();
            Assert.False(Cursor.visible || OtherInput.lockCamera, key.ToString());
        }
        foreach (KeyCode key in new[] { KeyCode.F8, KeyCode.F9 })
        {
            Press(key);
            // An inventory opened while a window is up keeps the cursor free after that window
            // closes.
            S.Inventory.backDrop.SetActive(true);
            Press(key);
            Frames();
            Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None, key.ToString());
            S.Inventory.backDrop.SetActive(false);
        }
    }
}
