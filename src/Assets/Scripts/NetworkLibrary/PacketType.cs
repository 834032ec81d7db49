// Sent as the packet's 9th byte.
public enum PacketType : byte
{
    Disconnect, PingRequest, PingAck, SceneState, NetworkRigidbodyStateMsg, PlayerState, StoryLevelState, BadgeData
}
