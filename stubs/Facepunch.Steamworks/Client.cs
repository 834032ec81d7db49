// Stand-in for Facepunch.Steamworks (legacy Client API): sign-in, friends and a loopback-UDP transport between local game processes.
// Settings (environment): SBM_STEAM_ID (this user's Steam id; without it Steam counts as not running), SBM_STEAM_NAME,
// SBM_STEAM_PORT (UDP port on 127.0.0.1; 0 or unset = any free port), SBM_STEAM_FRIENDS ("id:name:port,...").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace Facepunch.Steamworks
{
    public static class Config
    {
        public static string Platform { get; private set; }
        public static void ForUnity(string platform) => Platform = platform;
    }

    public class SteamFriend
    {
        internal IPEndPoint endPoint;
        public ulong Id { get; internal set; }
        public string Name { get; internal set; }
        public bool IsFriend { get; internal set; }
        public bool IsOnline { get; internal set; }
    }

    public class Friends
    {
        readonly Client client;
        internal Friends(Client client) { this.client = client; }

        /// <summary>
        /// Only SBM_STEAM_FRIENDS entries count, because peers first seen through traffic have
        /// IsFriend false; the real library instead lists the user's Steam friends.
        /// </summary>
        public IEnumerable<SteamFriend> All => client.peers.Values.Where(f => f.IsFriend).ToList();

        public string GetName(ulong steamId) =>
            steamId == client.SteamId ? client.Username : client.peers.TryGetValue(steamId, out var f) ? f.Name : "[unknown]";
    }

    public class Client : IDisposable
    {
        // Datagram: [kind][sender id, 8 bytes][payload]. Kinds below.
        internal enum Kind : byte { Hello, HelloAck, Bye, Data, LobbyInvite, LobbyJoin, LobbyJoinReply, LobbyLeave }

        public static Client Instance { get; private set; }

        internal readonly Dictionary<ulong, SteamFriend> peers = new Dictionary<ulong, SteamFriend>();
        readonly Socket socket;
        readonly byte[] receiveBuffer = new byte[65536];

        public Client(uint appId)
        {
            AppId = appId;
            Friends = new Friends(this);
            Networking = new Networking(this);
            Lobby = new Lobby(this);
            string id = Environment.GetEnvironmentVariable("SBM_STEAM_ID");
            if (!ulong.TryParse(id, out ulong steamId) || steamId == 0)
            {
                Debug.Log("Steamworks: SBM_STEAM_ID is not set, Steam is not running.");
                return;
            }
            SteamId = steamId;
            Username = Environment.GetEnvironmentVariable("SBM_STEAM_NAME") ?? "User" + steamId;
            foreach (var entry in (Environment.GetEnvironmentVariable("SBM_STEAM_FRIENDS") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var f = entry.Split(':');
                if (f.Length < 3 || !ulong.TryParse(f[0], out ulong fid) || !int.TryParse(f[2], out int fport)) continue;
                peers[fid] = new SteamFriend { Id = fid, Name = f[1], IsFriend = true, endPoint = new IPEndPoint(IPAddress.Loopback, fport) };
            }
            int.TryParse(Environment.GetEnvironmentVariable("SBM_STEAM_PORT"), out int port);
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { Blocking = false };
                socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
                Port = ((IPEndPoint)socket.LocalEndPoint).Port;
            }
            catch (SocketException e)
            {
                Debug.Log("Steamworks: cannot open UDP port " + port + ": " + e.Message);
                socket?.Dispose();
                socket = null;
                return;
            }
            IsValid = true;
            Instance = this;
            foreach (var f in peers.Values) Send(f.Id, Kind.Hello, Encoding.UTF8.GetBytes(Username));
        }

        public uint AppId { get; }
        public bool IsValid { get; private set; }
        public ulong SteamId { get; }
        public string Username { get; } = "";
        public int Port { get; }
        public Friends Friends { get; }
        public Networking Networking { get; }
        public Lobby Lobby { get; }

        // Reads what arrived and runs the callbacks, on the caller's thread.
        public void Update()
        {
            if (!IsValid) return;
            for (int guard = 0; guard < 100000; guard++)
            {
                EndPoint from = new IPEndPoint(IPAddress.Loopback, 0);
                int n;
                try
                {
                    if (socket.Available == 0) break;
                    n = socket.ReceiveFrom(receiveBuffer, ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                if (n < 9) continue;
                var kind = (Kind)receiveBuffer[0];
                ulong sender = BitConverter.ToUInt64(receiveBuffer, 1);
                var payload = new byte[n - 9];
                Array.Copy(receiveBuffer, 9, payload, 0, payload.Length);
                var peer = Peer(sender, (IPEndPoint)from);
                switch (kind)
                {
                    case Kind.Hello:
                    case Kind.HelloAck:
                        peer.Name = Encoding.UTF8.GetString(payload);
                        peer.IsOnline = true;
                        if (kind == Kind.Hello) Send(sender, Kind.HelloAck, Encoding.UTF8.GetBytes(Username));
                        break;
                    case Kind.Bye:
                        peer.IsOnline = false;
                        break;
                    case Kind.Data:
                        Networking.Received(sender, payload);
                        break;
                    default:
                        Lobby.Received(kind, sender, payload);
                        break;
                }
            }
            Networking.Deliver();
            Lobby.Tick();
        }

        SteamFriend Peer(ulong id, IPEndPoint from)
        {
            bool known = peers.TryGetValue(id, out var p);
            if (!known) peers[id] = p = new SteamFriend { Id = id, Name = "[unknown]" };
            p.endPoint = from;
            if (!known) Send(id, Kind.Hello, Encoding.UTF8.GetBytes(Username));
            p.IsOnline = true;
            return p;
        }

        internal bool Send(ulong target, Kind kind, byte[] payload, int length = -1) =>
            peers.TryGetValue(target, out var p) && SendTo(p.endPoint, kind, payload, length);

        internal bool SendTo(IPEndPoint endPoint, Kind kind, byte[] payload, int length = -1)
        {
            if (!IsValid || endPoint == null) return false;
            if (length < 0) length = payload?.Length ?? 0;
            var datagram = new byte[9 + length];
            datagram[0] = (byte)kind;
            BitConverter.GetBytes(SteamId).CopyTo(datagram, 1);
            if (length > 0) Array.Copy(payload, 0, datagram, 9, length);
            try
            {
                socket.SendTo(datagram, endPoint);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!IsValid) return;
            if (Lobby.IsValid) Lobby.Leave();
            foreach (var p in peers.Values.Where(p => p.IsOnline || p.IsFriend)) Send(p.Id, Kind.Bye, null);
            IsValid = false;
            socket.Dispose();
            if (Instance == this) Instance = null;
        }
    }
}
