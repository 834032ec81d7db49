/*
 * Sways a chain of bones about their local Z axis on a sine wave; each bone has its own amplitude
 * and phase offset, and all share one rate.
 */
using UnityEngine;

public class Seaweed : MonoBehaviour {
    
    [SerializeField] Transform[] Bones;

    [SerializeField] float SwayPeriod;
    /// <summary>
    /// These arrays are indexed in step with Bones, so each must be at least as long as Bones.
    /// </summary>
    [SerializeField] float[] BonesSwayPeriodOffset;
    [SerializeField] float[] BonesSwayAmplitude;

    float elapsed;

    // Update is called once per frame
    void Update() {
        
        elapsed += Time.deltaTime;

        for (int i = 0; i < Bones.Length; i++) {

            float angle = BonesSwayAmplitude[i] * Mathf.Sin(SwayPeriod * elapsed + BonesSwayPeriodOffset[i]);
            Bones[i].localEulerAngles = new Vector3(0f, 0f, angle);
        }
    }
}
