/*
 * Restores the world rotation captured at Start every frame.
 */
using UnityEngine;

public class LockRotation : MonoBehaviour {
  
  Quaternion startRot;

  void Start () {
    startRot = transform.rotation;
  }
  
	void Update () {
    transform.rotation = startRot;	
	}
}
