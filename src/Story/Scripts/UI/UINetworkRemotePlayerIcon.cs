using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Icon of the remote player in online co-op, shown next to what the remote player's badges keep locked.
/// It takes the remote player's colour (player 2 for the server, player 1 for the client).
/// </summary>
public class UINetworkRemotePlayerIcon : MonoBehaviour
{
	private void OnEnable()
	{
		Graphic graphic = GetComponent<Graphic>();
		if (graphic == null || NetworkManager.Instance == null)
			return;
		int remotePlayerIndex = NetworkManager.Instance.LocalClientType == NetworkClientType.Server ? 2 : 1;
		graphic.color = PlayerColors.GetPlayerColor(remotePlayerIndex);
	}
}
