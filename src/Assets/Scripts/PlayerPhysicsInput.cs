/*
 * One player's physics input, packed with no padding: 4 + 4 + 1 + 1 = 10 marshalled bytes.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PlayerPhysicsInput
{
    public uint ExecutionTickNumber;
    public float RollAmount;
    [MarshalAs(UnmanagedType.U1)] public bool LegsExtended;
    [MarshalAs(UnmanagedType.U1)] public bool Grabbing;
}
