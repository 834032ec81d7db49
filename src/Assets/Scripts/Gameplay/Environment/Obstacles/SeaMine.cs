/*
 * Drives a sea mine that floats, detonates, breaks apart and can be put back to its starting
 * state. Awake caches components, records each child rigidbody's local pose and hooks the head's
 * collision events. A collision on the head, or ticking the detonated box in the editor, calls
 * Detonate, which moves the effects to the head and plays the "Detonate" animation state. The
 * public methods are called as animation events to push nearby rigidbodies, swap the intact head
 * for fracture cells and spikes, and eject the spikes. OnWorldReset reverses all of this from the
 * recorded poses.
 */
using System;
using System.Linq;
using UnityEngine;

public class SeaMine : MonoBehaviour, IWorldResettable {

    // Components

    [Header("Components")]
    [SerializeField] Rigidbody seaMineHead = default;
    /// <summary>
    /// The last link is the body the rebuilt head joint connects to on reset.
    /// </summary>
    [SerializeField] Rigidbody[] chainLinks = default;
    /// <summary>
    /// Skipped by the explosion push, and enabled only while the broken-apart model is shown.
    /// </summary>
    [SerializeField] Rigidbody[] seaMineSpikes = default;
    [SerializeField] Rigidbody[] fractureCells = default;
    [SerializeField] GameObject detonationEffects = default;

    /// <summary>
    /// Destroyed on detonation and rebuilt in code by OnWorldReset.
    /// </summary>
    ConfigurableJoint seaMineHead_joint;
    WaterSubmersionChecker seaMineHead_subChecker;
    Animator animator;

    // On-reset stuff
    Rigidbody[] allRBs;
    /// <summary>
    /// Indexed in step with allRBs, so the three arrays must keep the same order.
    /// </summary>
    Vector3[] allRBs_localPos;
    Quaternion[] allRBs_localRot;

    // Explosion stuff

    [Header("Explosion Properties")]
    [SerializeField] float explosionForce;
    [SerializeField] float explosionRadius;
    [SerializeField] float maxForcePerRBMass;
    [SerializeField] AnimationCurve depthVsSplashWaveVelocity = default;
    [SerializeField] AnimationCurve playerDistanceVsControllerVibrationStrength = default;
    [SerializeField] float controllerVibrationDuration;
    /// <summary>
    /// Reused buffer for the overlap query, so an explosion reads at most its 100 colliders.
    /// </summary>
    Collider[] explosionRangeColliders;

    // Water Stuff

    [Header("Water Properties")]
    [SerializeField] float floatAssistForce;

    // Audio
    [Header("Audio")]
    [SerializeField] AudioSource audioSource_explosion = default;
    /// <summary>
    /// Depth threshold past which explosion audio is routed to the underwater mixer group.
    /// </summary>
    const float audioSubmergedDepth = -1f;

    // Debug Detonation
    [Header("State")]
    [SerializeField] bool detonated = false;
    /// <summary>
    /// Value of detonated at the previous physics step, so the editor test fires only when the box
    /// goes from false to true.
    /// </summary>
    bool detonated_prev = false;

    void OnDrawGizmosSelected() {

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(seaMineHead.position, explosionRadius);
    }

    void Awake() {

        explosionRangeColliders = new Collider[100];
        animator = GetComponent<Animator>();
        seaMineHead_joint = seaMineHead.GetComponent<ConfigurableJoint>();
        seaMineHead_subChecker = seaMineHead.GetComponent<WaterSubmersionChecker>();

        animator.SetTrigger("Idle");
        // The head's collisions are raised on its own object, so they are forwarded here to reach
        // OnCollisionEnter.
        seaMineHead.GetComponent<CollisionEventRedirector>().Subscribe_OnCollisionEnter(OnCollisionEnter);

        // On reset stuff

        allRBs = GetComponentsInChildren<Rigidbody>(true);
        // GetComponentsInChildren was called with true, so inactive fracture cells and spikes are
        // recorded too.
        allRBs_localPos = new Vector3[allRBs.Count()];
        allRBs_localRot = new Quaternion[allRBs.Count()];

        for (int i = 0; i < allRBs.Count(); i++) {

            allRBs_localPos[i] = allRBs[i].transform.localPosition;
            allRBs_localRot[i] = allRBs[i].transform.localRotation;
        }
    }

    void LateUpdate() {

        // The mixer group is chosen again every frame, so the sound follows the mine in and out of
        // the water.
        if (seaMineHead_subChecker.IsSubmersed && seaMineHead_subChecker.Depth < audioSubmergedDepth) {
            
            audioSource_explosion.outputAudioMixerGroup = AudioManager.Instance.AMG_Sound_Underwater;
        }
        else {

            audioSource_explosion.outputAudioMixerGroup = AudioManager.Instance.AMG_Sound_Default;
        }
    }

    void FixedUpdate() {

        // The head is inactive after the model breaks apart, so no lift is added then.
        if (seaMineHead_subChecker.IsSubmersed && seaMineHead.gameObject.activeSelf) {
            
            seaMineHead.AddForce(0f, floatAssistForce, 0f);
        }

        // EXPLOSION TEST
        if (Application.isEditor) {

            // Detonate sets detonated itself, so a real detonation also leaves no rising edge for
            // this test.
            if (detonated && !detonated_prev) {

                Detonate();
            }

            detonated_prev = detonated;
        }
    }

    void OnCollisionEnter(Collision collision) {

        foreach (ContactPoint contact in collision.contacts) {

            // Only contacts on the head's own rigidbody count, not those on chain links or other
            // parts.
            if (contact.thisCollider.attachedRigidbody == seaMineHead) {

                Detonate();
            }
        }
    }


    void IWorldResettable.OnWorldReset() {

        animator.Play("Idle");

        foreach (var cell in fractureCells) {
            cell.gameObject.SetActive(false);
        }

        foreach (var spike in seaMineSpikes) {
            spike.gameObject.SetActive(false);
        }

        // Velocities are cleared as well as poses, so parts don't keep moving from before the
        // reset.
        for (int i = 0; i < allRBs.Count(); i++) {

            allRBs[i].transform.localPosition = allRBs_localPos[i];
            allRBs[i].transform.localRotation = allRBs_localRot[i];
            allRBs[i].velocity = Vector3.zero;
            allRBs[i].angularVelocity = Vector3.zero;
        }

        seaMineHead.gameObject.SetActive(true);

        // A joint removed with Destroy compares equal to null under Unity's equality, so it is
        // rebuilt here with fixed anchors to the last chain link.
        if (seaMineHead_joint == null) {

            seaMineHead_joint = seaMineHead.gameObject.AddComponent<ConfigurableJoint>();
            seaMineHead_joint.connectedBody = chainLinks.Last();
            seaMineHead_joint.anchor = new Vector3(0f, -0.54f, 0f);
            seaMineHead_joint.autoConfigureConnectedAnchor = false;
            seaMineHead_joint.connectedAnchor = new Vector3(0f, 0.18f, 0f);
            seaMineHead_joint.xMotion = ConfigurableJointMotion.Locked;
            seaMineHead_joint.yMotion = ConfigurableJointMotion.Locked;
            seaMineHead_joint.zMotion = ConfigurableJointMotion.Locked;
            seaMineHead_joint.angularXMotion = ConfigurableJointMotion.Free;
            seaMineHead_joint.angularYMotion = ConfigurableJointMotion.Locked;
            seaMineHead_joint.angularZMotion = ConfigurableJointMotion.Locked;
            seaMineHead_joint.enablePreprocessing = false;
        }

        detonated = false;
        detonated_prev = false;
    }

    void Detonate() {

        // Also arms the editor edge check, so the test can't detonate the mine again until reset.
        detonated = true;
        detonationEffects.transform.position = seaMineHead.position;
        detonationEffects.transform.rotation = seaMineHead.rotation;
        animator.Play("Detonate");
    }

    #region Animation Events
    public void ApplyExplosionForce() {

        Vector3 explosionPos = seaMineHead.transform.position;
        // Uses the default layer mask, so only colliders on those layers are pushed.
        int colliderCount = Physics.OverlapSphereNonAlloc(explosionPos, explosionRadius, explosionRangeColliders, LayerHelper.DefaultMask);

        for (int i = 0; i < colliderCount; i++) {

            Rigidbody curRB = explosionRangeColliders[i].attachedRigidbody;
            // Colliders without a rigidbody, and the spikes (launched by EjectSpikes instead), are
            // skipped.
            if (curRB == null || seaMineSpikes.Contains(curRB)) continue;

            // Forward vector from explosion to target rigidbody
            Vector3 forwardDir = (curRB.worldCenterOfMass - explosionPos).normalized;

            // Magnitude out of drop-off-with-distance function
            float forceModifier = Mathf.Clamp01(1f - (Vector3.Distance(curRB.worldCenterOfMass, explosionPos) / explosionRadius));

            // Apply explosion force scaled by distance
            float expForcePostFallOff = explosionForce * forceModifier;

            // Apply max possible force per rigidbody
            float expForcePostClamp = maxForcePerRBMass * curRB.mass;

            // Example: radius 5 and distance 2 give a modifier of 0.6, so a force of 100 becomes
            // 60; with a per-mass cap of 10 and mass 3 the cap is 30, and the impulse is 30.
            float forceMag = Mathf.Min(expForcePostFallOff, expForcePostClamp);
            curRB.AddForce(forceMag * forwardDir, ForceMode.Impulse);

            // Controller vibration
            PlayerBody pb = curRB.GetComponent<PlayerBody>();
            if (pb != null) {

                float playerDistanceInMetersFromExplosion = Vector3.Distance(pb.rb_chest.transform.position, explosionPos);
                // Strength comes from the curve at the chest's distance, not the hit part's
                // distance.
                float controllerVibrationForceMagnitude = playerDistanceVsControllerVibrationStrength.Evaluate(playerDistanceInMetersFromExplosion);
                
                ControllerVibration.Vibrate(pb.PlayerIndex, ControllerVibration.MotorSide.Right, controllerVibrationForceMagnitude, controllerVibrationDuration);
                ControllerVibration.Vibrate(pb.PlayerIndex, ControllerVibration.MotorSide.Left, controllerVibrationForceMagnitude, controllerVibrationDuration);
            }
        }
    }

    public void ActivateExplosionPhysicsModel() {

        // The head is disabled after its joint is gone, and the fracture cells and spikes take its
        // place.
        Destroy(seaMineHead_joint);
        seaMineHead.gameObject.SetActive(false);

        foreach (var cell in fractureCells) {
            cell.gameObject.SetActive(true);
        }

        foreach (var spike in seaMineSpikes) {
            spike.gameObject.SetActive(true);
        }
    }

    public void EjectSpikes() {

        foreach (var spike in seaMineSpikes) {

            // Each spike needs a SeaMineSpike component.
            spike.GetComponent<SeaMineSpike>().Eject();
        }
    }
    #endregion
}
