/*
 * Shows an oriented box in the editor and, on request, deletes each ScaffoldPanel whose collider
 * overlaps it, returning the count.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class ScaffoldPanelDestroyer : MonoBehaviour
{
    #region private fields

    Vector3 lastPos;

    #endregion

    #region gizmos

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        var origMatrix = Gizmos.matrix;
        // Position and rotation go in the matrix, but scale is left out so the cube's size can be
        // given as lossyScale directly.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        Gizmos.DrawWireCube(Vector3.zero, transform.lossyScale);
        Gizmos.matrix = origMatrix;
    }
    #endregion

    #region public methods

    public int DestroyContainedPanels()
    {
        // Half of lossyScale gives half-extents matching the drawn gizmo, so a scale of (4,2,2)
        // reaches 2 units either side along x.
        var panels = Physics.OverlapBox(transform.position, transform.lossyScale * 0.5f, transform.rotation, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore) // all colliders on the default layer (no floors)
            .Select((Collider c) => c.GetComponent<ScaffoldPanel>())
            .Where((ScaffoldPanel sp) => sp != null).ToArray();

        foreach (var panel in panels)
        {
            // DestroyImmediate is needed because this can run in edit mode, where deferred Destroy
            // is not allowed.
            DestroyImmediate(panel.gameObject);
        }
        return panels.Length;
    }
    #endregion
}
