using System.Collections.Generic;
using UnityEngine;

using SplineMesh;

[ExecuteInEditMode]
public class MinecartRail : MonoBehaviour
{
    [Header("Rail mesh generation")]
    [SerializeField]
    private Mesh railMeshTile;

    [Header("Sleeper generation")]
    [SerializeField]
    private GameObject sleeperPrefab;

    [SerializeField]
    private AnimationCurve sleeperDamageFactorVsRailLength; // The damage done by the minecart to the sleepers is multiplied by this, based on the length of the rail section

    [Header("Manual regeneration")]
    [SerializeField]
    private bool regenerateNow;

    private Spline spline;
    /// <summary>
    /// This is the spacing between rail points along the spline, so a spline length of 10 gives 500
    /// points.
    /// </summary>
    private const float RailPointResolution = 0.02f; // Setting to be at least 0.02 is advised!

    private List<MinecartRailPoint> railPoints = new List<MinecartRailPoint>(); // The minecart rail uses a dense series of points, to line up more accurately with the mesh

    [HideInInspector]
    public MeshCollider Collider;

    [HideInInspector]
    public Collider[] AllColliders;

    /// <summary>
    /// Rail points are built once here, so later edits to the spline do not update them.
    /// </summary>
    void Start()
    {
        spline = GetComponent<Spline>();
        Collider = GetComponentInChildren<MeshCollider>();
        AllColliders = GetComponentsInChildren<Collider>();

        // Generate railpoints
        for (float t = 0; t < spline.Length; t += RailPointResolution)
        {
            CurveSample sample = spline.GetSampleAtDistance(t);
            MinecartRailPoint railPoint = new MinecartRailPoint();
            // Samples are in the spline's local space and are stored in world space, to compare
            // directly with world positions.
            railPoint.Position = transform.TransformPoint(sample.location);
            railPoint.Tangent = transform.TransformDirection(sample.tangent);
            railPoint.Normal = transform.TransformDirection(sample.normal);

            this.railPoints.Add(railPoint);
        }
    }

    /// <summary>
    /// Scans every point linearly. Start must have produced at least one point, or the first index
    /// throws.
    /// </summary>
    public MinecartRailPoint GetClosestRailPoint(Vector3 point)
    {
        MinecartRailPoint closestPoint = this.railPoints[0];
        float closestDistance = float.MaxValue;

        for (int i = 0; i < this.railPoints.Count; i++)
        {
            float distance = Vector3.Distance(point, this.railPoints[i].Position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestPoint = this.railPoints[i];
            }
        }

        return closestPoint;
    }
}
