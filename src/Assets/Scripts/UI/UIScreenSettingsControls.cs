/*
 * Captures the next key or joystick button pressed for rebinding: BeginKeyBind stores the target
 * button, and while one is stored OnGUI polls GetEnteredInputName on each GUI event and prints any
 * name found.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;

public class UIScreenSettingsControls : UIScreen
{
    /// <summary>
    /// Nothing here resets this, so polling goes on after a name is found.
    /// </summary>
    private UIButtonInputAssignment assigningInputTo;

    void OnGUI () {
        if (assigningInputTo != null) {
            string input = GetEnteredInputName();
            if (input != null) {
                print (input);
            }

        }
    }

    private string GetEnteredInputName() {
        if (Input.anyKeyDown) {
            string firstkey = null;
            // When several keys go down at once, the one latest in KeyCode order wins, since each
            // match overwrites firstkey.
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode))) {
                if (Input.GetKeyDown(key)) {
                    firstkey = key.ToString();
                }
            }
            // Other keys come back lowercased, e.g. KeyCode.Space gives "space".
            if (!firstkey.StartsWith("Joystick")) // joystick buttons take their names below
                return firstkey.ToLower();

        }

        for (int j = 1; j < 5; j ++) { //joystick inputs are from 1-4
            for (int i = 0; i < 20; i ++) { //joystick button input names are from 0-19
                // For example, j = 2 and i = 5 gives "joystick 2 button 5"; the lowest joystick
                // and button pressed is returned first.
                string name = "joystick " + j + " button " + i;
                if (Input.GetButtonDown(name))
                    return name;
            }
        }
        return null;
    }

    public void BeginKeyBind(UIButtonInputAssignment inputAssignmentButton) {
        assigningInputTo = inputAssignmentButton;
    }
}
