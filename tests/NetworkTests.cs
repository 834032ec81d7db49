using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Facepunch.Steamworks;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// The game against a friend's Steam client in the same test process: the friend stands for the other game
    /// process and speaks the game's packet format (session id, type, payload) over the loopback stand-in.
    public class NetworkTests : GameTest, IDisposable
    {
        const ulong GameId = 76561198958738167, FriendId = 76561198958996101; // the two dev ids (Debug_PlayOnline pairs them)
        Client friend;
        ulong session;
        readonly List<byte[]> fromGame = new List<byte[]>();

        static void Steam(ulong id, string name, string friends)
        {
            // A null value removes the variable, so id 0 clears the player set up for later tests.
            Environment.SetEnvironmentVariable("SBM_STEAM_ID", id == 0 ? null : id.ToString());
            Environment.SetEnvironmentVariable("SBM_STEAM_NAME", name);
            Environment.SetEnvironmentVariable("SBM_STEAM_FRIENDS", friends);
        }

        /// The friend's client first (any free port), then the game with the friend in its list, up to the menu.
        NetworkManager StartGame()
        {
            // The friend's client is made under its own id before the game's variables are set.
            // Its port must exist first for the game's friends list.
            Steam(FriendId, "Friend", "");
            friend = new Client(SBMConstants.SteamworksAppId);
            friend.Lobby.OnLobbyJoinRequested = lobby => friend.Lobby.Join(lobby);
            // On joining, the friend takes the lobby id as the session and leaves. When it creates
            // a lobby, it invites the game instead.
            friend.Lobby.OnLobbyJoined = ok => { session = friend.Lobby.CurrentLobby; friend.Lobby.Leave(); };
            friend.Lobby.OnLobbyCreated = ok => { session = friend.Lobby.CurrentLobby; friend.Lobby.InviteUserToLobby(GameId); };
            friend.Networking.SetListenChannel(0, true);
            friend.Networking.OnIncomingConnection = id => id == GameId;
            // The buffer can be longer than the packet, so only the first `length` bytes are kept.
            friend.Networking.OnP2PData = (id, data, length, channel) => fromGame.Add(data.Take(length).ToArray());
            Steam(GameId, "Player", FriendId + ":Friend:" + friend.Port);
            Program.Start();
            Run("wait 5");
            return NetworkManager.Instance;
        }

        /// Title, Co-op Story, world select.
        void CoopWorldSelect() => Run("tap 0 Menu_Submit", "wait 2", "tap 0 Menu_Down", "tap 0 Menu_Submit", "wait 4");

        /// Runs frames; the friend reads what arrived each frame and, if given, sends its part.
        void Pump(float seconds, Action send = null)
        {
            for (float t = 0; t < seconds; t += Engine.FrameTime)
            {
                // The friend's Update runs after each engine step so packets sent in that step are
                // delivered before the next one.
                Engine.Step();
                friend.Update();
                send?.Invoke();
            }
        }

        void Send<T>(PacketType type, T message) where T : unmanaged
        {
            var payload = new byte[Marshal.SizeOf<T>()];
            StructToBytes.WriteStructToBytes(message, payload, 0);
            Send(type, payload);
        }

        void Send(PacketType type, byte[] payload)
        {
            // Layout: 8 bytes of session id, 1 byte of type, then the payload. So the type is at
            // index 8 and the payload starts at 9, as read below.
            byte[] packet = BitConverter.GetBytes(session).Concat(new[] { (byte)type }).Concat(payload).ToArray();
            friend.Networking.SendP2PPacket(GameId, packet, packet.Length, Networking.SendType.UnreliableNoDelay);
        }

        /// The friend in the menu, as the game sends it each tick.
        void InMenu(uint tick = 1)
        {
            Send(PacketType.SceneState, new SceneState { TickNumber = tick, CurrentSceneIndex = 1, TargetSceneIndex = 1, TimeScale = 1 });
            Send(PacketType.BadgeData, new BadgeData { TickNumber = tick, BadgeCount = 12 });
        }

        /// The game invites from world select and the friend joins.
        NetworkManager Invited()
        {
            NetworkManager network = StartGame();
            CoopWorldSelect();
            Run("tap 0 Menu_Down", "tap 0 Menu_Submit");
            Pump(2f);
            return network;
        }

        /// <summary>
        /// Only packets of the current session count; a stale session id would hide everything.
        /// </summary>
        List<PacketType> Received() => fromGame.Where(p => BitConverter.ToUInt64(p, 0) == session).Select(p => (PacketType)p[8]).ToList();

        /// <summary>
        /// IDisposable is named again on the class, so xUnit calls this method, which ends the
        /// friend's client and clears the Steam variables.
        /// </summary>
        public new void Dispose()
        {
            friend?.Dispose();
            Steam(0, null, null);
            Physics.autoSimulation = true; // Unity's default, which an online level turns off (a static the engine's reset keeps)
            base.Dispose();
        }

        [Fact]
        public void InviteButtonHostsTheFriendJoinsAndThePanelSaysPlayerTwoJoined()
        {
            NetworkManager network = StartGame();
            CoopWorldSelect();
            Run("tap 0 Menu_Down", "tap 0 Menu_Submit");
            Assert.Contains("Connecting...", Program.Screen());
            Pump(3f);
            Assert.Equal(InvitationStatus.InvitionAccepted, PlayerInvitation.Status);
            Assert.Equal(session, network.SessionId);
            Assert.Equal(FriendId, network.RemotePlayerSteamId);
            Assert.Equal(NetworkClientType.Server, network.LocalClientType);
            Assert.Contains("Player 2 joining...", Program.Screen());
            Pump(1f);
            Assert.Contains("Player 2 joining...", Program.Screen()); // until the friend is seen in the menu with its badges
            Pump(1.5f, () => InMenu());
            Assert.Contains("Player 2 joined!", Program.Screen());
            Assert.Contains("Friend", Program.Screen());
        }

        [Fact]
        public void InvitedGameJoinsAsClientAndFollowsTheHostIntoLevelOne()
        {
            NetworkManager network = StartGame();
            // Here the friend creates the lobby and invites the game, so the game joins as client.
            friend.Lobby.Create(Lobby.Type.FriendsOnly, 2);
            Pump(1f);
            Assert.Equal(NetworkClientType.Client, network.LocalClientType);
            Assert.Equal(session, network.SessionId);
            Assert.Contains("[screen] Screen_StoryWorldSelect", Program.Screen());
            // Each send raises the tick, because a state with a tick older than the last one is
            // dropped.
            uint tick = 0;
            Pump(2.25f, () => InMenu(++tick));
            Assert.Contains("Player 1 joined!", Program.Screen());

            // The host goes into Level_1 (build index 2): the client's world select takes it there too.
            Pump(20f, () => Send(PacketType.SceneState, new SceneState { TickNumber = ++tick, CurrentSceneIndex = 1, TargetSceneIndex = 2, TimeScale = 1 }));
            Assert.Equal("Level_1", SceneManager.GetActiveScene().name);
            Assert.Equal("Player 1 RC", Player.GetByIndex(1).name);
            Assert.False(Physics.autoSimulation);

            // The host's pause and world reset follow.
            Pump(0.5f, () => Send(PacketType.SceneState, new SceneState { TickNumber = ++tick, CurrentSceneIndex = 2, TargetSceneIndex = 2, TimeScale = 0 }));
            Assert.True(UIManager.Instance.GameIsPaused);
            Pump(1f, () =>
            {
                Send(PacketType.SceneState, new SceneState { TickNumber = ++tick, CurrentSceneIndex = 2, TargetSceneIndex = 2, TimeScale = 1 });
                Send(PacketType.StoryLevelState, new StoryLevelState { TickNumber = tick, WorldResetCount = 1, SceneIndex = 2 });
            });
            Assert.False(UIManager.Instance.GameIsPaused);
            Assert.Equal(1, GameManagerStory.Instance.WorldResetCount);
        }

        [Fact]
        public void SessionSendsEachTickAnswersPingsAndKeepsTheNewestRemoteState()
        {
            NetworkManager network = Invited();
            fromGame.Clear();
            Pump(1f);
            List<PacketType> types = Received();
            int ticks = types.Count(t => t == PacketType.PingRequest);
            Assert.InRange(ticks, 49, 51); // one network tick per fixed step (0.02 s)
            // With 50 ticks, that is 550 SceneStates and 50 BadgeData packets.
            Assert.Equal(11 * ticks, types.Count(t => t == PacketType.SceneState));
            Assert.Equal(ticks, types.Count(t => t == PacketType.BadgeData));

            // The friend's ping comes back with its timestamp; its answer to the game's ping gives the round trip.
            fromGame.Clear();
            Send(PacketType.PingRequest, new PingRequest { Timestamp = 12.5f, TickNumber = 7 });
            Pump(2 * Engine.FrameTime);
            // The payload is read from byte 9, after the session id and type.
            Assert.Equal(12.5f, StructToBytes.ReadStructFromBytes<PingACK>(fromGame.First(p => p[8] == (byte)PacketType.PingAck), 9).ReturnedTimestamp);
            byte[] request = fromGame.Last(p => p[8] == (byte)PacketType.PingRequest);
            Send(PacketType.PingAck, new PingACK { ReturnedTimestamp = StructToBytes.ReadStructFromBytes<PingRequest>(request, 9).Timestamp, TickNumber = 1 });
            Pump(Engine.FrameTime);
            Assert.InRange(NetworkStats.Ping_Ms, 16f, 34f); // its request went out one or two frames before
            foreach (uint tick in new uint[] { 2, 5, 6 }) // the answers to ticks 3 and 4 are lost: two of four
            {
                Send(PacketType.PingAck, new PingACK { ReturnedTimestamp = Time.realtimeSinceStartup, TickNumber = tick });
                Pump(Engine.FrameTime);
            }
            // Two acks out of four were lost: 0.5.
            Assert.Equal(0.5f, NetworkStats.CalculateSessionPacketLoss());

            InMenu(5);
            Send(PacketType.SceneState, new SceneState { TickNumber = 4, CurrentSceneIndex = 9, TargetSceneIndex = 9 }); // older: dropped
            Pump(Engine.FrameTime);
            Assert.Equal(1, network.LastReceived.SceneState.CurrentSceneIndex);
            Assert.Equal(12, network.LastReceived.RemotePlayerBadgeData.BadgeCount);
        }

        [Fact]
        public void SilenceInALevelWarnsAfterOneSecondAndEndsTheSessionAfterTen()
        {
            NetworkManager network = Invited();
            Run("loadLevel 1", "wait 1"); // the friend has stopped: nothing arrives any more
            Assert.Equal("Level_1", SceneManager.GetActiveScene().name);
            Assert.Contains("Lost connection! Retrying...", Program.Screen());
            Assert.True(network.IsPlayingOnline);
            // One second plus nine gives the ten seconds of silence before the session ends.
            Run("wait 9");
            Assert.False(network.IsPlayingOnline);
            Assert.Equal(DisconnectType.ConnectionTimedOut, network.LastDisconnectionType);
            Run("wait 2");
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void BackAsksThenYesSendsDisconnectForASecondAndTheFriendsDisconnectEndsTheSession()
        {
            NetworkManager network = Invited();
            Pump(5f, () => InMenu());
            ulong sessionId = network.SessionId;
            fromGame.Clear();
            Run("tap 0 Menu_Cancel", "wait 1");
            Assert.Contains("[Network Disconnect Yes]", Program.Screen());
            Run("tap 0 Menu_Up", "tap 0 Menu_Submit");
            Pump(1.2f);
            // Counted under the session id taken before leaving, since the session ends during the
            // count.
            Assert.InRange(fromGame.Count(p => p[8] == (byte)PacketType.Disconnect && BitConverter.ToUInt64(p, 0) == sessionId), 55, 62);
            Assert.False(network.IsPlayingOnline);
            Assert.Equal(DisconnectType.LocalPlayerLeft, network.LastDisconnectionType);

            // Invited again, the friend leaves: the game ends its side of the session.
            PlayerInvitation.InvitePlayer(0ul);
            Pump(0.5f);
            Assert.True(network.IsPlayingOnline);
            // A Disconnect has no payload.
            Send(PacketType.Disconnect, new byte[0]);
            Pump(2 * Engine.FrameTime);
            Assert.False(network.IsPlayingOnline);
            Assert.Equal(DisconnectType.RemotePlayerLeft, network.LastDisconnectionType);
        }

        [Fact]
        public void AnInvitationCancelledWithBackCanBeMadeAgain()
        {
            StartGame();
            CoopWorldSelect();
            Run("tap 0 Menu_Down", "tap 0 Menu_Submit", "wait 1", "tap 0 Menu_Cancel", "wait 3"); // the friend has not answered
            Assert.Contains(">[Network Invite]", Program.Screen());
            Run("tap 0 Menu_Down", "tap 0 Menu_Submit");
            Pump(3f);
            Assert.Equal(InvitationStatus.InvitionAccepted, PlayerInvitation.Status);
        }

        [Fact]
        public void QuittingInASessionTellsTheFriendTheGameClosed()
        {
            Invited();
            Pump(5f, () => InMenu());
            fromGame.Clear();
            Engine.DestroyAll(); // the end of the run, as the host's Main ends it
            Pump(Engine.FrameTime);
            Assert.Contains(PacketType.Disconnect, Received());
        }

        [Fact]
        public void ServerCommandInALevelPlaysOnlineWithTheOtherDevIdAndSendsPlayerAndBodyStates()
        {
            NetworkManager network = StartGame();
            Run("loadLevel 1", "wait 2", "server");
            // Received filters by session, so this has to match the id the server command gives
            // the session.
            session = (ulong)DateTime.Now.Minute + 1;
            Assert.Equal(FriendId, network.RemotePlayerSteamId);
            Assert.True(network.IsPlayingOnline);
            Assert.False(Physics.autoSimulation);
            Assert.Equal("Player 2 RC", Player.GetByIndex(2).name);
            Assert.True(Player.GetByIndex(2).IsNetworkControlled);

            // Once the friend is in the same level and world state, player states and body states go out.
            fromGame.Clear();
            uint tick = 0;
            Pump(0.5f, () =>
            {
                Send(PacketType.SceneState, new SceneState { TickNumber = ++tick, CurrentSceneIndex = 2, TargetSceneIndex = 2, TimeScale = 1 });
                Send(PacketType.StoryLevelState, new StoryLevelState { TickNumber = tick, SceneIndex = 2 });
            });
            List<PacketType> types = Received();
            Assert.Contains(PacketType.StoryLevelState, types);
            Assert.Contains(PacketType.PlayerState, types);
            // Payload offsets after the 9-byte header: tick 4, scene 1, world resets 2, so the
            // record count is at 9 + 7 and the first record's id at 9 + 8.
            List<byte[]> bodies = fromGame.Where(p => p[8] == (byte)PacketType.NetworkRigidbodyStateMsg).ToList();
            Assert.Contains(bodies, p => p[9 + 7] > 0); // the local player's parts, which it has authority over
            // each under the id PlayerBody gives it (player 1's chest, head and legs: 1-6); none without one (id 0)
            Assert.Equal(new short[] { 1, 2, 3, 4, 5, 6 }, bodies.Where(p => p[9 + 7] > 0).Select(p => BitConverter.ToInt16(p, 9 + 8)).Distinct().OrderBy(id => id));
        }

        [Fact]
        public void SerializerSkipsTheBytesOfAnIdZeroRecord()
        {
            var body = new GameObject("Crate");
            body.AddComponent<Rigidbody>();
            var nwr = body.AddComponent<NetworkRigidbody>();
            nwr.Id = 80;
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(42u)); // tick
            data.Add(3); // scene
            data.AddRange(BitConverter.GetBytes((ushort)1)); // world resets
            data.Add(2); // records
            foreach (short id in new short[] { 0, 80 })
            {
                data.AddRange(BitConverter.GetBytes(id));
                // Thirteen floats per record: position 3, rotation 4, velocity 3, then three
                // zeros. Each is multiplied by the id, so id 80 gives position (80, 160, 240) and
                // velocity (320, 400, 480).
                foreach (float f in new float[] { 1, 2, 3, 0, 0, 0, 1, 4, 5, 6, 0, 0, 0 }) data.AddRange(BitConverter.GetBytes(f * id));
            }
            NetworkRigidbodySerializer.Deserialize(data.ToArray(), 0, data.Count);
            RigidbodyStateGroup states = NetworkRigidbodySerializer.NetworkRigidbodyStates;
            // The id-0 record is read past and not listed; only the body with id 80 is.
            Assert.Equal(new[] { nwr }, states.NetworkRigidbodies);
            Assert.Equal(new Vector3(80, 160, 240), states.GetState(nwr).Position);
            Assert.Equal(new Vector3(320, 400, 480), states.GetState(nwr).Velocity);

            // A received state moves the body, unless the body is hidden (stowed, not in play here).
            nwr.ApplyState(states.GetState(nwr));
            Assert.Equal(new Vector3(320, 400, 480), nwr.rb.velocity);
            // On the hidden layer the state is not applied, so the velocity from before stays.
            body.layer = LayerHelper.HiddenLayer;
            nwr.ApplyState(new RigidbodyState { Rotation = Quaternion.identity });
            Assert.Equal(new Vector3(320, 400, 480), nwr.rb.velocity);
        }
    }
}
