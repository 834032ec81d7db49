using UnityEngine;

/// <summary>
/// The "global scaler": pulses this element's scale around the scale it had when enabled. All scalers
/// follow the same clock, so the arrows, locks and padlocks pulse in step. Disable it to scale the
/// element locally (decline animations); enabling it again resumes the pulse.
/// </summary>
public class UIScaler : MonoBehaviour
{
	public float Amplitude = 0.1f;
	public float Period = 0.5f;

	private Vector3 baseScale;
	private bool baseScaleCached;

	private void OnEnable()
	{
		if (!baseScaleCached)
		{
			baseScale = transform.localScale;
			baseScaleCached = true;
		}
	}

	private void Update()
	{
		transform.localScale = baseScale * (1f + Amplitude * Mathf.Sin(Time.realtimeSinceStartup / Period));
	}
}
