/*
 * Each frame, sets the ears' local Y angle to a curve of the center rigidbody's Z angular velocity
 * plus 90 degrees, keeping X and Z.
 */
using UnityEngine;

public class PlayerEars : MonoBehaviour
{
	[Header("Ears")]
	[SerializeField] Rigidbody CenterRigidBody;
	[SerializeField] Transform Ears;
	[SerializeField] AnimationCurve AngVelVsEarAngle;

	void Update()
	{
		Ears.transform.localEulerAngles = new Vector3(Ears.transform.localEulerAngles.x, AngVelVsEarAngle.Evaluate(CenterRigidBody.angularVelocity.z) + 90, Ears.transform.localEulerAngles.z);
	}
}
