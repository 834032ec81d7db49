using UnityEngine;

// Gives this object's rigidbody its own solver iteration counts (e.g. more for stiff rope segments)
public class OverridePhysicsSolverIterations : MonoBehaviour
{
	public int SolverIterations = 6;
	public int SolverVelocityIterations = 1;

	/// <summary>
	/// This runs once in Start, so later field changes have no effect. Without a rigidbody nothing
	/// is changed.
	/// </summary>
	private void Start()
	{
		Rigidbody body = GetComponent<Rigidbody>();
		if (body == null)
			return;

		body.solverIterations = SolverIterations;
		body.solverVelocityIterations = SolverVelocityIterations;
	}
}
