/// <summary>
/// Four badge kinds; BadgeData keeps one 64-bit level mask for each.
/// </summary>
public enum BadgeType { Completion, Carrot, TimeAttack, CoopCompletion }
