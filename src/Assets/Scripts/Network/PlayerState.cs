/*
 * Byte-packed player snapshot: ten leading bytes (IsAlive marshalled as one byte), then a
 * PlayerPhysicsInput.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PlayerState
{
    public uint TickNumber;
    public ushort WorldResetCount;
    public byte SceneIndex;
    public byte PlayerIndex;
    [MarshalAs(UnmanagedType.U1)] public bool IsAlive;
    public byte LastDeathType;
    public PlayerPhysicsInput LastPhysicsInput;
}
