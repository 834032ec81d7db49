/*
 * Packs NetworkRigidbody states into a shared 1200-byte buffer and sends them as state packets,
 * and parses received packets back into NetworkRigidbodyStates. Every packet begins with a fixed
 * header of tick number, scene index, world reset count and a body count, followed by one record
 * per body. Send splits a request into packets by body group. Deserialize bounds-checks each field
 * against the received length and stops at the first record it cannot read or resolve.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class NetworkRigidbodySerializer
{
  /// <summary>
  /// Both sending and receiving use this one buffer, so a packet can never exceed 1200 bytes here.
  /// </summary>
  public static readonly byte[] bytes = new byte[1200];
  /// <summary>
  /// Holds the write position while sending and the received length after Deserialize; Send uses
  /// its previous value to know how many bytes to zero.
  /// </summary>
  public static int index;
  static readonly List<NetworkRigidbody> tmpNWRList = new List<NetworkRigidbody>();

  static readonly int index_TickNumber;
  static readonly int index_SceneIndex;
  static readonly int index_WorldResetCount;
  static readonly int index_NetworkRigidbodyCount;
  static readonly int index_NetworkRigidbodyStates;

  public static uint TickNumber;
  public static byte SceneIndex;
  public static ushort WorldResetCount;
  public static readonly RigidbodyStateGroup NetworkRigidbodyStates = new RigidbodyStateGroup();

  /// <summary>
  /// The header offsets come from the field sizes: tick at 0 (4 bytes), scene at 4 (1 byte), reset
  /// count at 5 (2 bytes), body count at 7, and states starting at 8.
  /// </summary>
  static NetworkRigidbodySerializer()
  {
    index_TickNumber = 0;
    index_SceneIndex = index_TickNumber + Marshal.SizeOf(TickNumber);
    index_WorldResetCount = index_SceneIndex + Marshal.SizeOf(SceneIndex);
    index_NetworkRigidbodyCount = index_WorldResetCount + Marshal.SizeOf(WorldResetCount);
    index_NetworkRigidbodyStates = index_NetworkRigidbodyCount + 1; // prev + 1 byte
  }

  public static void Send(List<NetworkRigidbody> nwrsToSend)
  {
    // Reset
    for (int i = 0; i < index; i++)
      bytes[i] = 0;

    TickNumber = NetworkManager.Instance.LocalTickNumber;
    SceneIndex = (byte)SceneManager.GetActiveScene().buildIndex;
    WorldResetCount = GameManagerStory.Instance.WorldResetCount;

    index = StructToBytes.WriteStructToBytes(TickNumber, bytes, 0);
    index += StructToBytes.WriteStructToBytes(SceneIndex, bytes, index);
    index += StructToBytes.WriteStructToBytes(WorldResetCount, bytes, index);

    // A null request still sends an 8-byte header with a count of 0.
    if (nwrsToSend == null) // Nothing to send
    {
      bytes[index_NetworkRigidbodyCount] = 0;
      index = index_NetworkRigidbodyCount + 1;

      PacketSendHandler.SendBytes(PacketType.NetworkRigidbodyStateMsg, bytes, index, NetworkManager.Instance.RemotePlayerSteamId, NetworkManager.Instance.SessionId);
      return;
    }

    // Send as many states as we can.
    tmpNWRList.Clear();
    tmpNWRList.AddRange(nwrsToSend);

    // Each packet holds the first remaining body plus those of its Group members that were also
    // requested. The header written above stays in place; only the count and the write position
    // are reset for each packet.
    while (tmpNWRList.Count > 0)
    {
      index = index_NetworkRigidbodyStates;
      bytes[index_NetworkRigidbodyCount] = 0;

      var nwr = tmpNWRList[0];
      Serialize(nwr);
      tmpNWRList.Remove(nwr);

      foreach (var groupMemberNWR in nwr.Group)
      {
        // A member already sent in an earlier packet is sent again if it also belongs to another
        // sent body's Group.
        if (nwrsToSend.Contains(groupMemberNWR)) // Don't Bother serializing group members that are not part of the serialization request
        {
          Serialize(groupMemberNWR);
          tmpNWRList.Remove(groupMemberNWR);
        }
      }

      PacketSendHandler.SendBytes(PacketType.NetworkRigidbodyStateMsg, bytes, index, NetworkManager.Instance.RemotePlayerSteamId, NetworkManager.Instance.SessionId);
    }
  }
  /// <summary>
  /// Each record is the id (2 bytes) followed by position, rotation, velocity and angular velocity,
  /// 54 bytes in all. With SyncJoints set, a count byte and that many JointData blocks follow.
  /// </summary>
  static void Serialize(NetworkRigidbody nwr)
  {
    var rigidBodyState = nwr.GetState();

    index += StructToBytes.WriteStructToBytes(nwr.Id, bytes, index);
    index += StructToBytes.WriteStructToBytes(rigidBodyState.Position, bytes, index);
    index += StructToBytes.WriteStructToBytes(rigidBodyState.Rotation, bytes, index);
    index += StructToBytes.WriteStructToBytes(rigidBodyState.Velocity, bytes, index);
    index += StructToBytes.WriteStructToBytes(rigidBodyState.AngularVelocity, bytes, index);

    // Joints
    if (nwr.SyncJoints)
    {
      index += StructToBytes.WriteStructToBytes(rigidBodyState.JointCount, bytes, index);

      for (int i = 0; i < rigidBodyState.JointCount; i++)
      {
        switch (i)
        {
          case 0:
            index += StructToBytes.WriteStructToBytes(rigidBodyState.Joint0_Data, bytes, index);
            break;

          case 1:
            index += StructToBytes.WriteStructToBytes(rigidBodyState.Joint1_Data, bytes, index);
            break;

          case 2:
            index += StructToBytes.WriteStructToBytes(rigidBodyState.Joint2_Data, bytes, index);
            break;

          case 3:
            index += StructToBytes.WriteStructToBytes(rigidBodyState.Joint3_Data, bytes, index);
            break;
        }
      }
    }

    // Because the count is a single byte, one packet can announce at most 255 bodies.
    bytes[index_NetworkRigidbodyCount]++; // Add count so receiver knows how many to expect
  }

  /// <summary>
  /// Clears the previous results first, so a rejected packet leaves zeroed header fields and no
  /// states.
  /// </summary>
  public static void Deserialize(byte[] data, int startIndex, int dataCount)
  {
    TickNumber = 0;
    SceneIndex = 0;
    WorldResetCount = 0;
    NetworkRigidbodyStates.ClearAllStates();

    // The received data must hold at least the 8 header bytes, fit the shared buffer, and lie
    // within the source array.
    if (data == null || startIndex < 0 || dataCount < index_NetworkRigidbodyStates || dataCount > bytes.Length || startIndex > data.Length - dataCount)
      return;

    for (int i = 0; i < dataCount; i++)
    {
      bytes[i] = data[startIndex + i];
    }

    index = dataCount;

    TickNumber = StructToBytes.ReadStructFromBytes<uint>(bytes, index_TickNumber);
    SceneIndex = StructToBytes.ReadStructFromBytes<byte>(bytes, index_SceneIndex);
    WorldResetCount = StructToBytes.ReadStructFromBytes<ushort>(bytes, index_WorldResetCount);

    var nwrCount = bytes[index_NetworkRigidbodyCount];

    if (nwrCount == 0)
      return;

    var currReadIndex = index_NetworkRigidbodyStates;
    for (int i = 0; i < nwrCount; i++)
    {
      var nwrState = new RigidbodyState();

      // Get the NetworkRigidbody
      if (currReadIndex + Marshal.SizeOf<short>() > dataCount)
        return;

      var nwrId = StructToBytes.ReadStructFromBytes<short>(bytes, currReadIndex);
      currReadIndex += 2;

      // An id of 0 skips the fixed part of the record, 3 × 12 + 16 = 52 bytes; any joint bytes
      // after it are not skipped.
      if (nwrId == 0)
      {
        Debug.Log("NetworkRigidbodySerializer: Found id=0 during Deserialize. Dumping data: [tickNumber="
                                                                        + TickNumber + "][sceneIndex=" + SceneIndex + "][worldResetCount=" + WorldResetCount + "][networkRigidbodyCount="
                                                                        + nwrCount + "][i=" + i + "]"
                                                                        );
        currReadIndex += 3 * Marshal.SizeOf<Vector3>() + Marshal.SizeOf<Quaternion>();
        continue;
      }

      var nwr = NetworkRigidbody.GetById(nwrId);
      // An unknown id ends parsing, but states already collected are kept.
      if (nwr == null)
      {
        return; // At least we can still get the first ones...
      }

      if (currReadIndex + 3 * Marshal.SizeOf<Vector3>() + Marshal.SizeOf<Quaternion>() > dataCount)
        return;

      nwrState.Position = StructToBytes.ReadStructFromBytes<Vector3>(bytes, currReadIndex);
      currReadIndex += Marshal.SizeOf<Vector3>();

      nwrState.Rotation = StructToBytes.ReadStructFromBytes<Quaternion>(bytes, currReadIndex);
      currReadIndex += Marshal.SizeOf<Quaternion>();

      nwrState.Velocity = StructToBytes.ReadStructFromBytes<Vector3>(bytes, currReadIndex);
      currReadIndex += Marshal.SizeOf<Vector3>();

      nwrState.AngularVelocity = StructToBytes.ReadStructFromBytes<Vector3>(bytes, currReadIndex);
      currReadIndex += Marshal.SizeOf<Vector3>();

      // Joints
      if (nwr.SyncJoints)
      {
        // Joint bytes are expected only when the local body has SyncJoints set, mirroring the
        // sender's check.
        if (currReadIndex + 1 > dataCount)
          return;

        nwrState.JointCount = bytes[currReadIndex];
        currReadIndex += 1;

        // The joint count is rejected above MaxJoints, and so is a packet too short to hold all
        // the joint blocks.
        if (nwrState.JointCount > RigidbodyState.MaxJoints || currReadIndex + nwrState.JointCount * Marshal.SizeOf<JointData>() > dataCount)
          return;

        for (int j = 0; j < nwrState.JointCount; j++)
        {
          switch (j)
          {
            case 0:
              nwrState.Joint0_Data = StructToBytes.ReadStructFromBytes<JointData>(bytes, currReadIndex);
              currReadIndex += Marshal.SizeOf<JointData>();
              break;

            case 1:
              nwrState.Joint1_Data = StructToBytes.ReadStructFromBytes<JointData>(bytes, currReadIndex);
              currReadIndex += Marshal.SizeOf<JointData>();
              break;

            case 2:
              nwrState.Joint2_Data = StructToBytes.ReadStructFromBytes<JointData>(bytes, currReadIndex);
              currReadIndex += Marshal.SizeOf<JointData>();
              break;

            case 3:
              nwrState.Joint3_Data = StructToBytes.ReadStructFromBytes<JointData>(bytes, currReadIndex);
              currReadIndex += Marshal.SizeOf<JointData>();
              break;

            default:
              break;
          }
        }
      }

      // Only records that were fully parsed reach NetworkRigidbodyStates.
      NetworkRigidbodyStates.SetState(nwr, nwrState);
    }
  }

}
