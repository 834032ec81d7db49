/*
 * Holds the rigidbody kinematic for kinematicDuration seconds after each world reset, counted with
 * Time.deltaTime, then hands it back to physics once.
 */
using UnityEngine;

public class KinematicOnWorldReset : MonoBehaviour, IWorldResettable {
    [SerializeField] private float kinematicDuration = 0.5f;
    private Rigidbody rb;
    private float timeSinceReset;

    private void Awake() {
        rb = GetComponent<Rigidbody>();
    }

    private void Update() {
        // Once the timer passes kinematicDuration, counting stops, so isKinematic is set false
        // only once per reset.
        if(timeSinceReset < kinematicDuration) {
            timeSinceReset += Time.deltaTime;

            if(timeSinceReset >= kinematicDuration) {
                rb.isKinematic = false;
            }
        }
    }

    void IWorldResettable.OnWorldReset() {
        timeSinceReset = 0f;
        rb.isKinematic = true;
    }
}
