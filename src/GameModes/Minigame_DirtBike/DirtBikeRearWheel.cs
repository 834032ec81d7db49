/*
 * Samples ground contact for a wheel by casting a fan of rays from its centre each physics step
 * and storing a point, hit collider and drive tangent for each hit. The bike reads these contacts
 * to choose between ground drive and free spin. Gizmos draw the same fan and the contacts in the
 * editor.
 */
using System.Collections.Generic;
using UnityEngine;

public class DirtBikeWheelContact
{
    public Collider ContactedCollider;
    public Vector3 TangentDir;
    public Vector3 Point;
}

public class DirtBikeRearWheel : MonoBehaviour
{
    /// <summary>
    /// The signed Z component, so it keeps the spin direction, unlike a magnitude.
    /// </summary>
    public float AngularSpeed => Rb.angularVelocity.z;
    public bool IsGrounded => WheelContacts.Count > 0;

    [SerializeField] private int raycastCount = 32;
    public float Radius = 1;

    [HideInInspector] public Rigidbody Rb;
    [HideInInspector] public PlayerGrabModifier PlayerGrabMod;
    /// <summary>
    /// Rebuilt from scratch every step, and IsGrounded is true whenever it holds at least one hit.
    /// </summary>
    public List<DirtBikeWheelContact> WheelContacts = new List<DirtBikeWheelContact>();

    private RaycastHit wheelHit;

    private void Awake()
    {
        Rb = GetComponent<Rigidbody>();
        PlayerGrabMod = GetComponent<PlayerGrabModifier>();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;

        for (int i = 0; i < raycastCount; i++)
        {
            Vector3 dir = Quaternion.AngleAxis(i * (360f / raycastCount), Vector3.forward) * Vector3.up;
            Gizmos.DrawLine(transform.position, transform.position + Radius * dir);
        }

        foreach (var hit in WheelContacts)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(hit.Point, 0.01f);
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(hit.Point, hit.Point + 0.05f * hit.TangentDir);
        }
    }

    private void FixedUpdate()
    {
        WheelContacts.Clear();

        for (int i = 0; i < raycastCount; i++)
        {
            // Directions are rotated about world Z from world up, so they do not turn with the
            // wheel; with 32 rays they sit 11.25 degrees apart.
            Vector3 dir = Quaternion.AngleAxis(i * (360f / raycastCount), Vector3.forward) * Vector3.up;
            // Rays reach exactly Radius, so only surfaces within the wheel's radius count as
            // contacts.
            if (Physics.Raycast(transform.position, dir, out wheelHit, Radius, LayerHelper.DefaultMask))
            {
                // Rotating by -90 degrees about Z maps the straight-down ray to -X.
                Vector3 tangentDir = Quaternion.AngleAxis(-90, Vector3.forward) * dir;

                WheelContacts.Add(new DirtBikeWheelContact()
                {
                    Point = wheelHit.point,
                    TangentDir = tangentDir,
                    ContactedCollider = wheelHit.collider
                });
            }
        }
    }
}
