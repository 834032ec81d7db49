using UnityEngine;

// A snapshot of a transform's parent and local pose, put back by Restore (on world reset)
public class TransformRecord
{
	private readonly Transform transform;
	private readonly Transform parent;
	private readonly Vector3 localPosition;
	private readonly Quaternion localRotation;
	private readonly Vector3 localScale;

	/// <summary>
	/// PalmTree builds these in Awake, so they hold the pose before any physics step.
	/// </summary>
	public TransformRecord(Transform transform)
	{
		this.transform = transform;
		parent = transform.parent;
		localPosition = transform.localPosition;
		localRotation = transform.localRotation;
		localScale = transform.localScale;
	}

	public void Restore()
	{
		// Unity's null check: once the transform is destroyed, Restore does nothing.
		if (transform == null)
			return;

		// With worldPositionStays false, the local values below apply under the recorded parent as
		// captured.
		transform.SetParent(parent, false);
		transform.localPosition = localPosition;
		transform.localRotation = localRotation;
		transform.localScale = localScale;

		// a recorded body starts again from rest
		Rigidbody body = transform.GetComponent<Rigidbody>();
		if (body != null && !body.isKinematic)
		{
			body.velocity = Vector3.zero;
			body.angularVelocity = Vector3.zero;
		}
	}
}
