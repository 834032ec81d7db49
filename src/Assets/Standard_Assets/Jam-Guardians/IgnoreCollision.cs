/*
 * Keeps collisions disabled between every collider in ignoredColliders and this object's own
 * colliders, optionally including its children. It re-enables collisions for colliders that are
 * removed from the list. Each physics step first applies ignoring for the current list. It then
 * restores collisions for entries in the previous step's snapshot that are no longer listed, and
 * finally refreshes the snapshot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IgnoreCollision : MonoBehaviour {
  
  [Header("Ignored Colliders")]
  [SerializeField]
  List<Collider> ignoredColliders;
  List<Collider> ignoredColliders_prev;
    
  [Header("Own colliders")]  
  [SerializeField]
  bool includeChildColliders;
  [SerializeField]
  Collider[] selfColliders;

	void Awake() {
    if(ignoredColliders == null) ignoredColliders = new List<Collider>();
    if(ignoredColliders_prev == null) ignoredColliders_prev = new List<Collider>();
    
    // Collected only once, so colliders added later are not covered.
    selfColliders = includeChildColliders ? GetComponentsInChildren<Collider>() : GetComponents<Collider>();
    
  }
  
	void FixedUpdate () {
    
    // when collider is added to IgnoredColliders list
    foreach(Collider c in ignoredColliders) {
      if(c == null) continue;
      
      foreach (Collider selfCollider in selfColliders) {
        Physics.IgnoreCollision(c, selfCollider, true);
      }        
    }
    
    foreach (Collider c in ignoredColliders_prev) {
      if(ignoredColliders.Contains(c)) continue;
      if(c == null) continue;
      
      foreach (Collider selfCollider in selfColliders) {
        Physics.IgnoreCollision(c, selfCollider, false);
      }
    }
    
    ignoredColliders_prev.Clear();
    ignoredColliders_prev.AddRange(ignoredColliders);
	}
}
