/// <summary>
/// Two sides: Left is 0 and Right is 1.
/// </summary>
public enum TeamSide { Left, Right }
