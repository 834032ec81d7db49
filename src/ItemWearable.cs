/*
 * Base for items worn on a body part. When given to an owner, the item removes any wearable of the
 * same concrete type from the player. It then parents itself to the player's first BodyPart whose
 * PartType matches WearingBodyPart, using fixed local offsets. Attaching to a ragdoll does the
 * same parenting without the removal.
 */
using System.Linq;
using UnityEngine;

public abstract class ItemWearable : Item
{
	[Header("Wearable Item Properties")]
	public BodyPartType WearingBodyPart;
	public Vector3 OffsetPosition;
	public Vector3 OffsetEulerAngles;
	public bool IsActivated;

	public virtual void AttachToPlayer(Player player)
	{
		// Destroy other wearable items of the same type.
		ItemWearable sameTypeItem = player.GetComponentsInChildren<ItemWearable>()
			.Where(i => i.GetType() == GetType())
			.FirstOrDefault();
		// DestroyImmediate removes the old item now instead of at the end of the frame.
		if(sameTypeItem != null)
			DestroyImmediate(sameTypeItem.gameObject);

		// Get correct object
		transform.parent = player.GetComponentsInChildren<BodyPart>().Where(b => b.PartType == WearingBodyPart).FirstOrDefault().transform;
		transform.localPosition = OffsetPosition;
		transform.localEulerAngles = OffsetEulerAngles;
	}

	public virtual void AttachToRagdoll(PlayerRagdoll ragdoll)
	{
		// A BodyPart with a matching type must exist under the ragdoll. The offsets are local to
		// that part.
		transform.parent = ragdoll.GetComponentsInChildren<BodyPart>().Where(b => b.PartType == WearingBodyPart).FirstOrDefault().transform;
		transform.localPosition = OffsetPosition;
		transform.localEulerAngles = OffsetEulerAngles;
	}

	public override void OnGivenToOwner()
	{
		// ItemOwner must already be set when this is called.
		AttachToPlayer(ItemOwner);
	}
}
