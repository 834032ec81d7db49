/*
 * Keeps the latest received state for each remotely owned rigidbody and, on each
 * UpdateInterpolation, moves the local body part of the way toward it. Targets are stored through
 * RegisterTargetState in TargetStates. Each update can first derive blend rates from ping curves,
 * then drops targets moved to the hidden layer. It blends position, rotation and both velocities
 * at rates scaled by frame time, and copies joint data straight from the target.
 */
using UnityEngine;

[System.Serializable]
public class InterpolationHandler
{
    public InterpolationSettings Settings;

    public bool UseDynamicInterpolation = false;
    public DynamicInterpolationSettings DynamicSettings;

    public RigidbodyStateGroup TargetStates;

    /// <summary>
    /// The state group is created here so targets can be registered on a newly built handler.
    /// </summary>
    public InterpolationHandler()
    {
        TargetStates = new RigidbodyStateGroup();
    }

    public void ClearTargetStates()
    {
        TargetStates.ClearAllStates();
    }

    public void RegisterTargetState(NetworkRigidbody nwr, RigidbodyState state)
    {
        TargetStates.SetState(nwr, state);
    }

    public void UpdateInterpolation()
    {
        if (UseDynamicInterpolation)
        {
            // The curves are evaluated at the latest single ping sample, and the results overwrite
            // Settings, so the fixed values are lost while dynamic mode is on.
            Settings.Rate_Position = DynamicSettings.Rate_Position.Evaluate(NetworkStats.Ping_Ms);
            Settings.Rate_Rotation = DynamicSettings.Rate_Rotation.Evaluate(NetworkStats.Ping_Ms);
            Settings.Rate_Velocity = DynamicSettings.Rate_Velocity.Evaluate(NetworkStats.Ping_Ms);
            Settings.Rate_AngularVelocity = DynamicSettings.Rate_AngularVelocity.Evaluate(NetworkStats.Ping_Ms);
        }

        // Iterating backwards lets RemoveState run without skipping the next entry.
        for (int i = TargetStates.Count - 1; i >= 0; i--)
        {
            // check if the target id should be deleted
            // note: hidden layer match means the networked rigidbody has been "deactivated",
            // which is done to target rigidbodies which do not exist locally.
            var nwr = TargetStates.NetworkRigidbodies[i];
            if (nwr.gameObject.layer == LayerHelper.HiddenLayer)
            {
                TargetStates.RemoveState(nwr);
            }
        }

        // interpolate to target state from current state
        foreach (var nwr in TargetStates.NetworkRigidbodies)
        {
            // read the current state first
            RigidbodyState currentState = nwr.GetState();

            var targetState = TargetStates.GetState(nwr);

            // Each rate times deltaTime is the blend fraction for this frame. For example, a rate
            // of 10 at 0.02 s gives 0.2, moving a fifth of the remaining distance.
            RigidbodyState newInterpolation = new RigidbodyState();

            // Interpolate from current to estimated target with a fixed rate
            newInterpolation.Position = Mathfx.Hermite(
                currentState.Position,
                targetState.Position,
                Settings.Rate_Position * Time.deltaTime
            );
            newInterpolation.Rotation = Quaternion.Slerp(
                currentState.Rotation,
                targetState.Rotation,
                Settings.Rate_Rotation * Time.deltaTime
            );

            newInterpolation.Velocity = Mathfx.Hermite(
                currentState.Velocity,
                targetState.Velocity,
                Settings.Rate_Velocity * Time.deltaTime
            );
            newInterpolation.AngularVelocity = Mathfx.Hermite(
                currentState.AngularVelocity,
                targetState.AngularVelocity,
                Settings.Rate_AngularVelocity * Time.deltaTime
            );

            // Joint data is copied, not blended, so joint changes take effect at once.
            newInterpolation.JointCount = targetState.JointCount;

            newInterpolation.Joint0_Data = targetState.Joint0_Data;
            newInterpolation.Joint1_Data = targetState.Joint1_Data;
            newInterpolation.Joint2_Data = targetState.Joint2_Data;
            newInterpolation.Joint3_Data = targetState.Joint3_Data;

            nwr.ApplyState(newInterpolation);
        }
    }
}
