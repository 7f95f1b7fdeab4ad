// Stand-in for the game platform's identity and peer-to-peer packets. Packets are delivered in
// process: each (recipient id, channel) has a mailbox. SteamStandIn sets who "we" are and lets a
// caller send as, or read for, another id.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) => m_SteamID = id;

        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public enum EP2PSend
    {
        k_EP2PSendUnreliable = 0,
        k_EP2PSendUnreliableNoDelay = 1,
        k_EP2PSendReliable = 2,
        k_EP2PSendReliableWithBuffering = 3,
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new(SteamStandIn.LocalId);
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => SteamStandIn.LocalName;
    }

    public static class SteamNetworking
    {
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            if (pubData == null || cubData > pubData.Length) return false;
            SteamStandIn.Send(SteamStandIn.LocalId, steamIDRemote.m_SteamID, nChannel, pubData.AsSpan(0, (int)cubData).ToArray());
            return true;
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            Queue<(ulong From, byte[] Data)> box = SteamStandIn.Box(SteamStandIn.LocalId, nChannel, false);
            pcubMsgSize = box != null && box.Count > 0 ? (uint)box.Peek().Data.Length : 0;
            return box != null && box.Count > 0;
        }

        // Takes the oldest packet; a buffer smaller than the packet gets what fits.
        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            Queue<(ulong From, byte[] Data)> box = SteamStandIn.Box(SteamStandIn.LocalId, nChannel, false);
            pcubMsgSize = 0;
            psteamIDRemote = default;
            if (box == null || box.Count == 0) return false;
            (ulong from, byte[] data) = box.Dequeue();
            Array.Copy(data, pubDest, Math.Min(data.Length, Math.Min((int)cubDest, pubDest.Length)));
            pcubMsgSize = (uint)data.Length;
            psteamIDRemote = new CSteamID(from);
            return true;
        }
    }

    // Stand-in only: the local identity and the in-process mailboxes.
    public static class SteamStandIn
    {
        public static ulong LocalId = 1;
        public static string LocalName = "Player";
        private static readonly Dictionary<(ulong, int), Queue<(ulong From, byte[] Data)>> Boxes = new();

        internal static Queue<(ulong From, byte[] Data)> Box(ulong to, int channel, bool create)
        {
            if (!Boxes.TryGetValue((to, channel), out var box) && create) Boxes[(to, channel)] = box = new();
            return box;
        }

        // Puts a packet in `to`'s mailbox as if `from` had sent it.
        public static void Send(ulong from, ulong to, int channel, byte[] data) =>
            Box(to, channel, true).Enqueue((from, (byte[])data.Clone()));

        // Removes and returns what waits for `to` on that channel.
        public static List<(ulong From, byte[] Data)> Take(ulong to, int channel)
        {
            var list = new List<(ulong From, byte[] Data)>();
            Queue<(ulong From, byte[] Data)> box = Box(to, channel, false);
            while (box != null && box.Count > 0) list.Add(box.Dequeue());
            return list;
        }

        public static void Reset()
        {
            Boxes.Clear();
            LocalId = 1;
            LocalName = "Player";
        }
    }
}
