// Stand-in for Facepunch.Steamworks (legacy Client API): Networking (P2P packets) and Lobby, carried over the Client's loopback UDP socket.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UnityEngine;

namespace Facepunch.Steamworks
{
    public class Networking
    {
        public enum SendType { Unreliable = 0, UnreliableNoDelay = 1, Reliable = 2, ReliableWithBuffering = 3 }
        public enum SessionError : byte { None = 0, NotRunningApp = 1, NoRightsToApp = 2, DestinationNotLoggedIn = 3, Timeout = 4, Max = 5 }
        public delegate void OnRecievedP2PData(ulong steamid, byte[] data, int dataLength, int channel);

        public OnRecievedP2PData OnP2PData;
        public Func<ulong, bool> OnIncomingConnection;
        public Action<ulong, SessionError> OnConnectionFailed;

        const int MaxQueued = 4096;
        readonly Client client;
        readonly HashSet<int> listening = new HashSet<int>();
        readonly HashSet<ulong> sessions = new HashSet<ulong>();
        readonly List<(ulong sender, int channel, byte[] data)> queue = new List<(ulong, int, byte[])>();
        readonly List<(ulong, SessionError)> failures = new List<(ulong, SessionError)>();

        internal Networking(Client client) { this.client = client; }

        public void SetListenChannel(int channel, bool listen)
        {
            if (listen) listening.Add(channel);
            else listening.Remove(channel);
        }

        // Sending opens the session with that user. Unreliable packets are limited to 1200 bytes, as on Steam.
        public bool SendP2PPacket(ulong steamid, byte[] data, int length, SendType type = SendType.Reliable, int channel = 0)
        {
            if (!client.IsValid || length < 0 || length > (data?.Length ?? 0)) return false;
            if ((type == SendType.Unreliable || type == SendType.UnreliableNoDelay) && length > 1200) return false;
            var payload = new byte[4 + length];
            BitConverter.GetBytes(channel).CopyTo(payload, 0);
            if (length > 0) Array.Copy(data, 0, payload, 4, length);
            // Steam reports P2P session failures later through its own P2PSessionConnectFail
            // callback. Here OnConnectionFailed fires only when the local send fails, always with
            // DestinationNotLoggedIn, and only on the next Deliver call.
            if (!client.Send(steamid, Client.Kind.Data, payload))
            {
                failures.Add((steamid, SessionError.DestinationNotLoggedIn));
                return false;
            }
            sessions.Add(steamid);
            return true;
        }

        public bool CloseChannel(ulong steamId, int channel)
        {
            queue.RemoveAll(p => p.sender == steamId && p.channel == channel);
            return sessions.Contains(steamId);
        }

        public bool CloseSession(ulong steamId)
        {
            queue.RemoveAll(p => p.sender == steamId);
            return sessions.Remove(steamId);
        }

        // A packet from a user without a session asks OnIncomingConnection first; refused packets are dropped.
        internal void Received(ulong sender, byte[] payload)
        {
            if (payload.Length < 4) return;
            if (!sessions.Contains(sender))
            {
                if (OnIncomingConnection == null || !OnIncomingConnection(sender)) return;
                sessions.Add(sender);
            }
            var data = new byte[payload.Length - 4];
            Array.Copy(payload, 4, data, 0, data.Length);
            if (queue.Count >= MaxQueued) queue.RemoveAt(0);
            queue.Add((sender, BitConverter.ToInt32(payload, 0), data));
        }

        // Packets on listened channels go to OnP2PData; others wait until their channel is listened to.
        internal void Deliver()
        {
            foreach (var (id, error) in failures.ToArray()) OnConnectionFailed?.Invoke(id, error);
            failures.Clear();
            var ready = queue.Where(p => listening.Contains(p.channel)).ToList();
            queue.RemoveAll(p => listening.Contains(p.channel));
            foreach (var (sender, channel, data) in ready) OnP2PData?.Invoke(sender, data, data.Length, channel);
        }
    }

    // Lobby ids carry the owner's UDP port (bits 16..31), so a lobby id alone (e.g. "+connect_lobby <id>") finds its owner.
    public class Lobby
    {
        public enum Type { Private = 0, FriendsOnly = 1, Public = 2, Invisible = 3, Error = 4 }
        public enum MemberStateChange { Entered = 1, Left = 2, Disconnected = 4, Kicked = 8, Banned = 16 }

        public Action<bool> OnLobbyCreated;
        public Action<bool> OnLobbyJoined;
        public Action<ulong> OnLobbyJoinRequested;
        public Action<ulong> OnLobbyMemberDataUpdated;
        public Action<MemberStateChange, ulong, ulong> OnLobbyStateChanged;

        const ulong LobbyIdBase = 0x0186000000000000UL;
        const float JoinTimeout = 5f;
        readonly Client client;
        readonly List<ulong> members = new List<ulong>();
        readonly List<Action> pending = new List<Action>();
        ushort nextSerial;
        ulong joining;
        float joinDeadline;

        internal Lobby(Client client) { this.client = client; }

        public ulong CurrentLobby { get; private set; }
        public ulong Owner { get; private set; }
        public Type LobbyType { get; private set; }
        public int MaxMembers { get; private set; }
        public bool IsValid => CurrentLobby != 0;

        public void Create(Type lobbyType, int maxMembers)
        {
            if (IsValid) Leave();
            if (!client.IsValid)
            {
                pending.Add(() => OnLobbyCreated?.Invoke(false));
                return;
            }
            CurrentLobby = LobbyIdBase | ((ulong)(ushort)client.Port << 16) | ++nextSerial;
            Owner = client.SteamId;
            LobbyType = lobbyType;
            MaxMembers = maxMembers;
            members.Clear();
            members.Add(client.SteamId);
            pending.Add(() => OnLobbyCreated?.Invoke(true));
        }

        public void Join(ulong lobbyId)
        {
            if (IsValid) Leave();
            int port = (int)((lobbyId >> 16) & 0xFFFF);
            if ((lobbyId & 0xFFFF000000000000UL) != LobbyIdBase || port == 0 ||
                !client.SendTo(new IPEndPoint(IPAddress.Loopback, port), Client.Kind.LobbyJoin, BitConverter.GetBytes(lobbyId)))
            {
                pending.Add(() => OnLobbyJoined?.Invoke(false));
                return;
            }
            joining = lobbyId;
            joinDeadline = Time.realtimeSinceStartup + JoinTimeout;
        }

        public void Leave()
        {
            if (!IsValid) return;
            foreach (var m in members.Where(m => m != client.SteamId)) client.Send(m, Client.Kind.LobbyLeave, BitConverter.GetBytes(CurrentLobby));
            CurrentLobby = 0;
            Owner = 0;
            members.Clear();
        }

        // The stand-in's friend takes the invitation at once: it arrives there as OnLobbyJoinRequested.
        public bool InviteUserToLobby(ulong friendId) =>
            IsValid && client.Send(friendId, Client.Kind.LobbyInvite, BitConverter.GetBytes(CurrentLobby));

        // The overlay's friend picker: here every friend is invited.
        public void OpenFriendInviteOverlay()
        {
            foreach (var f in client.Friends.All) InviteUserToLobby(f.Id);
        }

        internal void Received(Client.Kind kind, ulong sender, byte[] payload)
        {
            if (payload.Length < 8) return;
            ulong lobbyId = BitConverter.ToUInt64(payload, 0);
            switch (kind)
            {
                case Client.Kind.LobbyInvite:
                    OnLobbyJoinRequested?.Invoke(lobbyId);
                    break;
                case Client.Kind.LobbyJoin:
                    bool ok = lobbyId == CurrentLobby && Owner == client.SteamId && (MaxMembers <= 0 || members.Count < MaxMembers || members.Contains(sender));
                    if (ok && !members.Contains(sender)) members.Add(sender);
                    var reply = payload.Take(8).Concat(new[] { (byte)(ok ? 1 : 0) }).Concat(members.SelectMany(BitConverter.GetBytes)).ToArray();
                    client.Send(sender, Client.Kind.LobbyJoinReply, reply);
                    if (!ok) break;
                    OnLobbyStateChanged?.Invoke(MemberStateChange.Entered, sender, sender);
                    OnLobbyMemberDataUpdated?.Invoke(sender);
                    break;
                case Client.Kind.LobbyJoinReply:
                    if (lobbyId != joining || payload.Length < 9) break;
                    joining = 0;
                    if (payload[8] == 1)
                    {
                        CurrentLobby = lobbyId;
                        Owner = sender;
                        members.Clear();
                        for (int i = 9; i + 8 <= payload.Length; i += 8) members.Add(BitConverter.ToUInt64(payload, i));
                    }
                    OnLobbyJoined?.Invoke(payload[8] == 1);
                    break;
                case Client.Kind.LobbyLeave:
                    if (lobbyId != CurrentLobby || !members.Remove(sender)) break;
                    if (sender == Owner) Owner = members.FirstOrDefault();
                    OnLobbyStateChanged?.Invoke(MemberStateChange.Left, sender, sender);
                    break;
            }
        }

        internal void Tick()
        {
            var due = pending.ToArray();
            pending.Clear();
            foreach (var a in due) a();
            if (joining != 0 && Time.realtimeSinceStartup > joinDeadline)
            {
                joining = 0;
                OnLobbyJoined?.Invoke(false);
            }
        }
    }
}
