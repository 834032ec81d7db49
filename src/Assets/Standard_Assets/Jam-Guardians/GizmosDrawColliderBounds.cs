/*
 * Each physics step copies the collider's world-space bounds into inspector-visible fields.
 * OnDrawGizmos draws those bounds as a red wire box once Awake has fetched the collider.
 */
using UnityEngine;

public class GizmosDrawColliderBounds : MonoBehaviour {

  Collider col;

  [Header("Debug Values")]
  [SerializeField]
  Vector3 BoundsMin;
  [SerializeField]
  Vector3 BoundsMax;
  [SerializeField]
  Vector3 BoundsCenter;
  [SerializeField]
  Vector3 BoundsSize;

  void Awake () {
    col = GetComponent<Collider>();
	}
	
	void FixedUpdate () {
    BoundsMin = col.bounds.min;
    BoundsMax = col.bounds.max;
    BoundsCenter = col.bounds.center;
    BoundsSize = col.bounds.size;
	}
  
  void OnDrawGizmos() {
    if(col != null) {
      Gizmos.color = Color.red;
      Gizmos.DrawWireCube(BoundsCenter, BoundsSize);
    }
  }
}
