/*
 * Holds static lookup tables for the localized UI: a font and a font size per Language, and a
 * string per UIStringRef and Language. LocalizableText reads all three tables, so each Language it
 * is given needs an entry in every table and in each inner translation dictionary, or the lookup
 * throws KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LocalizationManager
{
    /// <summary>
    /// Empty until the static constructor fills it; field initializers run before that constructor
    /// body, so its Add calls meet no existing key.
    /// </summary>
    public static Dictionary< Language, Font > LanguageFonts = new Dictionary<Language,Font>();
    /// <summary>
    /// Point sizes are applied to Text.fontSize only when a LocalizableText has UseLanguageFontSize
    /// set.
    /// </summary>
    public static Dictionary< Language, int > LanguageFontSizes = new Dictionary<Language,int>()
    {
        { Language.English, 30 },
        { Language.Korean, 25 },
    };

    /// <summary>
    /// The collection initializer calls Add, so a repeated UIStringRef key here would throw when
    /// the type is first initialized. A lookup reads Translations[slot][language].
    /// </summary>
    public static Dictionary< UIStringRef, Dictionary< Language, string > > Translations = new Dictionary<UIStringRef,Dictionary<Language,string>>()
    {
        { UIStringRef.MainMenu_Play, new Dictionary<Language, string>
            {
                { Language.English, "Play" },
                { Language.Korean, "플레이" }
            }
        },
        { UIStringRef.MainMenu_HowToPlay, new Dictionary<Language, string>
            {
                { Language.English, "How To Play" },
                { Language.Korean, "게임 방법" }
            }
        },
        { UIStringRef.MainMenu_Settings, new Dictionary<Language, string>
            {
                { Language.English, "Settings" },
                { Language.Korean, "설정" }
            }
        },
        { UIStringRef.MainMenu_Quit, new Dictionary<Language, string>
            {
                { Language.English, "Quit" },
                { Language.Korean, "종료" }
            }
        },
        { UIStringRef.SettingsPanel_OptimalSetting_Low, new Dictionary<Language, string>
            {
                { Language.English, "Antialiasing" },
                { Language.Korean, "안티에일리어싱" }
            }
        },
        { UIStringRef.SettingsPanel_OptimalSetting_Medium, new Dictionary<Language, string>
            {
                { Language.English, "VSync" },
                { Language.Korean, "수직 동기" }
            }
        },
        { UIStringRef.SettingsPanel_OptimalSetting_High, new Dictionary<Language, string>
            {
                { Language.English, "Shadow Quality" },
                { Language.Korean, "그림자" }
            }
        },
        { UIStringRef.SettingsPanel_OptimalSetting_Ultra, new Dictionary<Language, string>
            {
                { Language.English, "Shadow Resolution" },
                { Language.Korean, "그림자" }
            }
        },
        { UIStringRef.SettingsPanel_OptimalSetting_Supreme, new Dictionary<Language, string>
            {
                { Language.English, "Ambient Occlusion" },
                { Language.Korean, "셰이더 세부 사항" }
            }
        },
        { UIStringRef.SettingsPanel_OptimalSetting_Cinematic, new Dictionary<Language, string>
            {
                { Language.English, "Reflections" },
                { Language.Korean, "r e f l e c" }
            }
        },
        { UIStringRef.SettingsPanel_Volume_Music, new Dictionary<Language, string>
            {
                { Language.English, "Music Volume" },
                { Language.Korean, "음악 음량" }
            }
        },
        { UIStringRef.SettingsPanel_Volume_Sound, new Dictionary<Language, string>
            {
                { Language.English, "Sound Volume" },
                { Language.Korean, "효과음 음량" }
            }
        }
    };

    /// <summary>
    /// Runs once, before the first access to any member of the class. Resources.Load finds assets
    /// by path under a Resources folder and returns null if none matches, so a missing font leaves
    /// null in LanguageFonts, which LocalizableText then assigns to Text.font.
    /// </summary>
    static LocalizationManager()
    {
        LanguageFonts.Add( Language.English, Resources.Load<Font>( "Fonts/English/GOODDP__" ) );
        LanguageFonts.Add( Language.Korean, Resources.Load<Font>( "Fonts/Korean/Eunjin" ) );
    }
}
