using UnityEngine;

// Scales the forces Water applies to a collider (or to all colliders of its rigidbody)
public class WaterBuoyancyModifier : MonoBehaviour
{
	public float BuoyantForceMultiplier = 1f;
	public float DragForceMultiplier = 1f;
	public float LiftForceMultiplier = 1f;

	/// <summary>
	/// The collider's own modifier wins; otherwise any modifier under its rigidbody is used.
	/// Returns null when neither has one.
	/// </summary>
	public static WaterBuoyancyModifier GetByCollider(Collider col)
	{
		WaterBuoyancyModifier modifier = col.GetComponent<WaterBuoyancyModifier>();
		if (modifier == null && col.attachedRigidbody != null)
			modifier = col.attachedRigidbody.GetComponentInChildren<WaterBuoyancyModifier>();
		return modifier;
	}
}
