using UnityEngine;

// Pushes a rigidbody (this object's own unless told otherwise) along the kick when a player kicks this collider
public class AddForceOnKicked : MonoBehaviour, IPlayerKickable
{
	public Rigidbody AddForceTo { get; set; }
	public float Force;

	void IPlayerKickable.OnKicked(Player kicker, Vector3 point, Vector3 direction, Vector3 normal)
	{
		// The body is taken from AddForceTo first, then the collider's attached rigidbody
		// (possibly on a parent), then a rigidbody on this object.
		Rigidbody body = AddForceTo;
		if (body == null)
		{
			Collider col = GetComponent<Collider>();
			body = col != null ? col.attachedRigidbody : GetComponent<Rigidbody>();
		}

		// Kinematic bodies take no forces, so they are skipped.
		if (body != null && !body.isKinematic)
			body.AddForceAtPosition(direction.normalized * Force, point, ForceMode.Impulse);
	}
}
