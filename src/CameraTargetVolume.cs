/*
 * Turns camera tracking on and off depending on whether a player is inside a box-shaped volume.
 * The box is placed by an offset along the object's own axes and rotates with it. Each physics
 * step it is tested against the default layer, ignoring triggers. A player hit enables tracking at
 * once. Otherwise a delayed disable is requested. World resets, and out-of-bounds events when the
 * flag is set, switch tracking off directly.
 */
using UnityEngine;

public class CameraTargetVolume : MonoBehaviour, IWorldResettable, IOutOfBoundsResponse
{
	[Header("CameraTarget to modify")]
	[SerializeField] private CameraTarget cameraTarget;

	[Header("Camera Tracking Volume")]
	[SerializeField] private Vector3 volumeExtents;
	[SerializeField] private Vector3 volumeOffset;
	[SerializeField] private float disableTime = 1.5f;
	[SerializeField] private bool disableOnOutOfBounds;

	/// <summary>
	/// Reused query buffer, so the check does not allocate; overlaps beyond 128 are not reported.
	/// </summary>
	Collider[] overlapBoxColliders = new Collider[128];

	/// <summary>
	/// The offset is applied along local axes, so the volume follows the object's rotation as well
	/// as its position.
	/// </summary>
	Vector3 OverlapBoxOrigin { get {
			return transform.position +
				transform.right * volumeOffset.x +
				transform.up * volumeOffset.y +
				transform.forward * volumeOffset.z; } }

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;

		// Scaling by the full extents lets a unit cube drawn at the origin match the box that
		// FixedUpdate queries.
		Matrix4x4 localCoordSystem = Matrix4x4.TRS(OverlapBoxOrigin, transform.rotation, volumeExtents);
		Matrix4x4 cachedMatrix = Gizmos.matrix;
		Gizmos.matrix *= localCoordSystem;
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
		Gizmos.matrix = cachedMatrix;
	}

	private void FixedUpdate()
	{
		// OverlapBox takes half sizes, so extents of (4,2,4) test a 4×2×4 box.
		int count = Physics.OverlapBoxNonAlloc(OverlapBoxOrigin, volumeExtents / 2, overlapBoxColliders, transform.rotation, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);

		for(int i = 0; i < count; i++)
		{
			if(overlapBoxColliders[i].GetComponentInParent<Player>() != null)
			{
				cameraTarget.TrackingEnabled = true;
				return;
			}
		}
		if(!cameraTarget.TrackingChangePending)
			cameraTarget.SetTrackingEnabledAfterTime(false, disableTime);
	}

	void IWorldResettable.OnWorldReset()
	{
		cameraTarget.TrackingEnabled = false;
	}

	void IOutOfBoundsResponse.OutOfBoundsResponse()
	{
		if(disableOnOutOfBounds)
			cameraTarget.TrackingEnabled = false;
	}
}
