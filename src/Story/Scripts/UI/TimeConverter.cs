/// <summary>
/// Formats play times for the HUD as a stopwatch, "mm:ss:cc" (minutes, seconds, hundredths).
/// </summary>
public static class TimeConverter
{
	public static string ConvertMillisecondsToStopwatchString(int milliseconds)
	{
		string sign = milliseconds < 0 ? "-" : "";
		long ms = System.Math.Abs((long)milliseconds);
		return string.Format("{0}{1:00}:{2:00}:{3:00}", sign, ms / 60000, ms / 1000 % 60, ms / 10 % 100);
	}
}
