/// <summary>
/// Two file kinds: SaveData is 0 and Settings is 1.
/// </summary>
public enum SBMFileType { SaveData, Settings }
