/// <summary>
/// Callback type with the same shape as Event_OnTimerStarted.
/// </summary>
public delegate void Event_OnTimerStopped();
