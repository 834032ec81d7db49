/*
 * Byte-packed 8-byte record: a float timestamp, then a uint tick number.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PingRequest
{
    public float Timestamp;
    public uint TickNumber;
}
