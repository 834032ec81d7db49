using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Pack = 1 lays the fields out without padding. MaxJoints matches the four Joint fields, and
/// GetJointData returns default for any index outside 0–3.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct RigidbodyState
{
    public const int MaxJoints = 4;

    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Velocity;
    public Vector3 AngularVelocity;

    public byte JointCount;
    public JointData Joint0_Data;
    public JointData Joint1_Data;
    public JointData Joint2_Data;
    public JointData Joint3_Data;

    public JointData GetJointData(int index)
    {
        switch (index)
        {
            case 0: return Joint0_Data;
            case 1: return Joint1_Data;
            case 2: return Joint2_Data;
            case 3: return Joint3_Data;
            default: return default;
        }
    }
}
