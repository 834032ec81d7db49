/*
 * Holds a Rigidbody under one set of position and rotation freezes until its first collision with
 * an accepted collider, then switches it to a second set. OnCollisionEnter filters each contact.
 * On the first accepted contact, it applies the after-collision constraints to every listed
 * receiver and then to itself. A world reset restores the default constraints and re-arms the
 * switch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Starts dynamic, then removes constraint upon collision
[RequireComponent(typeof(Rigidbody))]
public class ConstrainUntilCollision : MonoBehaviour, IWorldResettable {
	[Header("Default")]
	[SerializeField] bool Freeze_Pos_X_Default   = false;
	[SerializeField] bool Freeze_Pos_Y_Default   = false;
	[SerializeField] bool Freeze_Pos_Z_Default   = false;
	[SerializeField] bool Freeze_Rot_X_Default   = false;
	[SerializeField] bool Freeze_Rot_Y_Default   = false;
	[SerializeField] bool Freeze_Rot_Z_Default   = false;	
	
	[Header("After Collision")]
	[SerializeField] bool Freeze_Pos_X_AfterCol = false;
	[SerializeField] bool Freeze_Pos_Y_AfterCol = false;
	[SerializeField] bool Freeze_Pos_Z_AfterCol = false;
	[SerializeField] bool Freeze_Rot_X_AfterCol = false;
	[SerializeField] bool Freeze_Rot_Y_AfterCol = false;
	[SerializeField] bool Freeze_Rot_Z_AfterCol = false;

	
	[Header("Ignored Colliders")]
	[SerializeField] bool OnlyAcceptRigidbodyCollisions = true;
	[SerializeField] List<Collider> IgnoredColliders = new List<Collider>();
	[SerializeField] List<GameObject> IgnoredGameObjects = new List<GameObject>();

	[Header("Broadcast Collision Events")]
	[SerializeField] List<ConstrainUntilCollision> CollisionEventReceivers;

	
	/// <summary>
	/// Set by the first accepted collision and cleared only by a world reset. Receivers switched by
	/// a broadcast keep their own flag, so they can still broadcast later.
	/// </summary>
	bool triggeredOnce = false;

    void Awake() {
		// GetComponentsInChildren also returns the GameObject's own colliders, so ignoring an
		// object ignores its whole hierarchy. Entries may repeat, which Contains tolerates.
		foreach (GameObject go in IgnoredGameObjects) {
			// Ignores all colliders in children also
			IgnoredColliders.AddRange(go.GetComponentsInChildren<Collider>());
		}
    }

	private Rigidbody rb;
	private Rigidbody GetRigidbody() {
		if (rb == null) {
			rb = GetComponent<Rigidbody>();
		}
		return rb;
	}



	/// <summary>
	/// Builds the mask by OR-ing one flag per ticked box, with None (zero) for each unticked one.
	/// For example, ticking Pos_Y and all three Rot boxes gives FreezePositionY | FreezeRotation.
	/// The assignment replaces any constraints set elsewhere.
	/// </summary>
	public void SetConstraints(bool collidedState) {
		if (collidedState) {
			GetRigidbody().constraints = 
				  (Freeze_Pos_X_AfterCol ? RigidbodyConstraints.FreezePositionX :  RigidbodyConstraints.None) 
				| (Freeze_Pos_Y_AfterCol ? RigidbodyConstraints.FreezePositionY :  RigidbodyConstraints.None) 
				| (Freeze_Pos_Z_AfterCol ? RigidbodyConstraints.FreezePositionZ :  RigidbodyConstraints.None) 
				| (Freeze_Rot_X_AfterCol ? RigidbodyConstraints.FreezeRotationX :  RigidbodyConstraints.None) 
				| (Freeze_Rot_Y_AfterCol ? RigidbodyConstraints.FreezeRotationY :  RigidbodyConstraints.None) 
				| (Freeze_Rot_Z_AfterCol ? RigidbodyConstraints.FreezeRotationZ :  RigidbodyConstraints.None);
		} else {
			GetRigidbody().constraints = 
				  (Freeze_Pos_X_Default ? RigidbodyConstraints.FreezePositionX :  RigidbodyConstraints.None) 
				| (Freeze_Pos_Y_Default ? RigidbodyConstraints.FreezePositionY :  RigidbodyConstraints.None) 
				| (Freeze_Pos_Z_Default ? RigidbodyConstraints.FreezePositionZ :  RigidbodyConstraints.None) 
				| (Freeze_Rot_X_Default ? RigidbodyConstraints.FreezeRotationX :  RigidbodyConstraints.None) 
				| (Freeze_Rot_Y_Default ? RigidbodyConstraints.FreezeRotationY :  RigidbodyConstraints.None) 
				| (Freeze_Rot_Z_Default ? RigidbodyConstraints.FreezeRotationZ :  RigidbodyConstraints.None);
		}
	}

	/// <summary>
	/// Until this runs, the Rigidbody keeps the constraints set on it in the Inspector, because
	/// Awake does not apply the defaults.
	/// </summary>
	void IWorldResettable.OnWorldReset() {
		SetConstraints(false);
		triggeredOnce = false;
	}



	void OnCollisionEnter(Collision collision) {
		// Contacts with colliders that have no Rigidbody, such as static scenery, are skipped when
		// OnlyAcceptRigidbodyCollisions is set.
		if (collision.rigidbody == null && OnlyAcceptRigidbodyCollisions) {
			return;
		}
		if (IgnoredColliders.Contains(collision.collider)) {
			return;
		}

		if (!triggeredOnce) {
			triggeredOnce = true;
			foreach (ConstrainUntilCollision receiver in CollisionEventReceivers) {
				receiver.SetConstraints(true);
			}
			SetConstraints( true );
		}
    }
}
