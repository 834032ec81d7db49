/*
 * Holds suspension settings for a wheel tied to a parent Rigidbody. In the editor it draws the
 * suspension travel as a vertical line with short crossbars at each end.
 */
using UnityEngine;

public class RaycastWheel : MonoBehaviour
{
    [Header("Setup")]
    [SerializeField]
    private Rigidbody parentVehicle;
    [SerializeField]
    private float suspensionLength;
    [SerializeField]
    private float springConstant;
    
    [Header("Runtime")]
    [SerializeField]
    private float compression;
    private RaycastHit[] hits = null;

    /// <summary>
    /// Example: a suspensionLength of 0.4 puts the top 0.2 above and the bottom 0.2 below the
    /// wheel, along the vehicle's up.
    /// </summary>
    private Vector3 suspensionTop => this.transform.position + suspensionLength * 0.5f * this.parentVehicle.transform.up;
    private Vector3 suspensionBottom => this.transform.position - suspensionLength * 0.5f * this.parentVehicle.transform.up;

    void OnDrawGizmos()
    {
        // Nothing is drawn until parentVehicle is assigned, since both end points depend on it.
        if (this.parentVehicle == null) { return; }

        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(this.suspensionTop, this.suspensionBottom);
        // Each crossbar reaches 0.1 to either side along the vehicle's right axis.
        Gizmos.DrawLine(this.suspensionTop - this.parentVehicle.transform.right * 0.1f, this.suspensionTop + this.parentVehicle.transform.right * 0.1f);
        Gizmos.DrawLine(this.suspensionBottom - this.parentVehicle.transform.right * 0.1f, this.suspensionBottom + this.parentVehicle.transform.right * 0.1f);

    }
}
