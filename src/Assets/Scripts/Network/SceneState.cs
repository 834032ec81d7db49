/*
 * Byte-packed 7-byte record: tick number, two scene indices, then time scale.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SceneState
{
    public uint TickNumber;
    public byte CurrentSceneIndex;
    public byte TargetSceneIndex;
    public byte TimeScale;
}
