/*
 * Mounts a pair of skate models on a wearer's shins. When the item is given to an owner or
 * attached to a ragdoll, each skate is reparented under the matching shin collider, and both
 * skates get the same local offset position and rotation. OnDestroy removes the skates and
 * ground-check colliders explicitly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemWearableRollerskates : ItemWearable
{
	public override void OnGivenToOwner()
	{
		base.OnGivenToOwner();
		// Reparenting takes the skates out of the item's own hierarchy, so they follow the shin
		// bones.
		this.Rollerskate_L.transform.parent = this.ItemOwner.GetBodyPartCollider(BodyPartType.Shin_L).transform;
		this.Rollerskate_R.transform.parent = this.ItemOwner.GetBodyPartCollider(BodyPartType.Shin_R).transform;
		// The offsets are set after reparenting so they are relative to the shin. Both feet share
		// one offset.
		this.Rollerskate_L.transform.localPosition = this.OffsetPosition;
		this.Rollerskate_R.transform.localPosition = this.OffsetPosition;
		this.Rollerskate_L.transform.localEulerAngles = this.OffsetEulerAngles;
		this.Rollerskate_R.transform.localEulerAngles = this.OffsetEulerAngles;
	}

	public override void AttachToRagdoll(PlayerRagdoll ragdoll)
	{
		base.AttachToRagdoll(ragdoll);
		// This is the same mounting as OnGivenToOwner, but on the ragdoll's shins.
		this.Rollerskate_L.transform.parent = ragdoll.GetBodyPartCollider(BodyPartType.Shin_L).transform;
		this.Rollerskate_R.transform.parent = ragdoll.GetBodyPartCollider(BodyPartType.Shin_R).transform;
		this.Rollerskate_L.transform.localPosition = this.OffsetPosition;
		this.Rollerskate_R.transform.localPosition = this.OffsetPosition;
		this.Rollerskate_L.transform.localEulerAngles = this.OffsetEulerAngles;
		this.Rollerskate_R.transform.localEulerAngles = this.OffsetEulerAngles;
	}

	private void OnDestroy()
	{
		// After mounting, the skates sit under another object, so they must be destroyed here
		// rather than with this item.
		UnityEngine.Object.Destroy(this.Rollerskate_L.gameObject);
		UnityEngine.Object.Destroy(this.Rollerskate_R.gameObject);
		UnityEngine.Object.Destroy(this.GroundCheckCollider_Front);
		UnityEngine.Object.Destroy(this.GroundCheckCollider_Rear);
	}

	[Header("Rollerskates")]
	[SerializeField]
	private GameObject Rollerskate_L;

	[SerializeField]
	private GameObject Rollerskate_R;

	[SerializeField]
	private PhysicMaterial WheelPhysMat;

	[SerializeField]
	private List<Collider> WheelColliders;

	[SerializeField]
	private List<Collider> collidingWheels = new List<Collider>();

	private CapsuleCollider GroundCheckCollider_Front;

	private CapsuleCollider GroundCheckCollider_Rear;
}
