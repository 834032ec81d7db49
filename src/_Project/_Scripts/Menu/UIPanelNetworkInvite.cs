/*
 * Drives the online invitation panel through coroutines that share the panel's lerper and status
 * text. InvitePlayer runs the host flow: it lerps the panel in, shows the local Steam name, sends
 * an invitation and polls its status until accepted. It then waits for the remote player and lerps
 * the panel out. OnRemoteInvitationAccepted runs the joiner flow with the icon roles swapped. The
 * back button starts a cancel coroutine that disconnects and stops the host flow. Both successful
 * flows end by showing the network player info and refreshing the world select screen.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIPanelNetworkInvite : MonoBehaviour {

	[HeaderAttribute ( "UI Components" )]
	[SerializeField] private UIRectLerper PlayerIcon_1;
	[SerializeField] private UIRectLerper PlayerIcon_2;
	[SerializeField] private Text Text_Player_1_SteamUsername;
	[SerializeField] private Text Text_Player_2_SteamUsername;
	[SerializeField] private Text Text_InviteStatus;
	[SerializeField] private RawImage Image_ScrollingBG;
	UIRectLerper rectLerper;

	[HeaderAttribute ( "UI External Components" )]
	[SerializeField] private UIRectLerper Button_NetworkInvite;
	[SerializeField] private UIRectLerper NetworkPlayerInfo;
	UIScreenStoryWorldSelect storyWorldSelectScreen;

	/// <summary>
	/// These handles let each flow be killed or checked: InvitePlayer restarts its own, the accept
	/// flow kills the host and cancel flows, and cancel kills the host flow.
	/// </summary>
	CoroutineHandle ch_InvitePlayer;
	CoroutineHandle ch_AcceptRemoteInvitation;
	CoroutineHandle ch_CancelInvitation;
	bool backButtonPressed;

	private void Awake ()
	{
		rectLerper = GetComponent<UIRectLerper> ();
		rectLerper.SetHidden ( true );

		storyWorldSelectScreen = GetComponentInParent<UIScreenStoryWorldSelect> ();

		// Back is ignored while the panel is inactive or animating, once the invitation is
		// accepted, or while a cancel or accept flow is already running. This keeps cancel from
		// starting twice or interrupting a join.
		UIManager.Instance.OnBackButtonPressed += () => {

			if ( !gameObject.activeSelf )
				return;

			if ( rectLerper.IsLerping () || PlayerInvitation.Status == InvitationStatus.InvitionAccepted )
				return;

			if ( PlayerInvitation.Status == InvitationStatus.InvitionAccepted )
				return;

			if ( ch_CancelInvitation.IsRunning )
				return;

			if ( ch_AcceptRemoteInvitation.IsRunning )
				return;

			ch_CancelInvitation = Timing.RunCoroutine ( _CancelInvitation () );
		};
	}
	private void OnEnable ()
	{
		Image_ScrollingBG.color = UIManager.Instance.GetWorldColor ( UIScreenStoryWorldSelect.Instance.SelectedWorldIndex );

	}
	public void InvitePlayer ()
	{
		gameObject.SetActive ( true );

		// Killing the previous handle first keeps only one host flow running if the invite is
		// triggered again.
		Timing.KillCoroutines ( ch_InvitePlayer );
		ch_InvitePlayer = Timing.RunCoroutine ( _InvitePlayer () );
	}
	public void OnRemoteInvitationAccepted ()
	{
		gameObject.SetActive ( true );

		Timing.KillCoroutines ( ch_InvitePlayer );
		Timing.KillCoroutines ( ch_CancelInvitation );

		if ( !PlayerIcon_1.IsHidden () )
			PlayerIcon_1.DoLerp ( LerpType.Out );
		if ( !PlayerIcon_2.IsHidden () )
			PlayerIcon_2.DoLerp ( LerpType.Out );

		Text_Player_1_SteamUsername.text = "";
		Text_Player_2_SteamUsername.text = "";

		Timing.KillCoroutines ( ch_AcceptRemoteInvitation );
		ch_AcceptRemoteInvitation = Timing.RunCoroutine ( _AcceptRemoteInvitation () );
	}
	IEnumerator<float> _InvitePlayer ()
	{
		// HIDE PLAYER UI ELEMENTS
		PlayerIcon_1.SetHidden ( true );
		PlayerIcon_2.SetHidden ( true );

		Text_InviteStatus.text = "Connecting...";

		yield return Timing.WaitUntilDone ( rectLerper.DoLerp ( LerpType.In ) );

		// Without a valid Steam client, the flow starts client initialization, shows an error,
		// then idles one frame at a time until it is killed, for example by the cancel flow.
		if ( NetworkManager.Instance.SteamClient == null || !NetworkManager.Instance.SteamClient.IsValid ) {

			NetworkManager.Instance.InitializeSteamClient ();

			Text_InviteStatus.text = "Error! Can't connect to Steam!";

			while ( true )
				yield return Timing.WaitForOneFrame;
		}

		Text_Player_1_SteamUsername.text = NetworkManager.Instance.SteamClient.Username;

		yield return Timing.WaitUntilDone ( PlayerIcon_1.DoLerp ( LerpType.In ) );

		// In the editor, the invitation goes to whichever of two constant IDs is not the local
		// client's own. Builds pass 0.
		if ( Application.isEditor )
			PlayerInvitation.InvitePlayer ( ( NetworkManager.Instance.SteamClient.SteamId == SBMConstants.SteamID_Torviza_Dev1 ) ?
				SBMConstants.SteamID_Torviza_Dev2 : SBMConstants.SteamID_Torviza_Dev1 );
		else
			PlayerInvitation.InvitePlayer ( 0ul );


		// Each waiting state re-shows its text and waits 1 to 1.5 s. Disconnect, invalid lobby or
		// idle end the flow and leave an error on screen.
		while ( PlayerInvitation.Status != InvitationStatus.InvitionAccepted ) {

			switch ( PlayerInvitation.Status ) {

				case InvitationStatus.CreatingLobby:

					Text_InviteStatus.text = "Connecting...";
					yield return Timing.WaitForSeconds ( 1.5f );
					break;

				case InvitationStatus.WaitingForAccept:

					Text_InviteStatus.text = "Waiting for friend...";
					yield return Timing.WaitForSeconds ( 1f );
					break;

				case InvitationStatus.SteamClientDisconnected:

					Text_InviteStatus.text = "Error! Can't connect to Steam!";
					yield break;

				case InvitationStatus.LobbyInvalid:

					Text_InviteStatus.text = "Error! Hosting failed!";
					yield break;

				case InvitationStatus.Idle:

					Text_InviteStatus.text = "Error! Hosting failed!";
					yield break;
			}

			yield return Timing.WaitForOneFrame;
		}

		Text_InviteStatus.text = "Player 2 joining...";
		yield return Timing.WaitForSeconds ( 1f );

		// Acceptance alone is not enough; the flow also waits for the remote badge data and menu
		// scene index before showing Player 2.
		yield return Timing.WaitUntilDone ( _WaitUntilJoined () );

		Text_Player_2_SteamUsername.text = NetworkManager.Instance.RemotePlayerUsername;

		yield return Timing.WaitUntilDone ( PlayerIcon_2.DoLerp ( LerpType.In ) );

		Text_InviteStatus.text = "Player 2 joined!";
		yield return Timing.WaitForSeconds ( 1.4f );

		Text_InviteStatus.text = "Starting game...";
		yield return Timing.WaitForSeconds ( 1.4f );

		NetworkPlayerInfo.SetHidden ( true );
		NetworkPlayerInfo.DoLerp ( LerpType.In );

		storyWorldSelectScreen.SetFocusToWorldSelectButton ();
		storyWorldSelectScreen.UpdateLockedLevels ();

		yield return Timing.WaitUntilDone ( rectLerper.DoLerp ( LerpType.Out ) );
	}
	IEnumerator<float> _AcceptRemoteInvitation ()
	{
		// HIDE PLAYER UI ELEMENTS
		PlayerIcon_1.SetHidden ( true );
		PlayerIcon_2.SetHidden ( true );

		Text_InviteStatus.text = "Connecting...";
		yield return Timing.WaitUntilDone ( rectLerper.DoLerp ( LerpType.In ) );

		// As the joiner, the local player fills the Player 2 slot, and the remote host is shown as
		// Player 1 once joined.
		Text_Player_2_SteamUsername.text = NetworkManager.Instance.SteamClient.Username;
		yield return Timing.WaitUntilDone ( PlayerIcon_2.DoLerp ( LerpType.In ) );

		yield return Timing.WaitForSeconds ( 1f );
		yield return Timing.WaitUntilDone ( _WaitUntilJoined () );

		Text_Player_1_SteamUsername.text = NetworkManager.Instance.RemotePlayerUsername;
		yield return Timing.WaitUntilDone ( PlayerIcon_1.DoLerp ( LerpType.In ) );
		Text_InviteStatus.text = "Player 1 joined!";
		yield return Timing.WaitForSeconds ( 1f );

		Text_InviteStatus.text = "Starting game...";
		yield return Timing.WaitForSeconds ( 1f );

		NetworkPlayerInfo.SetHidden ( true );
		NetworkPlayerInfo.DoLerp ( LerpType.In );

		storyWorldSelectScreen.SetFocusToWorldSelectButton ();
		storyWorldSelectScreen.UpdateLockedLevels ();

		yield return Timing.WaitUntilDone ( rectLerper.DoLerp ( LerpType.Out ) );
	}
	IEnumerator<float> _WaitUntilJoined ()
	{
		// Both conditions are re-read every frame from the latest received network state. The loop
		// ends only when both hold in the same check.
		bool badgeDataReceived = false;
		bool remotePlayerInMenuScene = false;
		sbyte menuSceneIndex = ( sbyte ) SceneManager.GetSceneByName ( "Menu" ).buildIndex;

		while ( !badgeDataReceived || !remotePlayerInMenuScene ) {

			// A non-zero tick number is taken to mean badge data has arrived.
			badgeDataReceived = NetworkManager.Instance.LastReceived.RemotePlayerBadgeData.TickNumber != 0;
			remotePlayerInMenuScene = NetworkManager.Instance.LastReceived.SceneState.CurrentSceneIndex == menuSceneIndex;

			yield return Timing.WaitForOneFrame;
		}
	}
	IEnumerator<float> _CancelInvitation ()
	{
		// Stops the host flow before showing the cancelled message, then brings the invite button
		// back as the panel lerps out.
		PlayerInvitation.CancelInvitation ();
		NetworkManager.Instance.Disconnect ( false, DisconnectType.LocalPlayerLeft );
		Timing.KillCoroutines ( ch_InvitePlayer );

		UIManager.Instance.PlayUISoundEffect ( UISoundEffect.Cancel );

		Text_InviteStatus.text = "Invitation cancelled!";
		yield return Timing.WaitForSeconds ( 1f );

		Button_NetworkInvite.DoLerp ( LerpType.In );
		yield return Timing.WaitUntilDone ( rectLerper.DoLerp ( LerpType.Out ) );
	}
}
