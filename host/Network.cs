// Online play between two host processes over the Steam stand-in (see README): the NetworkManager prefab's settings and
// the ping readout.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void BuildNetwork(GameObject network, GameObject ui)
        {
            // The prefab's interpolation rates toward received states, per second (its values are not here: a guess).
            Get<InterpolationHandler>(network.GetComponent<NetworkManager>(), "interpolation").Settings =
                new InterpolationSettings { Rate_Position = 10f, Rate_Rotation = 10f, Rate_Velocity = 10f, Rate_AngularVelocity = 10f };

            // The world select's disconnect message panel says why the session ended.
            var worldSelect = ui.GetComponentInChildren<UIScreenStoryWorldSelect>(true);
            var message = Get<UIRectLerper>(worldSelect, "Panel_NetworkDisconnectMessage").gameObject;
            var panel = message.AddComponent<UIPanelNetworkDisconnectMessage>();
            Set(panel, "Button_Ok", Get<UIButton>(worldSelect, "Button_NetworkDisconnectMsg_Ok"));
            new GameObject("BG", typeof(RectTransform)).AddComponent<RawImage>().transform.SetParent(message.transform, false);

            // The story screen's networking panel (shown when paused or at the level's end while online) reads the ping.
            var ping = new GameObject("Text_Ping", typeof(RectTransform));
            ping.transform.SetParent(Get<RectTransform>(ui.GetComponentInChildren<UIScreenStoryMode>(true), "Panel_Networking"), false);
            ping.AddComponent<Text>();
            Set(ping.AddComponent<UINetworkPing>(), "pingRefreshTime", 0.5f);
        }
    }
}
