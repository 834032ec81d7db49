/*
 * Drives a player's ragdoll body. It records each limb's starting local transform so the limbs can
 * be restored, plays collision sounds, and updates wetness and burning on the physics step.
 * DespawnAfterTime starts a coroutine that waits for the delay and then freezes the body. The
 * coroutine then spawns smoke tinted to the player's color and shrinks the body along a curve
 * while releasing any player's grip on it. Finally it hides the body and restores its scale.
 * OnPlayerRespawn and CancelPendingDespawn kill that coroutine through the stored handle.
 */
using UnityEngine;
using Deform;
using MEC;
using System.Collections.Generic;


public class PlayerRagdoll : PlayerBody
{
	[Header("Audio")]
	[SerializeField] private AudioClip SE_Collision;
	[SerializeField] private AnimationCurve CollisionSpeedVsVolume;
	private AudioSource audioSource;
	[Header("Despawn Smoke Effect")]
	[SerializeField] private AnimationCurve Despawn_ScaleVsTime;
	[SerializeField] private float DespawnSmokeSE_PitchMin = 0.9f;
	[SerializeField] private float DespawnSmokeSE_PitchMax = 1.1f;
	[SerializeField] private AudioClip SE_SmokePoof;
	private CoroutineHandle ch_despawnRagdoll;

	/// <summary>
	/// Keyed by each limb's Rigidbody and filled in Awake; a Rigidbody that was not in Rigidbodies
	/// at that point has no entry, so RestoreLimbDefaultTransforms would throw on it.
	/// </summary>
	private Dictionary<Rigidbody, Vector3> LimbDefaultLocalPositions = new Dictionary<Rigidbody, Vector3>();
	private Dictionary<Rigidbody, Quaternion> LimbDefaultLocalRotations = new Dictionary<Rigidbody, Quaternion>();

	private void Awake()
	{
		base.Awake();

		// Save limbs' default local transforms...
		LimbDefaultLocalPositions = new Dictionary<Rigidbody, Vector3>();
		LimbDefaultLocalRotations = new Dictionary<Rigidbody, Quaternion>();
		// Dictionary.Add throws on a duplicate key, so each limb must appear only once in
		// Rigidbodies.
		foreach (Rigidbody rb in Rigidbodies)
		{
			LimbDefaultLocalPositions.Add(rb, rb.transform.localPosition);
			LimbDefaultLocalRotations.Add(rb, rb.transform.localRotation);
		}
		// Improve performance of fast-moving ragdoll bodyparts...
		foreach (Rigidbody rb in Rigidbodies)
		{
			// Raises the cap from Unity's default of 7 rad/s so that fast limb spins are not
			// clipped.
			rb.maxAngularVelocity = 500f;
		}

		// Always start the game frozen...
		SetFrozen(true);
	}

	private void Start()
	{
		audioSource = GetComponent<AudioSource>();
		audioSource.outputAudioMixerGroup = AudioManager.Instance.AMG_Sound_Default;
	}

	private void FixedUpdate()
	{
		UpdateWetness(Time.fixedDeltaTime);
		UpdateBurning(Time.fixedDeltaTime);
	}

	private void LateUpdate()
	{
		base.LateUpdate();
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Play an auditory collision sound effect for hard collisions
		float speed = collision.relativeVelocity.magnitude;
		// The volume comes from sampling the curve at the impact speed, so the curve alone decides
		// which hits are audible.
		audioSource.PlayOneShot(SE_Collision, CollisionSpeedVsVolume.Evaluate(speed));
	}

	public void DespawnAfterTime(float delay)
	{
		// CancelWith stops the coroutine if this GameObject is destroyed; the handle is kept so
		// that a respawn or cancel can kill it.
		ch_despawnRagdoll = Timing.RunCoroutine(_DespawnAfterTime(delay).CancelWith(gameObject));
	}

	private IEnumerator<float> _DespawnAfterTime(float delay)
	{
		float elapsed = 0f;
		// Because this is a do-while, at least one frame passes even when the delay is zero or
		// negative.
		do
		{
			elapsed += Time.deltaTime;
			yield return Timing.WaitForOneFrame;
		}
		while (elapsed < delay);

		// Saved so the body can be put back to its real size once the curve has shrunk it.
		Vector3 originalScale = transform.localScale;

		SetFrozen(true);
		var effectGO = PrefabHandler.GetPrefab("Prefabs/Particles/Particles_RagdollDespawn", transform.position, Quaternion.identity);
		var ps = effectGO.GetComponent<ParticleSystem>();
		var main = ps.main;
		float H, S, V;
		Color.RGBToHSV(PlayerColors.GetPlayerColor(PlayerIndex), out H, out S, out V);
		// Saturation is raised by 35%, and a copy darkened by 0.07 per channel forms the other end
		// of the random start color, which gives the smoke light shading.
		Color col_base = Color.HSVToRGB(H, S * 1.35f, V);
		Color col_shaded = col_base - new Color(0.07f, 0.07f, 0.07f, 0f);
		main.startColor = new ParticleSystem.MinMaxGradient(col_shaded, col_base);
		audioSource.pitch = Random.Range(DespawnSmokeSE_PitchMin, DespawnSmokeSE_PitchMax);
		audioSource.PlayOneShot(SE_SmokePoof);

		elapsed = 0f;
		// The shrink lasts exactly as long as the curve's keys span.
		float duration = Despawn_ScaleVsTime.Duration();
		do
		{
			// Drop held wepons or grab joint...
			foreach (Player player in Player.AllPlayers)
			{
				if (player.arms.GetGrabbedRagdoll() == this)
				{
					player.arms.DestroyGrabJoint();
				}
			}

			elapsed += Time.deltaTime;
			// The scale is uniform: a curve value of 0.5 gives (0.5, 0.5, 0.5) whatever the
			// original scale was.
			transform.localScale = Vector3.one * Despawn_ScaleVsTime.Evaluate(elapsed);

			yield return Timing.WaitForOneFrame;
		}
		while (elapsed < duration);

		// The body is hidden before its scale is reset, so it does not visibly pop back to full
		// size.
		SetVisible(false);
		transform.localScale = originalScale;

		// Destroy any wearables attched (hats/scarves)
		foreach (ItemWearable w in GetComponentsInChildren<ItemWearable>())
		{
			Destroy(w.gameObject);
		}
	}

	public void CancelPendingDespawn()
	{
		Timing.KillCoroutines(ch_despawnRagdoll);
	}

	public void OnPlayerRespawn()
	{
		// Stops any pending or running despawn so that it cannot freeze or hide the freshly
		// respawned body.
		Timing.KillCoroutines(ch_despawnRagdoll);
		SetCollisionEnabled(true);
		foreach (Flammable flammable in flammables)
		{
			flammable.ResetIgnition();
		}
	}

	/// <summary>
	/// Returns every limb to the local pose it had in Awake.
	/// </summary>
	public void RestoreLimbDefaultTransforms()
	{
		foreach (Rigidbody rb in Rigidbodies)
		{
			rb.transform.localPosition = LimbDefaultLocalPositions[rb];
			rb.transform.localRotation = LimbDefaultLocalRotations[rb];
		}
	}
}
