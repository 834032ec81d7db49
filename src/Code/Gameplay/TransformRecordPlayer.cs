using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays back a recorded transform (see TransformRecorder): ApplyFrameNumber puts this transform
/// at that frame's position, rotation and scale; frames past either end hold the first or last one.
/// </summary>
public class TransformRecordPlayer : MonoBehaviour
{
	public List<Vector3> TimeVsPosition = new List<Vector3>();
	public List<Quaternion> TimeVsRotation = new List<Quaternion>();
	public List<Vector3> TimeVsScale = new List<Vector3>();

	public void ApplyFrameNumber(int frame)
	{
		int frameCount = Mathf.Min(TimeVsPosition.Count, Mathf.Min(TimeVsRotation.Count, TimeVsScale.Count));
		if (frameCount == 0)
			return;

		frame = Mathf.Clamp(frame, 0, frameCount - 1);
		transform.position = TimeVsPosition[frame];
		transform.rotation = TimeVsRotation[frame];
		transform.localScale = TimeVsScale[frame];
	}
}
