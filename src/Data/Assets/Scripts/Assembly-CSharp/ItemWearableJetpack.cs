/*
 * Runs a wearable jetpack: while the owner holds jump, FixedUpdate pushes the owner's chest upward
 * and blows back whatever the exhaust ray hits. Update reads the input, burns fuel and switches
 * the fire and smoke particles, the light and the looping sound. Carrying a player adds thrust,
 * and after death a fixed force acts on the ragdoll chest instead. When fuel runs out without
 * InfiniteFuel, a one-time coroutine shrinks the pack, leaves particles and a sound object behind,
 * and destroys the jetpack.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class ItemWearableJetpack : ItemWearable
{
	public bool InfiniteFuel;
	[SerializeField]
	private bool DestroyWhenFuelIsZero = true;

	[Header("Jetpack")]
	[SerializeField]
	private float JetForce = 30f;

	[SerializeField]
	private float JetForceRagdoll = 60f;

	[SerializeField]
	private float CarryingPlayerHelperForce = 30f;

	/// <summary>
	/// Counts down only while the pack is activated; once it reaches zero, thrust and effects stop
	/// unless InfiniteFuel is set.
	/// </summary>
	[SerializeField]
	private float FuelRemaining_seconds = 6f;

	[SerializeField]
	private ParticleSystem Particles_Fire_R;

	[SerializeField]
	private ParticleSystem Particles_Fire_L;

	[SerializeField]
	private ParticleSystem Particles_Smoke_R;

	[SerializeField]
	private ParticleSystem Particles_Smoke_L;

	[SerializeField]
	private Light FireLight;

	[SerializeField]
	private AudioClip SE_Jetpack;

	[Header("Jetpack Exhaust")]
	[SerializeField]
	private bool DebugDraw_Exhaust;

	[SerializeField]
	private GameObject ExhaustPoint;

	/// <summary>
	/// Maps exhaust hit distance to blow-back force; the curve's time span also sets the ray length
	/// used here and in the gizmo.
	/// </summary>
	[SerializeField]
	private AnimationCurve DistanceToExhaust_Vs_BlowBackForce;

	[Header("Jetpack Despawn")]
	[SerializeField]
	private GameObject Prefab_DespawnParticles;

	[SerializeField]
	private AudioClip SE_Despawn;

	[SerializeField]
	private AnimationCurve Despawn_TimeVsScale;

	private AudioSource audioSource;

	private void Start()
	{
		this.audioSource = base.GetComponent<AudioSource>();
		this.audioSource.spatialBlend = 0.4f;
		this.SetParticleSystemEnabled(this.Particles_Smoke_R, false);
		this.SetParticleSystemEnabled(this.Particles_Smoke_L, false);
		this.SetParticleSystemEnabled(this.Particles_Fire_R, false);
		this.SetParticleSystemEnabled(this.Particles_Fire_L, false);
		this.FireLight.enabled = false;
	}

	private void OnDrawGizmos()
	{
		if (this.DebugDraw_Exhaust)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(this.ExhaustPoint.transform.position, this.ExhaustPoint.transform.position + this.ExhaustPoint.transform.forward * this.DistanceToExhaust_Vs_BlowBackForce.Duration());
		}
	}

	private void FixedUpdate()
	{
		if (this.IsActivated && (this.FuelRemaining_seconds > 0f || this.InfiniteFuel))
		{
			if (this.ItemOwner != null)
			{
				float jetForce = this.JetForce;
				Rigidbody rigidbody = this.ItemOwner.rb_chest;
				if (this.ItemOwner.arms.GetGrabbedPlayer() != null)
				{
					jetForce += this.CarryingPlayerHelperForce;
				}
				// A dead owner's pack pushes the ragdoll chest with JetForceRagdoll, which
				// replaces any carry bonus; a living owner carrying someone gets 30 + 30 = 60 by
				// default.
				if (!this.ItemOwner.Alive)
				{
					jetForce = this.JetForceRagdoll;
					rigidbody = this.ItemOwner.Ragdoll.rb_chest;
				}
				rigidbody.AddForce(rigidbody.transform.up * jetForce, ForceMode.Force);
			}
			RaycastHit raycastHit;
			if (Physics.Raycast(this.ExhaustPoint.transform.position, this.ExhaustPoint.transform.forward, out raycastHit, this.DistanceToExhaust_Vs_BlowBackForce.Duration()))
			{
				Vector3 blowBackForce = this.ExhaustPoint.transform.forward * this.DistanceToExhaust_Vs_BlowBackForce.Evaluate(raycastHit.distance);
				// Looking up the Player on the root means a hit on any limb pushes that player's
				// chest; the return skips the plain rigidbody push for that step.
				Player hitPlayer = raycastHit.collider.transform.root.GetComponent<Player>();
				if (hitPlayer != null)
				{
					hitPlayer.rb_chest.AddForce(blowBackForce, ForceMode.Force);
					return;
				}
				if (raycastHit.collider.attachedRigidbody != null)
				{
					raycastHit.collider.attachedRigidbody.AddForce(blowBackForce, ForceMode.Force);
				}
			}
		}
	}

	private void Update()
	{
		// Only a living owner updates activation, so after death IsActivated keeps its last value.
		if (this.ItemOwner != null && this.ItemOwner.Alive)
		{
			this.IsActivated = this.ItemOwner.input.GetButton_Jump();
		}
		if (this.IsActivated && this.FuelRemaining_seconds > 0f && !this.InfiniteFuel)
		{
			this.FuelRemaining_seconds -= Time.deltaTime;
		}
		if (this.FuelRemaining_seconds > 0f || this.InfiniteFuel)
		{
			this.SetParticleSystemEnabled(this.Particles_Smoke_R, this.IsActivated);
			this.SetParticleSystemEnabled(this.Particles_Smoke_L, this.IsActivated);
			this.SetParticleSystemEnabled(this.Particles_Fire_R, this.IsActivated);
			this.SetParticleSystemEnabled(this.Particles_Fire_L, this.IsActivated);
			this.FireLight.enabled = this.IsActivated;
			if (this.IsActivated)
			{
				if (!this.audioSource.isPlaying)
				{
					this.audioSource.Play();
					return;
				}
			}
			else if (this.audioSource.isPlaying)
			{
				this.audioSource.Stop();
				return;
			}
		}
		else
		{
			// With the fuel gone, everything is forced off on every frame.
			this.SetParticleSystemEnabled(this.Particles_Smoke_R, false);
			this.SetParticleSystemEnabled(this.Particles_Smoke_L, false);
			this.SetParticleSystemEnabled(this.Particles_Fire_R, false);
			this.SetParticleSystemEnabled(this.Particles_Fire_L, false);
			this.FireLight.enabled = false;
			this.audioSource.Stop();
			if (this.DestroyWhenFuelIsZero)
			{
				Timing.RunCoroutine(this._Despawn().CancelWith(base.gameObject));
				// Clearing the flag means the despawn coroutine starts only once, although this
				// branch runs on every frame.
				this.DestroyWhenFuelIsZero = false;
			}
		}
	}

	private void SetParticleSystemEnabled(ParticleSystem ps, bool enabled)
	{
		if (ps != null)
		{
			ParticleSystem.EmissionModule emission = ps.emission;
			emission.enabled = enabled;
			// Disabling only turns off emission and does not stop the system, while enabling also
			// starts playback if it has stopped.
			if (emission.enabled && !ps.isPlaying)
			{
				ps.Play();
			}
		}
	}

	private IEnumerator<float> _Despawn()
	{
		this.SetParticleSystemEnabled(this.Particles_Smoke_R, false);
		this.SetParticleSystemEnabled(this.Particles_Smoke_L, false);
		this.SetParticleSystemEnabled(this.Particles_Fire_R, false);
		this.SetParticleSystemEnabled(this.Particles_Fire_L, false);
		this.FireLight.enabled = false;
		float elapsed = 0f;
		float duration = this.Despawn_TimeVsScale.Duration();
		do
		{
			elapsed += Time.deltaTime;
			base.transform.localScale = Vector3.one * this.Despawn_TimeVsScale.Evaluate(elapsed);
			yield return float.NegativeInfinity;
		}
		while (elapsed < duration);
		GameObject despawnParticles = UnityEngine.Object.Instantiate<GameObject>(this.Prefab_DespawnParticles, base.transform.position, Quaternion.identity);
		// The particles are parented to the owner so that they move with the player after the
		// jetpack is gone.
		despawnParticles.transform.parent = this.ItemOwner.transform;
		GameObject soundEffectObject = new GameObject("JetpackDespawn_SoundEffect");
		AudioSource despawnAudioSource = soundEffectObject.AddComponent<AudioSource>();
		soundEffectObject.transform.position = base.transform.position;
		despawnAudioSource.spatialBlend = 0.4f;
		despawnAudioSource.PlayOneShot(this.SE_Despawn);
		// The sound plays from a separate object because destroying this GameObject would also
		// destroy its own AudioSource.
		soundEffectObject.AddComponent<DestroyOnAudioSourceFinishedPlaying>();
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}
}
