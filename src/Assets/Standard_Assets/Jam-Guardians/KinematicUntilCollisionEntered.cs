/*
 * Switches the Rigidbody to dynamic when a collision begins and back to kinematic when the world
 * is reset.
 */
using UnityEngine;

public class KinematicUntilCollisionEntered : MonoBehaviour, IWorldResettable {

  Rigidbody rb;

	void Start () {
    rb = GetComponent<Rigidbody>();
	}
	
  void IWorldResettable.OnWorldReset() {
    rb.isKinematic = true;
  }
  
	void OnCollisionEnter (Collision collision) {
    rb.isKinematic = false;
	}
}
