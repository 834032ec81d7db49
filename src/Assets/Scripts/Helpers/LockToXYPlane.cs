/*
 * Flattens the object onto z = 0 after all Update calls each frame, keeping only its rotation
 * about z and any motion within the XY plane. It uses the Rigidbody when one is attached and the
 * Transform otherwise.
 */
using UnityEngine;

/// <summary>
/// Used to force the object onto the 2D plane.
/// </summary>
public class LockToXYPlane : MonoBehaviour
{
    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void LateUpdate()
    {
        if(rb != null)
        {
            rb.position = new Vector3(rb.position.x, rb.position.y, 0);
            // Keeps only the Euler z angle, so any tilt about x or y is discarded.
            rb.rotation = Quaternion.Euler(0, 0, rb.rotation.eulerAngles.z);
            rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y, 0);
            rb.angularVelocity = new Vector3(0, 0, rb.angularVelocity.z);
        }
        else
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);
            transform.rotation = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z);
        }
        
    }
}
