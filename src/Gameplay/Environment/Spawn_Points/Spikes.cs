/*
 * Impales rigidbodies that enter the spike trigger. Their motion is cut to the spikes' axis,
 * collision with the side mesh collider is switched off so they can sink in, and they are tracked
 * in ImpaledColliders. FixedUpdate restricts every tracked body each step until OnTriggerExit or a
 * world reset restores the collision. Body parts bleed, players feel vibration, a critical hit
 * kills, and a stab sound scaled by impact speed plays at most once per second.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Spikes : MonoBehaviour, IWorldResettable {

    // Stab Sound Effect
    [Header("Stab Sound Effect")]
    [SerializeField] AudioClip SE_Stab = default;
    [SerializeField] AnimationCurve ImpactSpeedVsStabSoundVolume = default;
    [SerializeField] AnimationCurve ImpactSpeedVsStabSoundPitch = default;
    AudioSource audioSource;
    float soundDelayElapsed = 0f;
    const float MinSoundReplayDelay = 1f;

    // Collision
    [Header("Collision")]
    [SerializeField] List<Collider> ImpaledColliders = new List<Collider>();

    // Bleed Effect
    [Header("Bleed Effect")]
    [SerializeField] AnimationCurve ImpactSpeedVsBleedCount = default;
    [SerializeField] AnimationCurve ImpactSpeedVsBloodSpeed = default;

    MeshCollider sideCollider;

    void Awake() {

        audioSource = GetComponent<AudioSource>();
        sideCollider = GetComponent<MeshCollider>();
    }

    void Update() {

        soundDelayElapsed += Time.deltaTime;
    }

    void FixedUpdate() {

        foreach (Collider impaledCollider in ImpaledColliders) {

            // Null entries are skipped because tracked colliders can be destroyed while still
            // listed.
            if (impaledCollider != null) CancelRBVelocityRelativeToSpikes(impaledCollider.attachedRigidbody);
        }
    }

    void OnTriggerEnter(Collider col) {

        if (col.isTrigger) {

            return;
        }

        if (col.attachedRigidbody == null) {

            return;
        }

        Vector3 spikesDir = transform.up;
        Rigidbody impaledRB = col.attachedRigidbody;
        Collider rootCollider = col;
        // Speed is read before the velocity is cancelled, so the curves see the true impact speed.
        float impactSpeed = impaledRB.velocity.magnitude;

        // A ResistSpikes component on either the collider or its rigidbody makes the spikes ignore
        // the object entirely.
        if (!((rootCollider.GetComponent<ResistSpikes>() == null) && (impaledRB.GetComponent<ResistSpikes>() == null))) {

            return;
        }

        CancelRBVelocityRelativeToSpikes(impaledRB);

        // Blood particle effect if hit a body part
        BodyPart collidedBodypart = rootCollider.GetComponent<BodyPart>();
        if (collidedBodypart != null) {
            
            // Start bleeding from the impaled rigidbody with this spikes direction. If the rigidbody is another player, it will create the effect there too because its the same function.
            int bleedCount = (int)ImpactSpeedVsBleedCount.Evaluate(impactSpeed);
            float bloodSpeed = ImpactSpeedVsBloodSpeed.Evaluate(impactSpeed);
            collidedBodypart.InflictBleeding(rootCollider.bounds.center, spikesDir, 0f, bleedCount, bloodSpeed);

            // In case player is hit, vibrate its controller
            if (collidedBodypart.AttachedBody is Player player) {

                // Impaled on critical bodypart (neck)
                if (collidedBodypart.IsCritical) {

                    player.Kill(DeathType.Impalement);
                    // After the kill, the tracked collider is swapped for the ragdoll's matching
                    // part, so ignore-collision and tracking apply to that collider instead of the
                    // one that was hit.
                    rootCollider = player.Ragdoll.GetBodyPartCollider(collidedBodypart.PartType);

                    ControllerVibration.Vibrate(player.PlayerIndex, ControllerVibration.MotorSide.Left, 0.8f, 0.6f);
                    ControllerVibration.Vibrate(player.PlayerIndex, ControllerVibration.MotorSide.Right, 0.8f, 0.6f);
                }

                // Impaled on other body parts
                else {
                
                    ControllerVibration.Vibrate(player.PlayerIndex, ControllerVibration.MotorSide.Left, 0.7f, 0.2f);
                    ControllerVibration.Vibrate(player.PlayerIndex, ControllerVibration.MotorSide.Right, 0.7f, 0.2f);  
                }
            }
        }

        // Make sure we can clip, so save collider and ignore in next update loop
        Physics.IgnoreCollision(rootCollider, sideCollider, true);

        ImpaledColliders.Add(rootCollider);
        // Distinct stops a collider that re-enters from being listed twice, and Remove then drops
        // the single null that Distinct can leave.
        ImpaledColliders = ImpaledColliders.Distinct().ToList();
        ImpaledColliders.Remove(null);

        PlayStabSound(impactSpeed);
    }

    void OnTriggerExit(Collider col) {

        if (ImpaledColliders.Contains(col)) {

            Physics.IgnoreCollision(col, sideCollider, false);
            ImpaledColliders.Remove(col);
        }

        ImpaledColliders = ImpaledColliders.Distinct().ToList();
        ImpaledColliders.Remove(null);
    }

    void CancelRBVelocityRelativeToSpikes(Rigidbody impaledRB) {
        
        Vector3 spikesDir = transform.up;
        // Each velocity component is scaled by the absolute spike-axis component, so upright
        // spikes (0,1,0) turn velocity (3,-5,2) into (0,-5,0).
        impaledRB.velocity = new Vector3(impaledRB.velocity.x * Mathf.Abs(spikesDir.x),
                                        impaledRB.velocity.y * Mathf.Abs(spikesDir.y),
                                        impaledRB.velocity.z * Mathf.Abs(spikesDir.z));
        impaledRB.angularVelocity = Vector3.zero;
    }

    void PlayStabSound(float impactSpeed) {

        // Hits within a second of the last played stab are silent; the timer starts at zero, so a
        // stab during the first second is silent too.
        if (soundDelayElapsed >= MinSoundReplayDelay) {
            
            soundDelayElapsed = 0f;
            audioSource.pitch = ImpactSpeedVsStabSoundPitch.Evaluate(impactSpeed);
            audioSource.PlayOneShot(SE_Stab, ImpactSpeedVsStabSoundVolume.Evaluate(impactSpeed));
        }
    }

    /* IWorldResettable */
    void IWorldResettable.OnWorldReset() {
        
        // Nulls are removed first so IgnoreCollision is only called with live colliders.
        ImpaledColliders.RemoveAll(c => c == null);

        foreach (Collider col in ImpaledColliders) {
            
            Physics.IgnoreCollision(col, sideCollider, false);
        }

        ImpaledColliders.Clear();
    }
}
