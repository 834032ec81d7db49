/*
 * Shows a message panel after a network disconnect, tinted with the selected world's colour, and
 * closes it on submit or back. Both handlers ignore input while the panel is inactive or
 * animating. Otherwise they lerp the panel out and hand focus, the arrows and the invite button
 * back to the world select screen.
 */
using Facepunch.Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class UIPanelNetworkDisconnectMessage : MonoBehaviour {

	[SerializeField] private Text Text_Message;
	[SerializeField] private UIButton Button_Ok;

	UIRectLerper rectLerper;
	RawImage bgImage;

	private void Awake ()
	{
		rectLerper = GetComponent<UIRectLerper> ();

		bgImage = GetComponentInChildren<RawImage> ();

		UIManager.Instance.OnSubmitButtonPressed += () => {

			if ( !gameObject.activeSelf )
				return;

			if ( rectLerper.IsLerping () )
				return;

			UIManager.Instance.PlayUISoundEffect ( UISoundEffect.Submit );

			rectLerper.DoLerp ( LerpType.Out );

			UIScreenStoryWorldSelect.Instance.SetArrowsDimmed ( false );
			UIScreenStoryWorldSelect.Instance.SetFocusToWorldSelectButton ();
			UIScreenStoryWorldSelect.Instance.LerpInNetworkInviteButton ();
		};

		UIManager.Instance.OnBackButtonPressed += () => {

			if ( !gameObject.activeSelf )
				return;

			if ( rectLerper.IsLerping () )
				return;

			UIManager.Instance.PlayUISoundEffect ( UISoundEffect.Cancel );
			rectLerper.DoLerp ( LerpType.Out );

			UIScreenStoryWorldSelect.Instance.SetArrowsDimmed ( false );
			UIScreenStoryWorldSelect.Instance.SetFocusToWorldSelectButton ();
			UIScreenStoryWorldSelect.Instance.LerpInNetworkInviteButton ();
		};
	}
	private void OnEnable ()
	{
		Color worldColor = UIManager.Instance.GetWorldColor ( UIScreenStoryWorldSelect.Instance.SelectedWorldIndex );

		Button_Ok.SetColor ( worldColor );
		bgImage.color = worldColor;

		Button_Ok.IsSelected = true;

		// This fallback text stays for any disconnect type not listed below, because the default
		// case returns without changing it.
		Text_Message.text = "Error!";

		switch ( NetworkManager.Instance.LastDisconnectionType ) {

			case DisconnectType.RemotePlayerLeft:

				// The local role decides which player is named: a server's peer is Player 2 and a
				// client's peer is Player 1. Any other client type keeps the fallback text.
				switch ( NetworkManager.Instance.LocalClientType ) {

					case NetworkClientType.Server:
						Text_Message.text = "Player 2 disconnected!";
						break;

					case NetworkClientType.Client:
						Text_Message.text = "Player 1 disconnected!";
						break;
				}
				break;

			case DisconnectType.ConnectionTimedOut:
				Text_Message.text = "Connection timed out!";
				break;

			case DisconnectType.SteamConnectionError:
				Text_Message.text = "Unable to connect to Steam!";
				break;
			default:
				return;
		}
	}
}
