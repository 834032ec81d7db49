/// <summary>
/// PlayerInvitation.Status values; the last two end a failed invitation.
/// </summary>
public enum InvitationStatus
{
    Idle, CreatingLobby, WaitingForAccept, InvitionAccepted, SteamClientDisconnected, LobbyInvalid
}
