using UnityEngine;

// Each rate against the ping in ms.
[System.Serializable]
public class DynamicInterpolationSettings
{
    public AnimationCurve Rate_Position = new AnimationCurve();
    public AnimationCurve Rate_Rotation = new AnimationCurve();
    public AnimationCurve Rate_Velocity = new AnimationCurve();
    public AnimationCurve Rate_AngularVelocity = new AnimationCurve();
}
