using UnityEngine;

/// <summary>
/// Told by NetworkRigidbody when ApplyState adds, removes or re-targets joints.
/// </summary>
public interface INetworkJointHandler
{
    void OnJointCreated(ConfigurableJoint joint);
    void OnJointDestroyed(ConfigurableJoint joint);
    void OnJointConnectedBodyChanged(ConfigurableJoint joint, Rigidbody prevConnectedBody);
}
