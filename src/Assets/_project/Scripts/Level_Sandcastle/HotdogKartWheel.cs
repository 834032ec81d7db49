/*
 * Spins a kart wheel's model each physics step. A sphere query decides whether the wheel touches
 * anything other than its own kart or a player; if it does, the spin follows the kart's local x
 * velocity, and if not, the spin winds down toward zero. Awake needs a parent HotdogKart with a
 * Rigidbody, a MeshCollider and a child MeshRenderer.
 */
using System.Linq;
using UnityEngine;

public class HotdogKartWheel : MonoBehaviour
{
    [SerializeField]
    private bool grounded = false;
    [SerializeField]
    private float angularSpeed;
    [SerializeField]
    private float hotdogSpeedXVsWheelAngSpeed = 200f;
    [SerializeField]
    private float angularSlowDown = 0.01f;
    private float radius;

    private readonly Collider[] overlapSphereBuffer = new Collider[20];

    private HotdogKart parentHotDog;
    private Rigidbody parentHotDogRB;
    private MeshCollider collider;
    private MeshRenderer model;

    public MeshCollider Collider
    {
        get
        {
            return collider;
        }
    }

    void Awake()
    {
        parentHotDog = GetComponentInParent<HotdogKart>();
        parentHotDogRB = parentHotDog.GetComponent<Rigidbody>();
        collider = GetComponent<MeshCollider>();
        model = GetComponentInChildren<MeshRenderer>();

        // The sphere radius is the world-space half width of the collider on x, fixed when Awake
        // runs.
        radius = collider.bounds.extents.x;
    }

    void FixedUpdate()
    {
        // Cleared because the scan below walks the whole buffer rather than the returned count, so
        // hits left from the previous step would otherwise count.
        for (int i = 0; i < overlapSphereBuffer.Length; i++)
        {
            overlapSphereBuffer[i] = null;
        }

        grounded = false;

        Physics.OverlapSphereNonAlloc(transform.position, radius, overlapSphereBuffer, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < overlapSphereBuffer.Length; i++)
        {
            Collider hit = overlapSphereBuffer[i];
            if (hit == null || hit == collider || parentHotDog.Colliders.Contains(hit)) { continue; }
            if (hit.GetComponentInParent<Player>() != null) { continue; }
            grounded = true;
        }

        //Turn wheels
        if (grounded)
        {
            float hotdogVelocityLocalSpace = parentHotDogRB.transform.InverseTransformVector(parentHotDogRB.velocity).x;
            // Delta time is applied here and again when rotating: 5 units/s of local x velocity at
            // 0.02 s gives angularSpeed 20 and 0.4 degrees of turn per step.
            angularSpeed = hotdogVelocityLocalSpace * hotdogSpeedXVsWheelAngSpeed * Time.fixedDeltaTime;
        }
        else
        {
            float slowDownValueAtFrame = angularSlowDown * Time.fixedDeltaTime;
            // In the air, speed moves toward zero by 0.0002 per step at the defaults and stops at
            // zero rather than crossing it.
            if (angularSpeed < 0f) { angularSpeed = Mathf.Clamp(angularSpeed + slowDownValueAtFrame, -1000000f, 0f); }
            if (angularSpeed > 0f) { angularSpeed = Mathf.Clamp(angularSpeed - slowDownValueAtFrame, 0f, 1000000f); }
        }
        model.transform.localEulerAngles += new Vector3(0f, 0f, angularSpeed) * Time.fixedDeltaTime;
    }
}
