/*
 * Runs one spike of a sea mine that is launched outward and is deadly only briefly after launch.
 * Eject pushes it along its local up axis and shows the bubble trail. Update counts time from then
 * on, and collisions within that window make the body parts they hit bleed. Disabling the object
 * clears this state for its next use.
 */
using UnityEngine;

public class SeaMineSpike : MonoBehaviour {

    Rigidbody rb;
    bool ejected = false;

    [Header("Ejection")]
    [SerializeField] float EjectionForce = 10f;
    [SerializeField] int OnHitPlayer_BleedCount = 10;
    [SerializeField] float OnHitPlayer_BleedSpeed = 5f;
    /// <summary>
    /// Seconds after ejection during which a hit still harms.
    /// </summary>
    const float EjectionTimeForKilling = 0.2f;
    float timeSinceEjected = 0f;
    ParticleSystem psBubblesTrail;

    void Awake() {

        rb = GetComponent<Rigidbody>();
        // Keeps the spike from being thrown out of overlapping colliders at high speed.
        rb.maxDepenetrationVelocity = .1f;
        psBubblesTrail = GetComponentInChildren<ParticleSystem>(true);
    }

    /// <summary>
    /// Runs when the mine's reset disables the spike, so the next ejection starts from zero time.
    /// </summary>
    void OnDisable() {
        
        ejected = false;
        timeSinceEjected = 0f;
        transform.localScale = Vector3.one;
        psBubblesTrail.gameObject.SetActive(false);
    }

    void Update() {

        // Ejection killing timer

        if (ejected)
            timeSinceEjected += Time.deltaTime;
    }

    void OnCollisionEnter(Collision collision) {

        // After 0.2 s the spike is only a loose physics object.
        if (ejected && timeSinceEjected < EjectionTimeForKilling) {

            foreach (ContactPoint contactPoint in collision.contacts) {

                // Kill player on contact

                BodyPart otherBP = contactPoint.otherCollider.GetComponent<BodyPart>();
                if (otherBP != null) {

                    if (otherBP.IsCritical) {
                        
                        if (otherBP.AttachedBody is Player player) {

                            player.Kill(DeathType.Explosion);
                        }   
                    }

                    // Each contacted body part bleeds, whether or not it was critical.
                    otherBP.InflictBleeding(contactPoint.point, transform.up, 0f, OnHitPlayer_BleedCount, OnHitPlayer_BleedSpeed);
                }
            }
        }
    }

    public void Eject() {

        ejected = true;

        // Impulse, so its effect depends on the spike's mass.
        rb.AddForce(transform.up * EjectionForce, ForceMode.Impulse);
        psBubblesTrail.gameObject.SetActive(true);
    }
}
