/*
 * Plays UIManager sounds for a Button on the same GameObject: a submit sound on click, or a cancel
 * sound when so flagged, a move sound when navigation selects another object, and an optional move
 * sound on mouse click. Start subscribes to the button's onClick and adds Move and PointerClick
 * entries to an EventTrigger, creating that component when the GameObject has none.
 */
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
        private EventTrigger eventTrigger;
    #endregion

    #region Unity Events

    private void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnButtonSubmit);

        eventTrigger = GetComponent<EventTrigger>();
        if (eventTrigger == null)
        {
            eventTrigger = gameObject.AddComponent<EventTrigger>();
        }
        EventTrigger.Entry moveEntry = new EventTrigger.Entry();
        moveEntry.eventID = EventTriggerType.Move;
        moveEntry.callback.AddListener(delegate(BaseEventData eventData) 
        {
            OnButtonMove();
        });
        eventTrigger.triggers.Add(moveEntry);
            
        EventTrigger.Entry clickEntry = new EventTrigger.Entry();
        clickEntry.eventID = EventTriggerType.PointerClick;
        clickEntry.callback.AddListener(delegate(BaseEventData eventData) 
        {
            OnMouseClick();
        });
        eventTrigger.triggers.Add(clickEntry);
    }
    #endregion

    #region Local Methods

    private void OnButtonSubmit()
    {
        // The cancel sound needs the flag set and UI input enabled. In every other case, including
        // flag set with input disabled, the submit sound plays.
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
        // A mouse click also fires onClick, so with this flag set both the move sound and the
        // submit or cancel sound play.
        if (PlayMoveSoundOnClick && StandaloneInputModule_SBM.Instance.UI_InputEnabled)
        {
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
        }
    }
    #endregion
}
