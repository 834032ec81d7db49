/*
 * Loops the object's uniform scale through a curve, wrapping time back to zero once it reaches the
 * curve's length.
 */
using UnityEngine;


public class ScaleGrabTest : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve ScaleVsTime;
	private float elapsed = 0f;

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed >= ScaleVsTime.Duration())
		{
			elapsed = 0f;
		}
		transform.localScale = Vector3.one * ScaleVsTime.Evaluate(elapsed);
	}
}
