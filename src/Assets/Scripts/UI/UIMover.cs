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
        Timing.RunCoroutine(IEnum_DoMoveAnim());
    }

    IEnumerator<float> IEnum_DoMoveAnim()
    {
        float elapsed = 0f;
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
