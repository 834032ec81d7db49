using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the graphics settings panel (Prefab_GraphicsSettingsRow): a title, the current value,
/// and the buttons that step the setting down and up.
/// </summary>
public class UISettingsRow : MonoBehaviour
{
	[SerializeField] private Text Text_Title;
	[SerializeField] private Text Text_Value;

	public UIButton ButtonPrev;
	public UIButton ButtonNext;

	public string TextTitle
	{
		get { return Text_Title.text; }
		set { Text_Title.text = value; }
	}

	public string TextValue
	{
		get { return Text_Value.text; }
		set { Text_Value.text = value; }
	}
}
