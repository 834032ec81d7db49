/*
 * Builds outgoing packets in one shared static buffer, with bytes 0–7 for the session id, byte 8
 * for the packet type and the rest for the payload, and sends them over Steam P2P. SendStruct and
 * SendBytes fill in the type and payload and set PacketLength. They then call SendPacket once plus
 * `repeats` times, and each call stamps the session id and sends.
 */
using Facepunch.Steamworks;
using UnityEngine;

public static class PacketSendHandler
{
    private static readonly byte[] PacketBytes = new byte[1024];
    private static readonly byte[] StructBytes = new byte[512];
    private static int PacketLength = 0;

    public static void SendStruct<T>(PacketType type, T _struct, ulong steamId, ulong sessionId, Networking.SendType sendType, int repeats = 0) where T : unmanaged
    {
        PacketBytes[8] = (byte)type;

        int byteSize = System.Runtime.InteropServices.Marshal.SizeOf<T>();
        // For example, an 8-byte struct gives a 17-byte packet; bytes past PacketLength left over
        // from earlier sends are not transmitted.
        PacketLength = 9 + byteSize;
        StructToBytes.WriteStructToBytes(_struct, StructBytes, 0);

        for (int i = 0; i < byteSize; i++)
            PacketBytes[9 + i] = StructBytes[i];

        for (int i = 0; i < repeats + 1; i++)
            SendPacket(steamId, sessionId, sendType);
    }

    public static void SendBytes(PacketType type, byte[] bytes, int byteCount, ulong steamId, ulong sessionId, Networking.SendType sendType = Networking.SendType.UnreliableNoDelay, int repeats = 0)
    {
        PacketBytes[8] = (byte)type;

        PacketLength = 9 + byteCount;

        // With null bytes the payload area keeps its earlier contents, yet PacketLength still
        // counts byteCount of them.
        if (bytes != null)
            for (int i = 0; i < byteCount; i++)
                PacketBytes[9 + i] = bytes[i];

        for (int i = 0; i < repeats + 1; i++)
            SendPacket(steamId, sessionId, sendType);
    }

    private unsafe static void SendPacket(ulong steamId, ulong sessionId, Networking.SendType sendType)
    {
        // When sending is disabled the packet is dropped silently, with nothing logged.
        if (!NetworkManager.Instance.EnableDataSending)
            return;

        // Writes the session id into the header one byte at a time, in the machine's native byte
        // order.
        byte* pSessionIdByte = (byte*)&sessionId;
        for (int i = 0; i < 8; i++)
        {
            PacketBytes[i] = *pSessionIdByte;
            pSessionIdByte++;
        }

        var success = NetworkManager.Instance.SteamClient.Networking.SendP2PPacket(steamId, PacketBytes, PacketLength, sendType, 0);
        if (Application.isEditor)
            if (!success)
                Debug.Log("NetworkManager: ERROR! Failed to send packet.");

        if (PacketLength >= 1200)
        {
            if (sendType == Networking.SendType.Unreliable ||
                sendType == Networking.SendType.UnreliableNoDelay)
            {
                Debug.Log(
                    "NetworkManager: WARNING! ATTEMPTED TO SEND STEAM P2P PACKET OF (" + PacketLength
                    + ") BYTES USING SendType.Unreliable. PACKETS > 1200 BYTES ARE NOT SUPPORTED BY UDP!"
                );
            }
        }
    }
}
