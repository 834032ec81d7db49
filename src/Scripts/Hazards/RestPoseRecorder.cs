/*
 * Waits until the rigidbody has stayed slow or asleep for SettleTime seconds in a row, then stores
 * its local position and rotation once; RestoreRestPose puts that pose back and zeroes a
 * non-kinematic body's velocities.
 */
using UnityEngine;

// Records the local pose a rigidbody settles into (at rest for SettleTime) and puts it back on reset
public class RestPoseRecorder : MonoBehaviour
{
	[SerializeField] private float SettleTime = 0.5f;
	[SerializeField] private float MaxRestSpeed = 0.05f;
	[SerializeField] private float MaxRestAngularSpeed = 0.1f;

	public bool RestPoseRecorded { get; private set; }

	private Rigidbody rb;
	private float restElapsed;
	private Vector3 restLocalPosition;
	private Quaternion restLocalRotation;

	private void Awake()
	{
		rb = GetComponent<Rigidbody>();
	}

	private void FixedUpdate()
	{
		if (RestPoseRecorded)
			return;

		// A missing or kinematic body always counts as at rest, so its pose is taken once
		// SettleTime has passed.
		bool atRest = rb == null || rb.isKinematic || rb.IsSleeping()
			|| (rb.velocity.magnitude <= MaxRestSpeed && rb.angularVelocity.magnitude <= MaxRestAngularSpeed);
		// Any fast step resets the count: with 0.02 s steps, a 0.5 s SettleTime needs 25 calm
		// steps in a row.
		restElapsed = atRest ? restElapsed + Time.fixedDeltaTime : 0f;

		if (restElapsed >= SettleTime)
		{
			restLocalPosition = transform.localPosition;
			restLocalRotation = transform.localRotation;
			RestPoseRecorded = true;
		}
	}

	public void RestoreRestPose()
	{
		if (!RestPoseRecorded)
			return;

		transform.localPosition = restLocalPosition;
		transform.localRotation = restLocalRotation;
		if (rb != null && !rb.isKinematic)
		{
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
	}
}
