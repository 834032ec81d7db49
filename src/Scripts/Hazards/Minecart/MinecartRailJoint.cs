/*
 * Each physics step casts a ray down the parent's -up from an offset point, looking for a
 * MinecartRail whose main MeshCollider is hit within the min–max distance and angle range. On a
 * hit, it locks the joint's Y motion and moves connectedAnchor to the nearest rail point, raised
 * along the rail normal. It also aligns the joint axis with the rail tangent and spins the wheels
 * from sideways velocity. Changes of rail, tracked through railPrevious, turn collisions between
 * wheel and rail colliders off or back on. World reset undoes that state, and LateUpdate pins the
 * body to z = 0 with Z rotation only.
 */
using UnityEngine;

public class MinecartRailJoint : MonoBehaviour, IWorldResettable
{
    [SerializeField]
    private float heightOffset;
    [SerializeField]
    private float railCheckDistanceMin;
    [SerializeField]
    private float railCheckDistanceMax;
    [SerializeField]
    private float railCheckAngleRange;
    [SerializeField]
    private Vector3 railCheckOffset;

    [Header("Wheels")]
    [SerializeField]
    private MinecartWheel wheel_L;
    [SerializeField]
    private MinecartWheel wheel_R;
    [SerializeField]
    private float wheelAngSpeedFactor;

    private Rigidbody rb;
    private ConfigurableJoint railJoint;

    /// <summary>
    /// Only the first 16 hits are kept, and the first qualifying hit in buffer order wins.
    /// </summary>
    private readonly RaycastHit[] railCheckHits = new RaycastHit[16];
    private MinecartRail rail;
    private MinecartRail railPrevious;
    private MinecartRailPoint closestRailPoint;

    /// <summary>
    /// The offset is applied along the parent's axes; e.g. (0, 0.5, 0) starts the ray 0.5 above the
    /// parent along its up.
    /// </summary>
    private Vector3 RailCheckPos => this.transform.parent.position + this.transform.parent.right * this.railCheckOffset.x + this.transform.parent.up * this.railCheckOffset.y + this.transform.parent.forward * this.railCheckOffset.z;
    /// <summary>
    /// rail is cleared at the start of every FixedUpdate, so this reflects only the latest check.
    /// </summary>
    public bool IsConnectedToRail => this.rail != null;

    void OnDrawGizmos()
    {
        // Rails are local transforms are behind/under, actual points
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, 0.05f);

        // Actual connection on the rails
        if (Application.isPlaying && rail != null)
        {
            Gizmos.DrawLine(transform.position, closestRailPoint.Position);
            Gizmos.DrawWireSphere(closestRailPoint.Position, 0.025f);
        }

        // Rail checker raycast
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(this.RailCheckPos - transform.parent.up * railCheckDistanceMin, this.RailCheckPos - transform.parent.up * railCheckDistanceMax);
        }

        // Rail limit line
        if (this.railJoint != null)
        {
            Gizmos.color = Color.cyan;
            // The two lines show the accepted cone: down rotated by ± railCheckAngleRange degrees
            // about the world Z axis.
            Vector3 rotatedDownVectorMin = Quaternion.AngleAxis(-railCheckAngleRange, Vector3.forward) * -transform.parent.up;
            Vector3 rotatedDownVectorMax = Quaternion.AngleAxis(railCheckAngleRange, Vector3.forward) * -transform.parent.up;
            Gizmos.DrawLine(this.RailCheckPos, this.RailCheckPos + rotatedDownVectorMin * railCheckDistanceMax);
            Gizmos.DrawLine(this.RailCheckPos, this.RailCheckPos + rotatedDownVectorMax * railCheckDistanceMax);
        }
    }

    void Awake()
    {
        // The first ConfigurableJoint on the object is the rail joint; any others are left alone.
        this.railJoint = GetComponents<ConfigurableJoint>()[0];
        // Without this, Unity would recompute the connected anchor and override the one set each
        // step in FixedUpdate.
        this.railJoint.autoConfigureConnectedAnchor = false;

        this.rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        // Check for rails
        this.rail = null;
        // The ray reaches railCheckDistanceMax; the minimum distance is enforced per hit below.
        int railCheckCount = Physics.RaycastNonAlloc(this.RailCheckPos, -this.transform.parent.up, railCheckHits, this.railCheckDistanceMax, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);

        for (int i = 0; i < railCheckCount; i++)
        {
            MinecartRail hitRail = railCheckHits[i].collider.GetComponent<MinecartRail>();
            // Only the rail's own MeshCollider counts; other colliders under the same rail object
            // are skipped here.
            if (hitRail != null && railCheckHits[i].collider == hitRail.Collider)
            {
                if (railCheckHits[i].distance < railCheckDistanceMin) continue;

                // The hit normal is rotated 180° about world Z and compared with the parent's
                // down; e.g. a flat rail normal (0,1,0) becomes (0,-1,0), which is 0° from down
                // for an upright parent.
                Vector3 railMinecartPos = Quaternion.AngleAxis(180, Vector3.forward) * railCheckHits[i].normal;
                float angleFromDown = Vector3.Angle(railMinecartPos, -this.transform.parent.up);
                if (angleFromDown > railCheckAngleRange)
                {
                    Debug.DrawRay(this.RailCheckPos, -transform.parent.up * this.railCheckDistanceMax, Color.red);
                    continue;
                }
                else
                {
                    Debug.DrawRay(this.RailCheckPos, -transform.parent.up * this.railCheckDistanceMax, Color.green);
                    rail = hitRail;
                    break;
                }
            }
        }

        // If no rail, free the y joint
        if (this.rail == null)
        {
            this.railJoint.yMotion = ConfigurableJointMotion.Free;
        }
        else // If there is a rail, lock the y joint, raise up the rail joint, and spin the wheels accordingly
        {
            this.railJoint.yMotion = ConfigurableJointMotion.Locked;

            // A linear scan over all of the rail's points finds the point nearest the body.
            this.closestRailPoint = this.rail.GetClosestRailPoint(this.rb.position);
            // The anchor is lifted heightOffset along the rail normal, so the cart rides above the
            // rail points.
            this.railJoint.connectedAnchor = this.closestRailPoint.Position + this.closestRailPoint.Normal * this.heightOffset;
            this.railJoint.axis = this.closestRailPoint.Tangent;

            // Example: factor 100 and local x velocity 2 give 200 degrees per second, which is
            // subtracted from Z as 4 degrees per 0.02 s step.
            float wheelAngSpeed = this.wheelAngSpeedFactor * this.transform.InverseTransformVector(this.rb.velocity).x;
            this.wheel_L.transform.localEulerAngles -= new Vector3(0, 0, wheelAngSpeed) * Time.fixedDeltaTime;
            this.wheel_R.transform.localEulerAngles -= new Vector3(0, 0, wheelAngSpeed) * Time.fixedDeltaTime;
        }

        // Ignore wheel collisions on rails
        if (railPrevious != rail && rail != null) // Get on rail
        {
            IgnoreRailColliders(rail, wheel_L, true);
            IgnoreRailColliders(rail, wheel_R, true);
        }
        if (railPrevious != rail && railPrevious != null) // Get off rail
        {
            IgnoreRailColliders(railPrevious, wheel_L, false);
            IgnoreRailColliders(railPrevious, wheel_R, false);
        }
        // This must run after both checks, or the next step would see the same change again.
        railPrevious = rail;
    }

    void LateUpdate()
    {
        // Lock the object to the Z axis after all other constraints are done forcing it off the plane
        this.rb.position = new Vector3(this.rb.position.x, this.rb.position.y, 0);
        // Only the Z Euler angle is kept, removing any X or Y tilt the joint solver introduced.
        this.rb.rotation = Quaternion.Euler(0, 0, this.rb.rotation.eulerAngles.z);
    }

    /// <summary>
    /// Sets collision ignoring for every pair of rail collider and wheel collider.
    /// </summary>
    void IgnoreRailColliders(MinecartRail rail, MinecartWheel wheel, bool ignore)
    {
        foreach (Collider railCol in rail.AllColliders)
        {
            foreach (Collider wheelCol in wheel.Colliders)
            {
                Physics.IgnoreCollision(wheelCol, railCol, ignore);
            }
        }
    }

    /// <summary>
    /// Restores collisions with the last rail, clears both rail references and frees Y motion; the
    /// connected anchor keeps its last value.
    /// </summary>
    void IWorldResettable.OnWorldReset()
    {
        if (this.railPrevious != null) // Get off rail
        {
            IgnoreRailColliders(railPrevious, wheel_L, false);
            IgnoreRailColliders(railPrevious, wheel_R, false);
        }
        this.rail = null;
        this.railPrevious = null;
        this.railJoint.yMotion = ConfigurableJointMotion.Free;
    }
}
