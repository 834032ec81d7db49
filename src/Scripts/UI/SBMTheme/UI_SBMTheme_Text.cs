/*
 * Styles a UI Text each time it is enabled by destroying every Shadow-derived effect (Outline
 * included), so repeat enables never stack them, then adding a fresh black Shadow and Outline
 * sized from the font size and loading a font from Resources. Each frame runs the inherited
 * scaling animation.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class UI_SBMTheme_Text : UI_SBMTheme_ScaleAnimator {

	#region ATTRIBUTES

	/// <summary>
	/// When false, OnEnable resets the text color to white.
	/// </summary>
	[SerializeField] private bool AllowCustomColor = false;

	// Cached refs
	private Text text;
	private Outline outline;
	private Shadow shadow;

	// Effect distance performance
	private const float OutlineEffectDistanceFactor = 0.015f; // "Size of efect"
	private const float ShadowEffectDistanceFactor  = 0.03f;

	#endregion


	#region MONOBEHAVIOUR METHODS

	void OnEnable () {
		text = GetComponent<Text>();

		// Inject an Outline component
		foreach (Shadow s in GetComponents<Shadow>())
			DestroyImmediate(s);
		shadow  = gameObject.AddComponent<Shadow>();
		outline = gameObject.AddComponent<Outline>();

		outline.effectColor    = new Color(0, 0, 0, 1);
		// With fontSize 40 the outline offset is (0.6, 0.6) and the shadow's is (1.2, -1.2), so
		// the shadow falls down-right.
		outline.effectDistance = text.fontSize * OutlineEffectDistanceFactor * new Vector2(1, 1);

		shadow.effectColor     = new Color(0, 0, 0, 1);
		shadow.effectDistance  = text.fontSize * ShadowEffectDistanceFactor * new Vector2(1, -1);

		text.font              = (Font)Resources.Load("Fonts/English/GoodDog", typeof(Font));

		if (!AllowCustomColor)
			text.color = Color.white;
	}

	void Update () {
		UpdateScalingAnim();
	}
	#endregion // MONOBEHAVIOUR METHODS
}
