/*
 * Spawns EmissionPerImpact copies of the Emitter prefab through PrefabHandler at the first contact
 * point plus EmissionOffset whenever a collision's relative speed reaches ImpactSpeedThreshold.
 */
using UnityEngine;

public class ImpactEmitter : MonoBehaviour {

  #region MEMBERS
  [SerializeField]
  float ImpactSpeedThreshold = 5f;
  
  [SerializeField]
  GameObject Emitter;
  [SerializeField]
  int EmissionPerImpact = 10;
  [SerializeField]
  Vector3 EmissionOffset;
  
  [SerializeField]
  bool DebugCollision;
  #endregion
  
  void Start () {

  }
  
  void Update () {

  }
  
  void OnCollisionEnter(Collision collision) {
    if(DebugCollision)
      Debug.Log("ImpactEmitter collided with " + collision.collider.name + ", relativeVelMag: " + collision.relativeVelocity.magnitude);
      
    // The test is inclusive: with the defaults, an impact at exactly 5 makes 10 GetPrefab calls.
    if(collision.relativeVelocity.magnitude >= ImpactSpeedThreshold) {
      for(int i = 0; i < EmissionPerImpact; i++) {
        PrefabHandler.GetPrefab(Emitter, collision.contacts[0].point + EmissionOffset, Quaternion.identity);
      }
    }
  }
}
