using UnityEngine;

[ExecuteInEditMode]
public class OutOfBoundsTrigger: MonoBehaviour
{
    /// <summary>
    /// Entering colliders need an attached Rigidbody; responders are searched from that body
    /// downward.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        //Find all components that implement IOutOfBoundsResponse on the object and call their OutOfBoundsResponse method
        foreach (Component comp in col.attachedRigidbody.GetComponentsInChildren(typeof(IOutOfBoundsResponse)))
        {
            ((IOutOfBoundsResponse)comp).OutOfBoundsResponse();
        }
    }
}
