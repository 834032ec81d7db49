// The world themes equal their world index: GameManagerStory plays (SongType)worldIndex.
public enum SongType { MenuTheme = 0, World1 = 1, World2 = 2, World3 = 3, World4 = 4, World5 = 5 }
