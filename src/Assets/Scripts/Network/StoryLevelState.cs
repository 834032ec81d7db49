/*
 * Byte-packed 11-byte record: tick, world reset count, play time, scene index.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct StoryLevelState
{
    public uint TickNumber;
    public ushort WorldResetCount;
    public float PlayTime;
    public byte SceneIndex;
}
