/*
 * Keeps every tracking-enabled CameraTarget in view, once per physics step. It builds bounds
 * around the targets' tracking positions and turns their size into a negative z distance, clamped
 * between the two limits. It then smooth-damps toward the bounds' centre at that depth, using a
 * damp time read from the speed of the fastest target. The same step eases the field of view
 * toward a narrower value when no player is alive, and applies a one-time snap requested through
 * ScheduleCenterOnTargets. Finally it clamps the position to ±MaxCameraRange on each axis.
 */
using MEC;
using UnityEngine;

using static Mathfx;

public class TrackingCamera : MonoBehaviour, IWorldResettable
{
	private static TrackingCamera _instance;
	public static TrackingCamera Instance
	{
		get
		{
			// The camera is found once and cached; the search repeats only while the cache is
			// still null.
			if(_instance == null)
				_instance = (TrackingCamera)FindObjectOfType(typeof(TrackingCamera));
			return _instance;
		}
	}

	[Header("Zoom Properties")]
	[SerializeField] private float ZoomMultiplier = 2.5f;
	/// <summary>
	/// Distances are negative z, so MinDistance (-2.5) is the closest and MaxDistance (-16) the
	/// farthest, which is why the clamp uses MaxDistance as its lower bound.
	/// </summary>
	[SerializeField] private float MinDistance = -2.5f;
	[SerializeField] private float MaxDistance = -16f;
	[SerializeField] private float DefaultStartingDistance = -5f;
	[SerializeField] private AnimationCurve FastestTargetSpeedVsSmoothDampTime;

	[Header("FOV change on player death")]
	[SerializeField] private float FOV_Normal = 60;
	[SerializeField] private float FOV_Death = 50;
	[SerializeField] private float FOV_LerpSpeed = 1;
	float FOV_currentTarget;

	[Header("Debug")]
	[SerializeField] private bool DebugDrawCamTargets = false;

	const float MaxCameraRange = 1000;

	Camera cam;

	Bounds trackingBounds;
	/// <summary>
	/// Holds SmoothDamp's running velocity from one physics step to the next.
	/// </summary>
	Vector3 velocity = Vector3.zero;
	float distance;

	private void OnDrawGizmosSelected()
	{
		if(DebugDrawCamTargets)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireCube(trackingBounds.center, new Vector3(trackingBounds.size.x, trackingBounds.size.y, 0.1f));
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(trackingBounds.center, 0.2f);
		}
	}

	void Start()
	{
		cam = GetComponent<Camera>();
		FOV_currentTarget = FOV_Normal;

		foreach(AmplifyOcclusionEffect ambientOcclusionComponent in GetComponentsInChildren<AmplifyOcclusionEffect>())
		{
			ambientOcclusionComponent.enabled = SaveLoad.Settings_AmbientOcclusion;
		}
	}

	void FixedUpdate()
	{
		if(CameraTarget.All.Count > 0)
		{
			// If no target is enabled, the bounds stay at zero size at the camera. The distance
			// then comes out as 0 and is clamped to -2.5, so the camera keeps its x and y and
			// moves to z = -2.5.
			trackingBounds = new Bounds(transform.position, Vector3.zero);
			bool trackingBoundsStarted = false;
			foreach(CameraTarget target in CameraTarget.All)
			{
				if(target.TrackingEnabled)
				{
					Vector3 pos = target.GetTrackingPosition();
					if(trackingBoundsStarted)
						trackingBounds.Encapsulate(pos);
					else
						trackingBounds = new Bounds(pos, Vector3.zero);
					// The first enabled target starts new bounds, so the camera's own position is
					// not included.
					trackingBoundsStarted = true;
				}
			}

			// The corner of the bounds in viewport space decides which axis sets the zoom. For
			// example, with size.x = 8, aspect 1.78 and ZoomMultiplier 2.5, the x branch gives
			// -2.5 × (8 / 1.78 / 2) ≈ -5.6.
			Vector3 trackingBounds_ViewportPoint = cam.WorldToViewportPoint(trackingBounds.max);

			// We want the greater out of trackingBounds.max's X and Y viewport values.
			if(trackingBounds_ViewportPoint.x >=
				trackingBounds_ViewportPoint.y)
			{
				// Calculate distance from bounds' size.x size.
				distance = -ZoomMultiplier * (Mathf.Abs(trackingBounds.size.x) / cam.aspect / 2);
			}
			else
			{
				// Calculate distance from bounds' size.y size.
				distance = -ZoomMultiplier * (Mathf.Abs(trackingBounds.size.y) / 2);
			}

			// Clamp distance.
			distance = Mathf.Clamp(distance, MaxDistance, MinDistance);

			Vector3 targetPosition = new Vector3(trackingBounds.center.x, trackingBounds.center.y, distance);

			// Get speed of fastest target, then lerp SmoothDamp time
			float speedOfFastestTarget = 0;
			// The damp time comes from the speed of the fastest enabled target.
			foreach(CameraTarget target in CameraTarget.All)
			{
				if(target.TrackingEnabled)
				{
					if(target.Velocity.magnitude > speedOfFastestTarget)
					{
						speedOfFastestTarget = target.Velocity.magnitude;
					}
				}
			}

			transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, FastestTargetSpeedVsSmoothDampTime.Evaluate(speedOfFastestTarget));
		}

		FOV_currentTarget = Player.LivingPlayerCount == 0 ? FOV_Death : FOV_Normal;
		// Time.deltaTime returns the fixed timestep inside FixedUpdate.
		cam.fieldOfView = Hermite(cam.fieldOfView, FOV_currentTarget, FOV_LerpSpeed * Time.deltaTime);

		if(CenterOnTargets_pending)
		{
			CenterOnTargets_pending = false;

			if(CameraTarget.All.Count > 0)
			{
				// The snap uses the targets' transform positions without offsets or look-ahead. It
				// starts from All[0] even when that target is disabled, and it puts the camera at
				// DefaultStartingDistance.
				trackingBounds = new Bounds(CameraTarget.All[0].transform.position, Vector3.zero);
				foreach(CameraTarget target in CameraTarget.All)
				{
					if(target.TrackingEnabled)
						trackingBounds.Encapsulate(target.transform.position);
				}

				transform.position = new Vector3(trackingBounds.center.x, trackingBounds.center.y, DefaultStartingDistance);
			}
		}

		// Clamp position to defined limits
		transform.position = new Vector3(
			Mathf.Clamp(transform.position.x, -MaxCameraRange, MaxCameraRange),
			Mathf.Clamp(transform.position.y, -MaxCameraRange, MaxCameraRange),
			Mathf.Clamp(transform.position.z, -MaxCameraRange, MaxCameraRange));
	}

	/// <summary>
	/// Read and cleared in the next FixedUpdate, after the smoothing step, so the snap replaces
	/// that step's movement. SmoothDamp's velocity is kept.
	/// </summary>
	bool CenterOnTargets_pending = false;

	public void ScheduleCenterOnTargets()
	{
		CenterOnTargets_pending = true;
	}

	void IWorldResettable.OnWorldReset()
	{
		FOV_currentTarget = FOV_Normal;
	}
}
