/*
 * Adds nothing to the base wearable; giving it to an owner runs only the base step.
 */
using UnityEngine;

public class ItemWearableUnicornHorn : ItemWearable
{
	public override void OnGivenToOwner()
	{
		base.OnGivenToOwner();
	}

	public void OnDestroy()
	{
	}
}
