/*
 * Sets a UI Text's font, font size and string from LocalizationManager's tables for a given
 * language. On Start it applies CurrentLanguage, which is never assigned here and so holds the
 * enum's default value; SetLanguage needs Start to have run first, because text is assigned there.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizableText : MonoBehaviour
{
    [Header("Text Options")]
    [SerializeField] private UIStringRef LocalizedString;
    [SerializeField] private bool UseLanguageFontSize = true;

    private Language CurrentLanguage;
    private Text text;

    private void Start()
    {
        text = GetComponent<Text>();
        SetLanguage(CurrentLanguage);
    }

    public void SetLanguage( Language language )
    {
        text.font = LocalizationManager.LanguageFonts[language];
        if( UseLanguageFontSize )
        {
            text.fontSize = LocalizationManager.LanguageFontSizes[language];
        }
        text.text = LocalizationManager.Translations[LocalizedString][language];
    }
}
