/// <summary>
/// Four facial expressions; Default comes first, so it is the enum's zero value.
/// </summary>
public enum SuperBunnyManExpression { Default, Scared, WTF, Dead }
