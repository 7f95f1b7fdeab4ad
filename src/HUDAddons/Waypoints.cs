using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MuckModsShared;
using Steamworks;
using UnityEngine;

namespace HUDAddons;

/// One marker in the world. Local ones are mine; the others came in a teammate's packet and
/// carry that teammate's name and colour.
internal sealed class Waypoint
{
    public Vector3 Position;
    public bool Local;
    public Color Color;
    public string Name;
    public string Owner;
}

/// Placing, removing, drawing and listing waypoints. They belong to one world, so a new world
/// clears them all.
internal static class WaypointManager
{
    public const int MaxWaypoints = 64;
    public const int MaxName = 32;
    /// <summary>
    /// Aiming within this many degrees of one of my waypoints removes it instead of placing one.
    /// </summary>
    private const float RemoveAngle = 4f;
    private const float MaxRange = 1500f;

    private static readonly int WindowId = "HUDAddonsWaypoints".GetHashCode();
    private static Rect _rect;
    private static Vector2 _scroll;
    private static int _next = 1;

    public static bool ListOpen;

    /// My waypoints, in the order they were placed.
    public static readonly List<Waypoint> Mine = new();

    /// Teammates' waypoints by their platform id. A packet replaces that teammate's whole set.
    public static readonly Dictionary<ulong, List<Waypoint>> Others = new();

    public static void Init()
    {
        // Awake can run again (a reload), so the handler is taken off before it is added.
        Hud.NewWorld -= Clear;
        Hud.NewWorld += Clear;
        Clear();
    }

    private static void Clear()
    {
        Mine.Clear();
        Others.Clear();
        _next = 1;
        ListOpen = false;
        WaypointSync.Reset();
    }

    /// My list changed: the whole list goes out again.
    private static void Changed() => WaypointSync.MarkDirty();

    public static void OnUpdate()
    {
        if (!Plugin.Waypoints.Value || !Hud.InGame())
        {
            ListOpen = false;
            return;
        }
        // A text field in an open window has the keyboard, so the keys are typing, not acting. A
        // closed window's field (the keybinds search) may still hold it; that does not count.
        if (GUIUtility.keyboardControl != 0 && (ListOpen || SettingsWindow.IsOpen))
            return;

        KeyCode list = Plugin.WaypointListKey.Value;
        if (list != KeyCode.None && Input.GetKeyDown(list))
            Toggle();

        KeyCode place = Plugin.WaypointPlaceKey.Value;
        if (place != KeyCode.None && Input.GetKeyDown(place))
        {
            PlaceOrRemove();
            // Sent now rather than on the next tick, so teammates get it the same frame.
            WaypointSync.Flush();
        }
    }

    private static void Toggle()
    {
        ListOpen = !ListOpen;
        if (ListOpen)
        {
            // Each open re-centres the window, like the settings window.
            float w = Mathf.Min(560f, Screen.width - 40f);
            float h = Mathf.Min(540f, Screen.height - 40f);
            _rect = new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);
            _scroll = Vector2.zero;
        }
    }

    private static void PlaceOrRemove()
    {
        Transform cam = Hud.Cam.transform;
        Vector3 origin = cam.position;
        Vector3 aim = cam.forward.normalized;

        // The nearest of my waypoints to the aim line wins the removal. Comparing cosines: the
        // larger the dot product, the smaller the angle.
        Waypoint target = null;
        float best = Mathf.Cos(RemoveAngle * Mathf.Deg2Rad);
        foreach (Waypoint w in Mine)
        {
            Vector3 to = w.Position - origin;
            if (to.magnitude < 0.01f) continue;
            float dot = Vector3.Dot(aim, to.normalized);
            if (dot > best)
            {
                best = dot;
                target = w;
            }
        }
        if (target != null)
        {
            Mine.Remove(target);
            Changed();
            return;
        }

        // No hit (looking at the sky) places nothing; the packet holds at most MaxWaypoints.
        if (Mine.Count >= MaxWaypoints) return;
        if (!Physics.Raycast(origin, aim, out RaycastHit hit, MaxRange)) return;
        Mine.Add(new Waypoint
        {
            Position = hit.point,
            Local = true,
            Color = Ob.Gold,
            Name = "Waypoint " + _next++,
            Owner = WaypointSync.MyName(),
        });
        Changed();
        Sounds.Play(Sounds.Waypoint, 0.8f);
    }

    /// Mine, then teammates' when they are shown. Teammates' are kept while hidden.
    public static IEnumerable<Waypoint> AllVisible()
    {
        foreach (Waypoint w in Mine)
            yield return w;
        if (!Plugin.WaypointsShowOthers.Value)
            yield break;
        foreach (List<Waypoint> set in Others.Values)
            foreach (Waypoint w in set)
                yield return w;
    }

    private static string Label(Waypoint w) => w.Local ? w.Name : w.Name + " (" + w.Owner + ")";

    public static void DrawWorld()
    {
        if (!Plugin.Waypoints.Value || Event.current.type != EventType.Repaint) return;
        if (Hud.MapOpen()) return;
        Hud.EnsureTextures();
        Ob.Ensure();

        float s = Hud.Scale;
        float size = 16f * s;
        Vector3 me = Hud.MyPosition;
        GUIStyle nameStyle = Ob.HudText(true, Hud.Font(14), TextAnchor.LowerCenter, FontStyle.Bold);
        GUIStyle distStyle = Ob.HudText(true, Hud.Font(12), TextAnchor.UpperCenter, FontStyle.Normal);
        Texture2D diamond = Ob.Diamond(false);

        foreach (Waypoint w in AllVisible())
        {
            // Behind the camera, or projected off the screen: no marker.
            if (!Hud.WorldToGui(w.Position, out Vector2 gui) || !Hud.OnScreen(gui, 0f)) continue;
            Color color = w.Local ? Ob.Gold : w.Color;

            // The diamond stands on the point, with the name above and the distance below.
            Rect glyph = new Rect(gui.x - size * 0.5f, gui.y - size, size, size);
            Ob.Tint(new Rect(glyph.x - 1.5f, glyph.y - 1.5f, glyph.width + 3f, glyph.height + 3f), diamond,
                new Color(0f, 0f, 0f, 0.55f));
            Ob.Tint(glyph, diamond, color);

            Ob.Outlined(new Rect(gui.x - 150f, glyph.y - nameStyle.fontSize - 8f * s, 300f, nameStyle.fontSize + 4f),
                Ob.Caps(Label(w)), nameStyle, color);
            Ob.Outlined(new Rect(gui.x - 100f, gui.y + 3f * s, 200f, distStyle.fontSize + 4f),
                Hud.FormatDistance(Vector3.Distance(me, w.Position)), distStyle, Ob.Text, 0.95f);
        }
    }

    public static void DrawList()
    {
        if (!ListOpen || !Plugin.Waypoints.Value) return;
        Ob.Ensure();
        // GUI.Window returns the moved rect; keeping it keeps a drag.
        _rect = GUI.Window(WindowId, _rect, DrawWindow, string.Empty, Ob.Window);
    }

    private static void Close()
    {
        ListOpen = false;
        // A rename field may still hold the keyboard, which would keep the keys quiet.
        GUIUtility.keyboardControl = 0;
    }

    private static void DrawWindow(int id)
    {
        if (Ob.Header(Plugin.PluginName, "Waypoints"))
        {
            Close();
            return;
        }

        Vector3 me = Hud.MyPosition;
        _scroll = GUILayout.BeginScrollView(_scroll, GUIStyle.none, GUI.skin.verticalScrollbar);
        GUILayout.BeginHorizontal();
        GUILayout.Space(24f);
        GUILayout.BeginVertical();

        Ob.SectionTitle("Yours");
        if (Mine.Count == 0)
            GUILayout.Label($"None yet. Aim at the ground and press {Plugin.WaypointPlaceKey.Value}.", Ob.Muted);

        // A delete is applied after the loop, so the rows stay the same for the rest of this
        // event.
        int remove = -1;
        for (int i = 0; i < Mine.Count; i++)
        {
            Waypoint w = Mine[i];
            GUILayout.BeginHorizontal(Ob.Row);
            string name = GUILayout.TextField(w.Name ?? string.Empty, MaxName, Ob.Field, GUILayout.ExpandWidth(true), GUILayout.Height(36f));
            if (name != w.Name)
            {
                w.Name = name;
                Changed();
            }
            GUILayout.Space(10f);
            GUILayout.Label(Hud.FormatDistance(Vector3.Distance(me, w.Position)), Ob.Muted, GUILayout.Width(64f), GUILayout.Height(36f));
            if (GUILayout.Button("DELETE", Ob.DangerButton, GUILayout.Width(90f), GUILayout.Height(36f)))
                remove = i;
            GUILayout.EndHorizontal();
            GUILayout.Space(6f);
        }
        if (remove >= 0)
        {
            Mine.RemoveAt(remove);
            GUIUtility.keyboardControl = 0;
            Changed();
        }

        if (Plugin.WaypointsShowOthers.Value)
        {
            GUILayout.Space(8f);
            Ob.SectionTitle("Teammates'");
            int count = 0;
            foreach (List<Waypoint> set in Others.Values)
            {
                foreach (Waypoint w in set)
                {
                    count++;
                    GUILayout.BeginHorizontal(Ob.Row);
                    Rect dot = GUILayoutUtility.GetRect(12f, 12f, GUILayout.Width(12f), GUILayout.Height(20f));
                    if (Event.current.type == EventType.Repaint)
                        Ob.Tint(new Rect(dot.x, dot.y + 4f, 12f, 12f), Ob.Diamond(false), w.Color);
                    GUILayout.Space(8f);
                    GUILayout.Label(w.Name, Ob.LabelStrong, GUILayout.Height(20f));
                    GUILayout.Space(10f);
                    GUILayout.Label(w.Owner, Ob.Muted, GUILayout.Height(20f));
                    GUILayout.FlexibleSpace();
                    GUILayout.Label(Hud.FormatDistance(Vector3.Distance(me, w.Position)), Ob.Muted, GUILayout.Width(64f), GUILayout.Height(20f));
                    GUILayout.EndHorizontal();
                    GUILayout.Space(6f);
                }
            }
            if (count == 0)
                GUILayout.Label("None shared yet. Teammates with HUD Addons share theirs.", Ob.Muted);
        }

        GUILayout.Space(10f);
        GUILayout.EndVertical();
        GUILayout.Space(20f);
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();

        Ob.Hairline();
        GUILayout.BeginHorizontal(GUILayout.Height(44f));
        GUILayout.Space(24f);
        GUILayout.Label($"{Plugin.WaypointPlaceKey.Value}: place where you aim (again on it to remove).  {Plugin.WaypointListKey.Value}: close.", Ob.Muted, GUILayout.Height(44f));
        GUILayout.EndHorizontal();

        // The top 72 px (the header) drag the window.
        GUI.DragWindow(new Rect(0f, 0f, 10000f, 72f));
    }
}

/// Shares my waypoints with teammates over the platform's peer-to-peer packets, on a channel of
/// our own so only players with the plug-in read them.
/// Packet: "HWP", version 1, sender name, count (byte), then per waypoint x, y, z (floats) and
/// the name. Texts are a length byte plus UTF-8 bytes.
internal static class WaypointSync
{
    public const int Channel = 0x4857;
    private const byte Version = 1;
    private static readonly byte[] Magic = { (byte)'H', (byte)'W', (byte)'P' };

    /// <summary>
    /// Teammates' platform ids seen on the last tick; one who drops out takes their set along.
    /// </summary>
    private static readonly HashSet<ulong> Roster = new();
    private static readonly HashSet<ulong> Current = new();
    /// <summary>
    /// Teammates that have my current list.
    /// </summary>
    private static readonly HashSet<ulong> SentTo = new();
    /// <summary>
    /// The name a sender put in their packet, used when the roster has no name for them.
    /// </summary>
    private static readonly Dictionary<ulong, string> PacketNames = new();
    private static bool _dirty;

    public static void MarkDirty() => _dirty = true;

    public static void Reset()
    {
        Roster.Clear();
        SentTo.Clear();
        PacketNames.Clear();
        _dirty = false;
    }

    public static ulong MyId() => SteamUser.GetSteamID().m_SteamID;

    public static string MyName() => SteamFriends.GetPersonaName() ?? "You";

    public static void Tick()
    {
        TrackRoster();
        Receive();
        Flush();
    }

    private static void TrackRoster()
    {
        ulong me = MyId();
        Current.Clear();
        foreach (PlayerManager pm in Hud.Teammates())
            if (pm.steamId != 0 && pm.steamId != me)
                Current.Add(pm.steamId);
        foreach (ulong id in Roster)
        {
            if (Current.Contains(id)) continue;
            WaypointManager.Others.Remove(id);
            PacketNames.Remove(id);
            SentTo.Remove(id);
        }
        Roster.Clear();
        Roster.UnionWith(Current);

        // Owner names and colours follow the roster, which can fill in after a packet.
        foreach (KeyValuePair<ulong, List<Waypoint>> kv in WaypointManager.Others)
        {
            OwnerOf(kv.Key, out string owner, out Color color);
            foreach (Waypoint w in kv.Value)
            {
                w.Owner = owner;
                w.Color = color;
            }
        }
    }

    private static void OwnerOf(ulong id, out string owner, out Color color)
    {
        PlayerManager pm = null;
        if (GameManager.players != null)
            foreach (PlayerManager p in GameManager.players.Values)
                if (p != null && p.steamId == id) { pm = p; break; }
        PacketNames.TryGetValue(id, out string sent);
        owner = pm != null && !string.IsNullOrEmpty(pm.username) ? pm.username
            : !string.IsNullOrEmpty(sent) ? sent : "Player";
        color = pm != null ? Hud.PlayerColor(pm) : Hud.ColorFromName(owner);
    }

    private static void Receive()
    {
        ulong me = MyId();
        while (SteamNetworking.IsP2PPacketAvailable(out uint size, Channel))
        {
            var buffer = new byte[size];
            if (!SteamNetworking.ReadP2PPacket(buffer, size, out uint got, out CSteamID from, Channel))
                break;
            ulong id = from.m_SteamID;
            if (id == 0 || id == me) continue;
            if (TryDecode(buffer, (int)got, out string name, out List<Waypoint> set))
                Apply(id, name, set);
        }
    }

    private static void Apply(ulong id, string name, List<Waypoint> set)
    {
        WaypointManager.Others.TryGetValue(id, out List<Waypoint> old);
        PacketNames[id] = name;
        OwnerOf(id, out string owner, out Color color);
        bool fresh = false;
        foreach (Waypoint w in set)
        {
            w.Owner = owner;
            w.Color = color;
            // A rename keeps the spot, so only a new spot counts as new.
            if (old == null || !old.Exists(o => Vector3.Distance(o.Position, w.Position) < 0.1f))
                fresh = true;
        }
        if (set.Count == 0) WaypointManager.Others.Remove(id);
        else WaypointManager.Others[id] = set;
        if (fresh && Plugin.Waypoints.Value && Plugin.WaypointsShowOthers.Value)
            Sounds.Play(Sounds.Waypoint, 0.8f);
    }

    /// Sends my list to every teammate after a change, and to a teammate who has not had it yet.
    /// With waypoints off nothing goes out.
    public static void Flush()
    {
        if (!Plugin.Waypoints.Value) return;
        byte[] packet = null;
        foreach (ulong id in Roster)
        {
            // An empty list goes out only as a change, to clear what teammates hold.
            if (!_dirty && (SentTo.Contains(id) || WaypointManager.Mine.Count == 0)) continue;
            packet ??= Encode();
            SteamNetworking.SendP2PPacket(new CSteamID(id), packet, (uint)packet.Length, EP2PSend.k_EP2PSendReliable, Channel);
            SentTo.Add(id);
        }
        _dirty = false;
    }

    public static byte[] Encode()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(Magic);
        w.Write(Version);
        WriteText(w, MyName());
        List<Waypoint> mine = WaypointManager.Mine;
        int count = Math.Min(mine.Count, WaypointManager.MaxWaypoints);
        w.Write((byte)count);
        for (int i = 0; i < count; i++)
        {
            w.Write(mine[i].Position.x);
            w.Write(mine[i].Position.y);
            w.Write(mine[i].Position.z);
            WriteText(w, mine[i].Name);
        }
        w.Flush();
        return ms.ToArray();
    }

    private static void WriteText(BinaryWriter w, string s)
    {
        s ??= string.Empty;
        byte[] bytes = Encoding.UTF8.GetBytes(s);
        // 64 UTF-16 units are at most 192 bytes, so the cut always fits the length byte.
        if (bytes.Length > 255) bytes = Encoding.UTF8.GetBytes(s.Substring(0, 64));
        w.Write((byte)bytes.Length);
        w.Write(bytes);
    }

    /// False for anything that is not a whole, well-formed packet; nothing is thrown.
    public static bool TryDecode(byte[] data, int length, out string sender, out List<Waypoint> set)
    {
        sender = null;
        set = null;
        try
        {
            using var r = new BinaryReader(new MemoryStream(data, 0, length));
            if (r.ReadByte() != Magic[0] || r.ReadByte() != Magic[1] || r.ReadByte() != Magic[2] || r.ReadByte() != Version)
                return false;
            string name = ReadText(r);
            int count = r.ReadByte();
            if (count > WaypointManager.MaxWaypoints) return false;
            var list = new List<Waypoint>(count);
            for (int i = 0; i < count; i++)
            {
                var p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                string text = ReadText(r);
                if (text.Length > WaypointManager.MaxName) text = text.Substring(0, WaypointManager.MaxName);
                list.Add(new Waypoint { Position = p, Name = text });
            }
            // Trailing bytes mean it is not our packet.
            if (r.BaseStream.Position != length) return false;
            sender = name;
            set = list;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static string ReadText(BinaryReader r)
    {
        int n = r.ReadByte();
        byte[] bytes = r.ReadBytes(n);
        if (bytes.Length != n) throw new EndOfStreamException();
        return Encoding.UTF8.GetString(bytes);
    }
}
