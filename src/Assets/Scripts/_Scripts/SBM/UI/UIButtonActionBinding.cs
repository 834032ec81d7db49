/*
 * Displays and rebinds the control assigned to one Rewired action for one player and controller
 * type. RefreshActionElementText looks up the first map in the "Game" category and writes the
 * bound element's name into the button label. BeginActionRemap starts Rewired's default
 * InputMapper listening, with handlers for conflicts and for a finished mapping. Both handlers end
 * in EndActionRemap, which stops the mapper, removes the listeners, refreshes the affected labels,
 * saves the player prefs data store and raises Event_OnRemapEnd. Until the mapper has been idle
 * for 0.1 seconds, starting a new remap is refused and menu navigation is disabled.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;

public class UIButtonActionBinding : UIButton
{
    #region Variables

    public string ActionName;
    [Header("Rewired: Action Element Mapping")]
    public int PlayerIndex = 1;
    public ControllerType controllerType;
    
    private InputMapper inputMapper;
    /// <summary>
    /// Set when a conflict takes another button's binding. It is refreshed and then cleared in
    /// EndActionRemap.
    /// </summary>
    private UIButtonActionBinding buttonActionBinding_pendingReplacement;
    
    // Event that triggers When we are finished mapping our input object.
    public UnityEvent Event_OnRemapEnd;

    // Delay between remapping inputs.
    private const float remapCooldown = .1f;
    /// <summary>
    /// Counts the seconds the mapper has been idle, in scaled time, and resets to 0 while the
    /// mapper is in any other status.
    /// </summary>
    private float remapCooldownElapsed = 0f;
    #endregion

    #region Unity Methods
    private void Awake()
    {
        // Runs UIButton's own Awake setup before caching Rewired's shared default mapper.
        base.Awake();
        inputMapper = InputMapper.Default;
    }
    
    private void OnDestroy()
    {
        if (inputMapper != null)
        {
            inputMapper.RemoveAllEventListeners();
        }
    }

    private void Update()
    {
        base.Update();

        if (inputMapper.status == InputMapper.Status.Idle)
        {
            remapCooldownElapsed += Time.deltaTime;
        }
        else
        {
            remapCooldownElapsed = 0f;
        }
        // Navigation stays off while the mapper is active and for the cooldown after it goes idle.
        NavigationEnabled = !IsBusy;
    }
    #endregion

    #region Public Methods

    public bool IsBusy
    {
        // The button is also busy for the first 0.1 seconds after it starts, because the idle
        // timer begins at 0.
        get { return remapCooldownElapsed < remapCooldown; }
    }
    
    public void RefreshActionElementText()
    {
        // Get control schemes to display text on the UI
        var gameMap = ReInput.players.GetPlayer(Mathf.Clamp(PlayerIndex - 1, 0, 3)).controllers.maps.GetAllMapsInCategory("Game", controllerType).FirstOrDefault();
        // If there is no Game map, or no element is bound to ActionName, the label is left empty.
        if (gameMap != null)
        {
            ActionElementMap firstElementWithAction = gameMap.GetFirstElementMapWithAction(ActionName, true);
            if (firstElementWithAction != null)
            {
                Text.text = firstElementWithAction.elementIdentifierName;
            }
            else
            {
                Text.text = "";
            }
        }
        else
        {
            Text.text = "";
        }
    }
    
    /// <summary>
    /// Returns silently during the cooldown. While listening, the label shows "???". If there is no
    /// Game map, the label is restored and the mapper is never started.
    /// </summary>
    public void BeginActionRemap()
    {
        // If we haven't reached the cooldown yet, don't remap.
        if (remapCooldownElapsed < remapCooldown)
        {
            return;
        }
        
        UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
        Text.text = "???";

        var gameMap = ReInput.players.GetPlayer(Mathf.Clamp(PlayerIndex - 1, 0, 3)).controllers.maps.GetAllMapsInCategory("Game", controllerType).FirstOrDefault();
        if (gameMap == null)
        {
            RefreshActionElementText();
            return;
        }

        var remapThisMap = gameMap.GetFirstElementMapWithAction(ActionName);
        
        var context = new InputMapper.Context
                        {
                            actionName = ActionName,
                            controllerMap = gameMap, 
                            actionRange = AxisRange.Positive, 
                            actionElementMapToReplace = remapThisMap
                        };
        
        // Set Options.
        inputMapper.options.allowKeyboardKeysWithModifiers = false;
        // The handlers are added with += on each call, and only EndActionRemap removes them, so
        // every remap has to pass through it before the next one starts or the handlers would fire
        // more than once.
        inputMapper.options.isElementAllowedCallback = Remap_OnIsElementAllowed;
        
        // Register Remapping events/callbacks
        
        // When a conflict is found.
        inputMapper.ConflictFoundEvent += Remap_OnConflictFound;
        // When player inputs
        inputMapper.InputMappedEvent += Remap_OnInputMappingComplete;

        // Start mapping
        inputMapper.Start(context);
        
        Debug.Log("STARTED REMAPPING...");
    }

    /// <summary>
    /// On a keyboard, rejects Escape and the Windows, Command and Apple keys; every other key and
    /// every element on other controllers is accepted.
    /// </summary>
    bool Remap_OnIsElementAllowed(ControllerPollingInfo info)
    {
        if (info.controllerType == ControllerType.Keyboard)
        {
            if (info.keyboardKey == KeyCode.Escape) 
            {
                return false;
            }

            if (info.keyboardKey == KeyCode.LeftWindows || info.keyboardKey == KeyCode.RightWindows)
            {
                return false;
            }
            if (info.keyboardKey == KeyCode.LeftCommand || info.keyboardKey == KeyCode.RightCommand)
            {
                return false;
            }
            if (info.keyboardKey == KeyCode.LeftApple || info.keyboardKey == KeyCode.RightApple)
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Always answers Replace, for the first conflict only. It then finds the settings button
    /// showing the displaced action by matching the action name, the controller type and the
    /// 1-based index, so a conflict with playerId 0 matches PlayerIndex 1. The remap is ended from
    /// inside this callback.
    /// </summary>
    private void Remap_OnConflictFound(InputMapper.ConflictFoundEventData data)
    {
        var conflict = data.conflicts[0];
        data.responseCallback(InputMapper.ConflictResponse.Replace);

        // Cache button for when we want to revert it's visual text to it's original player text.
        buttonActionBinding_pendingReplacement = UIScreenSettings.Instance.UIButtons_ActionBinding.FirstOrDefault(
            b => b.ActionName == conflict.action.name && b.PlayerIndex == conflict.playerId + 1 && b.controllerType == conflict.controllerType);

        Debug.Log($"CONFLICT: SAME AS (GAME) ACTION ELEMENT: {conflict.action.name}. REPLACING EXISTING.");
        EndActionRemap();
    }

    /// <summary>
    /// When the mapper reports Error, this returns without ending the remap or playing a sound.
    /// </summary>
    private void Remap_OnInputMappingComplete(InputMapper.InputMappedEventData data)
    {
        // If there were any conflicts, the mapping fails, and we just want to revert back to the previous action element.
        if (inputMapper.status == InputMapper.Status.Error)
        {
            return;
        }
        
        // On successful completion
        Remap_OnSuccessfulComplete();
    } 
    
    /// <summary>
    /// The steps run in order: stop listening, remove the handlers, refresh the displaced button,
    /// save the bindings, replace this button's "???" label, then notify listeners of the end.
    /// </summary>
    private void EndActionRemap()
    {
        // If we're currently remapping, stop the input mapping process.
        if (inputMapper.status == InputMapper.Status.Listening)
        {
            inputMapper.Stop();
        }
        
        // Remove all listeners before they can fire.
        inputMapper.RemoveAllEventListeners();

        // If we effectively replaced someone's binding, refresh their visual as well.
        if (buttonActionBinding_pendingReplacement != null)
        {
            buttonActionBinding_pendingReplacement.RefreshActionElementText();
            buttonActionBinding_pendingReplacement = null;
        }

        SBM_InputManager.Instance.UserDataStorePlayerPrefs.Save();
        RefreshActionElementText();

        Event_OnRemapEnd.Invoke();
    }
    
    private void Remap_OnSuccessfulComplete()
    {
        EndActionRemap();
        UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
        Debug.Log("REMAP COMPLETE.");
    }

    /// <summary>
    /// This runs the same teardown as a finished remap, including the save and the label refresh.
    /// </summary>
    public void CancelRemapping()
    {
        EndActionRemap();
        Debug.Log("REMAPPING CANCELLED!");
    }
    #endregion
}
