/*
 * Maps a player index to one of five fixed colors; indices outside 0–4 throw
 * IndexOutOfRangeException.
 */
using UnityEngine;

public static class PlayerColors
{
	static Color[] Colors = {
		new Color(1,1,1,1),
		new Color(1, 0.573f, 0.831f, 1),
		new Color(1, 0.796f, 0.314f, 1),
		new Color(0.294f, 0.698f, 0.314f, 1),
		new Color(0.5412f, 0.4350f, 0.596f, 1),
	};

	public static Color GetPlayerColor(int playerIndex)
	{
		return Colors[playerIndex];
	}
}
