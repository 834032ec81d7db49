/// <summary>
/// Serializable group of four float rates: position, rotation, velocity, angular velocity.
/// </summary>
[System.Serializable]
public struct InterpolationSettings
{
    public float Rate_Position;
    public float Rate_Rotation;
    public float Rate_Velocity;
    public float Rate_AngularVelocity;
}
