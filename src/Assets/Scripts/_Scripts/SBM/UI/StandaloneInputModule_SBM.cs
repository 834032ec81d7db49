using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The menu's input module. UI_InputEnabled tells whether UI input currently reaches the buttons
/// (off while the module is disabled or its UI input is switched off).
/// </summary>
public class StandaloneInputModule_SBM : StandaloneInputModule
{
	private static StandaloneInputModule_SBM instance;
	private bool uiInputEnabled = true;

	public static StandaloneInputModule_SBM Instance
	{
		get
		{
			if (instance == null)
				instance = FindObjectOfType<StandaloneInputModule_SBM>();
			return instance;
		}
	}

	public bool UI_InputEnabled
	{
		get { return uiInputEnabled && isActiveAndEnabled; }
		set { uiInputEnabled = value; }
	}
}
