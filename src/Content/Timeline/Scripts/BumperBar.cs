/*
 * Drives a two-part bumper arm whose lower shaft hangs on a ConfigurableJoint. Each physics step
 * advances looping rotation and extension timers. Unless free spinning or free extending, it feeds
 * the sampled curve values to the joint's angular and Y drives as spring targets. LateUpdate then
 * turns the upper shaft to point away from the lower one. A world reset restarts the timers at
 * their offsets, stops the lower body and places it directly at the pose the curves give for those
 * offsets.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BumperBar : MonoBehaviour, IWorldResettable
{
  [Header("Shafts")]
  [SerializeField]
  private GameObject ShaftUpper;
  [SerializeField]
  private GameObject ShaftLower;

  [Header("Rotation")]
  [SerializeField]
  private AnimationCurve TargetAngleVsTime;
  [SerializeField]
  private float TimeOffsetRotation = 0f;
  [SerializeField]
  private float RotPositionSpring = 400;
  [SerializeField]
  private float RotPositionDamper = 20;
  [SerializeField]
  private bool Freespinning = true;

  [Header("Extension")]
  [SerializeField]
  private AnimationCurve ExtensionVsTime;
  [SerializeField]
  private float TimeOffsetExtension = 0f;
  [SerializeField]
  private float ExtPositionSpring = 400;
  [SerializeField]
  private float ExtPositionDamper = 20;
  [SerializeField]
  private bool FreeExtending = true;

  [Header("Debug")]
  [SerializeField]
  private bool SyncTimersNow;
  [SerializeField]
  private bool debugInitialState;

  private ConfigurableJoint ShaftJoint;

  private Rigidbody shaftLowerRB;

  private float rotTimer;
  private float extTimer;

  private void OnValidate()
  {
    if (Application.isPlaying)
      return;

    if (debugInitialState)
    {
      ApplyInitialTargets();
    }
    else
    {
      ShaftLower.transform.localEulerAngles = new Vector3(0, 0, 180);
      ShaftLower.transform.localPosition = new Vector3(0, 5, 1);
      ShaftUpper.transform.localEulerAngles = new Vector3(0, 0, 180);
    }
  }

  private void OnDrawGizmos()
  {
    if (!Application.isPlaying)
      UpdateLowerShaftRot();
  }

  private void Awake()
  {
    ShaftJoint = ShaftLower.GetComponent<ConfigurableJoint>();
    shaftLowerRB = ShaftLower.GetComponent<Rigidbody>();
  }

  private void FixedUpdate()
  {
    if (Application.isEditor)
    {
      if (SyncTimersNow)
      {
        SyncTimersNow = false;
        rotTimer = 0;
        extTimer = 0;
      }
    }

    rotTimer += Time.fixedDeltaTime;
    extTimer += Time.fixedDeltaTime;

    // Wrap-around example: with a 2 s curve, a timer of 2.05 becomes 0.05.
    if (rotTimer > TargetAngleVsTime.Duration())
    {
      rotTimer %= TargetAngleVsTime.Duration();
    }

    if (extTimer > ExtensionVsTime.Duration())
    {
      extTimer %= ExtensionVsTime.Duration();
    }

    if (!Freespinning)
    {
      float targetAngle = TargetAngleVsTime.Evaluate(rotTimer);

      ShaftJoint.targetRotation = Quaternion.Euler(0, 0, targetAngle);

      ShaftJoint.angularYZDrive = new JointDrive
      {
        positionSpring = RotPositionSpring,
        positionDamper = RotPositionDamper,
        maximumForce = float.MaxValue
      };
    }
    else
    {
      ShaftJoint.angularYZDrive = new JointDrive
      {
        positionSpring = 0,
        positionDamper = 0,
        maximumForce = 0
      };
    }

    if (!FreeExtending)
    {
      // Maps a curve value in 0..1 to a joint target in -1..1. For example, 0.75 gives 0.5.
      float targetPosition = ExtensionVsTime.Evaluate(extTimer) * 2 - 1;

      ShaftJoint.targetPosition = new Vector3(0, targetPosition, 0);

      ShaftJoint.yDrive = new JointDrive
      {
        positionSpring = ExtPositionSpring,
        positionDamper = ExtPositionDamper,
        maximumForce = float.MaxValue
      };
    }
    else
    {
      ShaftJoint.yDrive = new JointDrive
      {
        positionSpring = 0,
        positionDamper = 0,
        maximumForce = float.MaxValue
      };
    }
  }

  private void LateUpdate()
  {
    UpdateLowerShaftRot();
  }

  void IWorldResettable.OnWorldReset()
  {
    // For example, an offset of 3 on a 2 s curve starts the timer at 1.
    rotTimer = TimeOffsetRotation % TargetAngleVsTime.Duration();
    extTimer = TimeOffsetExtension % ExtensionVsTime.Duration();

    shaftLowerRB.velocity = Vector3.zero;
    shaftLowerRB.angularVelocity = Vector3.zero;

    ApplyInitialTargets();
  }

  private void ApplyInitialTargets()
  {
    // A zero-length curve would make the float modulo below yield NaN, so in that case the pose is
    // left as it is.
    if (TargetAngleVsTime.Duration() <= 0 || ExtensionVsTime.Duration() <= 0)
      return;

    float targetAngle = TargetAngleVsTime.Evaluate(TimeOffsetRotation % TargetAngleVsTime.Duration());
    // The extension curve maps 0..1 onto a shaft distance of 3 to 5 units.
    float targetExtension = Mathf.Lerp(3, 5, ExtensionVsTime.Evaluate(TimeOffsetExtension % ExtensionVsTime.Duration()));

    // The shaft is placed by polar coordinates around the parent. An angle of 0 gives (0,
    // distance, 1), straight up, and the shaft is then rotated to -(angle + 180) degrees about Z.
    ShaftLower.transform.localPosition = new Vector3(
      -targetExtension * Mathf.Cos(((targetAngle + 90) * Mathf.PI) / 180),
      targetExtension * Mathf.Sin(((targetAngle + 90) * Mathf.PI) / 180),
      1);
    ShaftLower.transform.localEulerAngles = new Vector3(0, 0, -(targetAngle + 180));
  }

  private void UpdateLowerShaftRot()
  {
    // Aims the upper shaft's up axis away from the lower shaft, then keeps only the Z angle so
    // that it turns only in its local XY plane.
    ShaftUpper.transform.up = -(ShaftLower.transform.position - ShaftUpper.transform.position).normalized;
    ShaftUpper.transform.localEulerAngles = new Vector3(0, 0, ShaftUpper.transform.localEulerAngles.z);
  }

}
