/*
 * Collects a character's body parts in Awake and caches their rigidbodies, colliders, joints,
 * network rigidbodies and flammables, both as named fields and as whole-hierarchy arrays. It then
 * uses those caches for freezing, hiding, collision toggling, velocity edits, blood effects and
 * wet or burnt shading on the skinned mesh. PlayerIndex must be set after Awake, because its
 * setter reads BodyParts, NetworkRigidbodies and the mesh renderer. UpdateWetness and
 * UpdateBurning take an elapsed time and are not called here, so a subclass has to drive them.
 * OnWorldReset clears the state they build up.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// A multi-part character body
/// </summary>
public class PlayerBody : MonoBehaviour, IWorldResettable
{
	/// <summary>
	/// When ClearZPosition is set, LateUpdate moves the chest rigidbody's transform to Z = 0 every
	/// frame. When ClearXYRotations is set, it zeroes this transform's local X and Y Euler angles.
	/// </summary>
	[Header("Player Body")]
	public bool ClearZPosition;
	public bool ClearXYRotations;

	// Body Parts
	[HideInInspector] public BodyPart[] BodyParts;

	/// <summary>
	/// Awake fills each field with the first child BodyPart of the matching PartType. Awake then
	/// reads members of all of them except the tail, so a body missing any of those types throws
	/// during Awake.
	/// </summary>
	[HideInInspector] public BodyPart bp_ears;
	[HideInInspector] public BodyPart bp_head;
	[HideInInspector] public BodyPart bp_chest;
	[HideInInspector] public BodyPart bp_arm_upper_R;
	[HideInInspector] public BodyPart bp_arm_upper_L;
	[HideInInspector] public BodyPart bp_arm_lower_R;
	[HideInInspector] public BodyPart bp_arm_lower_L;
	[HideInInspector] public BodyPart bp_hips;
	[HideInInspector] public BodyPart bp_tail;
	[HideInInspector] public BodyPart bp_thigh_R;
	[HideInInspector] public BodyPart bp_thigh_L;
	[HideInInspector] public BodyPart bp_shin_R;
	[HideInInspector] public BodyPart bp_shin_L;

	/// <summary>
	/// This is the first child transform named exactly "Mouth", or null if there is none.
	/// </summary>
	[HideInInspector] public Transform MouthTransform;

	// Rigidbodies
	[HideInInspector] public Rigidbody[] Rigidbodies;

	/// <summary>
	/// These are taken from each part's AttachedRigidbody after CacheComponents runs. There is no
	/// tail entry. Rigidbodies holds every rigidbody in the hierarchy and is what freezing,
	/// collision toggling and ClearVelocities loop over.
	/// </summary>
	[HideInInspector] public Rigidbody rb_ears;
	[HideInInspector] public Rigidbody rb_head;
	[HideInInspector] public Rigidbody rb_chest;
	[HideInInspector] public Rigidbody rb_arm_upper_R;
	[HideInInspector] public Rigidbody rb_arm_upper_L;
	[HideInInspector] public Rigidbody rb_arm_lower_R;
	[HideInInspector] public Rigidbody rb_arm_lower_L;
	[HideInInspector] public Rigidbody rb_hips;
	[HideInInspector] public Rigidbody rb_thigh_R;
	[HideInInspector] public Rigidbody rb_thigh_L;
	[HideInInspector] public Rigidbody rb_shin_R;
	[HideInInspector] public Rigidbody rb_shin_L;

	[HideInInspector] public Collider[] Colliders;

	[HideInInspector] public Collider col_arm_upper_R;
	[HideInInspector] public Collider col_arm_upper_L;
	[HideInInspector] public Collider col_arm_lower_R;
	[HideInInspector] public Collider col_arm_lower_L;
	[HideInInspector] public Collider col_hips;
	[HideInInspector] public Collider col_tail;
	[HideInInspector] public Collider col_shin_R;
	[HideInInspector] public Collider col_shin_L;
	[HideInInspector] public Collider col_thigh_R;
	[HideInInspector] public Collider col_thigh_L;

	[HideInInspector] public Joint jointHead;
	/// <summary>
	/// Each joint is read from the part's own GameObject only and is null if that object has no
	/// Joint.
	/// </summary>
	[HideInInspector] public Joint joint_thigh_L;
	[HideInInspector] public Joint joint_thigh_R;
	[HideInInspector] public Joint joint_shin_L;
	[HideInInspector] public Joint joint_shin_R;

	// NetworkRigidbodies
	[HideInInspector] public NetworkRigidbody nwr_ears;
	[HideInInspector] public NetworkRigidbody nwr_head;
	[HideInInspector] public NetworkRigidbody nwr_chest;
	[HideInInspector] public NetworkRigidbody nwr_arm_upper_R;
	[HideInInspector] public NetworkRigidbody nwr_arm_upper_L;
	[HideInInspector] public NetworkRigidbody nwr_arm_lower_R;
	[HideInInspector] public NetworkRigidbody nwr_arm_lower_L;
	[HideInInspector] public NetworkRigidbody nwr_hips;
	[HideInInspector] public NetworkRigidbody nwr_thigh_R;
	[HideInInspector] public NetworkRigidbody nwr_thigh_L;
	[HideInInspector] public NetworkRigidbody nwr_shin_R;
	[HideInInspector] public NetworkRigidbody nwr_shin_L;
	
	/// <summary>
	/// This holds every NetworkRigidbody in the hierarchy. The PlayerIndex setter gives Ids to the
	/// ones that match the named fields above.
	/// </summary>
	[HideInInspector] public NetworkRigidbody[] NetworkRigidbodies;
	
	// Flammables
	[HideInInspector] public Flammable flammable_head;
	[HideInInspector] public Flammable flammable_chest;
	/// <summary>
	/// This holds every Flammable in the hierarchy, but UpdateBurning only reads the head and chest
	/// ones.
	/// </summary>
	[HideInInspector] public Flammable[] flammables;

	/// <summary>
	/// Its color and glossiness are driven by PlayerIndex, UpdateWetness, UpdateBurning and
	/// OnWorldReset.
	/// </summary>
	SkinnedMeshRenderer skinnedMeshRenderer;
	MeshRenderer modelHeadband;
	Color colorDefault;

	const float DefaultSmoothness = 0.15f;

	[HideInInspector]public WaterSubmersionChecker SubmersionChecker_Chest;
	[HideInInspector]public WaterSubmersionChecker SubmersionChecker_Mouth;

	/// <summary>
	/// Glossiness blends linearly from 0.15 when dry to 0.85 when wet. At a wetness of 0.5 it is
	/// 0.15 + 0.5 × 0.7 = 0.5.
	/// </summary>
	const float WetSmoothness = 0.85f;
	const float WetnessRate = 2f; // how fast we gain wetness per second
	const float DryingRate = 0.2f; // how fast we lose wetness per second
	const float DryingDelay = 3f; // how long out of the water before we start drying
	/// <summary>
	/// This resets to 0 on every submerged update. Starting from dry, full wetness takes 0.5 s
	/// underwater. After leaving the water, drying waits 3 s and then takes 5 s to go from 1 to 0.
	/// </summary>
	float timeSinceWet;

	const float BurnRecoveryRate = 0.2f; // how fast we lose burnt-ness per second when not burning

	/// <summary>
	/// With a head fire strength of 1 and no chest fire, burn rises by 0.2 per second and reaches 1
	/// in 5 seconds. Both fires at strength 1 give 0.3 per second.
	/// </summary>
	const float HeadBurnFactor = 0.2f; // how much burnt-ness increases a second based on the head being on fire
	const float ChestBurnFactor = 0.1f; // how much burnt-ness increases a second based on the chest being on fire

	public float CurrentWetnessFactor; // "0" is dry, "1" is wet
	public float CurrentBurnFactor; // "0" is normal, "1" is fully burnt

	/// <summary>
	/// The burnt color is the default color with its RGB channels scaled by 0.2 and alpha kept. For
	/// example, (1, 0.573, 0.831) becomes (0.2, 0.1146, 0.1662).
	/// </summary>
	const float BurnColorFactorMin = 0.2f; // factor of how dark the body becomes when fully burnt
	Color colorBurnt;

	[SerializeField] GameObject prefab_bloodParticles;
	const int BloodParticlePoolSize = 100; // How many blood particle systems can be active at once

	/// <summary>
	/// SpawnBlood ignores any call made less than 0.1 s after the last one that passed this check.
	/// </summary>
	const float MinTimeBetweenBleeds = 0.1f;
	/// <summary>
	/// Particle start speed is random between max(0, s − 3) and s. A speed of 5 gives 2..5, and a
	/// speed of 2 gives 0..2.
	/// </summary>
	const float BleedStartSpeedVariation = 3f; // How much we randomize starting speed of particles

	/// <summary>
	/// It is created in Awake and invoked once at the end of each SpawnBlood call that gets a
	/// particle system.
	/// </summary>
	protected UnityEngine.Events.UnityEvent Event_OnBleed;

	ParticleSystemPool ps_pool_blood;
	/// <summary>
	/// This one-element array is refilled and passed to SetBursts on every bleed.
	/// </summary>
	ParticleSystem.Burst[] ps_blood_bursts;
	/// <summary>
	/// It starts at 0, so bleeding is blocked for the first 0.1 s. OnWorldReset sets it to
	/// float.MaxValue so the next bleed passes.
	/// </summary>
	float elapsed_TimeSinceLastBleed;

	private int playerIndex;
	/// <summary>
	/// The index picks a PlayerColors entry, so it must be 0–4. It also offsets network Ids in
	/// blocks of 20.
	/// </summary>
	public int PlayerIndex {
		get {
			return playerIndex;
		}
		set {
			playerIndex = value;

			//name all body parts to help identify this instance in the inspector
			foreach (var part in BodyParts)
			{
				// The tag is appended, not replaced, so setting the index twice stacks two tags on
				// each part name. "P" is used when this is a Player and "R" otherwise.
				part.name += " [" + ((this is Player) ? "P" : "R") + playerIndex + "]";
			}

			colorDefault = PlayerColors.GetPlayerColor(playerIndex);
			skinnedMeshRenderer.SetColor(2, colorDefault);
			// The burnt color is derived here, so burning only shades correctly once the index has
			// been set.
			colorBurnt = new Color(colorDefault.r * BurnColorFactorMin, colorDefault.g * BurnColorFactorMin, colorDefault.b * BurnColorFactorMin, colorDefault.a);

			//Assign IDs of Network Rigidbodies
			foreach (NetworkRigidbody nwr in NetworkRigidbodies) {
				// Player bodies number their chest, head, thighs and shins 1–6. PlayerRagdoll
				// bodies number 12 parts 7–18. Both checks look only at this GameObject.
				if (GetComponent<Player>() != null) {
					if (nwr == nwr_chest) nwr.Id = 1;
					if (nwr == nwr_head) nwr.Id = 2;
					if (nwr == nwr_thigh_R) nwr.Id = 3;
					if (nwr == nwr_thigh_L) nwr.Id = 4;
					if (nwr == nwr_shin_R) nwr.Id = 5;
					if (nwr == nwr_shin_L) nwr.Id = 6;

					// The offset is (playerIndex − 1) × 20. With index 2, a Player's chest gets 1
					// + 20 = 21 and a ragdoll's chest gets 7 + 20 = 27, so the players' Id ranges
					// stay apart.
					nwr.Id += (byte)((playerIndex - 1) * 20);
				}

				if (GetComponent<PlayerRagdoll>() != null) {
					if (nwr == nwr_chest) nwr.Id = 7;
					if (nwr == nwr_head) nwr.Id = 8;
					if (nwr == nwr_ears) nwr.Id = 9;
					if (nwr == nwr_arm_upper_R) nwr.Id = 10;
					if (nwr == nwr_arm_upper_L) nwr.Id = 11;
					if (nwr == nwr_arm_lower_R) nwr.Id = 12;
					if (nwr == nwr_arm_lower_L) nwr.Id = 13;
					if (nwr == nwr_hips) nwr.Id = 14;
					if (nwr == nwr_thigh_R) nwr.Id = 15;
					if (nwr == nwr_thigh_L) nwr.Id = 16;
					if (nwr == nwr_shin_R) nwr.Id = 17;
					if (nwr == nwr_shin_L) nwr.Id = 18;

					nwr.Id += (byte)((playerIndex - 1) * 20);
				}
			}
		}
	}

	/// <summary>
	/// Only the chest is checked, because SetFrozen sets isKinematic on every rigidbody alike.
	/// </summary>
	protected bool Frozen { get { return rb_chest.isKinematic; } } //chest is the auth

	/// <summary>
	/// The order matters: parts are found first, CacheComponents runs on each, and only then are
	/// the Attached* members read.
	/// </summary>
	protected void Awake()
	{
		Event_OnBleed = new UnityEngine.Events.UnityEvent();
		ps_blood_bursts = new ParticleSystem.Burst[1];

		BodyParts = GetComponentsInChildren<BodyPart>();

		bp_ears = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Ears);
		bp_head = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Head);
		bp_chest = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Chest);
		bp_arm_upper_R = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Arm_Upper_R);
		bp_arm_upper_L = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Arm_Upper_L);
		bp_arm_lower_R = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Arm_Lower_R);
		bp_arm_lower_L = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Arm_Lower_L);
		bp_hips = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Hips);
		bp_tail = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Tail);
		bp_thigh_R = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Thigh_R);
		bp_thigh_L = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Thigh_L);
		bp_shin_R = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Shin_R);
		bp_shin_L = BodyParts.FirstOrDefault(b => b.PartType == BodyPartType.Shin_L);

		// The search includes this object itself and matches the name exactly.
		MouthTransform = GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "Mouth");

		// Cache these components
		foreach (var bp in BodyParts)
			bp.CacheComponents();

		// Reading these before CacheComponents has run would miss the cached references.
		rb_ears = bp_ears.AttachedRigidbody;
		rb_head = bp_head.AttachedRigidbody;
		rb_chest = bp_chest.AttachedRigidbody;
		rb_arm_upper_R = bp_arm_upper_R.AttachedRigidbody;
		rb_arm_upper_L = bp_arm_upper_L.AttachedRigidbody;
		rb_arm_lower_R = bp_arm_lower_R.AttachedRigidbody;
		rb_arm_lower_L = bp_arm_lower_L.AttachedRigidbody;
		rb_hips = bp_hips.AttachedRigidbody;
		rb_thigh_R = bp_thigh_R.AttachedRigidbody;
		rb_thigh_L = bp_thigh_L.AttachedRigidbody;
		rb_shin_R = bp_shin_R.AttachedRigidbody;
		rb_shin_L = bp_shin_L.AttachedRigidbody;

		Rigidbodies = GetComponentsInChildren<Rigidbody>();

		Colliders = GetComponentsInChildren<Collider>();

		nwr_chest = bp_chest.AttachedNetworkRigidbody;
		nwr_head = bp_head.AttachedNetworkRigidbody;
		nwr_ears = bp_ears.AttachedNetworkRigidbody;
		nwr_arm_upper_R = bp_arm_upper_R.AttachedNetworkRigidbody;
		nwr_arm_upper_L = bp_arm_upper_L.AttachedNetworkRigidbody;
		nwr_arm_lower_R = bp_arm_lower_R.AttachedNetworkRigidbody;
		nwr_arm_lower_L = bp_arm_lower_L.AttachedNetworkRigidbody;
		nwr_hips = bp_hips.AttachedNetworkRigidbody;
		nwr_thigh_R = bp_thigh_R.AttachedNetworkRigidbody;
		nwr_thigh_L = bp_thigh_L.AttachedNetworkRigidbody;
		nwr_shin_R = bp_shin_R.AttachedNetworkRigidbody;
		nwr_shin_L = bp_shin_L.AttachedNetworkRigidbody;

		NetworkRigidbodies = GetComponentsInChildren<NetworkRigidbody>();

		col_arm_upper_R = bp_arm_upper_R.AttachedCollider;
		col_arm_upper_L = bp_arm_upper_L.AttachedCollider;
		col_arm_lower_R = bp_arm_lower_R.AttachedCollider;
		col_arm_lower_L = bp_arm_lower_L.AttachedCollider;
		col_hips = bp_hips.AttachedCollider;
		col_tail = bp_tail.AttachedCollider;
		col_shin_R = bp_shin_R.AttachedCollider;
		col_shin_L = bp_shin_L.AttachedCollider;
		col_thigh_R = bp_thigh_R.AttachedCollider;
		col_thigh_L = bp_thigh_L.AttachedCollider;

		joint_thigh_R = bp_thigh_R.GetComponent<Joint>();
		joint_thigh_L = bp_thigh_L.GetComponent<Joint>();
		joint_shin_R = bp_shin_R.GetComponent<Joint>();
		joint_shin_L = bp_shin_L.GetComponent<Joint>();

		SubmersionChecker_Chest = bp_chest.GetComponent<WaterSubmersionChecker>();
		// The search starts at the head and includes its children. The chest checker comes only
		// from the chest's own object.
		SubmersionChecker_Mouth = bp_head.GetComponentInChildren<WaterSubmersionChecker>();

		flammable_head = bp_head.AttachedFlammable;
		flammable_chest = bp_chest.AttachedFlammable;

		flammables = GetComponentsInChildren<Flammable>();
		
		// rendering
		skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();

		// cache the headband MeshRenderer
		modelHeadband = GetComponentInChildren<PlayerHeadband>().GetComponent<MeshRenderer>();

		// The pool is shared per prefab through ParticleSystemPool with a capacity of 100, and
		// SpawnBlood draws from it.
		ps_pool_blood = ParticleSystemPool.GetPool(prefab_bloodParticles, BloodParticlePoolSize);
	}

	/// <summary>
	/// The bleed timer advances here every frame, including while the body is frozen.
	/// </summary>
	protected void LateUpdate()
	{
		elapsed_TimeSinceLastBleed += Time.deltaTime;

		// Only the chest's transform is flattened. The other parts follow through their joints,
		// not directly.
		if (ClearZPosition) rb_chest.transform.position = new Vector3(rb_chest.transform.position.x, rb_chest.transform.position.y, 0);
		if (ClearXYRotations) transform.localEulerAngles = new Vector3(0, 0, transform.localEulerAngles.z);
	}

	#region Interface Implementations

	/// <summary>
	/// It clears wetness and burn and restores the base color. Glossiness is not reset here and
	/// changes only on the next UpdateWetness call.
	/// </summary>
	void IWorldResettable.OnWorldReset()
	{
		CurrentWetnessFactor = 0;
		CurrentBurnFactor = 0;

		skinnedMeshRenderer.SetColor(2, colorDefault);

		// Setting MaxValue lets the first bleed after a reset happen immediately instead of
		// waiting 0.1 s.
		elapsed_TimeSinceLastBleed = float.MaxValue;

		// reset any items we own
		foreach (var item in GetComponentsInChildren<ItemWearable>())
			Destroy(item.gameObject);
	}

	#endregion

	/// <summary>
	/// Unfreezing is refused while the body is on the hidden layer. Callers must run
	/// SetVisible(true) before SetFrozen(false).
	/// </summary>
	public void SetFrozen(bool isFrozen)
	{
		if (!isFrozen && gameObject.layer == LayerHelper.HiddenLayer)
			return;

		//When freezing a character, first set their collisionDetection to FULL DISCRETE
		foreach (var rb in Rigidbodies)
		{
			// Switching to Discrete before toggling isKinematic means the kinematic flag never
			// changes while a continuous mode is set. Afterwards, kinematic bodies use
			// ContinuousSpeculative and dynamic bodies use ContinuousDynamic.
			rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			rb.isKinematic = isFrozen;
			rb.collisionDetectionMode = rb.isKinematic ? CollisionDetectionMode.ContinuousSpeculative : CollisionDetectionMode.ContinuousDynamic;
		}
	}

	/// <summary>
	/// It moves this object and every descendant, including inactive ones, onto the default or
	/// hidden layer. Hiding also releases grabs.
	/// </summary>
	public void SetVisible(bool visible)
	{
		var layer = visible ? LayerHelper.DefaultLayer : LayerHelper.HiddenLayer;
		gameObject.layer = layer;

		foreach (var b in GetComponentsInChildren<Transform>(true)) 
			b.gameObject.layer = layer;

		if (!visible)
		{
			//destroy any grab joints we're involved in
			foreach (var player in Player.AllPlayers)
			{
				// Any player whose arms hold this body drops it. If this body is a Player, it also
				// drops whatever it holds.
				if (player.arms.GetGrabbedPlayerBody() == this)
					player.arms.DestroyGrabJoint();
			}

			if (this is Player p)
				p.arms.DestroyGrabJoint();
		}

		skinnedMeshRenderer.enabled = visible;
	}

	/// <summary>
	/// Collision detection is toggled on every child rigidbody. Colliders without a rigidbody are
	/// left as they are.
	/// </summary>
	public void SetCollisionEnabled(bool collisionEnabled)
	{
		foreach (var rb in Rigidbodies)
			rb.detectCollisions = collisionEnabled;
	}

	/// <summary>
	/// It uses the first part of the given type. Nothing happens if no part matches or the part has
	/// no rigidbody.
	/// </summary>
	public void SetBodyPartVelocities(BodyPartType bodyPart, Vector3 velocity, Vector3 angularVelocity)
	{
		BodyPart bp = null;

		foreach(var b in BodyParts)
		{
			if(b.PartType == bodyPart)
			{
				bp = b;
				break;
			}
		}

		if (bp != null)
		{
			Rigidbody rb = bp.AttachedRigidbody;

			if (rb != null)
			{
				rb.velocity = velocity;
				rb.angularVelocity = angularVelocity;
			}
		}
	}

	/// <summary>
	/// Velocity and angular velocity are zeroed on every child rigidbody.
	/// </summary>
	protected void ClearVelocities()
	{
		foreach (var rb in Rigidbodies)
		{
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
	}

	/// <summary>
	/// It returns the references cached in Awake, without searching again. Enum values not listed
	/// return null.
	/// </summary>
	public BodyPart GetBodyPart(BodyPartType type)
	{
		switch(type)
		{
			case BodyPartType.Ears: return bp_ears;
			case BodyPartType.Head: return bp_head;
			case BodyPartType.Chest: return bp_chest;
			case BodyPartType.Arm_Upper_R: return bp_arm_upper_R;
			case BodyPartType.Arm_Upper_L: return bp_arm_upper_L;
			case BodyPartType.Arm_Lower_R: return bp_arm_lower_R ;
			case BodyPartType.Arm_Lower_L: return bp_arm_lower_L;
			case BodyPartType.Hips: return bp_hips;
			case BodyPartType.Tail: return bp_tail;
			case BodyPartType.Thigh_R: return bp_thigh_R;
			case BodyPartType.Thigh_L: return bp_thigh_L;
			case BodyPartType.Shin_L: return bp_shin_L;
			case BodyPartType.Shin_R: return bp_shin_R;
			default: return null;
		}
	}

	/// <summary>
	/// Unlike GetBodyPart, this scans BodyParts at call time and returns the first match's
	/// collider, so the tail is covered too.
	/// </summary>
	public Collider GetBodyPartCollider(BodyPartType bodyPartType)
	{
		foreach (var b in BodyParts)
			if (b.PartType == bodyPartType) return b.AttachedCollider;

		// couldn't find it
		return null;
	}

	/// <summary>
	/// The color is applied even when the headband is hidden, so it is already set when it is shown
	/// later.
	/// </summary>
	public void SetHeadband(bool visible, Color color)
	{
		modelHeadband.SetColor(1, color);
		modelHeadband.enabled = visible;
	}

	public void SpawnBlood(Vector3 position, Vector3 direction, float startDelay, int emissionCount, float startSpeed)
	{
		// too soon to bleed again? bail
		if (elapsed_TimeSinceLastBleed < MinTimeBetweenBleeds)
			return;

		// The cooldown restarts before the pool is checked, so a call that finds no free system
		// still blocks bleeds for 0.1 s.
		elapsed_TimeSinceLastBleed = 0;

		// grab a pooled blood particle system
		var ps_instance = ps_pool_blood.GetNextAvailable();
		if (ps_instance == null)
			return; // couldn't find one

		// copy some base properties
		ps_instance.transform.position = position;
		ps_instance.transform.forward = direction;

		var mainModule = ps_instance.main;
		// The particles point along direction. Each burst fires emissionCount particles after
		// startDelay seconds.
		mainModule.startSpeed = new ParticleSystem.MinMaxCurve(Mathf.Clamp(startSpeed - BleedStartSpeedVariation, 0, startSpeed), startSpeed);

		var emissionModule = ps_instance.emission;
		emissionModule.enabled = true;
		ps_blood_bursts[0] = new ParticleSystem.Burst(startDelay, emissionCount);
		emissionModule.SetBursts(ps_blood_bursts);

		Event_OnBleed.Invoke();
	}

	/// <summary>
	/// It is driven by the chest checker only, not the mouth one. Glossiness is rewritten from the
	/// current wetness every call.
	/// </summary>
	protected void UpdateWetness(float elapsedTime)
	{
		// Pretty simple stuff here: we're wet if our chest is underwater
		if (SubmersionChecker_Chest.IsSubmersed)
		{
			CurrentWetnessFactor = Mathf.Clamp(CurrentWetnessFactor + WetnessRate * elapsedTime, 0, 1);
			timeSinceWet = 0;
		}
		else
		{
			timeSinceWet += elapsedTime;
			// Drying starts only once more than 3 s of dry updates have accumulated. Any submerged
			// update restarts that wait.
			if (timeSinceWet > DryingDelay)
				CurrentWetnessFactor = Mathf.Clamp(CurrentWetnessFactor - DryingRate * elapsedTime, 0, 1);
		}

		// Perform the shader update
		skinnedMeshRenderer.SetGlossiness(2, DefaultSmoothness + CurrentWetnessFactor * (WetSmoothness - DefaultSmoothness));	
	}

	/// <summary>
	/// Any positive fire on the head or chest raises the burn by burnAmount × elapsedTime.
	/// Otherwise the burn falls at 0.2 per second. For example, both fires at strength 1 over 0.5 s
	/// add 0.15.
	/// </summary>
	protected void UpdateBurning(float elapsedTime)
	{
		float burnAmount = 0;

		var headFire = flammable_head.CurrentFireStrength;
		var chestFire = flammable_chest.CurrentFireStrength;

		burnAmount += HeadBurnFactor * headFire;
		burnAmount += ChestBurnFactor * chestFire;

		if (burnAmount <= 0)
			CurrentBurnFactor -= BurnRecoveryRate * elapsedTime;
		else
			CurrentBurnFactor += burnAmount * elapsedTime;

		// Clamping keeps the factor in 0..1 so recovery cannot push it negative.
		CurrentBurnFactor = Mathf.Clamp01(CurrentBurnFactor);

		// The body color is Mathfx.Hermite between the default and burnt colors, using the burn
		// factor.
		skinnedMeshRenderer.SetColor(2, Mathfx.Hermite(colorDefault, colorBurnt, CurrentBurnFactor));
	}
}
