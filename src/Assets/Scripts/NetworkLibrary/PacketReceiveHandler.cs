/*
 * Checks a received packet laid out as an 8-byte session id, one type byte and a payload, then
 * copies it into shared static fields; DeserializeStructData reads whatever payload the last
 * successful AnalysePacket call left there.
 */
using UnityEngine;

public static class PacketReceiveHandler
{
    public static byte[] Payload = new byte[1024];
    public static PacketType PacketType = 0;
    public static int PayloadSize = 0;

    public static bool AnalysePacket(byte[] packet, int packetLength)
    {
        // Nine bytes is the header alone, so a packet with an empty payload is still accepted.
        if (packet == null || packetLength < 9 || packetLength > packet.Length)
            return false;

        if (packetLength - 9 > Payload.Length)
            return false;

        ulong SessionId = StructToBytes.ReadStructFromBytes<ulong>(packet, 0);

        if (SessionId != NetworkManager.Instance.SessionId)
            return false;

        PacketType = (PacketType)packet[8];
        PayloadSize = packetLength - 9;

        for (int i = 0; i < PayloadSize; i++)
            Payload[i] = packet[i + 9];

        return true;
    }

    public static T DeserializeStructData<T>() where T : unmanaged
    {
        return StructToBytes.ReadStructFromBytes<T>(Payload, 0);
    }
}
