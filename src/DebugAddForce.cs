/*
 * Applies the set force to this Rigidbody once, in the next physics step after applyNow is ticked,
 * then clears applyNow.
 */
using UnityEngine;

public class DebugAddForce : MonoBehaviour {
	[SerializeField] Vector3 force;
	[SerializeField] ForceMode forceMode;
	[SerializeField] bool      applyNow = false;

	private Rigidbody rb;
	void Awake() {
		rb = GetComponent<Rigidbody>();
	}

	void FixedUpdate() {
		if (applyNow) {
			applyNow = false;
			rb.AddForce(force, forceMode);
		}
	}
}
