using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIButtonSounds : MonoBehaviour
{
    #region Inspector Variables
    [SerializeField] private bool PlayCancelSoundOnSubmit;
    [SerializeField] private bool PlayMoveSoundOnClick;
    #endregion
    
    #region Private Variables
        private Button button;
        private EventTrigger et;
    #endregion

    #region Unity Events

    private void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnButtonSubmit);

        et = GetComponent<EventTrigger>();
        if (et == null)
        {
            et = gameObject.AddComponent<EventTrigger>();
        }
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.Move;
        entry.callback.AddListener(delegate(BaseEventData eventData) 
        {
            OnButtonMove();
        });
        et.triggers.Add(entry);
            
        EventTrigger.Entry entry2 = new EventTrigger.Entry();
        entry2.eventID = EventTriggerType.PointerClick;
        entry2.callback.AddListener(delegate(BaseEventData eventData) 
        {
            OnMouseClick();
        });
        et.triggers.Add(entry2);
    }
    #endregion

    #region Local Methods

    private void OnButtonSubmit()
    {
        if (PlayCancelSoundOnSubmit && StandaloneInputModule_SBM.Instance.UI_InputEnabled)
        {
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);
        }
        else
        {
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
        }
    }

    private void OnButtonMove()
    {
        // Play sound if different selected object and input enabled (not playing through a UI Menu for instance)
        if (EventSystem.current.currentSelectedGameObject != gameObject &&
            StandaloneInputModule_SBM.Instance.UI_InputEnabled)
        {
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
        }
    }

    private void OnMouseClick()
    {
        if (PlayMoveSoundOnClick && StandaloneInputModule_SBM.Instance.UI_InputEnabled)
        {
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
        }
    }
    #endregion
}
