/*
 * Drives a physics bike while players hold it: a grab adds a driver and turns the engine and
 * camera tracking on, and releasing the last driver turns them off. Each physics step with the
 * engine on, it reads the rear wheel's ray contacts and either spins the held or airborne wheel
 * with torque, or pushes the swing arm along the ground and kicks back any rigidbody under the
 * wheel. Leg contacts make the seat and tank ignore that rider's legs and hips, and other contacts
 * make the rider colliders ignore whatever hit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DirtBike : MonoBehaviour, IPlayerGrabbable, IWorldResettable, IOutOfBoundsResponse
{
    [Header("Colliders")]
    [SerializeField] private Collider seatCollider;
    [SerializeField] private Collider tankCollider;
    [SerializeField] private Collider[] riderColliders;

    /// <summary>
    /// Filled in Awake with the active colliders on this object and its children.
    /// </summary>
    [HideInInspector] public List<Collider> Colliders;

    [Header("Parts")]
    [SerializeField] private Rigidbody swingArm;

    [Header("Wheels")]
    [SerializeField] private Rigidbody wheelFront;
    [SerializeField] private DirtBikeRearWheel wheelRear;

    [Header("Engine")]
    [SerializeField] private float engineTorque = 5f;
    [SerializeField] private float rearWheelTorqueWhenGrabbed = 1f;
    [SerializeField] private float rearWheelFreeSpinTorque = 1f;
    [SerializeField] private float rearWheelKickBackForceVsRotSpeed = 5f;

    [SerializeField] private bool engineOn;

    [Header("Debug")]
    [SerializeField] private List<Player> drivers = new List<Player>();
    [SerializeField] private List<Player> riders = new List<Player>();

    private Rigidbody rb;
    private CameraTarget camTarget;

    private void Awake()
    {
        Colliders = GetComponentsInChildren<Collider>().ToList();
        rb = GetComponent<Rigidbody>();
        camTarget = GetComponentInChildren<CameraTarget>();
    }

    private void FixedUpdate()
    {
        if (engineOn)
        {
            // Only used to scale the kick-back on contacted rigidbodies.
            float rearWheelRotationMag = wheelRear.Rb.angularVelocity.magnitude;

            if (wheelRear.PlayerGrabMod.GrabbingPlayers.Count > 0)
            {
                wheelRear.Rb.AddTorque(0, 0, -rearWheelTorqueWhenGrabbed);
            }
            else
            {
                if (wheelRear.IsGrounded)
                {
                    foreach (var contact in wheelRear.WheelContacts)
                    {
                        // With torque 5, radius 1 and 4 contacts, each contact gets -1.25, which
                        // sums to the rim force of -5.
                        float forceMag = -engineTorque / wheelRear.Radius / wheelRear.WheelContacts.Count; // the engine's force, shared by the contacts
                        // For the straight-down ray the tangent is -X, so the negative magnitude
                        // pushes the swing arm toward +X.
                        swingArm.AddForceAtPosition(contact.TangentDir * forceMag, wheelRear.transform.position);

                        if (contact.ContactedCollider.attachedRigidbody != null)
                        {
                            // The ground body is pushed the opposite way and scaled by wheel spin:
                            // a kick-back of 5 at 2 rad/s gives 10 per contact.
                            contact.ContactedCollider.attachedRigidbody.AddForceAtPosition(
                                contact.TangentDir * Mathf.Abs(rearWheelKickBackForceVsRotSpeed * rearWheelRotationMag), contact.Point);
                        }
                    }
                }
                else
                {
                    wheelRear.Rb.AddTorque(0, 0, -rearWheelFreeSpinTorque);
                }
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        bool hitRider = false;
        BodyPart part = collision.collider.GetComponent<BodyPart>();
        if (part != null)
        {
            if (part.PartType == BodyPartType.Shin_L ||
            part.PartType == BodyPartType.Shin_R ||
            part.PartType == BodyPartType.Thigh_L ||
            part.PartType == BodyPartType.Thigh_R)
            {
                PlayerBody otherBody = part.AttachedBody;
                // Ignoring works per collider pair, so the seat and the tank each list all five
                // leg and hip colliders.
                Physics.IgnoreCollision(seatCollider, otherBody.col_shin_R, true);
                Physics.IgnoreCollision(seatCollider, otherBody.col_shin_L, true);
                Physics.IgnoreCollision(seatCollider, otherBody.col_thigh_R, true);
                Physics.IgnoreCollision(seatCollider, otherBody.col_thigh_L, true);
                Physics.IgnoreCollision(seatCollider, otherBody.col_hips, true);

                Physics.IgnoreCollision(tankCollider, otherBody.col_shin_R, true);
                Physics.IgnoreCollision(tankCollider, otherBody.col_shin_L, true);
                Physics.IgnoreCollision(tankCollider, otherBody.col_thigh_R, true);
                Physics.IgnoreCollision(tankCollider, otherBody.col_thigh_L, true);
                Physics.IgnoreCollision(tankCollider, otherBody.col_hips, true);
                
                hitRider = true;
            }
        }

        if (!hitRider)
        {
            foreach (var riderCollider in riderColliders)
            {
                Physics.IgnoreCollision(riderCollider, collision.collider);
            }
        }
    }


    public void OnGrabbedByPlayer(Player grabbedBy)
    {
        if (!drivers.Contains(grabbedBy)) drivers.Add(grabbedBy);

        // The list is never empty after the add, so every grab turns the engine on.
        if (drivers.Count > 0)
        {
            engineOn = true;
            camTarget.TrackingEnabled = true;
        }
    }

    public void OnReleasedByPlayer(Player releasedBy)
    {
        drivers.Remove(releasedBy);
        // Remove drops one entry, and Distinct collapses any duplicates left.
        drivers = drivers.Distinct().ToList();

        if (drivers.Count == 0)
        {
            engineOn = false;
            // The engine stops at once, while camTarget is asked to turn tracking off after 1.5.
            camTarget.SetTrackingEnabledAfterTime(false, 1.5f);
        }
    }

    public void OnWorldReset()
    {
        // Cuts tracking immediately and leaves the engine and drivers as they are.
        camTarget.TrackingEnabled = false;
    }

    public void OutOfBoundsResponse()
    {
        camTarget.TrackingEnabled = false;
    }
}
