using UnityEngine;

/// <summary>
/// Ignore collision between this object and anything that is not the ice sled.
/// </summary>
public class IceSledSpikesGuide : MonoBehaviour
{
    private BoxCollider col;

    private void OnValidate()
    {
        col = GetComponent<BoxCollider>();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(col.bounds.center, col.bounds.size);
        Gizmos.DrawWireSphere(transform.position, 0.1f);
    }

    private void Awake()
    {
        col = GetComponent<BoxCollider>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.GetComponent<IceSled>() == null)
        {
            Physics.IgnoreCollision(col, collision.collider, true);
        }
    }
}
