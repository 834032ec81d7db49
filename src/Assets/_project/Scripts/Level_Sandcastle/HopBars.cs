/*
 * Keeps two bars stretched between pairs of marker transforms while the object is selected in the
 * editor. On each gizmo draw, each bar is moved to its start marker, its local up axis is turned
 * toward its end marker, and its Y scale is set to the distance between the markers.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HopBars : MonoBehaviour
{
    [Header("Bar scaling")]
    [SerializeField]
    private bool LengthMatchBars = true;

    [Header("Components")]
    [SerializeField]
    Transform Bar_Front;
    [SerializeField]
    Transform Bar_Rear;
    [SerializeField]
    Transform BarFront_Start;
    [SerializeField]
    Transform BarFront_End;
    [SerializeField]
    Transform BarRear_Start;
    [SerializeField]
    Transform BarRear_End;

    private void OnDrawGizmosSelected()
    {
        if (LengthMatchBars)
        {
            Bar_Front.position = BarFront_Start.position;
            Bar_Front.up = (BarFront_End.position - BarFront_Start.position).normalized;
            // Markers at (0,0,0) and (0,3,4) give a Y scale of 5, while X and Z stay 1.
            Bar_Front.localScale = new Vector3(1f, Vector3.Distance(BarFront_Start.position, BarFront_End.position), 1f);

            Bar_Rear.position = BarRear_Start.position;
            Bar_Rear.up = (BarRear_End.position - BarRear_Start.position).normalized;
            Bar_Rear.localScale = new Vector3(1f, Vector3.Distance(BarRear_Start.position, BarRear_End.position), 1f);
        }
    }
}
