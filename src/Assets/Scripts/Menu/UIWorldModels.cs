using UnityEngine;

/// <summary>
/// The row of 3D world models of the world select screen (one child per world). The screen slides the
/// row so the selected world sits at its origin; with EnableScalingAnimation that model pulses in scale,
/// the others ease back to their own scale.
/// </summary>
public class UIWorldModels : MonoBehaviour
{
	public bool EnableScalingAnimation = true;
	public float ScaleAmplitude = 0.05f;
	public float ScalePeriod = 0.5f;
	public float ScaleRestoreRate = 10f;

	private Vector3[] baseScales;
	private float scaleAnimElapsed;

	private void Awake()
	{
		baseScales = new Vector3[transform.childCount];
		for (int i = 0; i < baseScales.Length; i++)
			baseScales[i] = transform.GetChild(i).localScale;
	}

	private void Update()
	{
		int selected = -1;
		float nearest = float.MaxValue;
		for (int i = 0; i < baseScales.Length; i++)
		{
			float distance = Mathf.Abs(transform.localPosition.x + transform.GetChild(i).localPosition.x);
			if (distance < nearest)
			{
				nearest = distance;
				selected = i;
			}
		}

		scaleAnimElapsed = EnableScalingAnimation ? scaleAnimElapsed + Time.unscaledDeltaTime : 0f;
		for (int i = 0; i < baseScales.Length; i++)
		{
			Transform model = transform.GetChild(i);
			if (EnableScalingAnimation && i == selected)
				model.localScale = baseScales[i] * (1f + ScaleAmplitude * Mathf.Sin(scaleAnimElapsed / ScalePeriod));
			else
				model.localScale = Vector3.Lerp(model.localScale, baseScales[i], Mathf.Clamp01(ScaleRestoreRate * Time.unscaledDeltaTime));
		}
	}
}
