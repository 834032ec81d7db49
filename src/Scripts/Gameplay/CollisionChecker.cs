using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collided is true while any other collider overlaps this object's trigger or touches its collider
/// (e.g. something blocking a player spawn flag).
/// </summary>
public class CollisionChecker : MonoBehaviour
{
	private readonly HashSet<Collider> touching = new HashSet<Collider>();

	public bool Collided
	{
		get
		{
			touching.RemoveWhere(c => c == null || !c.enabled || !c.gameObject.activeInHierarchy);
			return touching.Count > 0;
		}
	}

	private void OnTriggerEnter(Collider other) { touching.Add(other); }
	private void OnTriggerStay(Collider other) { touching.Add(other); }
	private void OnTriggerExit(Collider other) { touching.Remove(other); }

	private void OnCollisionEnter(Collision collision) { touching.Add(collision.collider); }
	private void OnCollisionStay(Collision collision) { touching.Add(collision.collider); }
	private void OnCollisionExit(Collision collision) { touching.Remove(collision.collider); }

	private void OnDisable()
	{
		touching.Clear();
	}
}
