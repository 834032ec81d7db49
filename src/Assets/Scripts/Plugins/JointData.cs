using UnityEngine;

[System.Serializable]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
public struct JointData
{
    public short ConnectedBodyId;
    public Vector3 Anchor;
    public Vector3 ConnectedAnchor;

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
            var connectedBody = NetworkRigidbody.GetById(ConnectedBodyId).rb;
            joint.connectedBody = connectedBody;
        }

        joint.anchor = Anchor;
        joint.connectedAnchor = ConnectedAnchor;
    }

    public static JointData GetFromJoint(ConfigurableJoint joint)
    {
        JointData corrections = new JointData();

        corrections.ConnectedBodyId = 0;
        if (joint.connectedBody != null)
            corrections.ConnectedBodyId = joint.connectedBody.GetComponent<NetworkRigidbody>().Id;

        corrections.Anchor = joint.anchor;
        corrections.ConnectedAnchor = joint.connectedAnchor;

        return corrections;
    }
}
