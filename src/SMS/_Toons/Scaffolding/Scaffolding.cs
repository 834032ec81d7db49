/*
 * Holds serialized scaffold settings: 2D dimensions, the pipe mesh, the panel prefab, and flags
 * choosing which sides get panels. It also holds lists for generated pipe segments and mesh
 * combine instances. ScaffoldPipeData describes one pipe by its end points, derives direction and
 * length, tests axis alignment, and finds scaffolds whose colliders touch the pipe's midpoint.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;


[ExecuteInEditMode]
public class Scaffolding : MonoBehaviour
{            
    #region private fields

    const float PipePanelPenetration = 0.05f;
    const float MinPipeLength        = 0.1f;

    MeshFilter mf;
    MeshCollider pipesCollider;

    static bool resizeAllPanels;

    /// <summary>
    /// Public and static, so one value is shared by every Scaffolding and can be changed from any
    /// code.
    /// </summary>
    public static Vector3 Offset = new Vector3(0, 0, .45f);

    /// <summary>
    /// The Vector2 becomes a Vector3 with z 0 and is rotated, not scaled, then made positive per
    /// axis; turned 90° about z, dimensions (2,3) report (3,2,0).
    /// </summary>
    Vector3 WorldDimensions 
    {
        get 
        {
            var wdim      = transform.TransformDirection(dimensions);
            wdim.x        = Mathf.Abs(wdim.x);
            wdim.y        = Mathf.Abs(wdim.y);
            wdim.z        = Mathf.Abs(wdim.z);
            return wdim;
        }
    }


    [Header("Construction parameters")]
    [SerializeField]
    Vector2 dimensions = new Vector2(2, 2);

    [Header("Prefabs")]
    [SerializeField]
    Mesh meshPipe;
    [SerializeField]
    GameObject prefab_ScaffoldPanel;
    #endregion

    [SerializeField]
    bool constructViaRaycast;
    [SerializeField]
    bool isCorner;

    [SerializeField]
    bool allowPanelsInside;

    [SerializeField]
    bool renameAll;    

    [Header("Generate Panels")]
    [SerializeField]
    bool generatePanelsTop;

    [SerializeField]
    bool generatePanelsBottom;
    [SerializeField]
    bool generatePanelsLeft;
    [SerializeField]
    bool generatePanelsRight;

    List<ScaffoldPipeData> generatedPipeData = new List<ScaffoldPipeData>();

    List<CombineInstance> combineInstances = new List<CombineInstance>();
}

#region structs

[Serializable]
public struct ScaffoldPipeData
{
    public Vector3 Start;
    public Vector3 End;

    // custom equality operator
    public static bool operator ==(ScaffoldPipeData a, ScaffoldPipeData b) { return a.Start == b.Start && a.End == b.End; }
    public static bool operator !=(ScaffoldPipeData a, ScaffoldPipeData b) { return !(a == b); }

    /// <summary>
    /// When Start equals End the result is the zero vector, so IsOnAxis then returns false.
    /// </summary>
    public Vector3 Direction { get { return (End - Start).normalized; } }

    public bool IsOnAxis(Vector3 axis)
    {
        var direction = Direction;
        // Only the first component of axis with length 1 is checked and sign is ignored; axis
        // (0,-1,0) against direction (0,0.6,0.8) compares 0.6 with 1 and fails.
        if (Mathf.Approximately(Mathf.Abs(axis.x), 1))
        {
            return Mathf.Approximately(Mathf.Abs(direction.x), Mathf.Abs(axis.x));
        }
        else if (Mathf.Approximately(Mathf.Abs(axis.y), 1))
        {
            return Mathf.Approximately(Mathf.Abs(direction.y), Mathf.Abs(axis.y));
        }
        else if (Mathf.Approximately(Mathf.Abs(axis.z), 1))
        {
            return Mathf.Approximately(Mathf.Abs(direction.z), Mathf.Abs(axis.z));
        }
        else
        {
            // Axes with no unit-length component, such as diagonals, never match.
            return false;
        }
    }

    public float Length { get { return Vector3.Distance(Start, End); } }

    public Scaffolding[] GetOverlappingScaffolds()
    {
        // offset start and end inward along the pipe
        var start = this.Start + this.Direction * 0.1f;
        var end   = this.End   - this.Direction * 0.1f;

        // A 0.05-radius sphere at the segment midpoint collects default-layer, non-trigger
        // colliders; those without a Scaffolding component are dropped.
        return Physics.OverlapSphere(Vector3.Lerp(start, end, 0.5f), 0.05f, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore) // all colliders on the default layer (no floors)
            .Select((Collider c) => c.GetComponent<Scaffolding>())
            .Where((Scaffolding s) => s != null).ToArray();
    }
}
#endregion
