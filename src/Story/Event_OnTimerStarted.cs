/// <summary>
/// Callback type that takes no parameters and returns nothing.
/// </summary>
public delegate void Event_OnTimerStarted();
