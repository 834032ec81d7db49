/*
 * Drives a looping pulse of this RectTransform's scale and eases it back to normal when the pulse
 * is switched off, in play mode and in the editor. Each Update calls UpdateScalingAnim, which
 * compares DoScaleAnim with its value from the last frame to spot a toggle and restart the shared
 * timer.
 */
using UnityEngine;
using MEC;

[ExecuteInEditMode]
public class UI_SBMTheme_ScaleAnimator : MonoBehaviour {


	#region ATTRIBUTES

#pragma warning disable 0108

	public bool AllowCustomScaling;

	[Header("SBM-themed Scale Animating")]
	public bool DoScaleAnim = true;
	private bool prev_DoScaleAnim;
	/// <summary>
	/// Scale is 1 + 0.1 * sin(elapsed / 0.5), so the sine runs at 2 rad/s: at elapsed ≈ 0.785 s,
	/// sin(π/2) = 1 gives scale 1.1, and one full cycle takes about 3.14 s.
	/// </summary>
	private const float Anim_ScaleX_Amplitude = 0.1f;
	private const float Anim_ScaleY_Amplitude = 0.1f;
	private const float Anim_Scale_Period     = 0.5f;
	private float ScaleAnim_Elapsed;
	private float scaleAtTimeOfAnimDisable = 1;

#pragma warning restore 0108

	// Cached ref to RectTransform
	private RectTransform rt;

	#endregion


	#region MONOBEHAVIOUR METHODS
	void Awake () {
		rt = GetComponent<RectTransform>();
	}

	void Update () {
		UpdateScalingAnim();
	}
	#endregion // MONOBEHAVIOUR METHODS


	#region METHODS

	protected void UpdateScalingAnim() {
		// Scale
		if (AllowCustomScaling) {
			// Leaves the scale to other code; prev_DoScaleAnim is not updated while this holds.
			return;
		}

		if (DoScaleAnim) {
			if (prev_DoScaleAnim != DoScaleAnim) {
				ScaleAnim_Elapsed = 0;
			}
			// Unscaled time keeps the pulse moving while Time.timeScale is 0, such as when paused.
			ScaleAnim_Elapsed += Time.unscaledDeltaTime;
			rt.localScale = new Vector3(1 + Anim_ScaleX_Amplitude * Mathf.Sin(ScaleAnim_Elapsed / Anim_Scale_Period), 1 + Anim_ScaleY_Amplitude * Mathf.Sin(ScaleAnim_Elapsed / Anim_Scale_Period), 1);
		}
		else {
			if (prev_DoScaleAnim != DoScaleAnim) {
				ScaleAnim_Elapsed = 0;
				// Only x is captured, so the ease-back starts from a uniform scale even if y
				// differed.
				scaleAtTimeOfAnimDisable = rt.localScale.x;
			}
			ScaleAnim_Elapsed += Time.unscaledDeltaTime;
			rt.localScale = Mathfx.Hermite(
				scaleAtTimeOfAnimDisable * Vector3.one,
				Vector3.one,
				Mathf.Clamp01(ScaleAnim_Elapsed / Anim_Scale_Period));
			// If in the editor and not playing, ensure the scale is as normalized as possible
			if (!Application.isPlaying && Application.isEditor) {
				rt.localScale = Vector3.one;
			}
		}

		prev_DoScaleAnim = DoScaleAnim;
	}

	#endregion // METHODS
}
