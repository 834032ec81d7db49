/// <summary>
/// Twelve UI string keys, numbered 0 to 11; the six optimal-setting presets run from Low (4) to
/// Cinematic (9).
/// </summary>
public enum UIStringRef
{
    MainMenu_Play,
    MainMenu_HowToPlay,
    MainMenu_Settings,
    MainMenu_Quit,
    SettingsPanel_OptimalSetting_Low,
    SettingsPanel_OptimalSetting_Medium,
    SettingsPanel_OptimalSetting_High,
    SettingsPanel_OptimalSetting_Ultra,
    SettingsPanel_OptimalSetting_Supreme,
    SettingsPanel_OptimalSetting_Cinematic,
    SettingsPanel_Volume_Music,
    SettingsPanel_Volume_Sound
}
