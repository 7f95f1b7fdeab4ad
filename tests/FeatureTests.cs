// The sounds, the shared waypoints and the station panels, driven as a player drives them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HUDAddons;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// The death sound is checked three ways: the built-in clip plays when a teammate dies, a WAV saved
/// as death.wav in the config folder and then reloaded from the panel takes its place, and a
/// malformed file loaded after that puts the built-in clip back and logs a warning.
/// </summary>
public class SoundTests : Play
{
    // RIFF PCM 16-bit, with an odd-sized LIST chunk (and its pad byte) before fmt, as some writers put it.
    static byte[] Wav(int channels, int rate, params short[] samples)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // The RIFF size starts as zero and is patched at the end. The LIST chunk declares 3 bytes
        // and is followed by 4, the last being the pad byte, so a reader must round an odd chunk
        // size up to an even one (3 → 4) or it will misread fmt.
        w.Write("RIFF\0\0\0\0WAVELIST"u8); w.Write(3); w.Write(new byte[4]);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)channels);
        // Byte rate is rate × channels × 2 and block align is channels × 2, for 16-bit samples, so
        // 8000 Hz stereo gives 32000 and 4.
        w.Write(rate); w.Write(rate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
        // The data size is counted in bytes at two per sample, so four samples give 8.
        w.Write("data"u8); w.Write(samples.Length * 2);
        foreach (short s in samples) w.Write(s);
        byte[] b = ms.ToArray();
        // The RIFF size is the whole length minus the 8 bytes of the tag and the size field. It is
        // written at offset 4 over the zero placeholder.
        BitConverter.GetBytes(b.Length - 8).CopyTo(b, 4);
        return b;
    }

    [Fact]
    public void A_teammates_death_plays_the_default_a_reloaded_wav_replaces_it_and_a_broken_one_keeps_it()
    {
        // Only one shot is expected: the built-in clip at 44100 Hz mono and volume 0.8.
        S.Game.KillPlayer(1);
        var (clip, volume) = Audio.Shots.Single();
        Assert.Equal(("death", 44100, 1, 0.8f), (clip.name, clip.frequency, clip.channels, volume));

        string file = Path.Combine(ConfigDir, "HUDAddons", "death.wav");
        // These are four interleaved samples in two channels, which is two frames, hence
        // clip.samples of 2 below.
        File.WriteAllBytes(file, Wav(2, 8000, 16384, -32768, 0, 8192));
        Press(KeyCode.F8);
        Click("Sound");
        // The reload has to come before the test button so that the clip being played is the one
        // just read from the file.
        Click("RELOAD SOUNDS");
        Click("TEST DEATH");
        (clip, volume) = Audio.Shots.Last();
        var data = new float[4];
        clip.GetData(data, 0);
        Assert.Equal((2, 8000, 2, 0.8f), (clip.channels, clip.frequency, clip.samples, volume));
        // Each sample is divided by 32768, so 16384 → 0.5, -32768 → -1 and 8192 → 0.25, and the
        // interleaved order is kept.
        Assert.Equal(new[] { 0.5f, -1f, 0f, 0.25f }, data);
        Assert.Contains("Custom sound loaded: death.wav", Log.ToString());

        // The tags are in place but the size field is text and there is neither a fmt nor a data
        // chunk, so the load has to fail with a warning.
        File.WriteAllBytes(file, "RIFF....WAVEjunk"u8.ToArray());
        Click("RELOAD SOUNDS");
        Click("TEST DEATH");
        clip = Audio.Shots.Last().Clip;
        // The shots so far are the death, the custom test and this test, three in all; the name
        // and rate show the built-in clip again.
        Assert.Equal(("death", 44100, 3), (clip.name, clip.frequency, Audio.Shots.Count));
        Assert.Contains("[Warning:HUD Addons] Could not read death.wav", Log.ToString());
    }
}

/// <summary>
/// Waypoints are placed, removed, renamed and deleted with keys and the list, and each change is
/// sent on the sync channel. The tests also check which incoming packets are shown and when
/// received marks are dropped.
/// </summary>
public class WaypointTests : Play
{
    /// <summary>
    /// Every send and read in these tests uses this channel.
    /// </summary>
    const int Ch = WaypointSync.Channel;

    // A packet as WaypointSync writes it: "HWP", version 1, the sender, a count, then x, y, z and a name each.
    // BinaryWriter's string is a length byte and UTF-8 for names under 128 bytes, as the packet's texts are.
    static byte[] Packet(string sender, params (Vector3 At, string Name)[] marks)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("HWP\x1"u8);
        w.Write(sender);
        w.Write((byte)marks.Length);
        // Each mark is three 4-byte floats and then its name. Camp below therefore comes to 4 + 6
        // + 1 + 12 + 5 = 28 bytes, which is what the cut and padded variants are measured against.
        foreach (var m in marks) { w.Write(m.At.x); w.Write(m.At.y); w.Write(m.At.z); w.Write(m.Name); }
        return ms.ToArray();
    }

    // The waypoint names in each packet the plug-in sent to that teammate, comma-joined.
    static List<string> Sent(ulong to) => SteamStandIn.Take(to, Ch).Select(p =>
        WaypointSync.TryDecode(p.Data, p.Data.Length, out _, out var set) ? string.Join(",", set.Select(w => w.Name)) : "?").ToList();

    /// <summary>
    /// This is Alice's single mark at (2, 0, 8), reused as the teammate packet in several tests.
    /// </summary>
    static readonly byte[] Camp = Packet("Alice", (new Vector3(2, 0, 8), "Camp"));

    /// <summary>
    /// The view is tilted down first so that B has ground to place at; the 2.9 m noted below shows
    /// as 3m in the label.
    /// </summary>
    void PlaceAhead()
    {
        S.Camera.transform.eulerAngles = new Vector3(30, 0, 0);   // looking at the ground 2.9 m ahead
        Press(KeyCode.B);
    }

    [Fact]
    public void B_places_a_waypoint_drawn_in_the_world_and_compass_and_sent_and_a_teammates_packet_shows_theirs()
    {
        PlaceAhead();
        Assert.True(Shows("WAYPOINT 1") && Shows("3m"));
        Assert.True(Shows("WAYPOINT 1  ·  3m"));   // the compass names the marker under its pip
        // Both teammates in the roster get the same one-name list.
        Assert.Equal(new[] { "Waypoint 1" }, Sent(101));
        Assert.Equal(new[] { "Waypoint 1" }, Sent(102));
        Assert.Equal(Sounds.Waypoint, Audio.Shots.Single().Clip);
        Assert.Equal(0.64f, Audio.Shots[0].Volume, 4);

        SteamStandIn.Send(101, 100, Ch, Camp);
        Frames();
        // A received mark is labelled with its name and the sender in brackets, upper-cased, and
        // coloured like that player.
        Assert.Equal(Hud.PlayerColor(S.Alice), Label("CAMP (ALICE)").Color);
        Assert.Equal(Sounds.Waypoint, Audio.Shots[1].Clip);
    }

    [Fact]
    public void B_on_your_waypoint_removes_it_nothing_is_placed_at_the_sky_or_when_off_and_list_edits_are_sent()
    {
        PlaceAhead();
        // A second B while aiming at your own waypoint takes it away again rather than placing
        // another one.
        Press(KeyCode.B);
        Assert.False(Shows("WAYPOINT 1"));
        Assert.Equal(new[] { "Waypoint 1", "" }, Sent(101));   // the empty list clears it for teammates

        // With the setting off, or with the view pitched up at the sky, B places nothing, so no
        // packet goes out at all.
        Plugin.Waypoints.Value = false;
        Press(KeyCode.B);
        Plugin.Waypoints.Value = true;
        S.Camera.transform.eulerAngles = new Vector3(-10, 0, 0);
        Press(KeyCode.B);
        Frames();
        Assert.Empty(Sent(101));
        Assert.DoesNotContain(Labels, c => c.Text.StartsWith("WAYPOINT"));

        PlaceAhead();
        // N brings up the list, where each waypoint's name is an editable field; clicking it
        // starts typing.
        Press(KeyCode.N);
        ClickAt(Engine.Drawn.Single(c => c.Kind == "field" && c.Text == "Waypoint 2").Rect);
        Engine.Type(" cave");
        Frames(2);
        // The rename is sent as a fresh full list after the first placement's list.
        Assert.Equal(new[] { "Waypoint 2", "Waypoint 2 cave" }, Sent(101));
        Press(KeyCode.B);                                      // typing: the key does not act
        Assert.True(Shows("WAYPOINT 2 CAVE"));
        Click("DELETE");
        Frames();
        // DELETE in the list sends the empty list, just as B on the marker did.
        Assert.Equal(new[] { "" }, Sent(101));
    }

    [Fact]
    public void Bad_packets_are_dropped_hidden_ones_kept_a_leaver_takes_theirs_a_returner_gets_mine_a_new_world_clears()
    {
        PlaceAhead();
        byte[] other = Packet("Alice", (new Vector3(-2, 0, 8), "Other"));
        SteamStandIn.Send(101, 100, Ch, Camp);
        // Each of these three variants has to fail decoding as a whole, so none of Other's marks
        // appears.
        SteamStandIn.Send(101, 100, Ch, other[..^1]);          // cut short
        SteamStandIn.Send(101, 100, Ch, [.. other, 0]);        // a byte too many
        // Index 3 is the version byte right after "HWP".
        other[3] = 2;
        SteamStandIn.Send(101, 100, Ch, other);                // another version
        Frames();
        Assert.True(Shows("CAMP (ALICE)"));
        Assert.False(Shows("OTHER (ALICE)"));
        // A sender outside the roster is still shown, coloured by ColorFromName instead of a
        // player colour.
        SteamStandIn.Send(999, 100, Ch, Packet("Zed", (new Vector3(0, 0, 9), "Peak")));   // not in the roster
        Frames();
        Assert.Equal(Hud.ColorFromName("Zed"), Label("PEAK (ZED)").Color);

        Plugin.WaypointsShowOthers.Value = false;
        Frames();
        Assert.False(Shows("CAMP (ALICE)"));
        Plugin.WaypointsShowOthers.Value = true;
        Frames();
        Assert.True(Shows("CAMP (ALICE)"));

        // This drains the packets already sent, so the later check sees only what the reconnect
        // triggers.
        Sent(101);
        S.Alice.disconnected = true;
        Frames();
        Assert.False(Shows("CAMP (ALICE)"));
        S.Alice.disconnected = false;
        Frames();
        Assert.Equal(new[] { "Waypoint 1" }, Sent(101));
        // Marks from a player who left are not restored when they return; only my list is sent
        // back to them.
        Assert.False(Shows("CAMP (ALICE)"));

        SteamStandIn.Send(101, 100, Ch, Camp);
        Frames();
        // A new GameManager clears every waypoint, both my own and those received.
        new GameObject("GameManager").AddComponent<GameManager>();
        Frames();
        Assert.DoesNotContain(Labels, c => c.Text.StartsWith("WAYPOINT") || c.Text.StartsWith("CAMP"));
    }
}

/// <summary>
/// Panels appear over cooking stations that are ahead and within range. Each shows the name, the
/// progress as a percent and up to four item rows.
/// </summary>
public class StationTests : Play
{
    /// <summary>
    /// The station is built with a position, a progress between 0 and 1 and its items, and returned
    /// so a test can destroy it later.
    /// </summary>
    static T Station<T>(Vector3 at, float progress, params InventoryItem[] items) where T : CookingStation
    {
        T s = new GameObject(typeof(T).Name).AddComponent<T>();
        s.transform.position = at;
        s.progress = progress;
        s.items.AddRange(items);
        return s;
    }

    /// <summary>
    /// Every item shares id 2 and the Material tag; only the name and amount differ.
    /// </summary>
    static InventoryItem Item(string name, int amount) => Scene.Item(2, name, amount, InventoryItem.ItemTag.Material);

    [Fact]
    public void A_furnace_ahead_shows_a_panel_above_it_with_name_contents_and_percent()
    {
        Station<Furnace>(new Vector3(0, 0, 5), 0.42f, Item("Iron Ore", 3), Item("Coal", 2));
        Frames(1, 2.1f);   // past the 2 s scan cadence
        Rect head = Label("FURNACE").Rect;
        // The panel is centred near the middle of the 1920-wide screen and sits above its midline.
        Assert.InRange(head.center.x, 950f, 970f);
        Assert.True(head.yMax < 540f);
        Assert.True(Shows("42%") && Shows("Iron Ore ×3") && Shows("Coal ×2"));
    }

    [Fact]
    public void No_panel_past_range_or_behind_an_empty_station_says_so_and_the_setting_off_draws_none()
    {
        // This one is behind the camera, the far one lies beyond the default range, and the near
        // cauldron holds only a zero-amount item, which counts as empty.
        Station<Furnace>(new Vector3(0, 0, -5), 0.5f, Item("Iron Ore", 3));
        var far = Station<Cauldron>(new Vector3(0, 0, 20), 0.5f, Enumerable.Range(1, 5).Select(n => Item("Meat", n)).ToArray());
        Station<Cauldron>(new Vector3(2, 0, 6), 0.3f, Item("Meat", 0));
        Frames(1, 2.1f);
        Assert.Single(Labels, c => c.Text == "CAULDRON");
        Assert.True(Shows("EMPTY"));
        Assert.False(Shows("FURNACE") || Shows("Meat ×0") || Shows("Meat ×1"));

        Plugin.StationRange.Value = 25f;
        Frames();
        Assert.Equal(2, Labels.Count(c => c.Text == "CAULDRON"));
        // The amounts are 1 to 5, so the rows show ×1 to ×4 and the fifth is folded into the
        // count.
        Assert.True(Shows("Meat ×4") && Shows("+1 MORE") && !Shows("Meat ×5"));   // four rows, the rest folded

        UnityEngine.Object.Destroy(far.gameObject);   // gone at the end of the frame
        // Two frames let the destroy take effect and the panel list drop the station.
        Frames(2);
        Assert.Single(Labels, c => c.Text == "CAULDRON");

        Plugin.StationProgress.Value = false;
        Frames();
        Assert.False(Shows("CAULDRON") || Shows("EMPTY"));
    }
}
