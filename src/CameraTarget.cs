/*
 * Gives the tracking camera a world point to frame for one object, built from the tracked
 * rigidbody's position or, without one, the parent's position. Each instance adds itself to the
 * static All list in Start and removes itself in OnDestroy; TrackingCamera scans that list every
 * physics step. The point is that position plus the starting local offset, the inspector Offset
 * and an optional velocity look-ahead. Tracking can be switched at once through the property, or
 * after a delay by a MEC coroutine.
 */
using UnityEngine;
using System.Collections.Generic;

using MEC;

using static Mathfx;

public class CameraTarget : MonoBehaviour
{
	public static readonly List<CameraTarget> All = new List<CameraTarget>();

	[SerializeField] private Vector3 Offset;

	[Header("Velocity Look-ahead")]
	public bool VelocityLookAheadEnabled;
	[SerializeField] private Rigidbody TrackedRigidbody;
	[SerializeField] private AnimationCurve VelocityX_Vs_LookAheadX;
	[SerializeField] private AnimationCurve VelocityY_Vs_LookAheadY;

	[Header("Tracking")]
	[SerializeField] private bool trackingEnabled = true;

	/// <summary>
	/// Read from localPosition in Start and added to a world position later, so it applies without
	/// the parent's rotation or scale.
	/// </summary>
	Vector3 InitialOffset;

	CoroutineHandle ch_SetTrackingEnabledAfterTime;

	public bool TrackingChangePending { get { return ch_SetTrackingEnabledAfterTime.IsRunning; } }

	public Vector3 Velocity { get { return TrackedRigidbody == null ? Vector3.zero : TrackedRigidbody.velocity; } }

	public bool TrackingEnabled
	{
		get { return trackingEnabled; }
		// Setting the value directly cancels any pending delayed change, so a running timer cannot
		// later overwrite it.
		set { trackingEnabled = value; Timing.KillCoroutines(ch_SetTrackingEnabledAfterTime); }
	}
	
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere(transform.position, 0.15f);
	}

	private void Start()
	{
		All.AddDistinct(this);

		InitialOffset = transform.localPosition;
	}

	private void OnDestroy()
	{
		All.Remove(this);
	}

	public Vector3 GetTrackingPosition()
	{
		if(TrackedRigidbody != null)
		{
			Vector3 VelocityOffsetDistance = Vector3.zero;

			if(VelocityLookAheadEnabled)
			{
				// The curves are sampled with absolute speed, and the sign is put back below. For
				// example, velocity.x = -4 with a curve value of 1.5 at 4 gives a look-ahead of
				// -1.5, so the curves only need keys for speeds of zero or more.
				VelocityOffsetDistance.x = VelocityX_Vs_LookAheadX.Evaluate(Mathf.Abs(TrackedRigidbody.velocity.x));
				VelocityOffsetDistance.y = VelocityY_Vs_LookAheadY.Evaluate(Mathf.Abs(TrackedRigidbody.velocity.y));

				if(TrackedRigidbody.velocity.x < 0)
					VelocityOffsetDistance.x *= -1;
				if( TrackedRigidbody.velocity.y < 0)
					VelocityOffsetDistance.y *= -1;
			}

			return TrackedRigidbody.position + InitialOffset + Offset + VelocityOffsetDistance;
		}
		// With no rigidbody the target needs a parent, and no look-ahead is added.
		return transform.parent.position + InitialOffset + Offset;
	}

	public void SetTrackingEnabledAfterTime(bool trackEnabled, float duration)
	{
		// Only one delayed change is kept; a new call drops the previous one.
		Timing.KillCoroutines(ch_SetTrackingEnabledAfterTime);
		// CancelWith ties the coroutine to this GameObject's lifetime.
		ch_SetTrackingEnabledAfterTime = Timing.RunCoroutine(_SetTrackingEnabledAfterTime(trackEnabled, duration).CancelWith(gameObject));
	}
	private IEnumerator<float> _SetTrackingEnabledAfterTime(bool trackEnabled, float duration)
	{
		yield return Timing.WaitForSeconds(duration);
		// Writes the field, not the property, so the coroutine does not kill its own handle.
		trackingEnabled = trackEnabled;
	}
}
