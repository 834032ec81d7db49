/// <summary>
/// Two languages: English is 0 and Korean is 1.
/// </summary>
public enum Language { English, Korean }
