using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Facepunch.Steamworks;
using MEC;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public enum NetworkClientType { Server, Client }
public enum DisconnectType { RemotePlayerLeft, ApplicationClosed, NotApplicable, MatchEndedWithWinner, ConnectionTimedOut, MatchReset, LocalPlayerLeft, SteamConnectionError }

/// <summary>
/// Runs the two-player Steam P2P session. Update turns unscaled time into network ticks and sends
/// ping, scene, story and badge packets. FixedUpdate applies received state, runs physics and
/// handles authority. Packets arrive through OnP2PData into ReceivePacket.
/// </summary>
public class NetworkManager : MonoBehaviour, IWorldResettable
{
    #region Properties

    // ---- Main Network Properties ---------------------------------------------------------------
    [Header("Main Network Properties")]
    public NetworkClientType LocalClientType = NetworkClientType.Server;
    public bool EnableDataReceiving = false;
    public DisconnectType LastDisconnectionType = DisconnectType.NotApplicable;
    
    // ---- Steamworks Networking -----------------------------------------------------------------
    [Header("Steamworks Network")]
    public ulong SessionId = 0;
    public ulong RemotePlayerSteamId = 0;
    [HideInInspector] public Client SteamClient;
    public string RemotePlayerUsername
    {
        get { return (SteamClient != null && SteamClient.IsValid) ? SteamClient.Friends.GetName(RemotePlayerSteamId) : ""; }
    }

    // ---- Network Transmission Parameters (Tickrate & timing) -----------------------------------
    public bool EnableDataSending = true;
    // How many consecutive frames should this message be sent before withholding for the interval
    // 1 = Once, 2 = Twice, ...
    [SerializeField] private int sendRepeats_SceneState = 10;
    [SerializeField] private int sendRepeats_RigidbodyState = 1;
    [SerializeField] private int sendRepeats_PlayerStates = 2;
    [SerializeField] private int sendRepeats_StoryLevelState = 10;
    /// <summary>
    /// Intervals count network ticks. With 0.02 s ticks, 10 sends authority declarations every 0.2
    /// s, and 1 sends player states every tick. The repeat counts are passed to SendStruct.
    /// </summary>
    [SerializeField] private int sendInterval_AuthDeclarations = 10;
    [SerializeField] private int sendInterval_PlayerStates = 1;
    [Header("Data Transmission Parameters")]
    [SerializeField] private bool sendPingPackets = true;
    [SerializeField] private bool sendStoryLevelState = true;
    [SerializeField] private bool sendAuthDeclarations = true;
    [SerializeField] private bool sendPlayerStates = true;
    private int sendIntervalTicks_AuthDeclarations = 0;
    private int sendIntervalTicks_PlayerStateMsgs = 0;
    private int sendIntervalTicks_PingPackets = 0;

    // ---- Time ----------------------------------------------------------------------------------
    [Header("Time")]
    public uint LocalTickNumber = 0; // Local time, "time" as we send it, the last tick we've processed plus however many remain
    /// <summary>
    /// Holds leftover unscaled time shorter than one fixedDeltaTime. Update turns each whole step
    /// into one LocalTickNumber increment, so ticks advance even while the game is paused.
    /// </summary>
    private float networkTickTimer = 0f;

    // ---- Connection Timeout --------------------------------------------------------------------
    [Header("Timeout")]
    public float NetworkTimeout = 0f; // The amount of time since the last packet was received
    /// <summary>
    /// The warning starts after 1 s without a valid packet, and the disconnect comes at 10 s. For
    /// example, 3.5 s of silence gives IsTimingOut true and 6.5 s until disconnect.
    /// </summary>
    public bool IsTimingOut => (NetworkTimeout >= Timeout_Warning);
    public float TimeoutUntilDisconnect => Mathf.Clamp(Timeout_Disconnect - NetworkTimeout, 0f, float.MaxValue);
    public bool TimeoutEnabled = true;
    private const float Timeout_Warning = 1f;
    private const float Timeout_Disconnect = 10f;

    // ---- Last Received Statuses/Flags ----------------------------------------------------------
    [Header("Last received data")]
    public LastReceived LastReceived;

    // ---- Physics -------------------------------------------------------------------------------
    // Note: Physics for players as well as the level/game world is simulated within a separate scene acting as simple 'physics engine' without any gameplay logic
    [Header("Physics & Prediction")]
    [SerializeField] private bool updatePhysics = true;
    private RigidbodyStateGroup rbsg_Predicted; // Predicted states (Packets we expect to receive from the remote player)
    // Ground truth record of the 'world truth' (keyed by tick number) - All information about the state of the world according to the server
    private Dictionary<uint, RigidbodyStateGroup> worldStateRecords; 

    // ---- Prediction ----------------------------------------------------------------------------
    [Header("Prediction")]
    [SerializeField] private bool predictFutureState = true;

    // ---- Interpolation - For resolving 'past' states -------------------------------------------
    [Header("Interpolation")]
    public bool InterpolateStates = true;
    [SerializeField] private InterpolationHandler interpolation;
    
    // ---- Authority -----------------------------------------------------------------------------
    [Header("Authority")]
    [SerializeField] private bool updateAuthority = true;
    private AuthorityHandler authority;

    // ---- Debugging & Network Statistics --------------------------------------------------------
    [Header("Debug")]
    [SerializeField] private bool drawNetworkStatistics = true;
    [SerializeField] private float sendRate_Server_Kb_S = 0f; // Kilobytes per-second, server
    [SerializeField] private float sendRate_Client_Kb_S = 0f; // Kilobytes per-second, client
    [SerializeField] private double lastReceivedPacketAge_S = 0.0f; // The time (in seconds) since our last received packet was marked as sent
    [SerializeField] private float ping_Ms = 0f;
    private int bytesSentInLastSecond_Server = 0;
    private int bytesSentInLastSecond_Client = 0;
    private float sendRateTimer = 0f;

    // ---- Convenience ---------------------------------------------------------------------------
    private Player clientPlayer;
    private Player serverPlayer;
    private Player localPlayer;
    private Player remotePlayer;
    /// <summary>
    /// Online only with a valid Steam client and non-zero remote id and session id. _Disconnect
    /// zeroes both ids, which ends online play at once.
    /// </summary>
    public bool IsPlayingOnline
    {
        get
        {
            if (SteamClient == null)
                return false;

            if (SteamClient.IsValid == false)
                return false;

            if (RemotePlayerSteamId == 0UL || SessionId == 0UL)
                return false;

            return true;
        }
    }
    /// <summary>
    /// The server checks its own authority set; the client checks whether the last received world
    /// state contains any of the client player's bodies. Relies on clientPlayer, which
    /// OnStoryLevelStart sets.
    /// </summary>
    public bool ServerHasAuthorityOverClientPlayer
    {
        get
        {
            if (IsPlayingOnline == false)
                return false;

            if (LocalClientType == NetworkClientType.Server)
                foreach (NetworkRigidbody e in clientPlayer.NetworkRigidbodies)
                    if (authority.Authorities.Contains(e))
                        return true;

            if (LocalClientType == NetworkClientType.Client)
                foreach (NetworkRigidbody e in clientPlayer.NetworkRigidbodies)
                    if (LastReceived.RbStateGroup.Contains(e))
                        return true;

            return false;
        }
    }
    #endregion
    #region Singleton Pattern

    private static NetworkManager instance;
    /// <summary>
    /// Found lazily in the scene; returns null if there is no NetworkManager.
    /// </summary>
    public static NetworkManager Instance { get { { if (instance == null) instance = (NetworkManager)FindObjectOfType(typeof(NetworkManager)); return instance; } } }

    #endregion
    #region Debug

    /// <summary>
    /// The server draws the received positions; the client draws the current centers of mass of the
    /// bodies being interpolated toward targets.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Application.isPlaying &&
            GameManagerStory.Instance != null &&
            InterpolateStates &&
            IsPlayingOnline)
        {
            if (LocalClientType == NetworkClientType.Server)
            {
                Gizmos.color = new Color(0f, 162f / 255f, 232f / 255f);

                foreach (NetworkRigidbody e in LastReceived.RbStateGroup.NetworkRigidbodies)
                {
                    Gizmos.DrawWireSphere(LastReceived.RbStateGroup.GetState(e).Position, 0.01f);
                }
            }

            if (LocalClientType == NetworkClientType.Client)
            {
                Gizmos.color = Color.red;
                foreach (NetworkRigidbody e in interpolation.TargetStates.NetworkRigidbodies)
                {
                    Gizmos.DrawWireSphere(e.rb.worldCenterOfMass, 0.025f);
                }
            }
        }
    }

    #endregion
    #region Initialization
    private void Awake()
    {
        // Singleton Pattern
        if (FindObjectsOfType<NetworkManager>().Count() > 1)
        {
            // A duplicate destroys itself and returns before registering any handlers, so only the
            // surviving instance hooks scene, join and reset events.
            DestroyImmediate(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        WorldResetHandler.RegisterWorldResettable(this);

        // Each scene load while online sets up players and physics again, but only when the scene
        // has a GameManagerStory.
        SceneManager.sceneLoaded += (Scene scene, LoadSceneMode loadSceneMode) =>
        {
            if (IsPlayingOnline && GameManagerStory.Instance != null)
            {
                OnStoryLevelStart();
            }
        };

        // Whoever accepts our invitation makes us the server, with them as the remote player.
        PlayerInvitation.OnPlayerJoined += ((ulong joinedSteamId) =>
        {
            RemotePlayerSteamId = joinedSteamId;
            LocalClientType = NetworkClientType.Server;
        });

        worldStateRecords = new Dictionary<uint, RigidbodyStateGroup>();
        rbsg_Predicted = new RigidbodyStateGroup();

        authority = GetComponent<AuthorityHandler>();
    }
    /// <summary>
    /// Steam starts only on the Windows editor and player. Elsewhere SteamClient stays null, so
    /// Update returns early and the game is never online.
    /// </summary>
    private void Start()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            InitializeSteamClient();

            // Check if our application was opened using a command line arg (Invitation acceptance)
            string[] args = Environment.GetCommandLineArgs();

            string commandLineStr = "Application started with command line arguments: " + (args.Length == 0 ? "None" : "");

            // Steam passes +connect_lobby lobby_id to the game. This has to be a loop because we don't know the
            // actual index of the connect argument.
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                commandLineStr += " " + arg;

                // The lobby id is the argument after "+connect_lobby", so a trailing flag with no
                // id is ignored.
                if (arg.Contains("+connect_lobby") && i + 1 < args.Length)
                {
                    ulong lobbyId;
                    ulong.TryParse(args[i + 1], out lobbyId);

                    SteamClient.Lobby.Join(lobbyId);
                    Debug.Log("NetworkManager: (Client) Accepted Steam invitation via command line args. Attempting to join lobby (lobbyId = " + lobbyId + ")...");
                }
            }

            Debug.Log(commandLineStr);
        }
    }
    /// <summary>
    /// Sends the disconnect signal only when a session is active.
    /// </summary>
    private void OnDestroy()
    {
        if (SteamClient != null)
        {
            Disconnect(IsPlayingOnline, DisconnectType.ApplicationClosed);
            SteamClient?.Dispose();
            SteamClient = null;
        }
    }

    #endregion
    #region Update

    private void Update()
    {
        // Keypad * + Keypad / + F1
        // Toggle 'Network Statistics'
        if (Input.GetKey(KeyCode.KeypadMultiply) && Input.GetKey(KeyCode.KeypadDivide) && Input.GetKeyDown(KeyCode.F1))
        {
            NetworkStats.DrawNetworkStats = !NetworkStats.DrawNetworkStats;
        }

        // Return if we're not initialized
        if (SteamClient == null)
            return;

        if (SteamClient.IsValid == false)
            return;

        // Runs before the session checks, so Steam keeps updating while no remote player or
        // session exists yet.
        SteamClient.Update();

        if (RemotePlayerSteamId == 0UL || SessionId == 0UL)
            return;
     
        // Timeout
        if (TimeoutEnabled)
        {
            // Grows with unscaled time. Any packet that passes validation in ReceivePacket, or an
            // accepted incoming connection, sets it back to 0.
            NetworkTimeout += Time.unscaledDeltaTime;

            // Since the warning level is below the disconnect level, this fires at 10 s.
            if (NetworkTimeout >= Timeout_Warning &&
                NetworkTimeout >= Timeout_Disconnect)
            {
                Disconnect(sendDisconnectSignal: false, DisconnectType.ConnectionTimedOut);
                UIManager.Instance.OnNetwork_RemoteUserDisconnect();
                return;
            }
        }

        // For example, a 0.05 s frame with a 0.02 s step runs the loop twice and carries 0.01 s
        // over. Each pass sends a full set of packets.
        networkTickTimer += Time.unscaledDeltaTime;

        // ---------------------------------------------------------
        // Send Outgoing Data    
        // ---------------------------------------------------------
        while (networkTickTimer >= Time.fixedDeltaTime)
        {
            networkTickTimer -= Time.fixedDeltaTime;
            LocalTickNumber++;

            sendIntervalTicks_AuthDeclarations++;
            sendIntervalTicks_PlayerStateMsgs++;
            sendIntervalTicks_PingPackets++;

            // Send Ping
            if (sendPingPackets)
            {
                var packet = new PingRequest()
                {
                    Timestamp = Time.realtimeSinceStartup,
                    TickNumber = LocalTickNumber
                };
                PacketSendHandler.SendStruct(PacketType.PingRequest, packet, RemotePlayerSteamId, SessionId, Networking.SendType.UnreliableNoDelay);
            }

            // Scene state
            UpdateSceneState();

            // Story-level state
            if (GameManagerStory.Instance != null)
            {
                UpdateStoryLevelState();
            }

            // Badge data
            BadgeData saveData_Badge = BadgeData.LoadFromSaveFile();
            // The badge data is reloaded from the save file every tick and stamped so the receiver
            // keeps only the newest.
            saveData_Badge.TickNumber = LocalTickNumber;
            PacketSendHandler.SendStruct(PacketType.BadgeData, saveData_Badge, RemotePlayerSteamId, SessionId, Networking.SendType.UnreliableNoDelay);
        }

        // Update state interpolation
        if (GameManagerStory.Instance != null &&
            InterpolateStates)
        {
            interpolation.UpdateInterpolation();
        }

        // Modulate send rate timer
        sendRateTimer += Time.deltaTime;
        // Calculate how many bytes were sent every second
        if (sendRateTimer >= 1f)
        {
            sendRateTimer = 0f;
            sendRate_Server_Kb_S = bytesSentInLastSecond_Server / 1000f;
            sendRate_Client_Kb_S = bytesSentInLastSecond_Client / 1000f;
            bytesSentInLastSecond_Server = 0;
            bytesSentInLastSecond_Client = 0;
        }
    }
    
    // Update at the same rate as our physics ticks
    void FixedUpdate()
    {
        // Nothing is applied until both sides are in the remote player's target scene and, in a
        // story level, at the same world reset count.
        if (IsPlayingOnline == false)
            return;

        // Waiting until we reach the same scene state
        if (LastReceived.SceneState.TargetSceneIndex != SceneManager.GetActiveScene().buildIndex)
            return;

        if (GameManagerStory.Instance != null)
        {
            // Waiting until we reach the same world state
            if (GameManagerStory.Instance.WorldResetCount != LastReceived.StoryLevelState.WorldResetCount)
                return;
        }

        if (GameManagerStory.Instance != null)
        {
            UpdatePlayerStates();

            // -------------------------------------------------------------------
            // Process Incoming 'World' Data
            // -------------------------------------------------------------------
            if (updatePhysics &&
                IsTimingOut == false)
            {
                // Physics is not stepped while timing out, after 1 s without packets.
                DoPhysicsTick();
            }

            if (updateAuthority)
            {
                // Authority is decided over the bodies in the last received world state.
                authority.UpdateAuthorities(LastReceived.RbStateGroup.NetworkRigidbodies);

                // Did we receive an 'incoming' world state?
                if (LastReceived.ProcessingPending_WorldState)
                {
                    // Clearing the flag first makes each received world state apply once.
                    LastReceived.ProcessingPending_WorldState = false;

                    if (LastReceived.RbStateGroup.NetworkRigidbodies.Any())
                    {
                        if (InterpolateStates)
                        {
                            // Each new world state replaces all interpolation targets. Bodies we
                            // hold authority over are left to local simulation.
                            interpolation.ClearTargetStates();

                            foreach (NetworkRigidbody e in LastReceived.RbStateGroup.NetworkRigidbodies)
                            {
                                if (authority.Authorities.Contains(e) == false) // Only update objects that remote player does not have authority over
                                {
                                    interpolation.RegisterTargetState(e, LastReceived.RbStateGroup.GetState(e));
                                }
                            }
                        }
                        else
                        {
                            foreach (NetworkRigidbody e in LastReceived.RbStateGroup.NetworkRigidbodies)
                            {
                                if (authority.Authorities.Contains(e) == false) // Only update objects that remote player does not have authority over
                                {
                                    e.ApplyState(LastReceived.RbStateGroup.GetState(e));
                                }
                            }
                        }
                    }
                }

                // Don't interpolate objects that we have authority over (In the rare case that WE have authority)
                for (int i = interpolation.TargetStates.Count - 1; i >= 0; i--)
                {
                    // The loop runs backwards because RemoveState removes from the list being
                    // indexed.
                    NetworkRigidbody nwr = interpolation.TargetStates.NetworkRigidbodies[i];
                    if (authority.Authorities.Contains(nwr))
                    {
                        interpolation.TargetStates.RemoveState(nwr);
                    }
                }
            }

            // Send with an empty list sends no packet at all. So when no authorities are held, a
            // header-only packet with count 0 is sent in addition.
            if (sendAuthDeclarations && sendIntervalTicks_AuthDeclarations >= sendInterval_AuthDeclarations)
            {
                sendIntervalTicks_AuthDeclarations = 0;
                NetworkRigidbodySerializer.Send(authority.Declarations);

                if (authority.Authorities.Count == 0)
                {
                    NetworkRigidbodySerializer.Send(null);
                }
            }
        }
    }

    #endregion
    #region IWorldResettable 

    /// <summary>
    /// A world reset drops all received, predicted and interpolation states and the pending flags,
    /// so no state from before the reset is applied afterwards.
    /// </summary>
    void IWorldResettable.OnWorldReset()
    {
        authority.Reset();
        LastReceived.RbStateGroup.ClearAllStates();
        interpolation.ClearTargetStates();
        rbsg_Predicted.ClearAllStates();
        LastReceived.ClearFlags();
    }

    #endregion
    #region Steamworks Methods

    /// <summary>
    /// The client is created only once. A later call does not touch an existing client.
    /// </summary>
    public void InitializeSteamClient()
    {
        bool isValid = false;
        if (SteamClient == null)
        {
            // Initialize Steamworks client
            Config.ForUnity(Application.platform.ToString());
            SteamClient = new Client(SBMConstants.SteamworksAppId);
            isValid = SteamClient.IsValid;

            if (isValid)
            {
                // Register P2P receive callback
                SteamClient.Networking.OnP2PData += (ulong steamid, byte[] data, int dataLength, int channel) =>
                {
                    // Every packet from every peer and channel goes through ReceivePacket's
                    // filters.
                    ReceivePacket(steamid, data, dataLength, channel);
                };

                // Register the handler for incoming connections
                SteamClient.Networking.OnIncomingConnection = (ulong steamId) =>
                {
                    // Only the expected remote player may connect. Accepting also resets the
                    // timeout.
                    if (steamId != RemotePlayerSteamId)
                        return false;
                    
                    NetworkTimeout = 0f;
                    Debug.Log("NetworkManager: Accepted Steam P2P connection from user: " + steamId);
                    return true;
                };

                // Register the handler for closed or failed connections
                SteamClient.Networking.OnConnectionFailed = (ulong steamid, Networking.SessionError error) =>
                {
                    // Any failed connection stops listening on channel 0 and stops reading
                    // packets.
                    SteamClient.Networking.SetListenChannel(0, false);
                    EnableDataReceiving = false;
                    Debug.Log("NetworkManager: Steam failed to connect to user: " + steamid + " - " + error);
                };
              
                // Register handler for received lobby-join requests (Via Steam, when a user accepts our invitation)
                SteamClient.Lobby.OnLobbyJoinRequested = (ulong lobbyId) =>
                {
                    // Invitations are ignored while online or while already leaving for a story
                    // level.
                    if (IsPlayingOnline)
                        return;

                    if (UIScreenStoryWorldSelect.Instance.IsTransitioningOutToStoryLevel)
                        return;

                    LocalClientType = NetworkClientType.Client;
                    SteamClient.Lobby.Join(lobbyId);
                    Debug.Log("NetworkManager: (Client) Accepted Steam invitation. Attempting to join lobby (lobbyId = " + lobbyId + ")...");
                };

                // Register handler for 'Lobby successfully joined' feedback messages
                SteamClient.Lobby.OnLobbyJoined = (bool joinSuccess) =>
                {
                    if (joinSuccess == false)
                    {
                        Debug.Log("NetworkManager: (Client) ERROR! Failed to join lobby. The invitation may have expired.");
                        return;
                    }
                    
                    // The lobby owner becomes the remote player, and the lobby id becomes the
                    // session id.
                    LocalClientType = NetworkClientType.Client;

                    // The server that created the lobby. This will also be the same as the owner of the lobby.
                    ulong hostId = SteamClient.Lobby.Owner;

                    // The lobby owner will also be the person who created the lobby
                    string hostUsername = SteamClient.Friends.GetName(hostId);

                    Debug.Log("NetworkManager: (Client) Joined lobby successfully (hosted by " + hostUsername + " [steamId = " + hostId + "])");

                    // Update network handler
                    RemotePlayerSteamId = hostId;
                    // Read the lobby id before leaving the lobby, because Leave follows.
                    SessionId = SteamClient.Lobby.CurrentLobby;

                    // As a CLIENT we don't actually need this lobby open anymore -- all data is sent P2P -- nor do we need to allow other users to join the lobby.
                    SteamClient.Lobby.Leave(); 

                    // Register for lobby data transmission on channel 0
                    SteamClient.Networking.SetListenChannel(0, true);
                    EnableDataReceiving = true;

                    // Clear network stats
                    NetworkStats.ClearStats();

                    // Update UI
                    UIManager.Instance.OnNetwork_RemoteInvitationAccepted();
                };

                // Register handler for 'Lobby created' feedback messages
                SteamClient.Lobby.OnLobbyCreated = (bool createSuccess) =>
                {
                    // The host listens right away; the remote player id arrives later through
                    // OnPlayerJoined.
                    if (createSuccess == false)
                    {
                        return;
                    }


                    SteamClient.Networking.SetListenChannel(0, true);
                    EnableDataReceiving = true;

                    // Clear network stats
                    NetworkStats.ClearStats();
                };
            }
        }

        if (isValid)
        {
            Debug.Log("NetworkManager: Connected to steam as " + SteamClient.Username + ", SteamID: " + SteamClient.SteamId);
        }
        else
        {
            Debug.Log("NetworkManager: ERROR! Steam client is invalid. Is Steam running?");
        }
    }
    /// <summary>
    /// The reason is stored at once, while the teardown runs as a coroutine that stops if this
    /// object is destroyed.
    /// </summary>
    public void Disconnect(bool sendDisconnectSignal, DisconnectType disconnectReason)
    {
        LastDisconnectionType = disconnectReason;
        Timing.RunCoroutine(_Disconnect(sendDisconnectSignal).CancelWith(gameObject));
    }
    private IEnumerator<float> _Disconnect(bool sendDisconnectSignal)
    {
        // Prevent further reading of data
        EnableDataReceiving = false;

        // Store details about the remote player before we null them
        ulong prevRemotePlayerSteamID = RemotePlayerSteamId;
        // The ids are zeroed first, so IsPlayingOnline turns false at once and Update and
        // FixedUpdate stop. The saved copies address the last packets.
        ulong prevSessionId = SessionId;
        RemotePlayerSteamId = 0UL;
        SessionId = 0UL;

        // Only disconnect with steam if we have a valid steam client session running
        if (SteamClient != null && SteamClient.IsValid)
        {
            // Clear lobby
            if (SteamClient.Lobby.IsValid)
            {
                SteamClient.Lobby.Leave();
                Debug.Log("NetworkManager: Left Steam lobby.");
            }

            if (sendDisconnectSignal)
            {
                float elapsed = 0f;
                // The reliable disconnect packet is sent every frame for one second of unscaled
                // time.
                while (elapsed < 1f)
                {
                    PacketSendHandler.SendBytes(PacketType.Disconnect, null, 0, prevRemotePlayerSteamID, prevSessionId, Networking.SendType.Reliable);
                    elapsed += Time.unscaledDeltaTime;
                    yield return Timing.WaitForOneFrame;
                }
                Debug.Log("NetworkManager: Disconnect signal sent.");
            }

            // The channel and session are closed only after the signal loop ends.
            SteamClient.Networking.CloseChannel(prevRemotePlayerSteamID, 0);
            SteamClient.Networking.CloseSession(prevRemotePlayerSteamID);
            Debug.Log("NetworkManager: Closed session with remote player.");
        }

        LastReceived.Reset();
        NetworkTimeout = 0f;

        // Log UA event for network statistics (We do this before clearing them obviously)
        float sessionAveragePingMs = NetworkStats.CalculateSessionAveragePingMs();
        float sessionPacketLossPercentage = NetworkStats.CalculateSessionPacketLoss();

        Debug.Log("NetworkManager: Session ended (SessionAveragePingMs = " + sessionAveragePingMs + " ms, SessionPacketLoss: " + sessionPacketLossPercentage + ")");

        // The stats are read before ClearStats below; negative values skip the analytics event.
        if (sessionAveragePingMs >= 0 && sessionPacketLossPercentage >= 0)
        {
            string eventName = "NetworkStats";
            Dictionary<string, object> eventDict = new Dictionary<string, object>
            {
                { "SessionAveragePingMs", sessionAveragePingMs },
                { "SessionPacketLoss", sessionPacketLossPercentage }
            };
            AnalyticsResult analyticsResult = Analytics.CustomEvent(eventName, eventDict);
            if (Application.isEditor)
                Debug.Log("NetworkingManager: Attempted to send NetworkStats to Unity Analytics, received result: " + analyticsResult);
        }

        NetworkStats.ClearStats();

        Debug.Log("NetworkManager: Disconnect complete.");
    }

    #endregion
    #region Game World

    /// <summary>
    /// Forces two players. Player 1 is always the server and player 2 the client, whichever side is
    /// local.
    /// </summary>
    private void OnStoryLevelStart()
    {
        if (Player.PlayerCount == 1)
        {
              Player.PlayerCount = 2;
              Player.RegeneratePlayer(2);
        }

        serverPlayer = Player.GetByIndex(1);
        clientPlayer = Player.GetByIndex(2);

        switch (LocalClientType)
        {
            case NetworkClientType.Server:
                localPlayer = serverPlayer;
                remotePlayer = clientPlayer;
                break;

            case NetworkClientType.Client:
                localPlayer = clientPlayer;
                remotePlayer = serverPlayer;
                break;
        }

        // Only the remote player is driven by network input.
        remotePlayer.name += " RC"; // Remote Controlled
        remotePlayer.IsNetworkControlled = true;
        localPlayer.IsNetworkControlled = false;
        // Clear inputs on local player (will restore when localPlayer dies)
        localPlayer.input.SetInputIndex(0);

        // If we're the new client, we don't have authority by default
        authority.LocalPlayerIndex = localPlayer.PlayerIndex;

        // Automatic physics is turned off; DoPhysicsTick steps the scene through PhysicsSimulation
        // instead.
        Physics.autoSimulation = false;
        PhysicsSimulation.ResetPhysics();

        // Reset for next session
        {
            // Received data from an earlier level is dropped, so tick comparisons start from 0
            // again.
            LastReceived.LocalPlayerState = new PlayerState();
            LastReceived.RemotePlayerState = new PlayerState();
            LastReceived.RbStateGroup.ClearAllStates();
            LastReceived.RbStateGroupTickNumber = 0;
            LastReceived.ProcessingPending_WorldState = false;
            LastReceived.ProcessingPending_LocalPlayerState = false;
            LastReceived.ProcessingPending_RemotePlayerState = false;
        }
    }
    /// <summary>
    /// The message is built before processing, so its target scene is the local one until the
    /// remote player's target is compared against it. While fading or leaving the world select, the
    /// sent target is switched to the coming scene. NextSceneIndex is a build index during a fade,
    /// but a level number during the world select's transition, which is turned into the build
    /// index of "Level_N".
    /// </summary>
    private void UpdateSceneState()
    {
        // Create message
        var sceneState = new SceneState()
        {
            TickNumber = LocalTickNumber,

            CurrentSceneIndex = (byte)SceneManager.GetActiveScene().buildIndex,
            TargetSceneIndex = (byte)UIManager.Instance.CurrentSceneIndex,
            TimeScale = (byte)Time.timeScale,
        };

        // ---------------------------------------------------------
        // Process Incoming 'SceneState' Data
        // ---------------------------------------------------------
        if (LastReceived.ProcessingPending_SceneState)
        {
            // The flag is cleared first, so one received scene state starts at most one
            // transition.
            LastReceived.ProcessingPending_SceneState = false;
            // Global scene transition handling -- The level select screen isn't a scene BUT when we load into the "Menu" scene,
            // we need to ensure the Story World Select UI screen is enabled on scene load (Overriding 'first screen to activate' logic)
            // If the remote user's state shows we're transitioning to a different scene to the one we're currently in, initiate the transition.
            if (UIManager.Instance.ScreenIsFading == false &&
                sceneState.TargetSceneIndex != LastReceived.SceneState.TargetSceneIndex)
            {
                // From the Menu scene, the level number is parsed from a "Level_N" file name;
                // other names start no transition.
                string lastReceivedSceneFilePath = SceneUtility.GetScenePathByBuildIndex(LastReceived.SceneState.TargetSceneIndex);

                // If we're receiving a packet that we've loaded into the Menu scene
                if (lastReceivedSceneFilePath == "Assets/Scenes/Menu.unity")
                {
                    UIManager.Instance.ScreenToDisplayOnNextSceneLoad = UIScreenType.StoryWorldSelect;
                }

                // If we're in the "Menu" scene then transitioning MUST be done through the story world select screen
                if (SceneManager.GetActiveScene().name == "Menu")
                {
                    // The remote sends a build index; the world select takes the level number of "Level_N"
                    if (UIScreenStoryWorldSelect.Instance.IsTransitioningOutToStoryLevel == false &&
                        int.TryParse(System.IO.Path.GetFileNameWithoutExtension(lastReceivedSceneFilePath).Replace("Level_", ""), out int levelIndex))
                    {
                        UIScreenStoryWorldSelect.Instance.TransitionOutToLevel(levelIndex);
                    }
                }
                // Otherwise, we're in a gameplay scene and can transition using fade transition
                else
                {
                    UIManager.Instance.FadeOutToScene(LastReceived.SceneState.TargetSceneIndex, pauseGameOnFade: false);
                }
            }

            // Time scale
            if (sceneState.TargetSceneIndex == LastReceived.SceneState.TargetSceneIndex &&
                sceneState.TimeScale != LastReceived.SceneState.TimeScale &&
                GameManager.Instance != null)
            {
                // Pause
                if (LastReceived.SceneState.TimeScale == 0)
                {
                    // TimeScale travels as a byte, so 1 arrives as 1 and 0.5 arrives as 0. Only
                    // zero versus non-zero decides pause or resume.
                    UIManager.Instance.PauseGame();
                }
                // Resume
                else
                {
                    UIManager.Instance.ResumeGame();
                }
            }

        }
        
        // If we're currently fading or transitioning, override our message target scene index to update clients earlier
        if (UIManager.Instance.ScreenIsFading || UIScreenStoryWorldSelect.Instance.IsTransitioningOutToStoryLevel)
        {
            // Before its fade, the world select's transition keeps the level number (not a build index) in NextSceneIndex
            sceneState.TargetSceneIndex = (byte)(UIManager.Instance.FadingOutToScene || !UIScreenStoryWorldSelect.Instance.IsTransitioningOutToStoryLevel ? UIManager.Instance.NextSceneIndex
                : SceneUtility.GetBuildIndexByScenePath("Assets/Scenes/Level_" + UIManager.Instance.NextSceneIndex + ".unity"));
        }

        // Send this packet regardless of processing pending status
        PacketSendHandler.SendStruct(PacketType.SceneState, sceneState, RemotePlayerSteamId, SessionId, Networking.SendType.UnreliableNoDelay, sendRepeats_SceneState);
    }
    private void UpdateStoryLevelState()
    {
        // ---------------------------------------------------------
        // Process Incoming 'StoryLevelState' Data
        // ---------------------------------------------------------
        if (LastReceived.ProcessingPending_StoryLevelState)
        {
            // The client adopts the server's play time.
            LastReceived.ProcessingPending_StoryLevelState = false;

            // Play time adjustment
            if (LocalClientType == NetworkClientType.Client)
                GameManagerStory.Instance.PlayTime = LastReceived.StoryLevelState.PlayTime;

            // World state synchronization (Resetting world, etc.)
            if (LastReceived.StoryLevelState.WorldResetCount > GameManagerStory.Instance.WorldResetCount)
            {
                // World resets only move forward. Copying the count and resetting without
                // incrementing keeps both sides at the same count.
                GameManagerStory.Instance.WorldResetCount = LastReceived.StoryLevelState.WorldResetCount;
                GameManagerStory.Instance.ResetStoryWorld(incrementWorldResetCount: false);
            }
        }

        // Story-Level State packet
        if (sendStoryLevelState)
        {
            StoryLevelState storyLevelState = new StoryLevelState()
            {
                TickNumber = LocalTickNumber,
                WorldResetCount = GameManagerStory.Instance.WorldResetCount,
                PlayTime = GameManagerStory.Instance.PlayTime,
                SceneIndex = (byte)SceneManager.GetActiveScene().buildIndex
            };
            PacketSendHandler.SendStruct(PacketType.StoryLevelState, storyLevelState, RemotePlayerSteamId, SessionId, Networking.SendType.UnreliableNoDelay, sendRepeats_StoryLevelState);
        }
    }
    private void UpdatePlayerStates()
    {
        // ---------------------------------------------------------
        // Process Incoming 'PlayerState' Messages
        // ---------------------------------------------------------
        if (LastReceived.ProcessingPending_RemotePlayerState)
        {
            // The remote player's latest input is applied for every pending state.
            remotePlayer.ApplyPhysicsInput(LastReceived.RemotePlayerState.LastPhysicsInput);

            // Player state synchronization (Deaths, FX, etc.)
            if (remotePlayer.Alive && // If we're alive
                !LastReceived.RemotePlayerState.IsAlive && // And the remote player is dead under this message
                LastReceived.RemotePlayerState.WorldResetCount == GameManagerStory.Instance.WorldResetCount) // And the remote player is not a world reset behind us
            {
                // A death is applied only within the same world reset, so a death from before a
                // reset cannot kill the new life.
                remotePlayer.KillViaNetworkStateChange((DeathType)LastReceived.RemotePlayerState.LastDeathType); // Kill
            }

            LastReceived.ProcessingPending_RemotePlayerState = false;
        }

        // Only a client accepts a state for its own player, which lets the server kill the
        // client's player.
        if (LastReceived.ProcessingPending_LocalPlayerState && LocalClientType == NetworkClientType.Client)
        {
            // Player state synchronization (Deaths, FX, etc.)
            if (localPlayer.Alive && !LastReceived.LocalPlayerState.IsAlive) // If we're alive and the remote player is dead
            {
                localPlayer.KillViaNetworkStateChange((DeathType)LastReceived.LocalPlayerState.LastDeathType); // Kill
            }

            LastReceived.ProcessingPending_LocalPlayerState = false;
        }

        // Interval control
        if (sendIntervalTicks_PlayerStateMsgs < sendInterval_PlayerStates)
            return;

        // With an interval of 1, a state is sent every tick.
        sendIntervalTicks_PlayerStateMsgs = 0;

        // Send PlayerState message containing the last-recorded state of the local player (Used by both the client & server to equalize the states between the request independent simulation)
        PlayerState ourPlayerState = GetPlayerStateMsg(localPlayer);
        ourPlayerState.TickNumber = LocalTickNumber;
        PacketSendHandler.SendStruct(PacketType.PlayerState, ourPlayerState, RemotePlayerSteamId, SessionId, Networking.SendType.UnreliableNoDelay, sendRepeats_PlayerStates);

        // Server send 'predicted' state for client player
        if (LocalClientType == NetworkClientType.Server &&
            ServerHasAuthorityOverClientPlayer)
        {
            // While the server holds authority over the client player, it also sends its own
            // simulated state for that player.
            PlayerState predictedPlayerState = GetPlayerStateMsg(clientPlayer);
            predictedPlayerState.TickNumber = LocalTickNumber;
            PacketSendHandler.SendStruct(PacketType.PlayerState, predictedPlayerState, RemotePlayerSteamId, SessionId, Networking.SendType.UnreliableNoDelay, sendRepeats_PlayerStates);
        }
    }
    private void DoPhysicsTick()
    {
        // Assign first physics input to the ExecutionTickNumber of our current network frame
        localPlayer.PhysicsInput.ExecutionTickNumber = LocalTickNumber;

        // If there are no more PhysicsInput(s) waiting to be executed for the remote player, fall back to the predicted input
        if (remotePlayer.PhysicsInput_Prev.ExecutionTickNumber
            == remotePlayer.PhysicsInput.ExecutionTickNumber)
        {
            // When no new input has arrived, the previous remote input is repeated.
            remotePlayer.PhysicsInput = remotePlayer.PhysicsInput_Prev;
        }

        // Local input is recorded before PrePhysics and the simulation step, so the last record
        // matches what was simulated.
        localPlayer.RecordPrePhysicsInput();
        localPlayer.PrePhysics();
        remotePlayer.PrePhysics();
        PhysicsSimulation.Simulate();
    }
    private void PredictFutureState()
    {

    }

    #endregion
    #region Data Streaming

    private void ReceivePacket(ulong steamId, byte[] packet, int packetLength, int channel)
    {
        if (EnableDataReceiving == false)
            return;

        if (IsPlayingOnline == false)
            return;

        if (steamId != RemotePlayerSteamId)
            return;

        if (channel != 0)
            return;

        // Only packets that pass the sender, channel and AnalysePacket checks reset the timeout
        // below.
        if (PacketReceiveHandler.AnalysePacket(packet, packetLength) == false)
            return;

        // Note: At this point the packet is verified to be valid.
        // Handle it depending on the Packet Type

        NetworkTimeout = 0f; // Clear timeout

        switch (PacketReceiveHandler.PacketType)
        {
            // ---------------------------------------------------------
            case PacketType.Disconnect:
                Debug.Log("NetworkManager: Received disconnect signal from remote player.");
                Disconnect(sendDisconnectSignal: false, DisconnectType.RemotePlayerLeft);

                UIManager.Instance.OnNetwork_RemoteUserDisconnect();

                break;
            // ---------------------------------------------------------
            case PacketType.PingRequest:
                PingRequest pingRequest = PacketReceiveHandler.DeserializeStructData<PingRequest>();

                PingACK ack = new PingACK()
                {
                    ReturnedTimestamp = pingRequest.Timestamp,
                    TickNumber = pingRequest.TickNumber
                };
                PacketSendHandler.SendStruct(PacketType.PingAck, ack, RemotePlayerSteamId, SessionId, Networking.SendType.UnreliableNoDelay);
                break;
            // ---------------------------------------------------------
            case PacketType.PingAck:
                PingACK pingAck = PacketReceiveHandler.DeserializeStructData<PingACK>();
                // Round trip: the timestamp we sent comes back unchanged. For example, sent at
                // 10.00 s and returned at 10.08 s gives 80 ms.
                ping_Ms = (Time.realtimeSinceStartup - pingAck.ReturnedTimestamp) * 1000f;
                NetworkStats.LogPing(ping_Ms, pingAck.TickNumber);
                break;
            // ---------------------------------------------------------
            case PacketType.SceneState:
                SceneState incomingSceneState = PacketReceiveHandler.DeserializeStructData<SceneState>();
                // If the message isn't older than last received message
                if (incomingSceneState.TickNumber >= LastReceived.SceneState.TickNumber)
                {
                    // Using >= also accepts the repeated sends of the same tick.
                    LastReceived.SceneState = incomingSceneState;
                    LastReceived.ProcessingPending_SceneState = true;
                }
                break;
            // ---------------------------------------------------------
            case PacketType.NetworkRigidbodyStateMsg:
                // The packet contains information about certain network rigidbody states in the world, but not all
                NetworkRigidbodySerializer.Deserialize(PacketReceiveHandler.Payload, 0, PacketReceiveHandler.PayloadSize);

                // This can throw an 'index-out-of-bounds' if the scene index is invalid
                if (NetworkRigidbodySerializer.SceneIndex == SceneManager.GetActiveScene().buildIndex &&
                    NetworkRigidbodySerializer.WorldResetCount == GameManagerStory.Instance.WorldResetCount)
                {
                    // States are accepted only for the active scene and the same world reset
                    // count.
                    uint incomingTickNumber = NetworkRigidbodySerializer.TickNumber;

                    // If the message isn't older than last received message
                    if (incomingTickNumber >= LastReceived.RbStateGroupTickNumber)
                    {
                        // Compatibility caused by Interpolation
                        if (incomingTickNumber > LastReceived.RbStateGroupTickNumber)
                        {
                            // One tick's states can be split over several packets, one per group
                            // in Send. A newer tick starts a fresh set, while packets of the same
                            // tick are merged into it.
                            LastReceived.RbStateGroup.ClearAllStates();
                            LastReceived.RbStateGroupTickNumber = incomingTickNumber;
                        }
                       
                        // This way we can determine whether or not we're receiving the same set of network rigidbodies every tick. If the
                        // receive packet DOES contain an NetworkRigidbody, we overwrite the state data in lastReceivedWorldState. If it DOESN'T we just
                        // leave the old data in place
                        foreach (NetworkRigidbody e in NetworkRigidbodySerializer.NetworkRigidbodyStates.NetworkRigidbodies)
                        {
                            LastReceived.RbStateGroup.SetState(e, NetworkRigidbodySerializer.NetworkRigidbodyStates.GetState(e));
                        }

                        LastReceived.ProcessingPending_WorldState = true;
                    }
                }
                break;
            // ---------------------------------------------------------
            case PacketType.PlayerState:
                PlayerState incomingPlayerState = PacketReceiveHandler.DeserializeStructData<PlayerState>();
                // States from another scene or world reset are ignored.
                if (incomingPlayerState.SceneIndex == SceneManager.GetActiveScene().buildIndex &&
                    incomingPlayerState.WorldResetCount == GameManagerStory.Instance.WorldResetCount)
                // This can throw an 'index-out-of-bounds' if the scene index is invalid, or the playerIndex is invalid
                {
                    if (incomingPlayerState.PlayerIndex == remotePlayer.PlayerIndex)
                    {
                        // An older state for the remote player is dropped.
                        if (incomingPlayerState.TickNumber < LastReceived.RemotePlayerState.TickNumber)
                            break;

                        LastReceived.RemotePlayerState = incomingPlayerState;
                        LastReceived.ProcessingPending_RemotePlayerState = true;
                    }

                    if (incomingPlayerState.PlayerIndex == localPlayer.PlayerIndex &&
                        incomingPlayerState.TickNumber >= LastReceived.LocalPlayerState.TickNumber)
                    {
                        LastReceived.LocalPlayerState = incomingPlayerState;
                        LastReceived.ProcessingPending_LocalPlayerState = true;
                        return;
                    }
                }
                break;
            // ---------------------------------------------------------
            case PacketType.StoryLevelState:
                StoryLevelState incomingStoryLevelState = PacketReceiveHandler.DeserializeStructData<StoryLevelState>();

                // This can throw an 'index-out-of-bounds' if the scene index is invalid
                if (incomingStoryLevelState.SceneIndex == SceneManager.GetActiveScene().buildIndex &&
                    incomingStoryLevelState.TickNumber >= LastReceived.StoryLevelState.TickNumber)
                {
                    // If we're not in the same world reset state, all other informations doesn't matter -- States such as 'TimeOfDay' need to be reset before we can use a State Message as a refrence
                    if (GameManagerStory.Instance == null || 
                        GameManagerStory.Instance != null && incomingStoryLevelState.WorldResetCount >= GameManagerStory.Instance.WorldResetCount)
                    {
                        // A later world reset count is accepted as well. UpdateStoryLevelState
                        // then resets the world forward to match it.
                        LastReceived.StoryLevelState = incomingStoryLevelState;
                        LastReceived.ProcessingPending_StoryLevelState = true;
                    }
                }
                break;
            // ---------------------------------------------------------
            case PacketType.BadgeData:
                BadgeData incomingBadgeData = PacketReceiveHandler.DeserializeStructData<BadgeData>();

                if (incomingBadgeData.TickNumber >= LastReceived.RemotePlayerBadgeData.TickNumber)
                {
                    // The newest remote badge data decides which levels UILevelButton locks while
                    // online.
                    LastReceived.RemotePlayerBadgeData = incomingBadgeData;
                }
                break;
        }
    }
    /// <summary>
    /// The message carries alive state and last death type rather than a full world state; the
    /// receiver applies a change only when it sees one.
    /// </summary>
    private PlayerState GetPlayerStateMsg(Player player)
    {
        // Note: _Tick Number_ is assigned later
        PlayerState message = new PlayerState()
        {
            TickNumber = LocalTickNumber,
            WorldResetCount = GameManagerStory.Instance.WorldResetCount,

            // We send the plyerIndex, scene index, deathType, and wait for the remote player to detect the state change and apply it locally
            // instead of sending the current state of the player because attempting to apply WORLD states to remote players at a different clocktick is
            // very difficult as it can have multiple side effects
            SceneIndex = (byte)SceneManager.GetActiveScene().buildIndex,
            PlayerIndex = (byte)player.PlayerIndex,

            IsAlive = player.Alive,
            LastDeathType = (byte)player.LastDeathType
        };

        // The local PlayerPhysicsInputRecord list contains all the physics input states up until NOW (The last physics simulation tick)
        // So we use the most recent input here
        if (player.PhysicsInputRecords.Count > 0)
        {
            // With no records, LastPhysicsInput stays default.
            message.LastPhysicsInput = player.PhysicsInputRecords.Last();
        }

        return message;
    }

    #endregion
    #region Debug Utility Methods

    public void Debug_PlayOnline()
    {
        if (SteamClient == null)
        {
            InitializeSteamClient();
        }

        if (SteamClient.IsValid == false)
            return;

        // Register for lobby data transmission on channel 0
        SteamClient.Networking.SetListenChannel(0, true);
        EnableDataSending = true;
        EnableDataReceiving = true;

        // The two ids in SBMConstants are paired with each other.
        if (SteamClient.SteamId == SBMConstants.SteamID_Torviza_Dev1)
            RemotePlayerSteamId = SBMConstants.SteamID_Torviza_Dev2;
        if (SteamClient.SteamId == SBMConstants.SteamID_Torviza_Dev2)
            RemotePlayerSteamId = SBMConstants.SteamID_Torviza_Dev1;

        // Taken from the current minute plus one, which gives 1 to 60, so the session id is never
        // 0.
        SessionId = (ulong)DateTime.Now.Minute + 1;
        TimeoutEnabled = false;

        if (GameManagerStory.Instance != null)
        {
            OnStoryLevelStart();
            GameManagerStory.Instance.ResetStoryWorld(false);
        }
    }

    #endregion
}
