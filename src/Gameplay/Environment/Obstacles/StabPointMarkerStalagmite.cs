/*
 * Holds public references to the rigidbody, collider and joint of a stab.
 */
using System;
using UnityEngine;

[Serializable]
public class StabPointMarkerStalagmite : MonoBehaviour {
    
    public Rigidbody StabbedRigidbody;
    public Collider StabbedCollider;
    public ConfigurableJoint StabJointReference;
}
