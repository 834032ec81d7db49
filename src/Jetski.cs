/*
 * Each physics step collects as drivers the players whose arms grab this jetski's rigidbody, turns
 * the engine on while any exist, and pushes the body forward at the jet point while it is
 * submersed. The push is stronger in co-op, meaning two or more drivers, or one driver who is held
 * by another player. Update reads the engine state and submersion that FixedUpdate leaves behind
 * to pick the audio mixer group, the pitch and the spray speed from speed curves, and to vibrate
 * each driver's controller. A world reset or an out-of-bounds event turns camera tracking off.
 */
using UnityEngine;

public class Jetski : MonoBehaviour, IWorldResettable, IOutOfBoundsResponse {
    [Header("Jetski Movement")]
    [SerializeField] private float JetForce = 36.0f;
    /// <summary>
    /// Used instead of JetForce whenever coopRiders is true.
    /// </summary>
    [SerializeField] private float JetForceCoop = 54.0f;
    [SerializeField] private Transform JetForceTransform;
    [SerializeField] private Transform COM;

    [Header("Vehicular Manslaughter")]
    [SerializeField] private float KillSpeed = 7.0f;

    [SerializeField] private CameraTarget CamTarget;
    private WaterSubmersionChecker submersionChecker;

    private Rigidbody rb;

    /// <summary>
    /// Driver count from the previous FixedUpdate, so the delayed tracking switch-off is scheduled
    /// only on the step where drivers drop to zero, not on every empty step.
    /// </summary>
    private int driverCountPrev;

    [Header("Sound")]
    // ON
    [SerializeField] private AudioClip SE_Jetski_On;
    [SerializeField] private UnityEngine.Audio.AudioMixerGroup AMG_On_Air;
    [SerializeField] private UnityEngine.Audio.AudioMixerGroup AMG_On_Underwater;
    [SerializeField] private AnimationCurve Speed_Vs_Pitch_On;
    private AudioSource audioSource;

    // JET SPRAY
    [Header("Particles")]
    [SerializeField] private UnityEngine.ParticleSystem PS_JetSpray;
    [SerializeField] private AnimationCurve Speed_Vs_JetSpray_StartSpeed;

    [Header("Runtime")]
    [SerializeField] private bool engineOn;
    [SerializeField] private bool coopRiders; // True if there are 2 players controlling this jetski or 1 is grabbing the other one.

    [SerializeField] private System.Collections.Generic.List<Player> drivers;
    [SerializeField] private System.Collections.Generic.List<Player> riders;

    private void Awake() {
        this.submersionChecker = GetComponent<WaterSubmersionChecker>();
        audioSource = this.GetComponent<AudioSource>();
        audioSource.clip = SE_Jetski_On;
        drivers = new System.Collections.Generic.List<Player>();
        riders = new System.Collections.Generic.List<Player>();

        rb = GetComponent<Rigidbody>();
        // COM's local position equals a rigidbody-local point only when COM is a direct child of
        // this object.
        rb.centerOfMass = COM.transform.localPosition;
    }

    private void FixedUpdate() {
        // Get Drivers
        drivers.Clear();
        foreach(Player player in Player.AllPlayers) {
            if(player.arms.GetGrabbedRigidbody() == rb) {
                drivers.Add(player);
            }
        }

        if(drivers.Count > 0) {
            engineOn = true;
            CamTarget.TrackingEnabled = true;
        } else {
            engineOn = false;
            if(driverCountPrev != 0) {
                CamTarget.SetTrackingEnabledAfterTime(false, 1.5f);
            }
        }

        // Are there 2 drivers or driver and rider?
        coopRiders = false;
        if(drivers.Count >= 2) {
            coopRiders = true;
        } else if(drivers.Count == 1) {
            int ridersCount = 0;
            for(int i = 0; i < Player.PlayerCount; i++) {
                // Player indices here are 1-based. For example, if player 1 drives and player 2
                // grabs player 1, ridersCount becomes 1 and the stronger co-op force applies.
                if(Player.GetByIndex(i + 1).arms.GetGrabbedPlayer() == drivers[0]) {
                    ridersCount++;
                }
            }
            coopRiders = ridersCount > 0;
        }

        // Jetski force drive
        if(engineOn && submersionChecker.IsSubmersed) {
            // With VelocityChange and the fixedDeltaTime factor, speed grows by about 36 units per
            // second whatever the mass. At a 0.02 s step, that is 0.72 per step.
            rb.AddForceAtPosition(Time.fixedDeltaTime * (coopRiders? JetForceCoop : JetForce) * JetForceTransform.forward, JetForceTransform.position, ForceMode.VelocityChange);
        }

        driverCountPrev = drivers.Count;
    }

    private void Update() {
        float speed = rb.velocity.magnitude;

        if(engineOn) {
            // Audio

            //SE Jetski
            if(submersionChecker.IsSubmersed) {
                audioSource.outputAudioMixerGroup = AMG_On_Underwater;
                var main = PS_JetSpray.main;
                main.startSpeed = Speed_Vs_JetSpray_StartSpeed.Evaluate(speed);
                // Called every frame while submersed; a system that is already playing keeps
                // running.
                PS_JetSpray.Play();
            } else {
                audioSource.outputAudioMixerGroup = AMG_On_Air;
                PS_JetSpray.Stop();
            }
            
            audioSource.pitch = Speed_Vs_Pitch_On.Evaluate(speed);
            if(!audioSource.isPlaying) {
                audioSource.Play();
            }

            // Controller force feedback
            foreach(var driver in drivers) {
                // Repeated every frame for each driver, so the rumble lasts only while the engine
                // stays on.
                ControllerVibration.Vibrate(driver.PlayerIndex, ControllerVibration.MotorSide.Left, 0.025f, 0.1f);
                ControllerVibration.Vibrate(driver.PlayerIndex, ControllerVibration.MotorSide.Right, 0.025f, 0.1f);
            }

        } else {
            audioSource.Stop();
            PS_JetSpray.Stop();
        }
    }


    /// <summary>
    /// The driver list would be rebuilt on the next FixedUpdate anyway. Clearing it here also stops
    /// Update from vibrating stale drivers before that step runs.
    /// </summary>
    void IWorldResettable.OnWorldReset() {
        engineOn = false;
        CamTarget.TrackingEnabled = false;
        riders.Clear();
        drivers.Clear();
    }

    public void OutOfBoundsResponse() {
        CamTarget.TrackingEnabled = false;
    }
}
