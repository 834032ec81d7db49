/*
 * Lets a player grab the world by adding a ConfigurableJoint to the chest rigidbody and pinning it
 * to a point on a collider found near the hands. A grab starts from held input in UpdateGrabbing,
 * from a hand contact in OnCollisionEnter while input is held, or from a joint handed over through
 * the INetworkJointHandler callbacks. Each path does the same follow-up: it stops the forearms
 * colliding with the grabbed body, notifies IPlayerGrabbable components, plays a pitched sound and
 * poses the arms. Release reverses these steps. PrePhysics, which advances by Time.fixedDeltaTime
 * per call, moves grabs off hidden-layer bodies and drains or restores grab stamina, forcing a
 * release and a short regrab cooldown when stamina runs out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Implements INetworkJointHandler so that joints created or changed by networking code get the
/// same collision, grabbable, sound and pose handling as local grabs.
/// </summary>
public class PlayerArms : MonoBehaviour, INetworkJointHandler
{
    [Header("Grab Stamina")]
    public bool GrabbingEnabled = true;
    public bool GrabStaminaEnabled;

    [SerializeField]
    private ParticleSystem GrabStaminaParticles;
    [SerializeField]
    private AnimationCurve GrabStaminaPoints_Vs_ParticleEmissionRate;

    /// <summary>
    /// Counts up in PrePhysics while regrabCoolingDown is set, and clears the flag once it reaches
    /// GrabStaminaRegrabCooldown.
    /// </summary>
    private float elapsed_RegrabCooldown;
    /// <summary>
    /// Set when stamina hits zero. While it is set with stamina enabled, UpdateGrabbing and
    /// OnCollisionEnter refuse new grabs.
    /// </summary>
    private bool regrabCoolingDown;

    /// <summary>
    /// Kept in 0..GrabStaminaPointsMax by PrePhysics and refilled to the max by ResetArms. At 250
    /// points per second, recovery from empty to full takes 4 s.
    /// </summary>
    private float grabStaminaPoints;
    private const float GrabStaminaPointsMax = 1000f;

    private const float GrabStaminaRecoveryRate = 250f;
    private const float GrabStamina_MinForceToDeplete = 15f;
    /// <summary>
    /// Depletion per step is force × fixedDeltaTime × 5. For example, a 50 N joint force at 0.02 s
    /// gives 5 points per step, so a full 1000 lasts 200 steps (4 s). Any force under 15 N instead
    /// recovers 250 × 0.02 = 5 points per step.
    /// </summary>
    private const float GrabStaminaDepletionMultiplier = 5f;

    /// <summary>
    /// At a 0.02 s fixed step, this cooldown runs 10 PrePhysics calls.
    /// </summary>
    private const float GrabStaminaRegrabCooldown = .2f;

    // Resting euler values for both arms when not grabbing
    private static readonly Vector3 arm_lower_R_DefaultEuler = new Vector3(70f, 90f, 70f);
    private static readonly Vector3 arm_lower_L_DefaultEuler = new Vector3(70f, 90f, 110f);

    // Euler angles set on both arms when grabbing
    private static readonly Vector3 arm_lower_R_GrabbingEuler = new Vector3(63.96667f, 111.349f,  72.49187f);
    private static readonly Vector3 arm_lower_L_GrabbingEuler = new Vector3(63.96655f, 68.65049f, 107.5078f);


    [Header("Audio")]
    [SerializeField]
    private AudioSource AudioSource_Grab;
    /// <summary>
    /// Grabbing plays the sound pitched up and releasing plays it pitched down, each at a random
    /// pitch within its range.
    /// </summary>
    private const float SE_Grab_On_PitchMin  = 1.1f;
    private const float SE_Grab_On_PitchMax  = 1.3f;
    private const float SE_Grab_Off_PitchMin = 0.7f;
    private const float SE_Grab_Off_PitchMax = 0.8f;

    [Header("Debug")]
    [SerializeField]
    private bool debugGrabJointInfo;
    [SerializeField]
    private List<Collider> armIgnoredColliders;

    [SerializeField]
    private bool enableOCEGrabbing = true;

    [SerializeField]
    private bool applyGrabCorrection;

    // NOTE: Hard capping this to 30 contacts as per the Unity docs suggestion
    private const int MaxGrabContacts = 30;
    /// <summary>
    /// The outer radius is used for the per-hand spheres and the contact distance test. The inner
    /// radius is used for the capsule spanning both hands.
    /// </summary>
    private const float outerGrabCheckRadius = .07f;
    private const float innerGrabCheckRadius = .025f;
    /// <summary>
    /// Hand centers lie 0.25 units along the negative local right axis of each lower arm.
    /// </summary>
    private const float grabCheck_ForearmOffset = -0.25f;

    private Player attachedPlayer;
    private ConfigurableJoint grabJoint;
    /// <summary>
    /// Shared result buffer for the non-alloc overlap queries. Hits beyond MaxGrabContacts are not
    /// reported.
    /// </summary>
    private Collider[] grabContacts;
    /// <summary>
    /// Remembers which components were told about the grab, so release notifications reach the same
    /// set.
    /// </summary>
    private List<IPlayerGrabbable> grabbables;
    private bool isGrabbing = false;

    private Collider grabbedCol;
    private RaycastHit correctionRaycastHit;

    /// <summary>
    /// The center of player's left hand
    /// </summary>
    private Vector3 handCenter_L => attachedPlayer.bp_arm_lower_L.transform.position + attachedPlayer.bp_arm_lower_L.transform.right * grabCheck_ForearmOffset;
    
    /// <summary>
    /// The center of player's right hand
    /// </summary>
    private Vector3 handCenter_R => attachedPlayer.bp_arm_lower_R.transform.position + attachedPlayer.bp_arm_lower_R.transform.right * grabCheck_ForearmOffset;
    
    /// <summary>
    /// Average of the hands centers
    /// </summary>
    private Vector3 handsCenter => Vector3.Lerp(handCenter_L, handCenter_R, 0.5f);
    
    /// <summary>
    /// Returns early outside play mode because the hand-center properties dereference
    /// attachedPlayer, which is only assigned in Awake.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
            return;
            
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(handCenter_L, outerGrabCheckRadius);
        Gizmos.DrawWireSphere(handCenter_R, outerGrabCheckRadius);
        DebugExtension.DebugCapsule(handCenter_L, handCenter_R, innerGrabCheckRadius);
    }

    private void Awake()
    {
        grabContacts = new Collider[MaxGrabContacts];
        grabbables = new List<IPlayerGrabbable>();
        // Replaces any serialized list, so the ignore list always starts empty at runtime.
        armIgnoredColliders = new List<Collider>();
        attachedPlayer = GetComponent<Player>();
    }

    public void PrePhysics()
    {
        // if our joint is holding a hidden rb, move the grab onto whatever
        //    is within the grab volume now, or let go if there is nothing
        Rigidbody rbGrabbed = GetGrabbedRigidbody();
        // A joint still attached to a body on the hidden layer is moved to whatever the grab
        // volume now holds, or released if the volume holds nothing.
        if (rbGrabbed != null
            && rbGrabbed.gameObject.layer == LayerHelper.HiddenLayer)
        {
            grabbedCol = GetColliderWithinGrabVolume(out Vector3 grabPoint);
            
            if (grabbedCol != null) 
            {
                grabJoint.connectedBody = grabbedCol.attachedRigidbody;
                Debug.Log($"Player {attachedPlayer.PlayerIndex}: Grabbed {grabbedCol.name} at {grabPoint}");
                
                // The anchor is stored in chest-local space and the connected anchor in the new
                // body's space, so both ends meet at the same world point.
                grabJoint.anchor = grabJoint.transform.InverseTransformPoint(grabPoint);
                grabJoint.connectedAnchor = grabJoint.connectedBody != null
                    ? grabJoint.connectedBody.transform.InverseTransformPoint(grabPoint)
                    : grabPoint;

                // Releases the old grabbables before notifying the new ones, because the second
                // call clears and refills the list.
                InformGrabbables(false, null);
                InformGrabbables(true, grabbedCol);

                // Restores collisions with the old body before ignoring the new one, so the arms
                // stop passing through only the newly held body.
                ResetArmCollisions();
                IgnoreArmCollision(grabbedCol);
            }
            else
            {
                DestroyGrabJoint();
            }
        }

        if (GrabStaminaEnabled)
        {
            if (grabJoint != null)
            {
                // The joint's current force stands in for grip effort. Below
                // GrabStamina_MinForceToDeplete, the hold counts as resting and stamina recovers.
                float amountSpent = grabJoint.currentForce.magnitude;
                if (amountSpent >= GrabStamina_MinForceToDeplete)
                {
                    grabStaminaPoints -= amountSpent * Time.fixedDeltaTime * GrabStaminaDepletionMultiplier;
                }
                else
                {
                    grabStaminaPoints += GrabStaminaRecoveryRate * Time.fixedDeltaTime;
                }

                if (grabStaminaPoints <= 0f)
                {
                    // An exhausted grip drops the grab and starts the cooldown, so held input
                    // cannot regrab on the very next call.
                    DestroyGrabJoint();
                    regrabCoolingDown = true;
                }
            }
            else
            {
                grabStaminaPoints += GrabStaminaRecoveryRate * Time.fixedDeltaTime;
            }
            grabStaminaPoints = Mathf.Clamp(grabStaminaPoints, 0f, GrabStaminaPointsMax);

            // The cooldown advances whether or not a joint exists, but only while stamina is
            // enabled.
            if (regrabCoolingDown)
            {
                elapsed_RegrabCooldown += Time.fixedDeltaTime;
                if (elapsed_RegrabCooldown >= GrabStaminaRegrabCooldown)
                {
                    elapsed_RegrabCooldown = 0f;
                    regrabCoolingDown = false;
                }
            }
        }


        // Particle emission is updated on every call. The curve is evaluated on raw points
        // (0..1000), and emission is zero when stamina is off.
        var grabParticlesEmission = GrabStaminaParticles.emission;
        grabParticlesEmission.rateOverTime = GrabStaminaEnabled
            ? new ParticleSystem.MinMaxCurve(GrabStaminaPoints_Vs_ParticleEmissionRate.Evaluate(grabStaminaPoints))
            : 0f;
    }

    /// <summary>
    /// Drops any grab without the release sound or the debug tick log, clears ignored collisions,
    /// restores the resting pose and refills stamina. Setting the elapsed timer to the full
    /// cooldown lets any pending cooldown clear on the next PrePhysics call.
    /// </summary>
    public void ResetArms()
    {
        if (grabJoint != null)
        {
            Destroy(grabJoint);
            grabJoint = null;
            Debug.Log($"Player {attachedPlayer.PlayerIndex}: Released grab");
            InformGrabbables(false);
        }

        ResetArmCollisions();
        
        SetArmsAnimation(false);
        
        grabStaminaPoints = GrabStaminaPointsMax;
        elapsed_RegrabCooldown = GrabStaminaRegrabCooldown;
    }

    /// <summary>
    /// Gets the first grabbable collider within the player's grab volume
    /// </summary>
    /// <param name="grabPoint">The closest position to a player's hands</param>
    private Collider GetColliderWithinGrabVolume(out Vector3 grabPoint)
    {
        // first, check the middle
        int numContacts = Physics.OverlapCapsuleNonAlloc(
            handCenter_L,
            handCenter_R,
            innerGrabCheckRadius,
            grabContacts,
            LayerHelper.DefaultMask,
            QueryTriggerInteraction.Ignore
        );
        // The first non-trigger hit that is not part of this player's own body wins, unless its
        // PlayerGrabModifier forbids grabbing. The order therefore follows the overlap query's
        // result order.
        for (int i = 0; i < numContacts; i++)
        {
            if (!grabContacts[i].isTrigger
                && !attachedPlayer.Colliders.Contains(grabContacts[i])
            )
            {
                // found something valid to grab
                PlayerGrabModifier grabMod = grabContacts[i].GetComponent<PlayerGrabModifier>();
                if (grabMod == null || grabMod.CanBeGrabbed)
                {
                    grabPoint = grabContacts[i].ClosestPoint(handsCenter);
                    // The grab point is flattened onto the z = 0 plane before it is used as a
                    // joint anchor.
                    grabPoint.z = 0f;
                    return grabContacts[i];
                }
            }
        }

        // if we didn't get anything, check the hands
        for (int k = 0; k < 2; k++)
        {
            // The left hand is checked first (k = 0), then the right. Each uses the larger outer
            // radius around that hand alone.
            numContacts = Physics.OverlapSphereNonAlloc(
                k == 0 ? handCenter_L : handCenter_R,
                outerGrabCheckRadius,
                grabContacts,
                LayerHelper.DefaultMask,
                QueryTriggerInteraction.Ignore
            );
            for (int i = 0; i < numContacts; i++)
            {
                if (!grabContacts[i].isTrigger
                    && !attachedPlayer.Colliders.Contains(grabContacts[i])
                )
                {
                    // found something valid to grab
                    PlayerGrabModifier grabMod = grabContacts[i].GetComponent<PlayerGrabModifier>();
                    if (grabMod == null || grabMod.CanBeGrabbed)
                    {
                        grabPoint = grabContacts[i].ClosestPoint(k == 0 ? handCenter_L : handCenter_R);
                        grabPoint.z = 0f;
                        return grabContacts[i];
                    }
                }
            }
        }

        // When nothing qualifies, the method returns null and the grab point comes back as the
        // zero vector.
        grabPoint = Vector3.zero;
        return null;
    }
    
    /// <summary>
    /// Catches objects that hit the hands while grab is held, which the volume check in
    /// UpdateGrabbing can miss between calls.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (!enableOCEGrabbing)
            return;

        if (!isGrabbing)
            return;

        // we're already grabbing something, bail
        if (grabJoint != null)
            return;

        // grabbing is off (e.g. magnet gloves) or the hands are cooling down after losing their grip, as in UpdateGrabbing
        if (!GrabbingEnabled || (GrabStaminaEnabled && regrabCoolingDown))
            return;

        // check if this is scrolling by while we're flinging
        foreach (ContactPoint cp in collision.contacts)
        {
            // Only contacts within outerGrabCheckRadius of the nearer hand count. For example, a
            // point 0.05 from the left hand and 0.3 from the right gives a minimum of 0.05, which
            // is within 0.07, so it grabs.
            if (Mathf.Min(
                Vector3.Distance(cp.point, handCenter_L),
                Vector3.Distance(cp.point, handCenter_R)
            ) > outerGrabCheckRadius)
            {
                continue;
            }

            // found a contact made near the hand, grab it unless its modifier says it can't be grabbed
            PlayerGrabModifier grabMod = cp.otherCollider.GetComponent<PlayerGrabModifier>();
            if (grabMod != null && !grabMod.CanBeGrabbed)
                continue;

            Vector3 contactPosition = cp.point;
            Collider grabbingCol = cp.otherCollider;
            // The joint lives on the chest rigidbody, so the whole body hangs from the grab point.
            grabJoint = attachedPlayer.rb_chest.gameObject.AddComponent<ConfigurableJoint>();
            grabJoint.connectedBody = grabbingCol.attachedRigidbody;
            Debug.Log($"Player {attachedPlayer.PlayerIndex}: Grabbed (via OCE) {grabbingCol.name} at {contactPosition}");
        
            grabJoint.anchor = grabJoint.transform.InverseTransformPoint(contactPosition);
            // Turning off auto-configuration keeps the explicitly computed connectedAnchor instead
            // of having the engine derive it.
            grabJoint.autoConfigureConnectedAnchor = false;
            // With no rigidbody, the joint connects to the world, so the connected anchor is given
            // in world space.
            grabJoint.connectedAnchor = grabJoint.connectedBody != null
                ? grabJoint.connectedBody.transform.InverseTransformPoint(contactPosition)
                : contactPosition;

            IgnoreArmCollision(grabbingCol);

            if (debugGrabJointInfo)
            {
                Debug.Log($"Player {attachedPlayer.PlayerIndex} created grab joint at tickNumber = {NetworkManager.Instance.LocalTickNumber}");
            }

            ApplyGrabJointProperties();
            InformGrabbables(true, grabbingCol);
        
            PlayGrabSound(grabOn:true);
            // Only the first qualifying contact is grabbed. A joint now exists, so later
            // collisions bail early.
            break;
        }
    }

    /// <summary>
    /// Called with the grab input state. The state is stored before any early return, so
    /// OnCollisionEnter follows the input even when no grab happens here. Early returns while
    /// grabbing also skip the arm pose update.
    /// </summary>
    public void UpdateGrabbing(bool grabbing)
    {
        isGrabbing = grabbing;
        
        if (grabbing) 
        {
            if (!GrabbingEnabled)
                return;

            // nothing to do if we're already holding onto something
            if (grabJoint != null)
                return;

            if (GrabStaminaEnabled && regrabCoolingDown)
                return;
            
            // When the server has authority and this instance is a client, no joint is made here
            // and only the arm pose changes.
            bool isServerOrNonClient = !NetworkManager.Instance.ServerHasAuthorityOverClientPlayer
                || NetworkManager.Instance.LocalClientType != NetworkClientType.Client;

            if (isServerOrNonClient)
            {
                grabbedCol = GetColliderWithinGrabVolume(out Vector3 grabPoint);
                
                if (grabbedCol != null) 
                {
                    
                    // Mirrors the OnCollisionEnter setup, but anchors at the point found by the
                    // grab-volume search rather than at a contact point.
                    grabJoint = attachedPlayer.rb_chest.gameObject.AddComponent<ConfigurableJoint>();
                    grabJoint.connectedBody = grabbedCol.attachedRigidbody;
                    Debug.Log($"Player {attachedPlayer.PlayerIndex}: Grabbed {grabbedCol.name} at {grabPoint}");
                    
                    grabJoint.anchor = grabJoint.transform.InverseTransformPoint(grabPoint);
                    grabJoint.autoConfigureConnectedAnchor = false;
                    grabJoint.connectedAnchor = grabJoint.connectedBody != null
                        ? grabJoint.connectedBody.transform.InverseTransformPoint(grabPoint)
                        : grabPoint;
                    
                    IgnoreArmCollision(grabbedCol);
        
                    if (debugGrabJointInfo)
                    {
                        Debug.Log($"Player {attachedPlayer.PlayerIndex} created grab joint at tickNumber = {NetworkManager.Instance.LocalTickNumber}");
                    }

                    ApplyGrabJointProperties();
                    InformGrabbables(true, grabbedCol);

                    PlayGrabSound(grabOn:true);
                }
            }
        }
        else
        {
            if (NetworkManager.Instance.ServerHasAuthorityOverClientPlayer
                && NetworkManager.Instance.LocalClientType == NetworkClientType.Client)
            {
                // this is called on my local version which is about to be destroyed
                return;
            }
            
            DestroyGrabJoint();
        }

        SetArmsAnimation(grabOn: grabbing);
    }

    /// <summary>
    /// Does nothing when no joint is held. Otherwise it plays the release sound, drops the joint
    /// reference immediately, restores arm collisions and notifies and clears grabbables.
    /// </summary>
    public void DestroyGrabJoint()
    {
        if (grabJoint == null)
            return;
        
        PlayGrabSound(grabOn:false);
        
        Destroy(grabJoint);
        grabJoint = null;
        Debug.Log($"Player {attachedPlayer.PlayerIndex}: Released grab");

        foreach (Collider armIgnoredCollider in armIgnoredColliders)
        {
            Physics.IgnoreCollision(attachedPlayer.col_arm_lower_L, armIgnoredCollider, false);
            Physics.IgnoreCollision(attachedPlayer.col_arm_lower_R, armIgnoredCollider, false);
        }
        armIgnoredColliders.Clear();

        InformGrabbables(false);

        if (debugGrabJointInfo)
        {
            Debug.Log($"Player {attachedPlayer.PlayerIndex} destroyed grab joint at tickNumber = {NetworkManager.Instance.LocalTickNumber}");
        }
    }
    
    private void PlayGrabSound(bool grabOn)
    {
        float pitch = UnityEngine.Random.Range(
            grabOn ? SE_Grab_On_PitchMin : SE_Grab_Off_PitchMin,
            grabOn ? SE_Grab_On_PitchMax : SE_Grab_Off_PitchMax
        );
        AudioSource_Grab.pitch = pitch;
        AudioSource_Grab.Play();
    }

    /// <summary>
    /// Only linear motion is locked, so the body can still swing and rotate about the grab point.
    /// Infinite break limits mean the joint ends only when code destroys it.
    /// </summary>
    private void ApplyGrabJointProperties()
    {
        grabJoint.xMotion = ConfigurableJointMotion.Locked;
        grabJoint.yMotion = ConfigurableJointMotion.Locked;
        grabJoint.zMotion = ConfigurableJointMotion.Locked;
        grabJoint.breakForce = float.PositiveInfinity;
        grabJoint.breakTorque = float.PositiveInfinity;
        // Lets the two joined bodies collide; the arms' collisions with the held body are
        // suppressed separately by IgnoreArmCollision.
        grabJoint.enableCollision = true;
        grabJoint.enablePreprocessing = false;
    }

    /// <summary>
    /// Snaps the lower-arm local rotations directly to fixed poses, with no blending.
    /// </summary>
    private void SetArmsAnimation(bool grabOn)
    {
        if (grabOn)
        {
            attachedPlayer.bp_arm_lower_L.transform.localEulerAngles = arm_lower_L_GrabbingEuler;
            attachedPlayer.bp_arm_lower_R.transform.localEulerAngles = arm_lower_R_GrabbingEuler;
        }
        else
        {
            attachedPlayer.bp_arm_lower_L.transform.localEulerAngles = arm_lower_L_DefaultEuler;
            attachedPlayer.bp_arm_lower_R.transform.localEulerAngles = arm_lower_R_DefaultEuler;
        }
    }

    /// <summary>
    /// Handles any grabbable colliders and affect how they should interact with the player
    /// </summary>
    private void InformGrabbables(bool grabOn, Collider grabbedCol = null)
    {
        // A grab with no collider returns without touching the list, so previously notified
        // grabbables stay recorded.
        if (grabOn)
        {
            if (grabbedCol == null)
                return;

            grabbables.Clear();
            // Only components on the grabbed collider's own GameObject are found, not those on its
            // parents or children.
            foreach (IPlayerGrabbable grabbable in grabbedCol.GetComponents(typeof(IPlayerGrabbable)))
            {
                grabbables.AddDistinct(grabbable);

                grabbable?.OnGrabbedByPlayer(attachedPlayer);
            }
        }
        else
        {
            // Each release notifies every recorded grabbable once and then clears the list, so a
            // repeated release notifies no one.
            foreach (IPlayerGrabbable grabbable in grabbables)
            {
                grabbable.OnReleasedByPlayer(attachedPlayer);
            }

            grabbables.Clear();
        }
    }

    /// <summary>
    /// Makes both forearms ignore the collider and every collider under its rigidbody that belongs
    /// to that same rigidbody. Each one is recorded so ResetArmCollisions or DestroyGrabJoint can
    /// restore it.
    /// </summary>
    private void IgnoreArmCollision(Collider c)
    {
        if (c == null)
            return;

        Physics.IgnoreCollision(attachedPlayer.col_arm_lower_L, c, true);
        Physics.IgnoreCollision(attachedPlayer.col_arm_lower_R, c, true);
        armIgnoredColliders.AddDistinct(c);

        // now do a secondary check to make sure we ignore all colliders attached to that rb
        Rigidbody otherRb = c.attachedRigidbody;
        if (otherRb != null)
        {
            Collider[] attachedCols = otherRb.GetComponentsInChildren<Collider>();
            for (int i = 0; i < attachedCols.Length; i++)
            {
                // Child colliders attached to a different rigidbody are left colliding.
                if (attachedCols[i].attachedRigidbody == otherRb)
                {
                    Physics.IgnoreCollision(attachedPlayer.col_arm_lower_L, attachedCols[i], true);
                    Physics.IgnoreCollision(attachedPlayer.col_arm_lower_R, attachedCols[i], true);
                    armIgnoredColliders.AddDistinct(attachedCols[i]);
                }
            }
        }
    }

    /// <summary>
    /// Turns collisions back on for every recorded collider, then empties the record.
    /// </summary>
    private void ResetArmCollisions()
    {
        foreach (Collider armIgnoredCollider in armIgnoredColliders)
        {
            Physics.IgnoreCollision(attachedPlayer.col_arm_lower_L, armIgnoredCollider, false);
            Physics.IgnoreCollision(attachedPlayer.col_arm_lower_R, armIgnoredCollider, false);
        }
        armIgnoredColliders.Clear();
    }

    /// <summary>
    /// Adopts a joint created elsewhere. The joint does not say which collider it holds, so the
    /// grab volume is searched again to pick the collider for the grabbables and the collision
    /// ignores.
    /// </summary>
    void INetworkJointHandler.OnJointCreated(ConfigurableJoint createdJoint)
    {
        this.grabJoint = createdJoint;
        
        ApplyGrabJointProperties();
        
        grabbedCol = GetColliderWithinGrabVolume(out Vector3 pointWithinGrabbedCol);
        InformGrabbables(true, grabbedCol);

        IgnoreArmCollision(grabbedCol);
        
        PlayGrabSound(grabOn: true);
        
        SetArmsAnimation(true);
    }

    /// <summary>
    /// Mirrors the side effects of DestroyGrabJoint for a joint removed elsewhere, then returns the
    /// arms to the resting pose.
    /// </summary>
    void INetworkJointHandler.OnJointDestroyed(ConfigurableJoint joint)
    {
        InformGrabbables(false);
        ResetArmCollisions();
        PlayGrabSound(grabOn: false);
        SetArmsAnimation(false);
    }

    /// <summary>
    /// Re-derives the held collider from the grab volume after the joint's body changes. Old
    /// grabbables are released and old collision ignores are restored before the new ones are
    /// applied.
    /// </summary>
    void INetworkJointHandler.OnJointConnectedBodyChanged(ConfigurableJoint joint, Rigidbody prevConnectedBody)
    {
        InformGrabbables(false);
        grabbedCol = GetColliderWithinGrabVolume(out Vector3 pointWithinGrabbedCol);
        InformGrabbables(true, grabbedCol);
        ResetArmCollisions();
        IgnoreArmCollision(grabbedCol);
    }

    /// <summary>
    /// Returns the PlayerBody (could be a Player or PlayerRagdoll) that is currently being held
    /// </summary>
    public PlayerBody GetGrabbedPlayerBody()
    {
        if (grabJoint == null)
            return null;
        
        if (grabJoint.connectedBody == null)
            return null;
        
        // Searches upward from the connected body, so a hit on any limb of a player body resolves
        // to its root PlayerBody.
        return grabJoint.connectedBody.GetComponentInParent<PlayerBody>();
    }

    /// <summary>
    /// Returns the Player that is currently being held
    /// </summary>
    public Player GetGrabbedPlayer()
    {
        // Returns null when nothing is held or when the held body is not a Player.
        return GetGrabbedPlayerBody() as Player;
    }
    
    /// <summary>
    /// Returns the PlayerRagdoll that is currently being held
    /// </summary>
    public PlayerRagdoll GetGrabbedRagdoll()
    {
        return GetGrabbedPlayerBody() as PlayerRagdoll;
    }

    /// <summary>
    /// Returns null when no joint exists, or when the joint is attached to the world.
    /// </summary>
    public Rigidbody GetGrabbedRigidbody()
    {
        return grabJoint != null ? grabJoint.connectedBody : null;
    }
}
