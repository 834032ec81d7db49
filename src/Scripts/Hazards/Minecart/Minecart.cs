/*
 * In the editor only, when DebugReportWheelCollisions is set, each contact between one of the
 * wheel colliders and a collider that has an attached Rigidbody is logged.
 */
using UnityEngine;
using System.Linq;

public class Minecart : MonoBehaviour
{
    [Header("Wheels")]
    [SerializeField]
    private MeshCollider[] wheelColliders;
    [SerializeField]
    private bool DebugReportWheelCollisions;

    void OnCollisionEnter(Collision collision)
    {             
        // Builds return immediately, so no contact is examined outside the editor.
        if (!Application.isEditor) return;
        
        foreach (ContactPoint contact in collision.contacts)
        {
            // This is true only for a wheel contact against a collider with no Rigidbody; such
            // contacts are excluded from logging below.
            bool isOtherColHittable = contact.otherCollider.attachedRigidbody == null && wheelColliders.Contains(contact.thisCollider);

            if (DebugReportWheelCollisions && !isOtherColHittable && Application.isEditor && wheelColliders.Contains(contact.thisCollider))
            {
                Debug.Log("Minecart: " + contact.thisCollider.name + " collided with " + contact.otherCollider);
            }
        }
    }
}
