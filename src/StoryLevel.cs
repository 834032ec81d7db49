[System.Serializable]
public class StoryLevel : Level {
    public int StoryIndex;
    public int WorldIndex;

    /// <summary>
    /// The amount of time in ms needed to a get a faster time for the level.
    /// </summary>
    public int TimeAttack_ms;

    /// <summary>
    /// The amount of bytes needed to unlock the next level with ItemBadge from shop.
    /// </summary>
    public int BadgeUnlockRequirement;

    /// <summary>
    /// Char plus string concatenates, so story index 3 gives the id "Level_3".
    /// </summary>
    public StoryLevel(int storyIndex, int worldIndex, int timeAttack_ms, int badgeUnlockRequirement) : base('L' + "evel_" + storyIndex, LevelType.Story) {
        StoryIndex = storyIndex;
        WorldIndex = worldIndex;
        TimeAttack_ms = timeAttack_ms;
        BadgeUnlockRequirement = badgeUnlockRequirement;
    }
}
