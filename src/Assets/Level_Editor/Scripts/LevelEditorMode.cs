/// <summary>
/// Two level editor modes: editing the level or playing it; Edit is the default.
/// </summary>
public enum LevelEditorMode { Edit, Play }
