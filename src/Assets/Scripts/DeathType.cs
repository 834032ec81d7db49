/// <summary>
/// Six ways a character can die; Falling is the zero default.
/// </summary>
public enum DeathType { Falling, Impalement, Drowning, BrokenNeck, Explosion, Burning }
