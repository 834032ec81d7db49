using System;
using System.Collections.Generic;
using Facepunch.Steamworks;
using MEC;
using UnityEngine;

// Hosting an online session: creates a Steam lobby, invites a friend to it, and when the friend has joined gives the
// NetworkManager the session id (the lobby id, which the joining client also takes) and raises OnPlayerJoined
public static class PlayerInvitation
{
	public static InvitationStatus Status { get; private set; }

	public static event Action<ulong> OnPlayerJoined;

	private const int MaxLobbyMembers = 2;
	private const float LobbyCreationTimeout = 10f;
	private static CoroutineHandle ch_Invitation;

	// A steamId of 0 opens Steam's friend picker instead of inviting one friend
	public static void InvitePlayer(ulong steamId)
	{
		CancelInvitation();

		Client client = NetworkManager.Instance.SteamClient;
		if (client == null || !client.IsValid)
		{
			Status = InvitationStatus.SteamClientDisconnected;
			return;
		}

		Status = InvitationStatus.CreatingLobby;
		ch_Invitation = Timing.RunCoroutine(_Invite(client, steamId));
	}

	public static void CancelInvitation()
	{
		Timing.KillCoroutines(ch_Invitation);

		if (Status == InvitationStatus.CreatingLobby || Status == InvitationStatus.WaitingForAccept)
		{
			Client client = NetworkManager.Instance.SteamClient;
			if (client != null && client.IsValid && client.Lobby.IsValid && client.Lobby.Owner == client.SteamId)
				client.Lobby.Leave();
			Debug.Log("PlayerInvitation: Invitation cancelled.");
		}

		Status = InvitationStatus.Idle;
	}

	private static IEnumerator<float> _Invite(Client client, ulong steamId)
	{
		client.Lobby.Create(Lobby.Type.FriendsOnly, MaxLobbyMembers);

		float elapsed = 0f;
		while (!client.Lobby.IsValid)
		{
			if (!client.IsValid)
			{
				Status = InvitationStatus.SteamClientDisconnected;
				yield break;
			}

			elapsed += Time.unscaledDeltaTime;
			if (elapsed >= LobbyCreationTimeout)
			{
				Debug.Log("PlayerInvitation: ERROR! The Steam lobby could not be created.");
				Status = InvitationStatus.LobbyInvalid;
				yield break;
			}
			yield return Timing.WaitForOneFrame;
		}

		ulong lobbyId = client.Lobby.CurrentLobby;
		if (steamId != 0UL)
			client.Lobby.InviteUserToLobby(steamId);
		else
			client.Lobby.OpenFriendInviteOverlay();

		Debug.Log("PlayerInvitation: Created lobby " + lobbyId + ", invited " + (steamId != 0UL ? client.Friends.GetName(steamId) : "friends") + ".");
		Status = InvitationStatus.WaitingForAccept;

		// The joining client leaves the lobby as soon as it is in (NetworkManager's OnLobbyJoined), so its entry is caught as it happens
		ulong joinedSteamId = 0UL;
		client.Lobby.OnLobbyStateChanged = (Lobby.MemberStateChange change, ulong initiatorId, ulong userId) =>
		{
			if (change == Lobby.MemberStateChange.Entered && userId != client.SteamId && joinedSteamId == 0UL)
				joinedSteamId = userId;
		};
		while (joinedSteamId == 0UL)
		{
			if (!client.IsValid)
			{
				Status = InvitationStatus.SteamClientDisconnected;
				yield break;
			}

			if (client.Lobby.CurrentLobby != lobbyId)
			{
				Debug.Log("PlayerInvitation: ERROR! The Steam lobby was closed.");
				Status = InvitationStatus.LobbyInvalid;
				yield break;
			}

			yield return Timing.WaitForOneFrame;
		}

		Debug.Log("PlayerInvitation: " + client.Friends.GetName(joinedSteamId) + " [steamId = " + joinedSteamId + "] joined lobby " + lobbyId + ".");
		NetworkManager.Instance.SessionId = lobbyId;
		Status = InvitationStatus.InvitionAccepted;
		OnPlayerJoined?.Invoke(joinedSteamId);
	}
}
