using System;

/// <summary>
/// A playable level: its id (the scene name, e.g. "Level_1") and what kind of level it is.
/// </summary>
[Serializable]
public class Level
{
	public string LevelId;
	public LevelType LevelType;

	public Level(string levelId, LevelType levelType)
	{
		LevelId = levelId;
		LevelType = levelType;
	}
}
