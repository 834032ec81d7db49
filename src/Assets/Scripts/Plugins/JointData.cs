/*
 * Captures a configurable joint's connected body and anchors as a packed, serializable value that
 * can be compared and reapplied on another peer. The connected body is stored by its network
 * rigidbody Id, with 0 meaning none, which GetFromJoint and ApplyToJoint both rely on.
 */
using UnityEngine;

[System.Serializable]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
public struct JointData
{
    public short ConnectedBodyId;
    public Vector3 Anchor;
    public Vector3 ConnectedAnchor;

    /// <summary>
    /// Unity's Vector3 equality is approximate, so anchors that differ only by tiny float error
    /// compare equal.
    /// </summary>
    public static bool operator ==(JointData a, JointData b)
    {
        return
            a.ConnectedBodyId == b.ConnectedBodyId &&
            a.Anchor == b.Anchor &&
            a.ConnectedAnchor == b.ConnectedAnchor;
    }

    public static bool operator !=(JointData a, JointData b)
    {
        return !(a == b);
    }

    public void ApplyToJoint(ConfigurableJoint joint)
    {
        if (ConnectedBodyId == 0)
        {
            joint.connectedBody = null;
        }
        else
        {
            // Resolves the stored Id back to its rigidbody on this peer.
            var connectedBody = NetworkRigidbody.GetById(ConnectedBodyId).rb;
            joint.connectedBody = connectedBody;
        }

        joint.anchor = Anchor;
        joint.connectedAnchor = ConnectedAnchor;
    }

    public static JointData GetFromJoint(ConfigurableJoint joint)
    {
        JointData jointData = new JointData();

        jointData.ConnectedBodyId = 0;
        if (joint.connectedBody != null)
            jointData.ConnectedBodyId = joint.connectedBody.GetComponent<NetworkRigidbody>().Id;

        jointData.Anchor = joint.anchor;
        jointData.ConnectedAnchor = joint.connectedAnchor;

        return jointData;
    }
}
