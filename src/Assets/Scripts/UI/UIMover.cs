/*
 * Offsets a UI element from its starting anchored position by two animation curves sampled on
 * unscaled time. With UsesDirector off it starts itself in Start and restarts at the end of each
 * run, so it loops; with it on, it runs once for each DoMoveAnim call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class UIMover : MonoBehaviour {

    [SerializeField]
    bool UsesDirector = true;

    [SerializeField]
    AnimationCurve TimeVsPosX;
    [SerializeField]
    AnimationCurve TimeVsPosY;

    Vector2 startingPosition;

    RectTransform rect;

    CoroutineHandle ch_moveAnim;

    void Start()
    {
        rect = GetComponent<RectTransform>();
        startingPosition = rect.anchoredPosition;

        if (!UsesDirector)
        {
            DoMoveAnim();
        }
    }

    public void DoMoveAnim()
    {
        ch_moveAnim = Timing.RunCoroutine(IEnum_DoMoveAnim());
    }

    void OnDestroy()
    {
        Timing.KillCoroutines(ch_moveAnim);
    }

    IEnumerator<float> IEnum_DoMoveAnim()
    {
        float elapsed = 0f;
        // Run length comes from the X curve only; the Y curve is sampled over the same span.
        float duration = ExtensionMethods.Duration(TimeVsPosX);

        do
        {
            elapsed += Time.unscaledDeltaTime;
            rect.anchoredPosition = startingPosition + new Vector2(TimeVsPosX.Evaluate(elapsed), TimeVsPosY.Evaluate(elapsed));
            yield return Timing.WaitForOneFrame;
        } while (elapsed / duration < 1f);

        if (!UsesDirector)
        {
            DoMoveAnim();
        }
    }
}
