using UnityEngine;

// Marks a collider (or its rigidbody) that makes no splash when it enters or leaves Water
public class WaterIgnoreSplash : MonoBehaviour
{
	public static bool ColliderIgnoresSplashes(Collider col)
	{
		if (col.GetComponent<WaterIgnoreSplash>() != null)
			return true;

		Rigidbody body = col.attachedRigidbody;
		return body != null && body.GetComponent<WaterIgnoreSplash>() != null;
	}
}
