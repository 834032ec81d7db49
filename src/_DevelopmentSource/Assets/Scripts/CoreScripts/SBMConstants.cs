using UnityEngine;

public static class SBMConstants
{
    // Players.
    public const int MAX_PLAYER_COUNT = 4;

    // Menu transitions.
    public static float UIPanelTransitionsDuration = 0.5f;

    // Voice Pitch. Will randomize between Min and Max for each sound made.
    public static float SBM_Voice_Pitch_Min = 1.05f;
    public static float SBM_Voice_Pitch_Max = 1.1f;

    // Steamworks
    public static uint SteamworksAppId = 673750;		// Official App ID

    public static ulong SteamID_Torviza_Dev1 = 76561198958738167;
    public static ulong SteamID_Torviza_Dev2 = 76561198958996101;

    // Colors
    public static Color SBM_Theme_Blue = new Color( 45.0f / 255.0f, 185.0f / 255.0f, 1.0f, 1.0f ); // #2DB9FF
    public static Color SBM_Theme_Blue_NonSelectable = ExtensionMethods.ColorFromHexCode( "B8E7FFFF" );
    public static Color Color_Team_Red = ExtensionMethods.ColorFromHexCode("EC1E1EFF"); // EC1E1E : Determined from the image.
    public static Color Color_Team_Blue = ExtensionMethods.ColorFromHexCode("0095FFFF"); // 0095FF : Determined from the image.
}
