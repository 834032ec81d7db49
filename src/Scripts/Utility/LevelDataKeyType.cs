// The names are written into the save keys: "LevelData.<id>.<name>".
public enum LevelDataKeyType
{
    TimeRecord_ms,
    BadgeUnlocked_Completion,
    BadgeUnlocked_Carrot,
    BadgeUnlocked_TimeAttack,
    BadgeUnlocked_CoopCompletion
}
