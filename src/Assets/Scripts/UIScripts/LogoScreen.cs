/*
 * Fades an intro image along an animation curve and then loads the Menu scene. Awake hides the
 * cursor and grabs the Image; Start launches DoIntro as an MEC coroutine.
 */
using System.Collections.Generic;

using MEC;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LogoScreen : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve TimeVsFadeAlpha;

    private Image Image_Fade;
    private UIRectLerper m_logoRectLerper;
    private float elapsed;

    private void Awake()
    {
        Cursor.visible = false;
        Image_Fade = GetComponent<Image>();
    }

    private void Start()
    {
        Timing.RunCoroutine( DoIntro() );
    }

    private IEnumerator<float> DoIntro()
    {
        // The time scale is reset to 1 because the fade advances on Time.deltaTime.
        Time.timeScale = 1.0f;

        float elapsed = 0;
        float duration = TimeVsFadeAlpha.Duration();

        // The do-while loop runs at least one frame, even for a curve of zero length.
        do
        {
            elapsed += Time.deltaTime;
            Image_Fade.color = new Color( Image_Fade.color.r, Image_Fade.color.g, Image_Fade.color.b, TimeVsFadeAlpha.Evaluate( elapsed ) );
            yield return Timing.WaitForOneFrame;
        } while( elapsed < duration );

        SceneManager.LoadScene( "Menu" );
    }
}
