/*
 * Disables physics between this object's colliders and any collider bearing a component whose
 * type, named in the inspector, is resolved once in Awake; an unresolved name disables nothing.
 */
using System;
using UnityEngine;

public class IgnoreCollisionWithType : MonoBehaviour {

  [SerializeField]
  String typeName;
  Type ignoreType;
  
  void Awake() {
    ignoreType = Type.GetType(typeName);
    if(ignoreType == null)
      Debug.Log("WARNING! IgnoreCollisionWithType.cs attempted to cache type '" + typeName + "', but no such type exists.");
  }
  
  void OnCollisionEnter(Collision collision) {
      foreach (ContactPoint c in collision.contacts)
      {
          if(ignoreType != null && c.otherCollider.GetComponent(ignoreType) != null)
          {
              Physics.IgnoreCollision(c.thisCollider, c.otherCollider, true);
          }
      }
  }
}
