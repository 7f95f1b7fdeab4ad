// The HUD widgets: teammate markers, compass, vitals alert, revive prompt,
// pickup feed, boss alert, ping/FPS and the boat & gems panel, driven through the loaded plug-in.
using System.Linq;
using HUDAddons;
using UnityEngine;
using Xunit;

/// <summary>
/// Every check reads what was drawn, as labels, textures, rects and colours, so positions are in
/// pixels on a 1920 × 1080 screen.
/// </summary>
public class HudTests : Play
{
    /// <summary>
    /// Colours are compared by the sum of their channel differences, which allows for float
    /// rounding.
    /// </summary>
    static bool Near(Color a, Color b) => Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) + Mathf.Abs(a.a - b.a) < 0.01f;

    /// <summary>
    /// Counts texture draws in a colour; the boat tests use it to count lit and unlit gem diamonds.
    /// </summary>
    static int Tinted(Color c) => Engine.Drawn.Count(d => d.Kind == "texture" && Near(d.Color, c));

    static int Count(string prefix) => Labels.Count(l => l.Text.StartsWith(prefix));

    /// <summary>
    /// One frame is run after turning so the HUD redraws; a positive pitch looks down.
    /// </summary>
    void Yaw(float y, float pitch = 0f) { S.Camera.transform.eulerAngles = new Vector3(pitch, y, 0f); Frames(); }

    /// <summary>
    /// With hp of 0 or more a Hitable is added carrying the hp and name. With -1 there is none, so
    /// the name has to come from the mob type.
    /// </summary>
    static Mob Boss(string name, Vector3 at, int hp = 100)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        Mob mob = go.AddComponent<Mob>();
        if (hp >= 0) { Hitable h = go.AddComponent<Hitable>(); h.hp = hp; h.entityName = name; }
        return mob;
    }

    static InventoryItem Item(int id, string name, int n = 1, InventoryItem.ItemTag tag = InventoryItem.ItemTag.Material) => Scene.Item(id, name, n, tag);

    static void Half() => Frames(1, 0.6f);   // past the 0.5 s refresh

    /// <summary>
    /// These are the vanilla pickup popups still present in the scene.
    /// </summary>
    static int Popups => Object.FindObjectsOfType<ItemPickedupUI>().Length;

    // ---- 4. teammate markers

    [Fact]
    public void Markers_show_name_distance_and_health_over_a_mate_in_view_an_arrow_for_one_behind_and_revive_for_the_dead()
    {
        // Half health should draw a fill bar half as wide as its background.
        S.Alice.onlinePlayer.hpRatio = 0.5f;
        Frames();
        DrawCall name = Label("ALICE");
        Assert.True(Shows("30m") && name.Rect.x > 960 && name.Rect.yMax < 540);
        // The background bar is picked out by its 0.12 alpha, and the fill by sharing its origin
        // while being narrower.
        DrawCall back = Engine.Drawn.Last(d => d.Texture == Hud.White && Mathf.Abs(d.Color.a - 0.12f) < 0.001f && d.Rect.y > 100f);
        DrawCall fill = Engine.Drawn.Last(d => d.Texture == Hud.White && d.Rect.position == back.Rect.position && d.Rect.width < back.Rect.width);
        Assert.Equal(back.Rect.width * 0.5f, fill.Rect.width, 1);
        // Bob is behind the camera, so he gets an edge arrow on the left with the distance in
        // upper case.
        Assert.True(Shows("404M") && Label("BOB").Rect.center.x < 200);   // edge arrow on the left

        S.Alice.transform.position = new Vector3(2f, 0f, 5f);   // within the 8 m hide distance
        S.Bob.transform.position = new Vector3(0f, 0f, -2500f); // past the 2000 m max
        Frames();
        Assert.False(Shows("ALICE") || Shows("BOB"));

        S.Alice.transform.position = new Vector3(4f, 0f, 30f);
        S.Game.KillPlayer(1);
        Frames(2);
        // Alice's marker turns into a revive marker showing both her distance and the revive
        // countdown.
        Assert.True(Shows("REVIVE ALICE") && Shows("30m · 30s"));
    }

    [Fact]
    public void Marker_rules_hide_distance_compact_label_arrows_long_names_and_who_is_left_out()
    {
        S.Alice.transform.position = new Vector3(2f, 0f, 5f);
        Plugin.FriendHideWithin.Value = 0f;                     // 0 = always show
        Frames();
        Assert.True(Shows("ALICE"));
        Plugin.FriendHideWithin.Value = 8f;
        S.Game.KillPlayer(1);                                   // a grave is never hidden
        Frames(2);
        Assert.True(Shows("REVIVE ALICE"));

        S.Bob.transform.position = new Vector3(30f, 0f, 60f);   // far and off the reticle: one line
        S.Bob.username = "Bartholomew Longname";
        Frames();
        // The single line reads √(30² + 60²) ≈ 67.08, which shows as 67m.
        Assert.True(Shows("BARTHOLOMEW LONGNAME · 67m"));
        S.Bob.transform.position = new Vector3(0f, 0f, -100f);  // behind: the arrow cuts the name
        Frames();
        // The edge arrow label keeps 14 characters of the name and adds an ellipsis.
        Assert.True(Shows("BARTHOLOMEW LO…"));
        Plugin.FriendEdgeArrows.Value = false;
        Frames();
        Assert.False(Shows("BARTHOLOMEW LO…"));

        Plugin.FriendEdgeArrows.Value = true;
        S.Bob.disconnected = true;                              // disconnected: no marker
        S.Alice.dead = true;
        Object.Destroy(Object.FindObjectOfType<GraveInteract>().gameObject); // dead without a grave: none
        Frames(2);
        Assert.DoesNotContain(Labels, l => l.Text is "ALICE" or "REVIVE ALICE" || l.Text.StartsWith("BART"));
    }

    // ---- 5. compass

    [Fact]
    public void Compass_reads_the_yaw_names_the_centre_marker_for_mates_graves_waypoints_and_boss_and_drops_under_the_boss_bar()
    {
        // At yaw 0, N sits at the screen centre, x 960.
        Assert.Equal(960f, Label("N").Rect.center.x, 1);
        Assert.True(Shows("ALICE  ·  30m") && Label("N").Rect.y < 20f);
        Yaw(90f, 45f);                                           // look east and down at the ground
        Assert.Equal(960f, Label("E").Rect.center.x, 1);
        Press(KeyCode.B);
        Frames();
        // The new waypoint is centred on the compass because it was placed straight ahead.
        Assert.True(Shows("WAYPOINT 1  ·  2m"));

        S.BossUI.SetBoss(Boss("Big Chunk", new Vector3(-300f, 0f, 0f)));
        Yaw(270f);
        // Facing west, the boss at x -300 is centred and 300 m away.
        Assert.True(Shows("BIG CHUNK  ·  300m"));
        Assert.Equal(90f, Label("W").Rect.y, 1);                 // under the bar that ends 70 px down

        S.Game.KillPlayer(1);
        Yaw(0f);
        // A dead teammate's grave replaces their live marker on the compass.
        Assert.True(Shows("REVIVE ALICE  ·  30m") && !Shows("ALICE  ·  30m"));
    }

    [Fact]
    public void Compass_rules_label_window_own_grave_boss_fallbacks_bar_overlap_and_hiding()
    {
        Yaw(20f);                                                // Alice 12° off: no label
        Assert.DoesNotContain(Labels, l => l.Text.StartsWith("ALICE  ·"));
        Yaw(180f);
        // Turning round centres Bob, who is behind.
        Assert.True(Shows("BOB  ·  404m"));

        S.Game.KillPlayer(2);
        S.Game.KillPlayer(0);                                    // my own grave, dead ahead: no marker
        Yaw(0f);
        Frames();
        // Neither Bob's death nor my own grave hides Alice's label.
        Assert.True(Shows("ALICE  ·  30m"));

        var bar = (RectTransform)S.BossUI.layout;
        Mob gone = Boss("Gone", new Vector3(0f, 0f, 300f), 0);   // a boss at 0 hp counts as gone
        S.BossUI.SetBoss(gone);
        bar.rect = new Rect(560f, 500f, 800f, 40f);              // a bar lower down: the compass stays
        Frames();
        Assert.True(Shows("ALICE  ·  30m") && Label("N").Rect.y < 20f);
        Mob typed = Boss("x", new Vector3(0f, 0f, 300f), -1);
        typed.mobType = ScriptableObject.CreateInstance<MobType>();
        typed.mobType.name = "Gronk";                            // no Hitable: the mob type's name
        S.BossUI.SetBoss(typed);
        bar.rect = new Rect(0f, 1010f, 300f, 40f);               // a bar beside the compass: it stays
        Frames();
        // Neither the boss at 0 hp nor the bar beside the compass pushes it down; the name falls
        // back to the mob type.
        Assert.True(Shows("GRONK  ·  300m") && Label("N").Rect.y < 20f);

        S.Inventory.backDrop.SetActive(true);                    // world panels hide, the readout stays
        Frames();
        Assert.True(!Shows("N") && !Shows("ALICE") && Shows("45 MS"));
        S.Inventory.backDrop.SetActive(false);
        Map.Instance.active = true;
        Frames();
        // An open map hides the compass and markers just as the inventory does.
        Assert.False(Shows("N") || Shows("ALICE"));
    }

    // ---- 6. health and hunger

    [Fact]
    public void Vitals_alert_shows_chips_wash_and_sounds_below_the_thresholds_and_nothing_when_dead()
    {
        S.Status.hp = 20f;
        Frames();
        // Health at 20 % is below the default threshold: the chip shows, a red wash covers the
        // full width and the heartbeat plays once.
        Assert.True(Shows("LOW HEALTH · 20%"));
        Assert.Contains(Engine.Drawn, d => d.Texture == Hud.Vignette && d.Rect.width == 1920 && d.Color.r > 0.8f && d.Color.g < 0.1f);
        Assert.Equal(Sounds.LowHealth, Audio.Shots.Single().Clip);
        Assert.Equal(0.72f, Audio.Shots[0].Volume, 3);
        S.Status.hunger = 10f;
        Frames();
        // The hunger chip stacks below the health chip.
        Assert.True(Label("HUNGRY · 10%").Rect.y > Label("LOW HEALTH · 20%").Rect.y);
        Assert.Equal(0.56f, Audio.Shots.Last(s => s.Clip == Sounds.Hunger).Volume, 3);

        S.Status.hp = 0f;
        Frames();
        // When dead, no chip and no wash are drawn even though both values are low.
        Assert.DoesNotContain(Labels, l => l.Text.Contains("%"));
        Assert.DoesNotContain(Engine.Drawn, d => d.Texture == Hud.Vignette);
    }

    [Fact]
    public void Vitals_rules_strict_thresholds_one_wash_sound_timing_and_switches()
    {
        Plugin.LowHpThreshold.Value = Plugin.LowHungerThreshold.Value = 50f;
        S.Status.hp = S.Status.hunger = 50f;                    // at the thresholds: fine
        Frames();
        Assert.DoesNotContain(Labels, l => l.Text.Contains("%"));
        Assert.Empty(Audio.Shots);
        S.Status.hunger = 0f;                                    // an empty food bar still counts
        Frames();
        DrawCall wash = Engine.Drawn.Single(d => d.Texture == Hud.Vignette);
        // With only hunger low, a single orange wash is drawn.
        Assert.True(Shows("HUNGRY · 0%") && wash.Color.g > 0.5f); // the orange wash, alone
        S.Status.hp = 20f;
        Frames();
        // When both are low, only the red wash is drawn.
        Assert.True(Engine.Drawn.Single(d => d.Texture == Hud.Vignette).Color.g < 0.1f); // only the red one

        // heartbeat at 20 % of 50: level 0.76, every 1.21 s; hunger every 12 s
        Frames(1, 1.1f);
        // After 1.1 s only the first beat has played; 0.2 s more passes 1.21 s and brings the
        // second.
        Assert.Single(Audio.Shots, s => s.Clip == Sounds.LowHealth);
        Frames(1, 0.2f);
        Assert.Equal(2, Audio.Shots.Count(s => s.Clip == Sounds.LowHealth));
        Frames(1, 12f);
        Assert.Equal(2, Audio.Shots.Count(s => s.Clip == Sounds.Hunger));

        S.Status.hp = 0f;
        Frames();
        S.Status.hp = 10f;                                      // after a death the beat starts at once
        Frames();
        // The count of four includes a beat played immediately when health drops back under the
        // threshold after dying.
        Assert.Equal(4, Audio.Shots.Count(s => s.Clip == Sounds.LowHealth));
        int n = Audio.Shots.Count;
        Plugin.VitalsSound.Value = false;
        Frames(1, 5f);
        // With sound off, the chip stays and five seconds bring no new shots.
        Assert.True(Shows("LOW HEALTH · 10%") && Audio.Shots.Count == n);
        Plugin.VitalsSound.Value = true;
        Plugin.VitalsAlert.Value = false;
        Frames();
        Assert.DoesNotContain(Labels, l => l.Text.Contains("%"));
    }

    // ---- 7. revive prompt

    [Fact]
    public void Revive_prompt_for_a_downed_teammate_with_countdown_direction_and_sound_but_not_for_me()
    {
        S.Game.KillPlayer(0);
        Frames(2);
        // My own death brings neither a prompt nor a sound.
        Assert.False(Shows("TEAMMATE DOWN") || Audio.Shots.Any());

        S.Game.KillPlayer(1);
        Frames(2);
        Assert.True(Shows("TEAMMATE DOWN") && Shows("ALICE NEEDS A REVIVE") && Shows("0:30"));
        // The grave's direction and distance are shown in compass words.
        Assert.True(Shows("GRAVE · HOLD E") && Shows("NORTH 30M"));
        Assert.Equal((Sounds.Death, 0.8f), Audio.Shots.Single());
        Frames(1, 2f);
        Frames();
        // A 2 s frame and then one more frame to redraw take the countdown from 0:30 to 0:28.
        Assert.True(Shows("0:28"));
    }

    [Fact]
    public void Revive_rules_stacking_repeat_unknown_player_lifetime_and_switches()
    {
        S.Game.KillPlayer(1);
        S.Game.KillPlayer(2);
        S.Game.KillPlayer(1);                                   // the same player again: one prompt
        S.Game.KillPlayer(7);                                   // nobody known, no grave
        Frames(2);
        Assert.Equal(1, Count("ALICE NEEDS"));
        Assert.True(Label("ALICE NEEDS A REVIVE").Rect.y > Label("BOB NEEDS A REVIVE").Rect.y);   // a repeat moves down
        Assert.True(Label("A TEAMMATE NEEDS A REVIVE").Rect.y > Label("ALICE NEEDS A REVIVE").Rect.y);
        // The test only asserts that the follow hint and Bob's south bearing are both on screen.
        Assert.True(Shows("FOLLOW THE RED MARKER") && Shows("SOUTH 404M"));
        Frames(1, 6.1f);
        // Prompts are gone once 6.1 s have passed.
        Assert.False(Shows("TEAMMATE DOWN"));

        Plugin.ReviveSound.Value = false;
        S.Game.KillPlayer(2);
        Frames();
        // The shot count stays at four, so no sound was played for this prompt.
        Assert.True(Shows("BOB NEEDS A REVIVE") && Audio.Shots.Count == 4);
        Plugin.RevivePrompt.Value = false;
        Frames(1, 6.1f);
        S.Game.KillPlayer(1);
        Frames();
        // With the prompt setting off, a new death shows nothing.
        Assert.False(Shows("TEAMMATE DOWN"));
    }

    // ---- 8. pickup feed

    [Fact]
    public void Pickup_feed_shows_and_merges_rows_with_totals_and_removes_the_vanilla_popup()
    {
        S.Inventory.AddItemToInventory(Item(1, "Wood", 3));
        Frames();
        // A row shows the gain and the new inventory total, and the vanilla popup is removed.
        Assert.True(Shows("+3 Wood") && Shows("15") && Popups == 0);
        S.Inventory.AddItemToInventory(Item(1, "Wood", 2));
        Frames();
        // Picking up the same item again merges into one row: the gains add up to +5 and the total
        // becomes 17.
        Assert.True(Shows("+5 Wood") && Shows("17") && Count("+") == 1);

        Plugin.HideVanillaPickups.Value = false;
        S.Inventory.AddItemToInventory(Item(1, "Wood"));
        Frames();
        // With hiding off, the vanilla popup stays.
        Assert.Equal(1, Popups);
        Frames(1, 4.1f);                                        // past its life
        Assert.Equal(0, Count("+"));
    }

    [Fact]
    public void Pickup_rules_six_rows_newest_gold_full_inventory_old_popups_and_feed_off()
    {
        S.Inventory.AddItemToInventory(Item(1, "Wood"));
        for (int i = 1; i <= 6; i++) S.Inventory.AddItemToInventory(Item(10 + i, "I" + i, i));
        S.Inventory.AddItemToInventory(Item(30, "Nope"));       // no free cell: nothing added
        Frames();
        Assert.Equal(6, Count("+"));
        // Only six rows are kept, so the oldest one (Wood) is pushed out; the item refused for
        // lack of space gets no row.
        Assert.False(Shows("+1 Wood") || Shows("+1 Nope"));
        // The newest row is lowest and its total is drawn in gold.
        Assert.True(Label("+6 I6").Rect.y > Label("+5 I5").Rect.y && Near(Label("6").Color, MuckModsShared.Ob.Gold));

        Plugin.HideVanillaPickups.Value = false;
        Frames(1, 4.1f);
        S.Inventory.AddItemToInventory(Item(1, "Wood"));        // a new popup, kept
        Frames();
        Plugin.HideVanillaPickups.Value = true;
        S.Inventory.AddItemToInventory(Item(1, "Wood"));        // only the new popup goes
        Frames();
        Assert.Equal(1, Popups);

        Plugin.PickupFeed.Value = false;                        // feed off: no row, popup kept
        Frames(1, 4.1f);
        S.Inventory.AddItemToInventory(Item(1, "Wood"));
        Frames();
        // Both popups made while hiding was off or the feed was off remain.
        Assert.True(Count("+") == 0 && Popups == 2);
    }

    // ---- 9. boss alert

    [Fact]
    public void Boss_alert_names_the_boss_with_direction_and_distance_on_the_right_once_with_its_sound()
    {
        Mob boss = Boss("Big Chunk", new Vector3(300f, 0f, 0f));
        S.BossUI.SetBoss(boss);
        Frames(20);
        Assert.True(Shows("WARNING · BOSS APPROACHING") && Shows("BIG CHUNK") && Shows("EAST · 300M"));
        // The alert panel sits within 440 px of the right edge.
        Assert.True(Label("BIG CHUNK").Rect.x > 1920 - 440);
        Assert.Equal((Sounds.Boss, 0.8f), Audio.Shots.Single());
        Frames(1, 6f);
        Assert.False(Shows("BIG CHUNK"));
        S.BossUI.SetBoss(boss);
        Frames(20);
        // The same boss again brings neither a second alert nor a second sound.
        Assert.False(Shows("WARNING · BOSS APPROACHING") || Audio.Shots.Count > 1);
    }

    [Fact]
    public void Boss_alert_rules_left_side_new_boss_sound_and_switch()
    {
        Plugin.BossAlertOnLeft.Value = true;
        Plugin.BossSound.Value = false;
        S.BossUI.SetBoss(Boss("Chief", new Vector3(-100f, 0f, -100f)));
        Frames(20);
        // The boss at (-100, -100) is √2 × 100 ≈ 141 m to the south-west, shown in a panel on the
        // left.
        Assert.True(Label("CHIEF").Rect.xMax < 440 && Shows("SOUTH-WEST · 141M") && !Audio.Shots.Any());
        Plugin.BossAlert.Value = false;
        Frames(1, 6f);
        S.BossUI.SetBoss(Boss("Big Chunk", Vector3.zero));
        Frames(20);
        Assert.False(Shows("WARNING · BOSS APPROACHING"));
    }

    // ---- 10. ping and FPS

    [Fact]
    public void Net_readout_counts_fps_and_shows_local_host_or_the_ping_in_its_band()
    {
        Frames(60, 0.02f);
        // Sixty frames of 0.02 s each read as 50 FPS.
        Assert.True(Shows("50 FPS"));
        // The starting ping of 45 ms falls in the teal band.
        Assert.True(Near(Label("45 MS").Color, MuckModsShared.Ob.Teal));
        LocalClient.serverOwner = true;
        Half();
        Assert.True(Near(Label("HOST").Color, MuckModsShared.Ob.Gold));
        GameManager.players.Remove(1);
        GameManager.players.Remove(2);
        Half();
        // With every teammate removed, the readout shows LOCAL instead of HOST.
        Assert.True(Shows("LOCAL"));
    }

    [Fact]
    public void Net_rules_bands_cadence_and_switches()
    {
        NetStatus.ping = 160;
        Frames();
        Assert.True(Shows("45 MS"));                            // the text waits for the half second
        Half();
        Assert.True(Near(Label("160 MS").Color, MuckModsShared.Ob.Gold));
        NetStatus.ping = 161;
        Half();
        // 160 is still gold and 161 turns to danger, so the gold band includes 160.
        Assert.True(Near(Label("161 MS").Color, MuckModsShared.Ob.DangerText));
        NetStatus.ping = -5;
        Half();
        // A negative ping is shown as 0.
        Assert.True(Shows("0 MS"));

        Plugin.ShowFps.Value = false;
        Frames();
        Assert.DoesNotContain(Labels, l => l.Text.EndsWith("FPS"));
        // Without the FPS line, the boat panel sits at y 48, just under the readout.
        Assert.Equal(48f, Label("1/5").Rect.y, 1);
        Plugin.NetPerfHud.Value = false;                        // the boat panel moves up
        Frames();
        Assert.True(!Shows("0 MS") && Label("1/5").Rect.y < 20f);
    }

    // ---- 11. boat and gems

    static readonly Color Blue = new(0.35f, 0.72f, 1f, 1f), Unlit = new(1f, 1f, 1f, 0.18f);

    [Fact]
    public void Boat_panel_lights_gems_counts_down_to_night_and_F3_toggles_and_saves()
    {
        Assert.True(Shows("1/5") && Shows("DAY · Night in 2m 00s"));
        // One gem diamond starts lit and four unlit.
        Assert.True(Tinted(Blue) == 1 && Tinted(Unlit) == 4);
        S.Inventory.AddItemToInventory(Item(51, "Red Gem", 1, InventoryItem.ItemTag.Gem));
        Half();
        // Adding a red gem lights a second diamond.
        Assert.True(Shows("2/5") && Tinted(Unlit) == 3);

        Press(KeyCode.F3);
        Assert.False(Shows("2/5"));
        // The search starts at the section header, so the Enabled key checked is the boat panel's.
        Assert.Contains("Enabled = false", Cfg.Substring(Cfg.IndexOf("[BoatProgress]")));
        Press(KeyCode.F3);
        Assert.True(Shows("2/5"));
        Assert.Contains("Enabled = true", Cfg.Substring(Cfg.IndexOf("[BoatProgress]")));
    }

    [Fact]
    public void Boat_rules_night_short_and_floored_countdowns_gem_counting_and_F3_guards()
    {
        DayCycle.time = 0.8f;
        Half();
        Assert.True(Near(Label("NIGHT · Day in 2m 00s").Color, MuckModsShared.Ob.Teal));
        DayCycle.time = 0.25f;
        DayCycle.dayDuration = 100f;
        Half();
        // At time 0.25 with a 100 s day, 25 s remain, which puts night at 0.5 of the cycle.
        Assert.True(Shows("DAY · Night in 25s"));
        DayCycle.dayDuration = 0f;                              // floored at a 10 s cycle
        Half();
        // The 10 s floor gives (0.5 − 0.25) × 10 = 2.5 s, shown as 3s.
        Assert.True(Shows("DAY · Night in 3s"));

        var cells = S.Inventory.cells;
        cells[2].currentItem = Item(60, "blue gem", 1, InventoryItem.ItemTag.Gem);  // same colour: once
        cells[3].currentItem = Item(61, "Red Gem", 0, InventoryItem.ItemTag.Gem);   // none held
        cells[4].currentItem = Item(62, "Red Apple", 1, InventoryItem.ItemTag.Food);
        cells[5].currentItem = Item(63, "Odd Gem", 1, InventoryItem.ItemTag.Gem);   // counts, no diamond
        Half();
        // The lowercase blue gem counts only once, the red gem held at zero does not count and Odd
        // Gem counts without a diamond, giving 2/5 with one diamond lit.
        Assert.True(Shows("2/5") && Tinted(Blue) == 1 && Tinted(Unlit) == 4);
        cells[3].currentItem.amount = 1;
        cells[4].currentItem = Item(64, "Pink Gem", 1, InventoryItem.ItemTag.Gem);
        cells[6].currentItem = Item(65, "Emerald Gem", 1, InventoryItem.ItemTag.Gem);
        cells[7].currentItem = Item(66, "Yellow Gem", 1, InventoryItem.ItemTag.Gem);
        Half();
        // With all five colours held, the counter turns teal and no diamond is unlit.
        Assert.True(Near(Label("5/5").Color, MuckModsShared.Ob.Teal) && Tinted(Unlit) == 0);

        ChatBox.Instance.typing = true;                         // typing: F3 is text
        Press(KeyCode.F3);
        Assert.True(Plugin.BoatProgressHud.Value);
        ChatBox.Instance.typing = false;
        Object.Destroy(S.Game.gameObject);                      // out of game: F3 does nothing
        Frames();
        Press(KeyCode.F3);
        // With no game running, F3 leaves the setting as it was.
        Assert.True(Plugin.BoatProgressHud.Value);
    }
}
