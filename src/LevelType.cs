/// <summary>
/// Holds a single value, Story, which is 0.
/// </summary>
public enum LevelType { Story }
