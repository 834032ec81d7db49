/*
 * Passes a vibration request to one motor of a Rewired player, turning the 1-based player index
 * into Rewired's 0-based index and skipping players whose setting is off.
 */
using Rewired;
using MEC;

public static class ControllerVibration
{
	public static readonly bool[] VibrationSetting = {
		true, true, true, true
	};

	public enum MotorSide
	{
		Left = 0,
		Right = 1
	}

	public static void Vibrate(int playerIndex, MotorSide motor, float motorLevel, float duration)
	{
		if (!VibrationSetting[playerIndex - 1])
		{
			return;
		}

		var rwPlayer = ReInput.players.GetPlayer(playerIndex - 1);
		rwPlayer.SetVibration(motor == MotorSide.Left ? 0 : 1, motorLevel, duration);
	}
}
