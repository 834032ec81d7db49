using UnityEngine;

[RequireComponent(typeof(GameManager))]
public class PlayerCountOverride : MonoBehaviour
{
	/// <summary>
	/// Only applied in the editor or debug builds; release ignores it.
	/// </summary>
	public int PlayerCount = 2;

	void Awake()
	{
		// wrap this in checks to only do if it's a debug build or in the editor to avoid jamming up release builds
		if (Application.isEditor || Debug.isDebugBuild)
			Player.PlayerCount = PlayerCount;
	}
}
