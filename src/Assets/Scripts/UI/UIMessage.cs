/*
 * Sets the string shown by a Text component on the same GameObject. The Text and the
 * RectTransform's rect are cached once in Start, and the later calls use those cached values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MEC;

public class UIMessage : MonoBehaviour {

    [SerializeField]
    private float TransitionTime = 0.5f;

    Text text;
    Rect rect;

    // Use this for initialization
    void Start ()
    {
        text = GetComponent<Text>();
        rect = GetComponent<RectTransform>().rect;
    }

    // Update is called once per frame
    void Update ()
    {
    }

    /// <summary>
    /// Must be called after Start, because text is assigned there.
    /// </summary>
    public void SetMessage(string message)
    {
        text.text = message;
    }

    public void Show()
    {
    }

    public void Hide()
    {
    }

    IEnumerator<float> _TransitionIn()
    {
        Vector2 startPosition = rect.position;

        float elapsed = 0f;
        float t = 0f;
        do
        {
            elapsed += Time.deltaTime;
            // t is the fraction of TransitionTime that has passed. With 0.5 seconds at 60 fps, t
            // reaches 1 after about 30 frames, which ends the loop.
            t = elapsed / TransitionTime;
            yield return Timing.WaitForOneFrame;
        } while (t < 1f);
    }
}
