/*
 * Runs a physics ball that turns glossier the longer it sits in water, plays a pitched bounce
 * sound on impacts, and shrinks or grows itself through MEC coroutines. Despawn releases every
 * player holding the ball, shrinks it, freezes its physics and reports to GameManagerBasketball.
 * Respawn pins the ball at the position captured in Awake and grows it back with physics and
 * grabbing off, turning them on only at the end. Going out of bounds despawns the ball, and a kick
 * pushes the ball and each player grabbing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;

public class Basketball : MonoBehaviour, IOutOfBoundsResponse, IPlayerKickable
{
	[Header("Respawn Animation")]
	[SerializeField]
	private AnimationCurve RespawnTimeVsScale;

	/// <summary>
	/// Captured once in Awake, so the ball always reappears where it started, even after the object
	/// has moved.
	/// </summary>
	private Vector3 SpawnPosition;

	[Header("Despawn Animation")]
	[SerializeField]
	private AnimationCurve DespawnTimeVsScale;

	[SerializeField]
	private float MinPitch = 0.9f;

	[SerializeField]
	private float MaxPitch = 1.1f;

	[Header("Sound")]
	[SerializeField]
	private List<AudioClip> SoundEffects;

	[SerializeField]
	private AnimationCurve CollisionSpeedVsVolume;

	[SerializeField]
	private float SE_Bounce_MinReplayTime = 0.2f;

	[Header("Force on Kick")]
	[SerializeField]
	private float ForceOnKick_Ball = 5f;

	[SerializeField]
	private float ForceOnKick_HoldingPlayer = 10f;

	private PlayerGrabModifier playerGrabModifier;

	[HideInInspector]
	public Collider collider;

	[HideInInspector]
	public Rigidbody rb;

	private AudioSource audioSource;

	private float SE_replayTimeElapsed;

	private AddForceOnKicked kickForceModifier;

	private MeshRenderer mr;

	private float wetnessFactor;

	private float defaultSmoothness = 0.4f;

	private float WetSmoothness = 0.85f;

	private float wetnessRate = 0.5f;

	private void Awake()
	{
		this.SpawnPosition = base.transform.position;
		// Starting the timer at the minimum gap lets the very first collision play a sound.
		this.SE_replayTimeElapsed = this.SE_Bounce_MinReplayTime;
		this.collider = base.GetComponent<Collider>();
		this.rb = base.GetComponent<Rigidbody>();
		this.audioSource = base.GetComponent<AudioSource>();
		this.playerGrabModifier = base.GetComponent<PlayerGrabModifier>();
		this.kickForceModifier = base.GetComponent<AddForceOnKicked>();
		this.mr = base.GetComponent<MeshRenderer>();
	}

	private void Update()
	{
		this.SE_replayTimeElapsed += Time.deltaTime;
		bool isInWater = Water.ColliderIsInWater(this.collider);
		// Wetness rises in water and falls out of it at 0.5 per second, so it takes 2 seconds to
		// go from dry to soaked; the clamp holds it within 0 to 1.
		this.wetnessFactor = Mathf.Clamp(this.wetnessFactor + this.wetnessRate * (isInWater ? 1 : -1) * Time.deltaTime, 0f, 1f);
		if (this.mr == null)
		{
			this.mr = base.GetComponentInChildren<MeshRenderer>();
		}
		// Glossiness is blended between dry and wet values: at wetness 0.5 it is 0.4 + 0.5 * (0.85
		// - 0.4) = 0.625.
		this.mr.SetGlossiness(0, this.defaultSmoothness + this.wetnessFactor * (this.WetSmoothness - this.defaultSmoothness));
	}

	public void Respawn()
	{
		Timing.RunCoroutine(this._RespawnSequence().CancelWith(base.gameObject));
	}

	public void Despawn()
	{
		// Joints are removed first so that no player stays attached to a ball that is shrinking
		// away.
		foreach (Player player in Player.AllPlayers)
		{
			if (player.arms.GetGrabbedRigidbody() == this.rb)
			{
				player.arms.DestroyGrabJoint();
			}
		}
		Timing.RunCoroutine(this._DespawnSequence().CancelWith(base.gameObject));
	}

	private IEnumerator<float> _RespawnSequence()
	{
		if (this.playerGrabModifier == null)
		{
			this.playerGrabModifier = base.GetComponentInChildren<PlayerGrabModifier>();
		}
		this.playerGrabModifier.CanBeGrabbed = false;
		this.rb.isKinematic = true;
		this.collider.enabled = false;
		this.mr.SetGlossiness(0, this.defaultSmoothness);
		float elapsed = 0f;
		// The curve's last key time sets the animation length; because the loop is a do-while, it
		// runs for at least one frame even when the curve is empty.
		float duration = this.RespawnTimeVsScale.Duration();
		do
		{
			elapsed += Time.deltaTime;
			base.transform.localScale = Vector3.one * this.RespawnTimeVsScale.Evaluate(elapsed);
			// Position and rotation are reset on every frame so the kinematic ball stays at the
			// spawn point while it grows.
			base.transform.position = this.SpawnPosition;
			base.transform.localEulerAngles = Vector3.zero;
			yield return float.NegativeInfinity;
		}
		while (elapsed < duration);
		this.rb.isKinematic = false;
		this.collider.enabled = true;
		this.playerGrabModifier.CanBeGrabbed = true;
		yield break;
	}

	private IEnumerator<float> _DespawnSequence()
	{
		if (this.playerGrabModifier == null)
		{
			this.playerGrabModifier = base.GetComponentInChildren<PlayerGrabModifier>();
		}
		this.playerGrabModifier.CanBeGrabbed = false;
		this.playerGrabModifier.ForceGrabRelease();
		float elapsed = 0f;
		float duration = this.DespawnTimeVsScale.Duration();
		do
		{
			elapsed += Time.deltaTime;
			base.transform.localScale = Vector3.one * this.DespawnTimeVsScale.Evaluate(elapsed);
			yield return float.NegativeInfinity;
		}
		while (elapsed < duration);
		this.rb.isKinematic = true;
		this.collider.enabled = false;
		GameManagerBasketball.Instance.OnBallDespawned();
		yield break;
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (this.SE_replayTimeElapsed >= this.SE_Bounce_MinReplayTime)
		{
			// Harder impacts sound louder through the curve, and the random pitch varies repeated
			// bounces; the timer reset enforces the minimum gap between sounds.
			float vol = this.CollisionSpeedVsVolume.Evaluate(collision.relativeVelocity.magnitude);
			AudioClip clip = this.SoundEffects[UnityEngine.Random.Range(0, this.SoundEffects.Count<AudioClip>())];
			this.audioSource.pitch = UnityEngine.Random.Range(this.MinPitch, this.MaxPitch);
			this.audioSource.PlayOneShot(clip, vol);
			this.SE_replayTimeElapsed = 0f;
		}
	}

	public void OutOfBoundsResponse()
	{
		this.Despawn();
	}

	void IPlayerKickable.OnKicked(Player kicker, Vector3 point, Vector3 direction, Vector3 normal)
	{
		// The impulse points opposite to the kicker's up axis; the point, direction and normal
		// passed in are not used.
		this.rb.AddForce(this.ForceOnKick_Ball * -kicker.transform.up, ForceMode.Impulse);
		if (this.playerGrabModifier == null)
		{
			this.playerGrabModifier = base.GetComponentInChildren<PlayerGrabModifier>();
		}
		foreach (Player player in this.playerGrabModifier.GrabbingPlayers)
		{
			player.rb_chest.AddForce(this.ForceOnKick_HoldingPlayer * -kicker.transform.up, ForceMode.Impulse);
		}
	}
}
