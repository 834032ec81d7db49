/*
 * Ties the shaft's Y scale and the ring's height to ShaftHeight whenever inspector values change.
 * Each frame it drives every fire light's intensity from a looping curve.
 */
using UnityEngine;

public class RingOfFire : MonoBehaviour
{
    [Header("Objects")]
    [SerializeField]
    private MeshCollider Shaft;
    [SerializeField]
    private MeshCollider Ring;

    [SerializeField]
    private float ShaftHeight = 1;

    [Header("Fire Light")]
    [SerializeField]
    private Light[] FireLights;
    [SerializeField]
    private AnimationCurve TimeVsFireLightIntensity;
    private float fireLightTimer;

    void OnValidate()
    {
        // Example: a ShaftHeight of 2 stretches the shaft to Y scale 2 and places the ring at
        // local Y 2, on top of it.
        this.Shaft.transform.localScale = new Vector3(1, this.ShaftHeight, 1);
        this.Ring.transform.localPosition = new Vector3(0, this.ShaftHeight, 0);
    }

    void Update()
    {
        this.fireLightTimer += Time.deltaTime;
        // The timer wraps to zero on reaching the curve's Duration(), dropping any overshoot, so
        // the lights loop through the curve.
        if (this.fireLightTimer >= TimeVsFireLightIntensity.Duration())
        {
            this.fireLightTimer = 0;
        }

        foreach(Light light in FireLights)
        {
            // All lights get the same value at the same point on the curve.
            light.intensity = TimeVsFireLightIntensity.Evaluate(this.fireLightTimer);
        }
    }
}
