/*
 * Holds a static table of story levels grouped into worlds and looks up a level's world by its
 * position in that table. Entry 0 is the only world-0 level, and worlds 1 to 5 each have ten
 * entries, so the array holds 51. Each entry's first constructor argument equals its array
 * position, which lets a level number be used directly as the index.
 */
using UnityEngine;

/// <summary>
/// Tracks the levels of the main story.
/// </summary>
public static class LevelManager
{
    /// <summary>
    /// Index 40 is the last world-4 entry; the world-5 entries at 41 to 50 lie beyond it.
    /// </summary>
    public static int MaxLevelIndex = 40;

    /// <summary>
    /// Story levels are loaded in sequence. 
    /// </summary> 
    /// <remarks>
    ///  There are 10 levels per world. 
    /// </remarks>
    public static StoryLevel[] StoryLevels = new StoryLevel[]
    {
        // World 0
        new StoryLevel(0, 0, 0, 0),
        
        // World 1
        new StoryLevel(1, 1, 5000, 0),
        new StoryLevel(2, 1, 4800, 1),
        new StoryLevel(3, 1, 8000, 2),
        new StoryLevel(4, 1, 11700, 3),
        new StoryLevel(5, 1, 16400, 4),
        new StoryLevel(6, 1, 22800, 5),
        new StoryLevel(7, 1, 22200, 6),
        new StoryLevel(8, 1, 22300, 7),
        new StoryLevel(9, 1, 21900, 9),
        new StoryLevel(10, 1, 35700, 11),
                                      
        // World 2
        new StoryLevel(11, 2, 17700, 15),
        new StoryLevel(12, 2, 19700, 16),
        new StoryLevel(13, 2, 28100, 17),
        new StoryLevel(14, 2, 24000, 18),
        new StoryLevel(15, 2, 38400, 19),
        new StoryLevel(16, 2, 30900, 20),
        new StoryLevel(17, 2, 29400, 22),
        new StoryLevel(18, 2, 21300, 24),
        new StoryLevel(19, 2, 37400, 26),
        new StoryLevel(20, 2, 50300, 28),
                    
        // World 3

        new StoryLevel(21, 3, 18600, 40),
        new StoryLevel(22, 3, 22500, 41),
        new StoryLevel(23, 3, 42700, 42),
        new StoryLevel(24, 3, 48300, 43),
        new StoryLevel(25, 3, 47800, 44),
        new StoryLevel(26, 3, 53700, 45),
        new StoryLevel(27, 3, 51800, 47),
        new StoryLevel(28, 3, 52000, 49),
        new StoryLevel(29, 3, 65000, 51),
        new StoryLevel(30, 3, 86500, 53),

        // World 4
        new StoryLevel(31, 4, 38700, 60),
        new StoryLevel(32, 4, 46600, 61),
        new StoryLevel(33, 4, 52400, 62),
        new StoryLevel(34, 4, 73500, 63),
        new StoryLevel(35, 4, 79500, 64),
        new StoryLevel(36, 4, 54100, 66),
        new StoryLevel(37, 4, 70200, 68),
        new StoryLevel(38, 4, 79400, 69),
        new StoryLevel(39, 4, 62200, 72),
        new StoryLevel(40, 4, 78500, 74),

        // World 5
        new StoryLevel(41, 5, 0, 100),
        new StoryLevel(42, 5, 0, 102),
        new StoryLevel(43, 5, 0, 104),
        new StoryLevel(44, 5, 0, 106),
        new StoryLevel(45, 5, 0, 108),
        new StoryLevel(46, 5, 0, 110),
        new StoryLevel(47, 5, 0, 112),
        new StoryLevel(48, 5, 0, 115),
        new StoryLevel(49, 5, 0, 120),
        new StoryLevel(50, 5, 0, 125),
    };

    /// <summary>
    /// Indexes the array directly, so levelIndex must be from 0 to 50, and any other value throws
    /// IndexOutOfRangeException. For example, 23 reads the entry built as (23, 3, ...).
    /// </summary>
    public static int GetStoryLevelWorldIndex(int levelIndex)
    {
        return StoryLevels[levelIndex].WorldIndex;
    }
}
