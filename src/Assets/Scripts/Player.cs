/*
 * Runs one player character and the shared roster of all players. Static helpers keep AllPlayers,
 * the red and blue team lists and bulk operations over every player. Input reaches PhysicsInput
 * from the local handler in Update or from ApplyPhysicsInput, and PrePhysics applies it;
 * FixedUpdate calls PrePhysics only when not playing online. Deaths go through Kill or
 * KillViaNetworkStateChange into KillImmediately, which uses SetRagdollMode to swap the live body
 * for its paired ragdoll. Respawn swaps back and resets the per-life timers and flags, and the
 * delayed respawn and input coroutines stop when the object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MEC;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

public class Player : PlayerBody, IOutOfBoundsResponse
{
	/// <summary>
	/// Number of players RegeneratePlayers builds, and the highest 1-based index that GetTeamSize
	/// and GetPlayersInTeam consider.
	/// </summary>
	public static int PlayerCount = 1;

	/// <summary>
	/// Roster of player instances, presized to MaxPlayers; RegeneratePlayer adds and removes
	/// entries, and OnDestroy also removes one.
	/// </summary>
	public static readonly List<Player> AllPlayers = new List<Player>(MaxPlayers);

	public bool Dead
	{
		get { return !Alive; }
	}
	
	public bool CapturedByWormhole
	{
		get { return wormholeSuckableMesh.SuckedIntoWormhole; }
	}

	/// <summary>
	/// These counts rescan AllPlayers with LINQ on every read.
	/// </summary>
	public static int LivingPlayerCount
	{
		get { return AllPlayers.Count(p => p.Alive); }
	}
	
	public static int DeadPlayerCount
	{
		get { return AllPlayers.Count(p => !p.Alive); }
	}
	
	public static int WormholeCapturedPlayerCount
	{
		get { return AllPlayers.Count(p => p.CapturedByWormhole); }
	}
    
    /// <summary>
    /// Seconds over which a long scream fades from volume 1 to 0.
    /// </summary>
    [SerializeField] float LongScreamVolumeFalloffTime = 1.4f;
    /// <summary>
    /// Minimum seconds between bleed screams in OnBleed; Respawn also starts the timer at this
    /// value so the first bleed after spawning screams at once.
    /// </summary>
    [SerializeField] float MinTimeBetweenScreams = 3f;
    /// <summary>
    /// Relative collision speed at or above which the impact voice plays on top of the collision
    /// sound effect.
    /// </summary>
    [SerializeField] float CollisionSpeedThreshold_OomfVoiceSound = 12f;
    
    [HideInInspector]
    public bool EffectsEnabled = true;
    [Header("Player")]
    public bool FirstInputReceived = false;
    [HideInInspector]
    public bool Alive = true;

    [Header("Audio")] [SerializeField] AudioSource AudioSource_Jump;
    [SerializeField] AudioSource AudioSource_Voice;
    [SerializeField] AudioMixerGroup AudioMixerGroup_VoiceDefault;
    [SerializeField] AudioMixerGroup AudioMixerGroup_VoiceUnderwater;
    [SerializeField] AudioClip SE_Collision;
    [SerializeField] AudioClip SE_BoneBreak_Neck;
    [SerializeField] List<AudioClip> V_JumpFail;
    [SerializeField] List<AudioClip> V_JumpSuccess;
    [SerializeField] List<AudioClip> V_Impact;
    [SerializeField] List<AudioClip> V_ScreamShort;
    [SerializeField] List<AudioClip> V_ScreamLong;
    [SerializeField] List<AudioClip> V_ImpaleNonLethal;
    [SerializeField] List<AudioClip> V_ImpaleLethal;
    
    [SerializeField] AnimationCurve CollisionSpeedVsVolume;
    /// <summary>
    /// Handle of the long-scream fade, killed on every voice request and on respawn so the fade
    /// cannot keep lowering a newer clip.
    /// </summary>
    CoroutineHandle ch_VoiceVolumeFade;

    private bool soundPending_grabOn;
    private bool soundPending_grabOff;
    /// <summary>
    /// Set by OnCollisionEnter and consumed by the next PrePhysics, so several collisions within
    /// one step give one sound using the last recorded speed and point.
    /// </summary>
    private bool soundPending_CollisionOof;

    [Header("Water")] [SerializeField] bool DrowningEnabled;
    [SerializeField] BubbleParticles mouthBubbleParticles;
    /// <summary>
    /// Fixed local offset reapplied each time the bubble emitter is moved between the body's mouth
    /// and the ragdoll's mouth.
    /// </summary>
    private static readonly Vector3 bubbleEmitterOffsetLocalPos = new Vector3(0.007f, 0f, -0.0275f);
    private static readonly Vector3 bubbleEmitterOffsetLocalEul = new Vector3(0f, 180f, 180f);
    /// <summary>
    /// Seconds of unbroken mouth submersion before a drowning death; surfacing resets the count to
    /// zero.
    /// </summary>
    private const float TimeToDrown = 10f;
    private float elapsed_DrownTime;
    
    const float InvincibilityTime = 0.3f;
    float elapsed_InvincibilityTime;
    
    float elapsed_ScreamTimer;

    [Header("Fire")] [SerializeField] bool BurningToDeathEnabled;
    
    
    [HideInInspector]
    public bool IsNetworkControlled;
    [HideInInspector]
    public List<PlayerPhysicsInput> PhysicsInputRecords;

    [Header("Debug")]
    [SerializeField] bool Debug_Kill;
    
    //Components
    [HideInInspector]
    public DeathType LastDeathType;
    [HideInInspector]
    public PlayerInputHandler input;
    [HideInInspector]
    public PlayerPhysicsInput PhysicsInput;
    [HideInInspector]
    public PlayerPhysicsInput PhysicsInput_Prev;

    [HideInInspector]
    public CameraTarget CamTarget;
    [HideInInspector]
    public PlayerLegs legs;
    [HideInInspector]
    public PlayerArms arms;
    [HideInInspector]
    public PlayerHead head;
    [HideInInspector]
    public PlayerRagdoll Ragdoll;
    [HideInInspector]
    public WormholeSuckableMesh wormholeSuckableMesh;

    //Static Data
    static List<int> PlayersInTeam_Red = new List<int>();
    /// <summary>
    /// Team lists hold 1-based player indices, and a player in neither list counts as Team.None;
    /// SetPlayerTeam replaces both list objects on every call.
    /// </summary>
    static List<int> PlayersInTeam_Blue = new List<int>();
    const int MaxPlayers = 4;
    
    //Const Data
    private static readonly Vector3 rb_chest_centerOfMass = new Vector3(0f, .1f, 0f);
    /// <summary>
    /// SpawnHeight is added to the flag's y position, and SpawnAngle is the z rotation in degrees
    /// given at spawn.
    /// </summary>
    private const float SpawnHeight = 0.73f;
    private const float SpawnAngle = 350f;
    /// <summary>
    /// Crouching rolls harder than standing: 35 against 30 torque per unit of roll input.
    /// </summary>
    private const float RollTorqueCrouching = 35f;
    private const float RollTorqueStanding = 30f;
    /// <summary>
    /// Reapplied to the chest rigidbody every step that input is applied.
    /// </summary>
    private const float MaxAngularVelocity = 7.25f;

    //Runtime Data
    private float lastCollisionSpeed;
    private Vector3 lastCollisionPoint;

    /// <summary>
    /// Kick impulse base, scaled by OnKickedForceFactor, which is clamped to 0.1..1, recovers 0.5
    /// per second and drops 0.3 per qualifying kick; for example 1 drops to 0.7, giving an impulse
    /// of 14, and climbs back to 1 in 0.6 s.
    /// </summary>
    const float OnKickedForce = 20f;
    /// <summary>
    /// Only when this is true, and the kicker is the player this one is grabbing, does a kick lower
    /// the force factor.
    /// </summary>
    private bool useOnKickedForceRecovery;
    const float OnKickedForceFactorMin = .1f;
    const float OnKickedForceFactorRecoveryRate = .5f;
    const float OnKickedForceFactorDecrement = .3f;
    const float MinTimeBetweenKickForces = .1f;
    private float OnKickedForceFactor = 1f;
    private float elapsed_TimeSinceLastKickForce;

    /// <summary>
    /// Fire screams are spaced by a random delay in this range while the head or chest burns.
    /// </summary>
    const float MinTimeBetweenBurnScreams = 0.5f;
    const float MaxTimeBetweenBurnScreams = 1.5f;
    private float timeUntilNextFireScream;
    private float elapsed_FireScreamTime;

    #region Static Methods

    /// <summary>
    /// Destroys any existing player with this index along with its ragdoll, then builds a fresh
    /// body and ragdoll pair from the prefabs, tags both with the index and adds the body to
    /// AllPlayers.
    /// </summary>
    public static void RegeneratePlayer(int playerIndex)
    {
	    
	    Player player = Player.GetByIndex(playerIndex);
	    if (player != null)
	    {
		    AllPlayers.Remove(player);
		    Destroy(player.gameObject);
		    Destroy(player.Ragdoll.gameObject);
	    }
	    
	    Player newPlayer =
		    PrefabHandler.GetPrefab("Prefabs/Player/Player").GetComponent<Player>();
	    newPlayer.PlayerIndex = playerIndex;
	    newPlayer.name = "Player " + playerIndex;
	    
	    newPlayer.Ragdoll = PrefabHandler.GetPrefab("Prefabs/Player/PlayerRagdoll").GetComponent<PlayerRagdoll>();
	    newPlayer.Ragdoll.PlayerIndex = playerIndex;
	    newPlayer.Ragdoll.name = "Player " + playerIndex + " Ragdoll";
	    
	    AllPlayers.Add(newPlayer);
    }

    /// <summary>
    /// Indices are 1-based, so PlayerCount 2 regenerates players 1 and 2.
    /// </summary>
    public static void RegeneratePlayers()
    {
        for (int i = 0; i < PlayerCount; i++)
        {
            RegeneratePlayer(i + 1);
        }
    }
    
    /// <summary>
    /// Linear scan that returns the first match, or null when no player has the index.
    /// </summary>
    public static Player GetByIndex(int playerIndex)
    {
        foreach (Player player in AllPlayers)
        {
            if (player.PlayerIndex == playerIndex)
            {
                return player;
            }
        }

        return null;
    }

    /// <summary>
    /// Maps a hit collider to its owning player by checking each player's Colliders, or returns
    /// null.
    /// </summary>
    public static Player GetByCollider(Collider collider)
    {
        for (int i = 0; i < AllPlayers.Count; i++)
        {
            if (AllPlayers[i].Colliders.Contains(collider))
            {
                return AllPlayers[i];
            }
        }

        return null;
    }
    
    /// <summary>
    /// Cancels any delayed respawn first so a pending coroutine cannot move the player again, then
    /// places each player at the flag matching its own index and unfreezes it.
    /// </summary>
    public static void RespawnAll()
    {
        foreach (Player player in AllPlayers)
        {
            player.CancelPendingRespawn();
            PlayerSpawnFlag spawnFlag = PlayerSpawnFlag.GetSpawnFlagByPlayerIndex(player.PlayerIndex);
            player.Respawn(spawnFlag.transform.position);
            player.SetFrozen(false);
        }
    }

    public static void ClearAllPendingRespawns()
    {
        foreach (Player player in AllPlayers)
        {
            player.CancelPendingRespawn();
        }
    }
    
    public static void ClearAllPendingRagdollDespawns()
    {
        foreach (Player player in AllPlayers)
        {
            player.Ragdoll.CancelPendingDespawn();
        }
    }

    public static void SetAllInputEnabled(bool enabled)
    {
        foreach (Player player in AllPlayers)
        {
            player.input.enabled = enabled;
        }
    }
    
    /// <summary>
    /// Each player starts its own delayed-enable coroutine; earlier ones are not cancelled.
    /// </summary>
    public static void SetAllInputEnabledAfterTime(float time)
    {
        foreach (Player player in AllPlayers)
        {
            player.SetInputEnabledAfterTime(time);
        }
    }

    public static void SetAllFrozen(bool frozen)
    {
        foreach (Player player in AllPlayers)
        {
            player.SetFrozen(frozen);
        }
    }

    public static void SetAllCrunchyNecks(bool crunchyNecks)
    {
        foreach (Player player in AllPlayers)
        {
            player.head.NeckIsBreakable = crunchyNecks;
        }
    }

    public static void SetAllSweatyHands(bool sweatyHands)
    {
        foreach (Player player in AllPlayers)
        {
            player.arms.GrabStaminaEnabled = sweatyHands;
        }
    }

    /// <summary>
    /// Red and Blue add to one list and remove from the other, and None removes from both.
    /// </summary>
    public static void SetPlayerTeam(int playerIndex, Team team)
    {
        switch (team)
        {
            case Team.Red:
                PlayersInTeam_Red.Add(playerIndex);
                PlayersInTeam_Blue.Remove(playerIndex);
                break;
            case Team.Blue:
                PlayersInTeam_Blue.Add(playerIndex);
                PlayersInTeam_Red.Remove(playerIndex);
                break;
            case Team.None:
                PlayersInTeam_Blue.Remove(playerIndex);
                PlayersInTeam_Red.Remove(playerIndex);
                break;
        }

        // List.Remove drops only one occurrence and Add does not check for existing entries, so
        // Distinct collapses repeats: adding player 2 to Red twice gives {2,2} and then {2}.
        PlayersInTeam_Red = PlayersInTeam_Red.Distinct().ToList();
        PlayersInTeam_Blue = PlayersInTeam_Blue.Distinct().ToList();
    }

    /// <summary>
    /// Red is checked first, so an index listed in both lists reports Red.
    /// </summary>
    public static Team GetPlayerTeam(int playerIndex)
    {
        if (PlayersInTeam_Red.Contains(playerIndex))
        {
            return Team.Red;
        }

        if (PlayersInTeam_Blue.Contains(playerIndex))
        {
            return Team.Blue;
        }

        return Team.None;
    }

    /// <summary>
    /// Counts indices 1..PlayerCount whose team matches, so entries above PlayerCount are ignored
    /// here.
    /// </summary>
    public static int GetTeamSize(Team team)
    {
        int size = 0;
        for (int i = 1; i <= PlayerCount; i++)
        {
            if (GetPlayerTeam(i) == team)
            {
                size++;
            }
        }
        return size;
    }

    public static int[] GetPlayersInTeam(Team team)
    {
        switch (team)
        {
            case Team.Red:
                return PlayersInTeam_Red.ToArray();
            case Team.Blue:
                return PlayersInTeam_Blue.ToArray();
            default:
                // Players not in either list; for example PlayerCount 3 with Red {1} and Blue
                // empty gives {2, 3}.
                return Enumerable.Range(1, PlayerCount).Except(PlayersInTeam_Blue).Except(PlayersInTeam_Red).ToArray();
        }
    }
    
    #endregion
    
    /// <summary>
    /// Kills any pending respawn first, so only the latest request runs.
    /// </summary>
    public void RespawnAtRandomAvailableFlag(float respawnDelay)
	{
		Timing.KillCoroutines(ch_RespawnPlayer);
		ch_RespawnPlayer = Timing.RunCoroutine(_RespawnPlayerAtRandomAvailableFlag(respawnDelay).CancelWith(gameObject));
	}

	CoroutineHandle ch_RespawnPlayer;
	/// <summary>
	/// Waits respawnDelay seconds frame by frame, then spawns at a random unblocked flag.
	/// </summary>
	IEnumerator<float> _RespawnPlayerAtRandomAvailableFlag(float respawnDelay)
	{
		if (respawnDelay > 0)
		{
			float elapsed = 0;
			while (elapsed < respawnDelay)
			{
				elapsed += Time.deltaTime;
				yield return Timing.WaitForOneFrame;
			}
		}

		List<PlayerSpawnFlag> unblockedSpawners = PlayerSpawnFlag.GetUnblockedSpawners();

		if (unblockedSpawners.Count > 0)
		{
			PlayerSpawnFlag spawner = unblockedSpawners[UnityEngine.Random.Range(0, unblockedSpawners.Count)];
			Respawn(spawner.transform.position);
		}
		else
		{
			// With no free flag it schedules another attempt 0.5 s later, repeating until a flag
			// frees up or the respawn is cancelled.
			RespawnAtRandomAvailableFlag(0.5f);
		}
	}
	
	public void CancelPendingRespawn()
	{
		Timing.KillCoroutines(ch_RespawnPlayer);
	}
	
	CoroutineHandle ch_SetInputEnabledAfterTime;
	public void SetInputEnabledAfterTime(float time)
	{
		ch_SetInputEnabledAfterTime = Timing.RunCoroutine(_SetInputEnabledAfterTime(time).CancelWith(gameObject));
	}

	/// <summary>
	/// The do-while waits at least one frame even when time is zero or negative.
	/// </summary>
	IEnumerator<float> _SetInputEnabledAfterTime(float time)
	{
		float elapsed = 0;
		do
		{
			elapsed += Time.deltaTime;
			yield return Timing.WaitForOneFrame;
		} while (elapsed < time);
		input.enabled = true;
	}
	
	/// <summary>
	/// Caches sibling and child components, subscribes OnBleed, and hooks the wormhole capture
	/// handler before setting the chest's centre of mass.
	/// </summary>
	void Awake()
    {
	    base.Awake();
	    
	    PhysicsInputRecords = new List<PlayerPhysicsInput>();

	    legs = GetComponent<PlayerLegs>();
	    arms = GetComponent<PlayerArms>();
	    head = GetComponentInChildren<PlayerHead>();
	    input = GetComponent<PlayerInputHandler>();

	    CamTarget = GetComponentInChildren<CameraTarget>();

	    if (Event_OnBleed == null)
	    {
		    Event_OnBleed = new UnityEvent();
	    }
	    Event_OnBleed.AddListener(OnBleed);

	    wormholeSuckableMesh = GetComponentInChildren<WormholeSuckableMesh>(true);
	    // On capture, every grab involving this player is released, camera tracking stops after 3
	    // s, and drowning and burning deaths are disabled with ignition reset until Respawn turns
	    // them back on.
	    wormholeSuckableMesh.OnSuckedIn += wormhole =>
	    {
		    arms.DestroyGrabJoint();
		    foreach (Player player in AllPlayers)
		    {
			    if (player.arms.GetGrabbedPlayer() == this)
			    {
				    player.arms.DestroyGrabJoint();
			    }
		    }
		    CamTarget.SetTrackingEnabledAfterTime(false, 3f);

		    DrowningEnabled = false;
		    BurningToDeathEnabled = false;
		    
		    foreach (Flammable flammable in flammables)
		    {
			    flammable.ResetIgnition();
		    }
	    };

		rb_chest.centerOfMass = rb_chest_centerOfMass;
    }

    /// <summary>
    /// Keeps the roster free of destroyed players and takes the separate ragdoll object down with
    /// the body.
    /// </summary>
    void OnDestroy()
    {
	    AllPlayers.Remove(this);
	    if (Ragdoll != null)
	    {
		    Destroy(Ragdoll.gameObject);
	    }
    }

    /// <summary>
    /// Starts as the visible live body with the ragdoll hidden and frozen.
    /// </summary>
    void Start()
    {
	    SetRagdollMode(false);
    }

    /// <summary>
    /// When playing online PrePhysics is not run from here.
    /// </summary>
    void FixedUpdate()
	{
		if (!NetworkManager.Instance.IsPlayingOnline)
		{
			PrePhysics();
		}
	}
	
	void Update()
	{
		if (!IsNetworkControlled)
		{
			// Network-controlled players keep whatever PhysicsInput ApplyPhysicsInput last set.
			PhysicsInput.RollAmount = input.GetAxis_Roll();
			PhysicsInput.LegsExtended = input.GetButton_Jump();
			PhysicsInput.Grabbing = input.GetButton_Grab();

			// Only the first roll, jump press or grab press notifies GameManager; Respawn clears
			// the flag so the next life reports again.
			if (!FirstInputReceived && (input.GetAxis_Roll() != 0 || input.GetButtonDown_Jump() || input.GetButtonDown_Grab()))
			{
				FirstInputReceived = true;
				GameManager.Instance.OnPlayerFirstInput(this);
			}
		}

		// Counts up only until it passes 0.3 s.
		if (elapsed_InvincibilityTime <= InvincibilityTime)
		{
			elapsed_InvincibilityTime += Time.deltaTime;
		}
		
		// Editor-only test kill: the 5 key or the inspector toggle kills with a broken neck once
		// and then clears the toggle.
		if (Application.isEditor)
		{
			if (Input.GetKeyDown(KeyCode.Alpha5))
			{
				Debug_Kill = true;
			}
		
			if (Debug_Kill && Alive)
			{
				Debug_Kill = false;
				Kill(DeathType.BrokenNeck);
			}
		}
	}

    void LateUpdate()
    {
	    base.LateUpdate();
    }

    /// <summary>
    /// Only the first contact point is kept.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
	    lastCollisionSpeed = collision.relativeVelocity.magnitude;
	    lastCollisionPoint = collision.contacts[0].point;
	    soundPending_CollisionOof = true;
	}

    /// <summary>
    /// When the count passes 1000 the oldest entry is dropped, so the history holds at most the
    /// latest 1000 inputs.
    /// </summary>
    public void RecordPrePhysicsInput()
    {
	    PhysicsInputRecords.Add(PhysicsInput);

	    if (PhysicsInputRecords.Count > 1000)
	    {
		    PhysicsInputRecords.RemoveAt(0);
	    }
    }

    /// <summary>
    /// Applies the stored input to limbs and chest, then updates the kick factor, drowning,
    /// burning, voice routing and pending sounds.
    /// </summary>
    public void PrePhysics()
    {
	    arms.PrePhysics();
	    legs.PrePhysics();

		// Both kick timers advance every step, even while dead or frozen.
		elapsed_TimeSinceLastKickForce += Time.fixedDeltaTime;
	    OnKickedForceFactor = Mathf.Clamp(OnKickedForceFactor + (OnKickedForceFactorRecoveryRate * Time.fixedDeltaTime),
		    OnKickedForceFactorMin, 1f);
	    
	    // Dead or frozen players keep their limbs and chest free of input.
	    if (Alive && !Frozen)
	    {
		    legs.SetExtended(PhysicsInput.LegsExtended);

		    // Roll input is negated before becoming z torque; for example RollAmount 1 while
		    // crouching with a 0.02 s step gives an impulse of -0.7.
		    float roll = (PhysicsInput.LegsExtended ? RollTorqueStanding : RollTorqueCrouching) * (-PhysicsInput.RollAmount) * Time.fixedDeltaTime;
		    rb_chest.AddTorque(0f, 0f, roll, ForceMode.Impulse);
		    rb_chest.maxAngularVelocity = MaxAngularVelocity;

		    arms.UpdateGrabbing(PhysicsInput.Grabbing);
	    }

	    PhysicsInput_Prev = PhysicsInput;

	    if (Alive)
	    {
		    if (!CapturedByWormhole)
		    {
			    // Bubbles show whenever the mouth is under water; the drown timer runs only while
			    // DrowningEnabled is set.
			    if (SubmersionChecker_Mouth.IsSubmersed)
			    {
				    mouthBubbleParticles.SetEmissionEnabled(true);

				    if (DrowningEnabled)
				    {
					    elapsed_DrownTime += Time.deltaTime;
					    if (elapsed_DrownTime >= TimeToDrown)
					    {
						    Kill(DeathType.Drowning);
					    }
				    }
			    }
			    else
			    {
				    elapsed_DrownTime = 0;
				    mouthBubbleParticles.SetEmissionEnabled(false);
			    }

			    // A burn factor of 1 or more is lethal while burning deaths are enabled.
			    if (BurningToDeathEnabled && CurrentBurnFactor >= 1f)
			    {
				    Kill(DeathType.Burning);
			    }
		    }
	    }

	    elapsed_ScreamTimer += Time.deltaTime;

	    if (Alive)
	    {
		    // The voice follows whichever mouth is active, the body's while alive and the
		    // ragdoll's once dead, switching to the underwater mixer when that mouth is submerged.
		    AudioSource_Voice.outputAudioMixerGroup = SubmersionChecker_Mouth.IsSubmersed
			    ? AudioMixerGroup_VoiceUnderwater
			    : AudioMixerGroup_VoiceDefault;
	    }
	    else
	    {
		    AudioSource_Voice.outputAudioMixerGroup = Ragdoll.SubmersionChecker_Mouth.IsSubmersed
			    ? AudioMixerGroup_VoiceUnderwater
			    : AudioMixerGroup_VoiceDefault;
	    }

        // Collision sounds, wetness, burning and fire screams are skipped while dead, captured or
        // with effects disabled.
        if (!Alive || CapturedByWormhole || !EffectsEnabled)
	    {
		    return;
	    }

	    if (soundPending_CollisionOof)
	    {
		    soundPending_CollisionOof = false;
		    // The collision volume comes from the speed curve.
		    AudioManager.Instance.PlayClipAtPosition(SE_Collision, lastCollisionPoint, CollisionSpeedVsVolume.Evaluate(lastCollisionSpeed));
		    if (lastCollisionSpeed >= CollisionSpeedThreshold_OomfVoiceSound)
		    {
			    PlayVoiceSound(VoiceType.Impact);
		    }
	    }
	    
	    UpdateWetness(Time.fixedDeltaTime);
	    UpdateBurning(Time.fixedDeltaTime);
	    // A fire strength of 0.25 or more on the head or chest counts as burning; because the
	    // delay starts at 0, the first scream plays on the first burning step and later ones wait
	    // 0.5–1.5 s.
	    if (flammable_head.CurrentFireStrength >= .25f || flammable_chest.CurrentFireStrength >= .25f)
	    {
		    elapsed_FireScreamTime += Time.fixedDeltaTime;
		    if (elapsed_FireScreamTime >= timeUntilNextFireScream)
		    {
			    elapsed_FireScreamTime = 0f;
			    timeUntilNextFireScream = UnityEngine.Random.Range(MinTimeBetweenBurnScreams, MaxTimeBetweenBurnScreams);
			    PlayVoiceSound(VoiceType.ImpaleNonLethal);
		    }
	    }
	    else
	    {
		    // Resetting the delay to 0 makes the next ignition scream immediately.
		    elapsed_FireScreamTime = 0;
		    timeUntilNextFireScream = 0f;
	    }
    }

    /// <summary>
    /// Order matters: limbs are reset and any player holding this ragdoll is released before the
    /// ragdoll is reset, then the body is moved, per-life state is restored, and velocities are
    /// cleared before leaving ragdoll mode and unfreezing.
    /// </summary>
    private void Respawn(Vector3 spawnPosition)
    {
		arms.ResetArms();
		legs.ResetLegs();
		head.ResetHead();
		
		Player holdingPlayer = AllPlayers.FirstOrDefault(p => p.arms.GetGrabbedRagdoll() == Ragdoll);
		if (holdingPlayer != null)
		{
			holdingPlayer.arms.DestroyGrabJoint();
		}
		
		Ragdoll.OnPlayerRespawn();

		// For example a flag at y 2 places the body at y 2.73, tilted to 350 degrees about z.
		transform.position = spawnPosition + new Vector3(0, SpawnHeight, 0);
		transform.rotation = Quaternion.Euler(0, 0, SpawnAngle);

		DrowningEnabled = true;
		elapsed_DrownTime = 0f;
		
		mouthBubbleParticles.ResetEmission();

		BurningToDeathEnabled = true;

		CamTarget.TrackingEnabled = true;
		
		soundPending_CollisionOof = false;
		soundPending_grabOn = false;
		soundPending_grabOff = false;
		elapsed_ScreamTimer = MinTimeBetweenScreams;

		// Stops any scream fade and restores full voice volume so the new life does not start
		// muted.
		Timing.KillCoroutines(ch_VoiceVolumeFade);
		AudioSource_Voice.volume = 1f;
		AudioSource_Voice.Stop();
		
		elapsed_TimeSinceLastKickForce = 0f;
		OnKickedForceFactor = 1f;
		
		Alive = true;
		FirstInputReceived = false;

	    ClearVelocities();

	    SetRagdollMode(false);
	    SetFrozen(false);

	    // A short neck grace period covers the landing right after spawn.
	    head.SetNeckInvincibleForTime(0.5f);

	    GameManager.Instance.OnPlayerRespawned(this);
    }

    /// <summary>
    /// Network-controlled players ignore local kills; their deaths arrive through
    /// KillViaNetworkStateChange.
    /// </summary>
    public void Kill(DeathType deathType)
	{
		if (IsNetworkControlled)
		{
			return;
		}

		KillImmediately(deathType);
	}

    private void KillImmediately(DeathType deathType)
    {
	    // Repeat calls after death return here, so drowning or burning checks that fire again
	    // cannot double-count a death.
	    if (!Alive)
	    {
		    return;
	    }

	    Alive = false;
	    LastDeathType = deathType;
	    Debug.Log("Player " + PlayerIndex + ": killed by " + deathType + " at " + this.transform.position);

	    GameManager.Instance.OnPlayerDeath(this, deathType);

	    // The ragdoll takes over from the body's current pose and velocities before the death
	    // sound plays.
	    SetRagdollMode(true);
	    mouthBubbleParticles.SetEmissionEnabled(false);

	    switch (deathType)
	    {
		    case DeathType.Falling:
			    PlayVoiceSound(VoiceType.ScreamLong);
			    break;
		    case DeathType.Impalement:
			    PlayVoiceSound(VoiceType.ImpaleLethal);
			    break;
		    case DeathType.Drowning:
			    PlayVoiceSound(VoiceType.ScreamShort);
			    break;
		    case DeathType.BrokenNeck:
			    // A broken neck stops the voice, plays the snap at the head with a slight random
			    // pitch, and vibrates both controller motors.
			    PlayVoiceSound(VoiceType.Silence);
			    AudioManager.Instance.PlayClipAtPosition(SE_BoneBreak_Neck,
				    bp_head.transform.position, 1f, UnityEngine.Random.Range(0.95f, 1.05f));
			    ControllerVibration.Vibrate(PlayerIndex, ControllerVibration.MotorSide.Left, 1, 0.2f);
			    ControllerVibration.Vibrate(PlayerIndex, ControllerVibration.MotorSide.Right, 1, 0.3f);
			    break;
		    case DeathType.Explosion:
			    PlayVoiceSound(VoiceType.ImpaleLethal);
			    break;
		    case DeathType.Burning:
			    PlayVoiceSound(VoiceType.ImpaleLethal);
			    break;
	    }
    }
    
    /// <summary>
    /// Bleed screams are limited to one per MinTimeBetweenScreams seconds while alive.
    /// </summary>
    void OnBleed()
    {
	    if (Alive && (this.elapsed_ScreamTimer >= MinTimeBetweenScreams))
	    {
		    this.elapsed_ScreamTimer = 0;
		    PlayVoiceSound(VoiceType.ImpaleNonLethal);
	    }
    }

    public void OutOfBoundsResponse()
    {
	    Kill(DeathType.Falling);
    }
    
    /// <summary>
    /// Vibration and a head kick reaction happen on every kick while alive; the push is skipped if
    /// a push was applied less than 0.1 s earlier.
    /// </summary>
    public void OnBodyPartKicked(Player kicker, BodyPartType kickedBodyPart)
    {
	    if (Alive)
	    {
		    ControllerVibration.Vibrate(PlayerIndex, ControllerVibration.MotorSide.Left, 0.6f, 0.1f);
		    ControllerVibration.Vibrate(PlayerIndex, ControllerVibration.MotorSide.Right, 0.6f, 0.1f);
		    
			if (elapsed_TimeSinceLastKickForce >= MinTimeBetweenKickForces)
			{
			    if (useOnKickedForceRecovery)
			    {
				    if (arms.GetGrabbedPlayer() == kicker)
				    {
					    OnKickedForceFactor = Mathf.Clamp(OnKickedForceFactor - OnKickedForceFactorDecrement, 
						    OnKickedForceFactorMin, 1f);
				    }
			    }
			    
			    elapsed_TimeSinceLastKickForce = 0f;
				// The push is along the kicker's negative up axis.
				rb_chest.AddForce(OnKickedForce * OnKickedForceFactor * -kicker.transform.up, ForceMode.Impulse);
			}

			if (kickedBodyPart == BodyPartType.Head)
		    {
				head.OnKicked();
		    }
	    }
    }

    /// <summary>
    /// Picks a random clip for the voice type at a random pitch in the configured range; a request
    /// other than ImpaleLethal or the default value is dropped while a pain or scream clip is still
    /// playing.
    /// </summary>
    public void PlayVoiceSound(VoiceType voice)
    {
	    Timing.KillCoroutines(ch_VoiceVolumeFade);
	    AudioSource_Voice.volume = 1f;

	    //Determine which set of clips to use
	    List<AudioClip> clips = null;
	    switch (voice)
	    {
		    case VoiceType.Impact:
			    clips = V_Impact;            
			    break;
		    case VoiceType.ImpaleLethal:
			    clips = V_ImpaleLethal;            
			    break;
		    case VoiceType.ImpaleNonLethal:
			    clips = V_ImpaleNonLethal;            
			    break;
		    case VoiceType.JumpFail:
			    clips = V_JumpFail;
			    break;
		    case VoiceType.JumpSuccess:
			    clips = V_JumpSuccess;
			    break;
		    case VoiceType.ScreamLong:
			    clips = V_ScreamLong;
			    // The long scream starts its fade here.
			    ch_VoiceVolumeFade =
				    AudioSource_Voice.FadeVolume(1f, 0f, LongScreamVolumeFalloffTime);
			    break;
		    case VoiceType.ScreamShort:
			    clips = V_ScreamShort;
			    break;
		    // Silence only stops the current clip, so nothing new plays.
		    case VoiceType.Silence:
			    clips = null;
			    AudioSource_Voice.Stop();
			    break;
	    }

	    //Priority & overwrite checks
	    if (AudioSource_Voice.isPlaying)
	    {
		    // Ongoing impale and scream clips take priority over lesser requests.
		    AudioClip currentClip = AudioSource_Voice.clip;
		    if (V_ImpaleNonLethal.Contains(currentClip) || V_ImpaleLethal.Contains(currentClip) ||
		        V_ScreamShort.Contains(currentClip) || V_ScreamLong.Contains(currentClip))
		    {
			    if (voice != VoiceType.ImpaleLethal &&
			        voice != default(VoiceType))
			    {
				    return;
			    }
		    }
	    }

	    if (clips != null)
	    {
		    // Random.Range with integers excludes the upper bound, so any index in the list can be
		    // picked.
		    int randomIndex = UnityEngine.Random.Range(0, clips.Count);
            
		    AudioSource_Voice.Stop();
		    AudioSource_Voice.clip = clips[randomIndex];
            AudioSource_Voice.pitch = UnityEngine.Random.Range(SBMConstants.SBM_Voice_Pitch_Min, SBMConstants.SBM_Voice_Pitch_Max);
		    AudioSource_Voice.PlayOneShot(clips[randomIndex]);
	    }
    }
    
    /// <summary>
    /// Matches the ragdoll to the live body so the swap is seamless, copying the root and every
    /// limb transform before the velocities.
    /// </summary>
    void CopyPoseToRagdoll()
    {
	    transform.CopyTo(Ragdoll.transform);
	    
	    bp_head.transform.CopyTo(Ragdoll.bp_head.transform);
	    bp_arm_upper_R.transform.CopyTo(Ragdoll.bp_arm_upper_R.transform);
	    bp_arm_upper_L.transform.CopyTo(Ragdoll.bp_arm_upper_L.transform);
	    bp_arm_lower_R.transform.CopyTo(Ragdoll.bp_arm_lower_R.transform);
	    bp_arm_lower_L.transform.CopyTo(Ragdoll.bp_arm_lower_L.transform);
	    bp_hips.transform.CopyTo(Ragdoll.bp_hips.transform);
	    bp_thigh_R.transform.CopyTo(Ragdoll.bp_thigh_R.transform);
	    bp_thigh_L.transform.CopyTo(Ragdoll.bp_thigh_L.transform);
	    bp_shin_R.transform.CopyTo(Ragdoll.bp_shin_R.transform);
	    bp_shin_L.transform.CopyTo(Ragdoll.bp_shin_L.transform);

	    Ragdoll.SetBodyPartVelocities(BodyPartType.Head, rb_head.velocity, rb_head.angularVelocity);
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Chest, rb_chest.velocity, rb_chest.angularVelocity);
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Thigh_L, rb_thigh_L.velocity, rb_thigh_L.angularVelocity);
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Thigh_R, rb_thigh_R.velocity, rb_thigh_R.angularVelocity);
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Shin_L, rb_shin_L.velocity, rb_shin_L.angularVelocity);
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Shin_R, rb_shin_R.velocity, rb_shin_R.angularVelocity);
	    // Arms and hips take the chest's linear velocity at their position and no angular
	    // velocity.
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Arm_Upper_L, rb_chest.GetPointVelocity(bp_arm_upper_L.transform.position), Vector3.zero);
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Arm_Upper_R, rb_chest.GetPointVelocity(bp_arm_upper_R.transform.position), Vector3.zero);
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Arm_Lower_L, rb_chest.GetPointVelocity(bp_arm_lower_L.transform.position), Vector3.zero);
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Arm_Lower_R, rb_chest.GetPointVelocity(bp_arm_lower_R.transform.position), Vector3.zero);
	    Ragdoll.SetBodyPartVelocities(BodyPartType.Hips, rb_chest.GetPointVelocity(bp_hips.transform.position), Vector3.zero);
	    
	}

	/// <summary>
	/// True hands control to the ragdoll and false hands it back; the false branch does not
	/// unfreeze the body, which Respawn does afterwards.
	/// </summary>
	public void SetRagdollMode(bool isRagdollMode)
    {
	    if (isRagdollMode)
	    {
		    // The pose is copied while the body is still visible and unfrozen.
		    CopyPoseToRagdoll();

		    arms.DestroyGrabJoint();

		    // The bubble emitter moves with the active mouth so underwater bubbles keep coming
		    // from the visible head.
		    mouthBubbleParticles.transform.parent = Ragdoll.MouthTransform;
		    mouthBubbleParticles.transform.localPosition = bubbleEmitterOffsetLocalPos;
		    mouthBubbleParticles.transform.localEulerAngles = bubbleEmitterOffsetLocalEul;

		    // Wetness, burn level, per-part fire state and worn items carry over so the ragdoll
		    // looks the same, and grabs on the body parts are released.
		    Ragdoll.CurrentWetnessFactor = CurrentWetnessFactor;
		    Ragdoll.CurrentBurnFactor = CurrentBurnFactor;
		    foreach (BodyPart bodyPart in BodyParts)
		    {
			    bodyPart.ClearGrabbedByPlayers();
			    if (bodyPart.AttachedFlammable != null)
			    {
				    bodyPart.AttachedFlammable.TransferFlammableState(Ragdoll.GetBodyPart(bodyPart.PartType).AttachedFlammable);
			    }
		    }
			
		    foreach (ItemWearable wearable in GetComponentsInChildren<ItemWearable>())
		    {
			    wearable.AttachToRagdoll(Ragdoll);
		    }

		    // The body is hidden and frozen while the ragdoll is shown and simulated.
		    SetVisible(false);
		    SetFrozen(true);
		    
		    Ragdoll.SetVisible(true);
		    Ragdoll.SetFrozen(false);
		    
		    
	    }
	    else
	    {
		    Ragdoll.SetVisible(false);
		    Ragdoll.SetFrozen(true);
		    
		    // Limbs return to their default transforms ready for the next swap.
		    Ragdoll.RestoreLimbDefaultTransforms();
		    
		    mouthBubbleParticles.transform.parent = MouthTransform;
		    mouthBubbleParticles.transform.localPosition = bubbleEmitterOffsetLocalPos;
		    mouthBubbleParticles.transform.localEulerAngles = bubbleEmitterOffsetLocalEul;
		    
		    SetVisible(true);
	    }
    }

    /// <summary>
    /// Applies a death reported over the network, bypassing the IsNetworkControlled guard in Kill.
    /// </summary>
    public void KillViaNetworkStateChange(DeathType deathType)
    {
	    KillImmediately(deathType);
    }

    /// <summary>
    /// Sets input from outside Update and detects the first input the same way Update does for
    /// local players.
    /// </summary>
    public void ApplyPhysicsInput(PlayerPhysicsInput physicsInput)
    {
	    PhysicsInput = physicsInput;
	    if (!FirstInputReceived)
	    {
		    if (physicsInput.RollAmount != 0 || 
		        physicsInput.LegsExtended || 
		        physicsInput.Grabbing)
		    {
			    FirstInputReceived = true;
			    GameManager.Instance.OnPlayerFirstInput(this);
		    }
	    }
    }
}
