/*
 * Drives a ragdoll player's two hinge-jointed legs: it switches them between crouched and extended
 * spring targets, and on each crouch-to-extend transition it runs a foot kick check that can push
 * objects and launch the player. A physics-step method, PrePhysics, advances cooldown timers,
 * recovers jump strength, picks the jump audio mixer group and consumes the editor break-leg
 * toggles. SetExtended retargets both legs every call, but the kick, jump force, sound, vibration
 * and fire extinguishment only run on a false-to-true edge. BreakLeg and ResetLegs change the
 * per-leg broken flags that UpdateLegJointProperties and the kick loop read, so broken legs get
 * weaker joints and never kick.
 */
using System.Linq;
using UnityEngine;

public class PlayerLegs : MonoBehaviour
{
    /// <summary>
    /// Each leg is a thigh and shin HingeJoint pair. Their spring target and limits are rewritten
    /// by UpdateLegJointProperties, and each shin's transform also anchors that leg's foot contact
    /// sphere.
    /// </summary>
    [Header("Leg Parts")]
    [SerializeField] private HingeJoint thigh_L;

    [SerializeField] private HingeJoint thigh_R;
    [SerializeField] private HingeJoint shin_L;
    [SerializeField] private HingeJoint shin_R;

    [Header("Sound/Effects")]
    [SerializeField] private AudioSource audioSource_Jump;

    /// <summary>
    /// The success clip or the fail clip is loaded into audioSource_Jump before each extension
    /// plays it. The leg-break clip plays as a one-shot so it does not replace the loaded clip.
    /// </summary>
    [SerializeField] private AudioClip      SE_JumpSuccess;
    [SerializeField] private AudioClip      SE_JumpFail;
    [SerializeField] private AudioClip      SE_LegBreak;
    [SerializeField] private ParticleSystem jumpParticles;

    #region CONSTANTS

    /// <summary>
    /// Velocity change applied to the chest on a land kick, scaled by jumpStrength, so it ranges
    /// from 3.25 to 6.5.
    /// </summary>
    [Header("CONSTANTS")] [SerializeField] private float JumpForce = 6.5f;

    private const float ThighSpring = 1000f;
    private const float ShinSpring  = 1000f;
    /// <summary>
    /// A broken leg keeps the full thigh spring, but its shin spring drops from 1000 to 1, so the
    /// shin barely pulls toward its target.
    /// </summary>
    [SerializeField] private   float brokenLeg_thighSpring = ThighSpring;
    [SerializeField] private   float brokenLeg_shinSpring  = 1;

    /// <summary>
    /// Joint angle targets in degrees. Besides being spring targets, the crouch and stand values
    /// together define the hinge limits.
    /// </summary>
    private const float CrouchTarget_Thigh = 55;
    private const float CrouchTarget_Shin  = -90;
    [SerializeField] private   float brokenLeg_crouchTarget_Thigh = 35;
    [SerializeField] private   float brokenLeg_crouchTarget_Shin  = -80;
    
    private const float StandTarget_Thigh = 13;
    private const float StandTarget_Shin  = -13;
    [SerializeField] private   float brokenLeg_standTarget_Thigh = 13;
    [SerializeField] private   float brokenLeg_standTarget_Shin  = -20;
    
    /// <summary>
    /// Applied to the chest rigidbody: heavy angular drag when standing and light drag while
    /// crouched.
    /// </summary>
    private const float AngDragStanding  = 20;
    private const float AngDragCrouching = 5;

    private const float SwimForce = 7.5f;

    /// <summary>
    /// Jump and swim cooldowns are only reset when a force actually passes the check, so extending
    /// faster than these intervals yields a failed jump.
    /// </summary>
    private const float JumpForceCooldown = .1f;
    private const float SwimForceCooldown = .02f;

    /// <summary>
    /// Foot contact sphere, offset from the shin pivot along the shin's local right and forward
    /// axes.
    /// </summary>
    private const float feetContactRadius     = 0.2f;
    private const float feetContactOffset_x   = 0.052f;
    private const float feetContactOffset_y   = -0.234f;
    /// <summary>
    /// OverlapSphereNonAlloc fills at most this many colliders per foot, and any beyond that are
    /// not seen by the kick check.
    /// </summary>
    private const int   maxOverlapColliders   = 30;
    private       Collider[] overlapColliders;
    /// <summary>
    /// One slot per leg, filled with index 0 for left and 1 for right. Each slot holds the collider
    /// that leg kicked, or null, for comparison with the grabbed rigidbody afterward.
    /// </summary>
    private       Collider[] kickedColliders;
    private       RaycastHit[] blockCheckHits;

    /// <summary>
    /// Concave mesh colliders are probed with 16 rays over a 295 degree fan. Ray k uses angle 50 +
    /// k/16*295, so k=0 gives 50, k=1 gives 68.4375 and k=15 gives 326.5625, meaning 345 itself is
    /// never cast.
    /// </summary>
    private const int concaveMeshColRaycastCount    = 16;
    private const float concaveMeshColRaycastAngleMin = 50f;
    private const float concaveMeshColRaycastAngleMax = 345f;
    RaycastHit[] concaveMeshColRaycastHits;

    private const float controllerVibrationLevel_JumpSuccess = .55f;
    private const float controllerVibrationLevel_JumpFail    = .35f;
    private const float controllerVibrationDuration_JumpSuccess = .08f;
    private const float controllerVibrationDuration_JumpFail    = .05f;

    private const float MinJumpPitch_Success = .9f;
    private const float MaxJumpPitch_Success = 1.15f;
    private const float MinJumpPitch_Fail    = .9f;
    private const float MaxJumpPitch_Fail    = 1.1f;

    private const float MaxExtinguishmentPerKick = .05f; // When going really fast, extinguish a maximum of 5% per kick/jump off
    private const float Speed_KickExtinguishment_Factor = .001f; // (Velocity magnitude) times this = how much extinguishment
    /// <summary>
    /// With a factor of 0, spin never adds to extinguishment and only linear speed counts.
    /// </summary>
    private const float AngSpeed_KickExtinguishment_Factor = 0; // (Angular speed) times this = how much extinguishment
    
    #endregion

    #region Elapsed timers

    /// <summary>
    /// Both timers grow by fixedDeltaTime in PrePhysics and are zeroed only when their force is
    /// allowed.
    /// </summary>
    private float elapsed_JumpForceCooldown; // Cool down on jump force with feet
    private float elapsed_SwimForceCooldown; // Cool down on swim force with feet

    #endregion

    #region Properties

    /// <summary>
    /// World-space foot point, shared by the gizmo drawing and the kick overlap test.
    /// </summary>
    private Vector3 overlapSphereCenter_L
    {
        get
        {
            return shin_L.transform.position + shin_L.transform.right * feetContactOffset_y + shin_L.transform.forward * feetContactOffset_x;
        }
    }

    private Vector3 overlapSphereCenter_R
    {
        get
        {
            return shin_R.transform.position + shin_R.transform.right * feetContactOffset_y + shin_R.transform.forward * feetContactOffset_x;
        }
    }

    #region Break legs

    /// <summary>
    /// Inspector toggles that PrePhysics reads only in the editor. Each one is cleared as soon as
    /// it is read, so one tick breaks a leg once.
    /// </summary>
    [Header("Break legs")]
    [SerializeField] private bool debugBreakLeg_L;
    [SerializeField] private bool debugBreakLeg_R;

    /// <summary>
    /// Broken flags change the joint profile and skip that leg in the kick loop. Only ResetLegs
    /// clears them.
    /// </summary>
    private bool legBroken_L;
    private bool legBroken_R;

    #endregion

    #endregion
    
    
    [Header("Jump Strength")]
    [SerializeField] private float jumpStrength = 1;
    /// <summary>
    /// Strength regains 0.75 per second, loses 0.1 per kick on the held object, and stays within
    /// 0.5 to 1.
    /// </summary>
    private const float JumpStrengthRecoveryRate = .75f;
    private const float MinJumpStrength          = .5f;
    private const float JumpStrengthWeakenAmount = .1f;
    
    public enum LegSide { Left, Right }

    /// <summary>
    /// Last value passed to SetExtended, used to detect the crouch-to-extend edge that triggers a
    /// kick.
    /// </summary>
    private bool extended_prev;

    private Player attachedPlayer;

    private WaterSubmersionChecker submersionChecker_L;
    private WaterSubmersionChecker submersionChecker_R;

    /// <summary>
    /// Only drawn while playing, since the sphere centers read live shin transforms.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (Application.isPlaying)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(overlapSphereCenter_L, feetContactRadius);
            Gizmos.DrawWireSphere(overlapSphereCenter_R, feetContactRadius);
        }
    }

    #region Awake

    /// <summary>
    /// Preallocates the query buffers so per-kick physics queries do not allocate. Expects a Player
    /// on this GameObject and a WaterSubmersionChecker on each shin.
    /// </summary>
    private void Awake()
    {
        overlapColliders = new Collider[maxOverlapColliders];
        kickedColliders = new Collider[2];
        blockCheckHits = new RaycastHit[20];

        concaveMeshColRaycastHits = new RaycastHit[concaveMeshColRaycastCount];

        attachedPlayer = GetComponent<Player>();

        submersionChecker_L = shin_L.GetComponent<WaterSubmersionChecker>();
        submersionChecker_R = shin_R.GetComponent<WaterSubmersionChecker>();
    }

    #endregion

    #region Reset

    /// <summary>
    /// Restores intact legs, zero cooldowns and full strength, then places the leg transforms at
    /// fixed local poses with the thighs at the crouch angle.
    /// </summary>
    public void ResetLegs()
    {
        legBroken_L = false;
        legBroken_R = false;
        extended_prev = false;
        // Because extended_prev was just set to false, this call only applies the crouch springs
        // and cannot trigger a kick.
        SetExtended(false);

        elapsed_JumpForceCooldown = 0;
        elapsed_SwimForceCooldown = 0;

        jumpStrength = 1;
        
        // This sets the legs to the correct location when a player resets
        for (int i = 0; i < 2; i++)
        {
            HingeJoint thigh              = i == 0 ? thigh_L : thigh_R;
            HingeJoint shin               = i == 0 ? shin_L : shin_R;
            // The left thigh uses +0.114 and the right uses -0.114 on local y. The rest of each
            // pose is shared by both legs.
            thigh.transform.localPosition = i == 0 ? new Vector3(-.151f, .114f, 0) : new Vector3(-.151f, -.114f, 0);
            shin.transform.localPosition  = new Vector3(-.328f, 0f, 0);

            thigh.transform.localEulerAngles = new Vector3(270, CrouchTarget_Thigh, 0);
            shin.transform.localEulerAngles  = new Vector3(0, 270, 270);
        }

        // Clears particles left over from jumps before the reset.
        jumpParticles.Clear();
    }

    #endregion

    #region Update

    /// <summary>
    /// Advances per-step state using fixedDeltaTime, so it assumes one call per fixed physics step.
    /// </summary>
    public void PrePhysics()
    {
        elapsed_JumpForceCooldown += Time.fixedDeltaTime;
        elapsed_SwimForceCooldown += Time.fixedDeltaTime;
        
        // Example with a 0.02 s step: 0.6 + 0.75*0.02 gives 0.615. The clamp keeps the value from
        // passing 1 or dropping under 0.5.
        jumpStrength = Mathf.Clamp(jumpStrength + (JumpStrengthRecoveryRate * Time.fixedDeltaTime), MinJumpStrength, 1);
        
        // Muffle audio Src Jump if underwater
        audioSource_Jump.outputAudioMixerGroup = Water.PointIsUnderwater(audioSource_Jump.transform.position) ? AudioManager.Instance.AMG_Sound_Underwater : AudioManager.Instance.AMG_Sound_Default;

        // Debug leg breaking is checked only inside the editor.
        if (Application.isEditor)
        {
            // Check for leg breaking while game is running:

            if (debugBreakLeg_L)
            {
                debugBreakLeg_L = false;
                BreakLeg(LegSide.Left);
            }

            if (debugBreakLeg_R)
            {
                debugBreakLeg_R = false;
                BreakLeg(LegSide.Right);
            }
        }
    }

    /// <summary>
    /// Called with the desired leg state. The springs and drag update every call, while the kick
    /// logic below runs only when the value goes from false to true.
    /// </summary>
    public void SetExtended(bool extended)
    {
        UpdateLegJointProperties(LegSide.Left, extended);
        UpdateLegJointProperties(LegSide.Right, extended);

        attachedPlayer.rb_chest.angularDrag = (extended ? AngDragStanding : AngDragCrouching);

        // True only for a false-to-true change. Repeated true calls, or any false call, return
        // after the joint update.
        bool wasCrouchingLastExtend = !extended_prev && extended;
        extended_prev = extended;
        if (!wasCrouchingLastExtend) return;
        

        bool hitObject = false;
        bool suppressJumpForceCheck = false;
        // Clears both slots, so a leg that is broken or hits nothing leaves null in its slot.
        for (int i = 0; i < kickedColliders.Length; i++)
        {
            kickedColliders[i] = null; // Reset kicked collider layers
        }

        // Check overlapping with legs
        for (int i = 0; i < 2; i++)
        {
            // Broken legs are skipped entirely: no overlap, no OnKicked, and no contribution to
            // hitObject.
            if (i == 0 && legBroken_L) continue;
            if (i == 1 && legBroken_R) continue;
            HingeJoint shin = i == 0 ? shin_L : shin_R;

            Vector3 overlapSphereCenter = i == 0 ? overlapSphereCenter_L : overlapSphereCenter_R;
            // Trigger colliders are ignored, and only layers in LayerHelper.DefaultMask are
            // tested.
            int overlapCollidersCount = Physics.OverlapSphereNonAlloc(overlapSphereCenter, feetContactRadius,
                overlapColliders, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
            for (int j = 0; j < overlapCollidersCount; j++)
            {
                Collider col = overlapColliders[j];

                // This is my first leg kick check
                // make sure the collider is not one of the player's own colliders
                if (attachedPlayer.Colliders.Contains(col)) continue;
                
                // Make sure the object doesn't have the ignore script on it
                if (col.GetComponent<PlayerKickScanIgnore>() != null) continue;
                
                // Determine the true center position of the sphere (for kicking purposes) as Unity colliders don't have a center position
                Vector3 actualSphereCenter = overlapSphereCenter;
                    
                
                bool isMeshCollider = false;
                if (col is MeshCollider mc)
                {
                    // Convex mesh colliders go through ClosestPoint like other shapes. Only
                    // concave ones take the ray fan.
                    isMeshCollider = !mc.convex; // ClosestPoint doesn't support concave mesh colliders
                }
                    
                if(!isMeshCollider)
                {
                    // Don't need to do any additional ray casts as the closest point we calculate here will actually be the point that was hit/kicked
                    actualSphereCenter = col.ClosestPoint(overlapSphereCenter);
                }
                else
                {
                    // Raycasts to estimate where the object was kicked in case it's a concave MeshCollider
                    float concaveRaycastAngleRange = concaveMeshColRaycastAngleMax - concaveMeshColRaycastAngleMin;
                    float closestDist = float.MaxValue;
                    
                    // If no ray in the fan hits col, actualSphereCenter stays at the foot center.
                    for (int k = 0; k < concaveMeshColRaycastCount; k++)
                    {
                        // This calculates angles around the foot. Might not be the most performant, but it is fairly accurate.
                        Vector3 rayDir = Quaternion.AngleAxis(concaveMeshColRaycastAngleMin + (k / (float)concaveMeshColRaycastCount) * concaveRaycastAngleRange,
                            Vector3.forward) * shin.transform.right;
                        int concaveMeshColRaycastHitCount = Physics.RaycastNonAlloc(overlapSphereCenter, rayDir, concaveMeshColRaycastHits, feetContactRadius, LayerHelper.DefaultMask,
                            QueryTriggerInteraction.Ignore);

                        // This loop sets the actual sphere hit and makes sure we find the closest collision
                        for (int q = 0; q < concaveMeshColRaycastHitCount; q++)
                        {
                            // Hits on other colliders are ignored, because only the contact point
                            // on this overlap collider is wanted.
                            if (concaveMeshColRaycastHits[q].collider != col) continue;

                            float ray_dist = Vector3.Distance(overlapSphereCenter, concaveMeshColRaycastHits[q].point);
                            if (ray_dist < closestDist)
                            {
                                closestDist     = ray_dist;
                                actualSphereCenter = concaveMeshColRaycastHits[q].point;
                            }
                        }
                    }
                }
                
                // This is my second leg kick check
                // Work out the block this ray impacted – this will still be the collider set in the overlap sphere.
                Vector3     dir           = (actualSphereCenter - overlapSphereCenter).normalized;
                // Casts from the foot toward the contact point and keeps the nearest hit. If
                // another collider is nearer than col, that leg's contact with col is not a kick.
                int         hitCount      = Physics.RaycastNonAlloc(overlapSphereCenter, dir, blockCheckHits, feetContactRadius, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
                Vector3     kickDir       = dir * -1; // This will be overridden, most likely.
                Collider    hitCollider   = col;
                float       hitCollider_t = float.MaxValue;
                for (int h = 0; h < hitCount; h++)
                {
                    // Keeps the smallest distance. If nothing is hit, hitCollider stays col and
                    // kickDir stays the reversed direction, so the kick still counts.
                    if (!(blockCheckHits[h].distance < hitCollider_t)) continue;

                    hitCollider_t = blockCheckHits[h].distance;
                    hitCollider   = blockCheckHits[h].collider;

                    kickDir = blockCheckHits[h].normal;
                }

                // Hit object
                if (col == hitCollider)
                {
                    // A kick on any leg sets hitObject. When both legs kick, each leg's slot
                    // records its own collider.
                    hitObject             = true;
                    kickedColliders[i]    = hitCollider;
                    SuppressPlayerJumpForce suppressForceScript = hitCollider.GetComponent<SuppressPlayerJumpForce>();
                    // Once any kicked collider asks to suppress the jump force, the force is
                    // cancelled for this whole extension. OnKicked is still delivered.
                    if (suppressForceScript != null && !suppressJumpForceCheck)
                    {
                        if (suppressForceScript.SuppressJumpForce)
                        {
                            suppressJumpForceCheck = true;
                        }
                    }
                    
                    // Every IPlayerKickable component on the kicked GameObject receives the
                    // contact point, the player's downward axis and the surface direction.
                    foreach (var interfaceComponent in hitCollider.GetComponents(typeof(IPlayerKickable)))
                    {
                        ((IPlayerKickable) interfaceComponent).OnKicked(attachedPlayer, actualSphereCenter, -attachedPlayer.transform.up, kickDir);
                    }
                }
            }
        }

        // Now that we have kicked or not, apply upwards velocity to player to jump
        if (attachedPlayer.arms.GetGrabbedRigidbody() != null)
        {
            foreach (Collider kickedCollider in kickedColliders)
            {
                if (kickedCollider == null) continue;

                // Each foot that kicked the held body costs 0.1 strength. For example, both feet
                // at 1.0 leave 0.8, which then recovers in PrePhysics.
                if (kickedCollider.attachedRigidbody == attachedPlayer.arms.GetGrabbedRigidbody())
                {
                    jumpStrength = Mathf.Clamp(jumpStrength - JumpStrengthWeakenAmount, MinJumpStrength, 1);
                }
            }
        }
        else
        {
            // Not holding anything restores full strength immediately.
            jumpStrength = 1;
        }
        

        // A kick only counts toward a jump when something was hit and nothing suppressed the
        // force.
        bool didKick = hitObject && !suppressJumpForceCheck;

        // Don't kick if cool down active
        if (elapsed_JumpForceCooldown <= JumpForceCooldown)
        {
            didKick = false;
        }
        else
        {
            // The cooldown restarts only on an allowed kick. A blocked kick leaves the timer
            // running.
            elapsed_JumpForceCooldown = 0;
        }
        
        // Swimming
        bool submerged = submersionChecker_L.IsSubmersed || submersionChecker_R.IsSubmersed;
        // Either shin being submerged counts. The swim cooldown gates it in the same way as the
        // jump cooldown.
        if (elapsed_SwimForceCooldown <= SwimForceCooldown)
        {
            submerged = false;
        }
        else
        {
            elapsed_SwimForceCooldown = 0;
        }

        // Actually applying the force
        if (didKick || submerged)
        {
            // Swimming takes precedence over kicking. For example, submerged at strength 0.8 gives
            // 7.5*0.8 = 6.0 of upward velocity change along the chest's up axis.
            float forceAmount = (submerged ? SwimForce : JumpForce) * jumpStrength;
            attachedPlayer.rb_chest.AddForce(attachedPlayer.rb_chest.transform.up * forceAmount, ForceMode.VelocityChange);
            jumpParticles.Play();
        }

        // Feedback plays on every extension. Only the clip, pitch range, voice line and vibration
        // strength differ between success and failure.
        bool successfulJump = didKick || submerged;
        audioSource_Jump.clip   = successfulJump ? SE_JumpSuccess : SE_JumpFail;
        audioSource_Jump.pitch  = successfulJump ? UnityEngine.Random.Range(MinJumpPitch_Success, MaxJumpPitch_Success) : UnityEngine.Random.Range(MinJumpPitch_Fail, MaxJumpPitch_Fail);
        audioSource_Jump.Play();
        attachedPlayer.PlayVoiceSound(successfulJump ? VoiceType.JumpSuccess : VoiceType.JumpFail);
        ControllerVibration.Vibrate(attachedPlayer.PlayerIndex, ControllerVibration.MotorSide.Left, successfulJump ? controllerVibrationLevel_JumpSuccess : controllerVibrationLevel_JumpFail,
            successfulJump ? controllerVibrationDuration_JumpSuccess : controllerVibrationDuration_JumpFail);
        ControllerVibration.Vibrate(attachedPlayer.PlayerIndex, ControllerVibration.MotorSide.Right, successfulJump ? controllerVibrationLevel_JumpSuccess : controllerVibrationLevel_JumpFail,
            successfulJump ? controllerVibrationDuration_JumpSuccess : controllerVibrationDuration_JumpFail);
        
        // Apply fire extinguishment = clamping at max fire extinguishment 
        float fireExtinguishment = ((attachedPlayer.rb_chest.velocity.magnitude * Speed_KickExtinguishment_Factor) + (attachedPlayer.rb_chest.angularVelocity.magnitude * AngSpeed_KickExtinguishment_Factor));
        // Example: a chest speed of 20 gives 0.02, while 50 or more caps at 0.05 removed from each
        // flammable.
        fireExtinguishment = Mathf.Clamp(fireExtinguishment, 0, MaxExtinguishmentPerKick);
        foreach (Flammable flammable in attachedPlayer.flammables)
        {
            // Clamp01 keeps each fire strength within 0 to 1.
            flammable.CurrentFireStrength = Mathf.Clamp01(flammable.CurrentFireStrength - fireExtinguishment);
        }
    }

    #endregion

    #region Leg Joint Updates

    /// <summary>
    /// Picks the spring strength, target and limits for one leg from either the intact or the
    /// broken profile, then writes them to both of that leg's hinges.
    /// </summary>
    private void UpdateLegJointProperties(LegSide legSide, bool extended)
    {
        // Thigh and shin is a simple as that..!
        HingeJoint thigh = thigh_L;
        HingeJoint shin = shin_L;
        if (legSide == LegSide.Right)
        {
            thigh = thigh_R;
            shin = shin_R;
        }

        // Work out jointspring properties
        float thighSpring = ThighSpring;
        float shinSpring  = ShinSpring;

        float thighTarget = extended ? StandTarget_Thigh : CrouchTarget_Thigh;
        // The limits span both targets, so an intact thigh is held within 13 to 55 and an intact
        // shin within -90 to -13.
        float thighMin    = Mathf.Min(CrouchTarget_Thigh, StandTarget_Thigh);
        float thighMax    = Mathf.Max(CrouchTarget_Thigh, StandTarget_Thigh);

        float shinTarget = extended ? StandTarget_Shin : CrouchTarget_Shin;
        float shinMin    = Mathf.Min(CrouchTarget_Shin, StandTarget_Shin);
        float shinMax    = Mathf.Max(CrouchTarget_Shin, StandTarget_Shin);

        // Broken profile example: thigh limits of 13 to 35 and shin limits of -80 to -20, with the
        // weak shin spring.
        if ((legSide == LegSide.Left && legBroken_L) || (legSide == LegSide.Right && legBroken_R))
        {
            thighSpring = brokenLeg_thighSpring;
            shinSpring = brokenLeg_shinSpring;

            thighTarget = extended ? brokenLeg_standTarget_Thigh : brokenLeg_crouchTarget_Thigh;
            thighMin = Mathf.Min(brokenLeg_crouchTarget_Thigh, brokenLeg_standTarget_Thigh);
            thighMax = Mathf.Max(brokenLeg_crouchTarget_Thigh, brokenLeg_standTarget_Thigh);

            shinTarget = extended ? brokenLeg_standTarget_Shin : brokenLeg_crouchTarget_Shin;
            shinMin = Mathf.Min(brokenLeg_crouchTarget_Shin, brokenLeg_standTarget_Shin);
            shinMax = Mathf.Max(brokenLeg_crouchTarget_Shin, brokenLeg_standTarget_Shin);
        }

        // Apply spring
        JointSpring thighJointSpring = thigh.spring;
        // JointSpring and JointLimits are structs read by copy, so each is edited and then
        // assigned back to the hinge to take effect.
        thighJointSpring.targetPosition = thighTarget;
        thighJointSpring.spring         = thighSpring;
        thigh.spring                    = thighJointSpring;

        JointSpring shinJointSpring = shin.spring;
        shinJointSpring.targetPosition = shinTarget;
        shinJointSpring.spring         = shinSpring;
        shin.spring                    = shinJointSpring;

        // Apply hard limits so back leg does not sip forwards
        JointLimits thighLimits = thigh.limits;
        thighLimits.min = thighMin;
        thighLimits.max = thighMax;
        thigh.limits    = thighLimits;

        JointLimits shinLimits = shin.limits;
        shinLimits.min = shinMin;
        shinLimits.max = shinMax;
        shin.limits    = shinLimits;
    }

    #endregion

    /// <summary>
    /// Marks one leg broken and plays the break feedback. The early return makes repeat calls
    /// silent no-ops.
    /// </summary>
    public void BreakLeg(LegSide legSide)
    {
        if ((legSide == LegSide.Left && legBroken_L) || (legSide == LegSide.Right && legBroken_R))
        {
            // already broken, don't call again
            return;
        }

        switch (legSide)
        {
            case LegSide.Left:
                legBroken_L = true;
                break;
            case LegSide.Right:
                legBroken_R = true;
                break;
        }

        // Sets a random pitch on the shared jump source, which also affects the one-shot break
        // sound.
        audioSource_Jump.pitch = UnityEngine.Random.Range(MinJumpPitch_Fail, MaxJumpPitch_Fail);
        audioSource_Jump.PlayOneShot(SE_LegBreak);
        attachedPlayer.PlayVoiceSound(VoiceType.ImpaleNonLethal);

        // Applies the broken-profile stand target to this leg regardless of the current extended
        // state.
        UpdateLegJointProperties(legSide, true);
    }
}
