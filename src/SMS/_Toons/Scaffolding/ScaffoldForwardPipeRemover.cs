/*
 * Defines a box volume from this object's position, rotation and scale, and draws it as a magenta
 * wire cube. It finds the Scaffolding components on colliders overlapping the box, and tests
 * whether a point lies strictly inside it.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class ScaffoldForwardPipeRemover : MonoBehaviour
{
    #region inspector references

    [SerializeField]
    bool RemoveForwardPipesNow;

    #endregion

    #region gizmos

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        var origMatrix = Gizmos.matrix;
        // Scale is left out of the matrix so lossyScale can be passed straight to DrawWireCube as
        // the cube's full size.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        Gizmos.DrawWireCube(Vector3.zero, transform.lossyScale);
        Gizmos.matrix = origMatrix;
    }
    #endregion

    #region private methods

    /// <summary>
    /// OverlapBox takes half extents, hence the 0.5 factor; colliders without a Scaffolding
    /// component are dropped.
    /// </summary>
    Scaffolding[] GetContainedScaffoldings() => 
        Physics.OverlapBox(transform.position, transform.lossyScale * 0.5f, transform.rotation, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore) // all colliders on the default layer (no floors)
            .Select((Collider c) => c.GetComponent<Scaffolding>())
            .Where((Scaffolding sp) => sp != null).ToArray();

    public bool PointIsWithinBounds(Vector3 point)
    {
        var halfSize  = transform.lossyScale * 0.5f;
        var minBounds = transform.position - halfSize;
        var maxBounds = transform.position + halfSize;
        Debug.DrawLine(minBounds, minBounds + Vector3.up * 0.1f, Color.cyan, 3);
        Debug.DrawLine(maxBounds, maxBounds + Vector3.up * 0.1f, Color.red, 3);
        // Rotating the point back around the box centre lets the axis-aligned min/max comparison
        // stand in for a test against the rotated box.
        point = transform.position + Quaternion.Inverse(transform.rotation) * (point - transform.position); // into the box's unturned frame

        // The comparisons are strict, so a point lying exactly on a face counts as outside.
        return (point.x > minBounds.x && point.x < maxBounds.x) && (point.y > minBounds.y && point.y < maxBounds.y) && (point.z > minBounds.z && point.z < maxBounds.z);
    }
    #endregion
}
