/// <summary>
/// Which of the two steps of the world and level select screen is active.
/// </summary>
public enum WorldLevelSelectState { SelectingWorld, SelectingLevel }
