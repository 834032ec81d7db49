/*
 * Builds a chain of jointed physics segments as children of this object and draws them as one tube
 * mesh. RegenerateRope destroys any existing RopeSegment children and creates Segments new ones.
 * Each is joined to the body above it, the first to this object's Rigidbody, and takes its mass
 * and bend limit from curves sampled along the rope. In play, Start caches the segments and routes
 * the spline maker's output into the tube renderer. Each FixedUpdate then hands the spline maker
 * the segment positions, plus the lower end of the last segment, as anchor points. Start reads
 * segment 0, so RegenerateRope must already have produced at least one segment.
 */
using System.Linq;
using System.Collections.Generic;
using Deform;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Unity adds these components together with Rope; the Rigidbody becomes the fixed body that the
/// first segment's joint hangs from.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(TubeRenderer))]
public class Rope : MonoBehaviour
{
    #region inspector references
    [Header("Segment properties")]
    public int Segments = 5;
    public float RopeRadius = 0.1f;
    /// <summary>
    /// Used as the spacing between segment pivots, as each capsule's height, and to locate the
    /// bottom end of the last segment.
    /// </summary>
    public float SegmentHeight = 0.2f;
    /// <summary>
    /// Multiplied by each segment's mass to set its kick force, e.g. mass 2 at the default 10 gives
    /// 20.
    /// </summary>
    public float SegmentKickForcePerMass = 10;
    public int SegmentSolverIterations = 10;
    /// <summary>
    /// When set, the first joint's Z rotation is unlimited, so the rope can turn fully about its
    /// mount.
    /// </summary>
    public bool FreeRotationOnFirstSegment = true;
    /// <summary>
    /// Sampled at s / Segments, which runs from 0 up to but never reaching 1, to give each joint's
    /// angular Z limit.
    /// </summary>
    public AnimationCurve LengthVsMaxBendAngle;
    public AnimationCurve LengthVsMass;
    public Material RopeMaterial;

    /// <summary>
    /// These values are copied onto each segment's Flammable when RegenerateRope runs; editing them
    /// afterwards changes nothing until it runs again.
    /// </summary>
    [Header("Segment flammability")]
    [SerializeField]
    bool igniteOnAwake;

    [SerializeField]
    float burnRecoveryRate = 5;

    [SerializeField]
    int maxFireParticles = 5;

    [SerializeField]
    float smokeParticlesFactor = 1;

    [SerializeField]
    float finalEmissionRate = 5;

    [SerializeField]
    Vector3 fireShapeAddScale;

    #endregion

    #region private fields

    /// <summary>
    /// Ordered as GetComponentsInChildren returns the children, which matches creation order, so
    /// index 0 is the top segment and Last() the bottom one.
    /// </summary>
    List<RopeSegment> ropeSegments;

    TubeRenderer _tubeRenderer;

    MeshRenderer meshRenderer;

    MeshFilter meshFilter;

    SplineMaker _splineMaker;

    Vector3[] ropePoints;  

    /// <summary>
    /// Fetched on first use and cached, so RegenerateRope can use it whether or not Start has run.
    /// </summary>
    TubeRenderer tubeRenderer
    {
        get
        {
            if (_tubeRenderer == null)
            {
                _tubeRenderer = GetComponent<TubeRenderer>();
            }
            return _tubeRenderer;
        }
        set
        {
            _tubeRenderer = value;
        }
    }

    SplineMaker splineMaker
    {
        get
        {
            if (_splineMaker == null)
            {
                _splineMaker = GetComponent<SplineMaker>();
            }
            return _splineMaker;
        }
        set
        {
            _splineMaker = value;
        }
    }

    #endregion

    #region public methods
    /// <summary>
    /// Queries the hierarchy on every call instead of returning the cached list, so it is accurate
    /// before Start and right after a regeneration.
    /// </summary>
    public List<RopeSegment> GetRopeSegments()
    {
        return gameObject.GetComponentsInChildren<RopeSegment>().ToList();
    }
    #endregion

    #region private methods

    void Start()    
    {            
        ropeSegments = GetComponentsInChildren<RopeSegment>().ToList();

        tubeRenderer.MarkDynamic();
        // Whenever the spline maker recomputes its curve, the new points are copied into the tube
        // renderer so the mesh follows the moving segments.
        splineMaker.onUpdated.AddListener((Vector3[] points) => 
        {
            tubeRenderer.points = points;
        });

        // workaround: ignore collisions with colliders overlapping the first segment
        var ropeSegment0Collider = ropeSegments[0].GetComponent<Collider>();
        // Only Default-layer, non-trigger colliders within 0.1 of the top segment's pivot are
        // affected, so the rope still collides with everything else.
        foreach (var c in Physics.OverlapSphere(ropeSegments[0].transform.position, 0.1f, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore))
        {
            Physics.IgnoreCollision(c, ropeSegment0Collider, ignore: true);
        }
    }

    /// <summary>
    /// Segment pivots are their top ends, because the capsules hang below them, so one extra point
    /// is needed at the bottom. Example: 5 upright segments give anchors at y 0, -0.2, -0.4, -0.6,
    /// -0.8, plus -1.0.
    /// </summary>
    void UpdateRopePoints()
    {
        var ropePoints = ropeSegments.Select(s => s.transform.localPosition).ToList();

        // add last segments at segment join to the spline points
        var lastSegmentTransform = ropeSegments.Last().transform;
        // localRotation * up is the last segment's axis in the rope's space, so stepping
        // SegmentHeight back along it reaches the bottom end even while the rope swings.
        ropePoints.Add(lastSegmentTransform.localPosition - SegmentHeight * (lastSegmentTransform.localRotation * Vector3.up));

        splineMaker.anchorPoints = ropePoints.ToArray();
    }

    /// <summary>
    /// Runs at the physics rate so the spline tracks the simulated segment bodies.
    /// </summary>
    void FixedUpdate()  {UpdateRopePoints();}

    public void RegenerateRope()
    {
        // Re-queried rather than taken from the cached list, because this can run before Start has
        // filled it.
        ropeSegments = GetComponentsInChildren<RopeSegment>().ToList();

        // clean up old rope             
        foreach (var segment in ropeSegments)
        {
            if (segment != null)
                DestroyImmediate(segment.gameObject);
        }
        ropeSegments.Clear();

        // construct new ropes
        var connectedBody = GetComponent<Rigidbody>();
        for (int s = 0; s < Segments; s++)
        {
            // With 5 segments this gives 0, 0.2, 0.4, 0.6 and 0.8.
            float lengthPrc = (float)s / Segments;

            // create and configure new attach segment object
            var segmentObj = new GameObject().AddComponent<RopeSegment>();
            segmentObj.transform.parent = this.gameObject.transform;
            segmentObj.name = "S" + (s + 1);
            //position segment
            segmentObj.transform.localPosition = new Vector3(0, -s * (SegmentHeight), 0);

            // create collider
            var col = segmentObj.gameObject.AddComponent<CapsuleCollider>();
            col.radius = RopeRadius;
            col.height = SegmentHeight;
            // Shifting the capsule down by half its height leaves the pivot at its top end, where
            // the joint's default anchor sits.
            col.center = new Vector3(0, -SegmentHeight / 2f, 0);

            // create rigidbody
            var rigidbody = segmentObj.gameObject.AddComponent<Rigidbody>();
            rigidbody.mass = LengthVsMass.Evaluate(lengthPrc);
            rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;            
            // Rigidbody constraints are in world axes, so segments move only in the XY plane and
            // rotate only about Z, matching the single limited joint axis.
            rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionZ;

            // create and confgure joint
            var joint = segmentObj.gameObject.AddComponent<ConfigurableJoint>();
            joint.connectedBody = connectedBody.GetComponent<Rigidbody>();
            // All linear motion is locked so segments stay attached at the anchor and the rope
            // cannot stretch.
            joint.xMotion = ConfigurableJointMotion.Locked;
            joint.yMotion = ConfigurableJointMotion.Locked;
            joint.zMotion = ConfigurableJointMotion.Locked;
            
            joint.angularXMotion = ConfigurableJointMotion.Locked;
            joint.angularYMotion = ConfigurableJointMotion.Locked;
            joint.angularZMotion = ConfigurableJointMotion.Limited;
            
            // The limit is a struct, so it has to be copied, changed and assigned back for the
            // change to reach the joint.
            var limit = joint.angularZLimit;
            limit.limit = LengthVsMaxBendAngle.Evaluate(lengthPrc);
            joint.angularZLimit = limit;
            joint.enablePreprocessing = false;

            // create and configure mass dependant kick effect
            var forceOnKicked = segmentObj.gameObject.AddComponent<AddForceOnKicked>();
            forceOnKicked.AddForceTo = rigidbody;
            forceOnKicked.Force = rigidbody.mass * SegmentKickForcePerMass;

            // create and configure physics solver iterations
            var solverIterationsOverride = segmentObj.gameObject.AddComponent<OverridePhysicsSolverIterations>();
            solverIterationsOverride.SolverIterations = SegmentSolverIterations;
            // Only position iterations are raised; velocity iterations stay at the project
            // default.
            solverIterationsOverride.SolverVelocityIterations = Physics.defaultSolverVelocityIterations;

            var flammable = segmentObj.gameObject.AddComponent<Flammable>();
            flammable.IgnitedOnAwake                  = igniteOnAwake;
            flammable.MaxFireParticles                = maxFireParticles;
            flammable.BurnRecoveryRate                = burnRecoveryRate;
            flammable.SmokeParticles_FireStrengthRateFactor = smokeParticlesFactor;
            flammable.OverrideFinalEmissionRate       = true;
            flammable.OverridenFinalEmissionRate      = finalEmissionRate;
            flammable.ps_fire_shape_AdditionalScale   = fireShapeAddScale;

            segmentObj.gameObject.AddComponent<ResettableTransform>();
            
            ropeSegments.Add(segmentObj);    
            // The next segment will hang from this one.
            connectedBody = rigidbody;        
        }

        if (FreeRotationOnFirstSegment)
        {
            ropeSegments.First().GetComponent<ConfigurableJoint>().angularZMotion = ConfigurableJointMotion.Free;
        }

        // create spline points from rope segments
        var ropePoints = ropeSegments.Select(s => s.transform.localPosition).ToList();

        // add last segments at segment join to the spline points
        var lastSegmentTransform = ropeSegments.Last().transform;
        ropePoints.Add(lastSegmentTransform.localPosition - (SegmentHeight * (lastSegmentTransform.localRotation * Vector3.up)));

        // update splinemaker
        splineMaker.anchorPoints = ropePoints.ToArray();                      

        // assign points to tube renderer
        tubeRenderer.points = splineMaker.points;
        tubeRenderer.radius = RopeRadius;
        tubeRenderer.MarkDynamic();
        tubeRenderer.ForceUpdate();
        GetComponent<MeshRenderer>().material = RopeMaterial;        
    }        
    #endregion
}
