/*
 * Launches whatever first touches the platform while the trap is idle, then animates the platform
 * and spring for a fixed release time before the trap can fire again. OnCollisionEnter sets
 * SpringReleased and applies an impulse along the trap's forward axis, scaled by any
 * SpringTrapForceModifier on the hit object. Update then plays the height curve from the rest
 * position taken in Awake until ReleaseDuration passes.
 */
using UnityEngine;

public class SpringTrap : MonoBehaviour {

    [SerializeField] AnimationCurve PlatformHeightVsTime = default;
    [SerializeField] float ReleaseDuration = 2f; 
    [SerializeField] float SpringReleaseForce = 100f;
    [SerializeField] float SpringScaleFactor = 1f;
    [SerializeField] float SpringIdleScale = 0.1f;
    [SerializeField] GameObject Spring = default;

    [Header("Audio")]
    [SerializeField] AudioClip SE_Spring = default;
    [SerializeField] float Volume = 0.8f;
    
    bool SpringReleased;
    float releaseElapsed;
    AudioSource audioSource;

    [Header("Player Collision")]
    [SerializeField] float NeckBreakInvincibilityTime = 0.5f;

    Vector3 platformRestPos;

    void Awake() {
        audioSource = GetComponent<AudioSource>();
        platformRestPos = transform.localPosition;
    }

    void Update() {

        if (SpringReleased) {

            // Platform
            transform.localPosition = platformRestPos + new Vector3(0f, PlatformHeightVsTime.Evaluate(releaseElapsed), 0f);

            // Spring
            Spring.transform.localScale = new Vector3(Spring.transform.localScale.x, Spring.transform.localScale.y, Mathf.Clamp(PlatformHeightVsTime.Evaluate(releaseElapsed) * SpringScaleFactor, SpringIdleScale, float.MaxValue));

            // Time advances after sampling, so the first released frame shows the curve at time
            // zero.
            releaseElapsed += Time.deltaTime;            
            if (releaseElapsed >= ReleaseDuration) {
                
                // Resetting to zero lets the next trigger replay the curve from its start; until
                // then the platform stays at the last sampled height.
                releaseElapsed = 0f;
                SpringReleased = false;
            }
        }
        else {
            Spring.transform.localScale = new Vector3(Spring.transform.localScale.x, Spring.transform.localScale.y, SpringIdleScale);
        }
    }

    void OnCollisionEnter(Collision collision) {

        if (!SpringReleased) {

            // Objects that carry IgnoreSpringTrap neither trigger nor use up the release.
            if (collision.collider.GetComponent<IgnoreSpringTrap>() != null) {
                return;
            }

            Vector3 force = transform.forward * SpringReleaseForce;
            SpringTrapForceModifier forceModifier = collision.collider.gameObject.GetComponent<SpringTrapForceModifier>();

            if (forceModifier != null) {
                force *= forceModifier.Modifier;
            }

            SpringReleased = true;

            Rigidbody rb_throw = collision.rigidbody;

            // Special case for player, minimize drift forces which can come from head (which is in focus with spring trap collision, per default)

            Player player = collision.transform.root.GetComponent<Player>();
            if (player != null) {
                // For a player, the impulse goes to the chest body instead of whichever part
                // touched the spring.
                rb_throw = player.rb_chest;

                // Make neck invincible for some time (avoid breaking neck instantly)
                player.head.SetNeckInvincibleForTime(NeckBreakInvincibilityTime);

                ControllerVibration.Vibrate(player.PlayerIndex, ControllerVibration.MotorSide.Left, 0.1f, 0.2f);
                ControllerVibration.Vibrate(player.PlayerIndex, ControllerVibration.MotorSide.Right, 0.1f, 0.2f);
            }

            // The impulse is applied at the first contact point, so off-centre hits also add spin.
            rb_throw.AddForceAtPosition(force, collision.contacts[0].point, ForceMode.Impulse);

            audioSource.PlayOneShot(SE_Spring, Volume);
        }
    }
}
