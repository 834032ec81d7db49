using UnityEngine;

/// <summary>
/// Handles a single piece of the hotdog
/// </summary>
public class HotdogSausagePart : MonoBehaviour
{
    private Collider col = null;

    void Awake()
    {
        col = GetComponent<Collider>();
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.collider.GetComponent<HotdogKart>() != null)
        {
            Physics.IgnoreCollision(col, other.collider);
        }
    }
}
