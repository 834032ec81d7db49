/*
 * Runs wearable magnet gloves: the two glove objects are moved onto the lower-arm colliders of the
 * owner or of its ragdoll, and the owner's normal grabbing is turned off. While grab is held,
 * FixedUpdate casts a beam from each glove. A Magnetic target it hits is pulled back toward the
 * glove, and the wearer can optionally be pulled toward the target. Each beam's length is stored,
 * and Update uses these lengths to stretch and scroll the beam meshes and to set the sound's
 * pitch.
 */
using System;
using UnityEngine;

public class ItemWearableMagnetGloves : ItemWearable
{
	public override void OnGivenToOwner()
	{
		base.OnGivenToOwner();
		this.MagnetGlove_R.transform.parent = this.ItemOwner.GetBodyPartCollider(BodyPartType.Arm_Lower_R).transform;
		this.MagnetGlove_L.transform.parent = this.ItemOwner.GetBodyPartCollider(BodyPartType.Arm_Lower_L).transform;
		this.MagnetGlove_R.transform.localPosition = this.OffsetPosition;
		// The left glove mirrors the right offset across local Y and uses a fixed 20-degree X tilt
		// in place of the right glove's X angle.
		this.MagnetGlove_L.transform.localPosition = new Vector3(this.OffsetPosition.x, -this.OffsetPosition.y, this.OffsetPosition.z);
		this.MagnetGlove_R.transform.localEulerAngles = this.OffsetEulerAngles;
		this.MagnetGlove_L.transform.localEulerAngles = new Vector3(20f, this.OffsetEulerAngles.y, this.OffsetEulerAngles.z);
		// The grab button drives the beams instead, so grabbing is turned off and any current grab
		// joint is dropped; Update turns grabbing off again on every frame.
		this.ItemOwner.arms.GrabbingEnabled = false;
		this.ItemOwner.arms.DestroyGrabJoint();
	}

	/// <summary>
	/// Places the gloves the same way on the ragdoll's arms, but leaves grabbing unchanged.
	/// </summary>
	public override void AttachToRagdoll(PlayerRagdoll ragdoll)
	{
		base.AttachToRagdoll(ragdoll);
		this.MagnetGlove_R.transform.parent = ragdoll.GetBodyPartCollider(BodyPartType.Arm_Lower_R).transform;
		this.MagnetGlove_L.transform.parent = ragdoll.GetBodyPartCollider(BodyPartType.Arm_Lower_L).transform;
		this.MagnetGlove_R.transform.localPosition = this.OffsetPosition;
		this.MagnetGlove_L.transform.localPosition = new Vector3(this.OffsetPosition.x, -this.OffsetPosition.y, this.OffsetPosition.z);
		this.MagnetGlove_R.transform.localEulerAngles = this.OffsetEulerAngles;
		this.MagnetGlove_L.transform.localEulerAngles = new Vector3(20f, this.OffsetEulerAngles.y, this.OffsetEulerAngles.z);
	}

	/// <summary>
	/// The gloves were moved under the arm colliders, so they are destroyed here explicitly, and
	/// grabbing is restored.
	/// </summary>
	private void OnDestroy()
	{
		this.ItemOwner.arms.GrabbingEnabled = true;
		UnityEngine.Object.Destroy(this.MagnetGlove_R.gameObject);
		UnityEngine.Object.Destroy(this.MagnetGlove_L.gameObject);
	}

	[Header("Magnet Gloves")]
	[SerializeField]
	private GameObject MagnetGlove_R;

	[SerializeField]
	private GameObject MagnetGlove_L;

	[SerializeField]
	private float MaxBeamDistance = 1000f;

	[SerializeField]
	private bool PullsWearer;

	[SerializeField]
	private AnimationCurve DistanceVsPullForce;

	[Header("Magnet beam effects")]
	[SerializeField]
	private MeshRenderer MagnetBeam_R;

	[SerializeField]
	private MeshRenderer MagnetBeam_L;

	/// <summary>
	/// Texture tiling along the beam grows with its length so the pattern keeps its size: a 2-unit
	/// beam gets a tiling of 24.
	/// </summary>
	[SerializeField]
	private float MagnetBeamTilingXVsLength = 12f;

	[SerializeField]
	private float MagnetBeamOffsetSpeed = -5f;

	/// <summary>
	/// Set in FixedUpdate to the hit distance, or to MaxBeamDistance when the ray misses, and read
	/// in Update for the visuals and pitch.
	/// </summary>
	private float beamLength_L;

	private float beamLength_R;

	[Header("Magnet Gloves Sounds")]
	[SerializeField]
	private AudioClip SE_MagnetBeam;

	[SerializeField]
	private AnimationCurve SE_BeamHitDistanceVsPitch;

	private AudioSource audioSource;

	private void Start()
	{
		this.audioSource = base.GetComponent<AudioSource>();
		this.audioSource.clip = this.SE_MagnetBeam;
	}

	private void FixedUpdate()
	{
		if (this.IsActivated)
		{
			// The layer mask hits every layer except Ignore Raycast.
			if (Physics.Raycast(new Ray(this.MagnetBeam_R.transform.position, this.MagnetBeam_R.transform.forward), out RaycastHit raycastHit, this.MaxBeamDistance, ~(1 << LayerMask.NameToLayer("Ignore Raycast"))))
			{
				float pullForce = this.DistanceVsPullForce.Evaluate(raycastHit.distance);
				Magnetic magnetic = raycastHit.collider.GetComponent<Magnetic>();
				if (magnetic != null)
				{
					if (this.PullsWearer)
					{
						// Both forces scale with the curve value times the target's multiplier and
						// use AddForce's default mode, so they act continuously: the wearer is
						// pushed along the beam and the target back toward the glove.
						this.ItemOwner.rb_chest.AddForce(pullForce * magnetic.MagneticForceMultiplier * this.MagnetBeam_R.transform.forward);
					}
					Rigidbody attachedRigidbody = raycastHit.collider.attachedRigidbody;
					if (attachedRigidbody != null)
					{
						attachedRigidbody.AddForceAtPosition(pullForce * magnetic.MagneticForceMultiplier * -this.MagnetBeam_R.transform.forward, raycastHit.point);
					}
				}
				// The length is recorded for any hit, magnetic or not, so the visible beam stops
				// at the first surface.
				this.beamLength_R = raycastHit.distance;
			}
			else
			{
				this.beamLength_R = this.MaxBeamDistance;
			}
			if (Physics.Raycast(new Ray(this.MagnetBeam_L.transform.position, this.MagnetBeam_L.transform.forward), out raycastHit, this.MaxBeamDistance, ~(1 << LayerMask.NameToLayer("Ignore Raycast"))))
			{
				float pullForce = this.DistanceVsPullForce.Evaluate(raycastHit.distance);
				Magnetic magnetic = raycastHit.collider.GetComponent<Magnetic>();
				if (magnetic != null)
				{
					if (this.PullsWearer)
					{
						this.ItemOwner.rb_chest.AddForce(pullForce * magnetic.MagneticForceMultiplier * this.MagnetBeam_L.transform.forward);
					}
					Rigidbody attachedRigidbody = raycastHit.collider.attachedRigidbody;
					if (attachedRigidbody != null)
					{
						attachedRigidbody.AddForceAtPosition(pullForce * magnetic.MagneticForceMultiplier * -this.MagnetBeam_L.transform.forward, raycastHit.point);
					}
				}
				this.beamLength_L = raycastHit.distance;
				return;
			}
			this.beamLength_L = this.MaxBeamDistance;
		}
	}

	private void Update()
	{
		this.ItemOwner.arms.GrabbingEnabled = false;
		bool grabHeld = this.ItemOwner.input.GetButton_Grab();
		if (this.ItemOwner.Alive)
		{
			// A dead owner leaves IsActivated at its last value, so beams held at death stay on.
			this.IsActivated = grabHeld;
		}
		if (this.IsActivated)
		{
			if (!this.audioSource.isPlaying)
			{
				this.audioSource.Play();
			}
			// Only the right beam's length sets the pitch.
			this.audioSource.pitch = this.SE_BeamHitDistanceVsPitch.Evaluate(this.beamLength_R);
			this.MagnetBeam_R.gameObject.SetActive(true);
			this.MagnetBeam_R.transform.localScale = new Vector3(this.MagnetBeam_R.transform.localScale.x, this.MagnetBeam_R.transform.localScale.y, this.beamLength_R);
			// The offset builds up on every frame, scrolling the texture at MagnetBeamOffsetSpeed
			// units per second.
			this.MagnetBeam_R.material.mainTextureOffset += new Vector2(this.MagnetBeamOffsetSpeed * Time.deltaTime, 0f);
			this.MagnetBeam_R.material.mainTextureScale = new Vector2(this.MagnetBeamTilingXVsLength * this.beamLength_R, 1f);
			this.MagnetBeam_L.gameObject.SetActive(true);
			this.MagnetBeam_L.transform.localScale = new Vector3(this.MagnetBeam_L.transform.localScale.x, this.MagnetBeam_L.transform.localScale.y, this.beamLength_L);
			this.MagnetBeam_L.material.mainTextureOffset += new Vector2(this.MagnetBeamOffsetSpeed * Time.deltaTime, 0f);
			this.MagnetBeam_L.material.mainTextureScale = new Vector2(this.MagnetBeamTilingXVsLength * this.beamLength_L, 1f);
			return;
		}
		this.MagnetBeam_R.gameObject.SetActive(false);
		this.MagnetBeam_L.gameObject.SetActive(false);
		if (this.audioSource.isPlaying)
		{
			this.audioSource.Stop();
		}
	}
}
