/*
 * Shows the network ping as text, refreshed every pingRefreshTime seconds of unscaled time from
 * NetworkStats, and colours it from green at 0 ms toward red at ping_terrible.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UINetworkPing : MonoBehaviour {

    [SerializeField]
    float pingRefreshTime;
    float pingRefreshElapsed;

    [Header("Ping ratings")]
    [SerializeField]
    float ping_terrible = 120;

    [Header("Runtime")]
    [SerializeField]
    int Ping_ms;

    Text _pingText;
    Text pingText
    {
        get
        {
            if (_pingText == null)
            {
                _pingText = GetComponent<Text>();
            }
            return _pingText;
        }
    }

    /// <summary>
    /// Lets an edited Ping_ms preview its text and colour in the editor.
    /// </summary>
    void OnValidate()
    {
        if (!Application.isEditor)
            return;

        SetPing(Ping_ms);
    }

    void Update ()
    {
        pingRefreshElapsed += Time.unscaledDeltaTime;
        if (pingRefreshElapsed >= pingRefreshTime)
        {
            // Subtracting keeps any leftover time, so refreshes stay on schedule.
            pingRefreshElapsed -= pingRefreshTime;
            SetPing(NetworkStats.AveragePingMs_Window);
        }
    }

    void SetPing(float ms)
    {
        Ping_ms = Mathf.Clamp((int)ms, 0, 9999);

        pingText.text = Ping_ms + " ms";

        //red at 120ms
        // (120/120) = 1f
        float hue = Mathf.Lerp(1f/3f, 0f, Ping_ms/ping_terrible);
        pingText.color = Color.HSVToRGB(hue, 1f, 1f);
    }
}
