using UnityEngine;

/// <summary>
/// Orbits this object around RotateAround's vertical axis, keeping the offset it had when it started,
/// turned by Angle degrees; Angle grows by OrbitSpeed degrees per second.
/// </summary>
public class OrbitAroundObject : MonoBehaviour
{
	public GameObject RotateAround;
	public bool UseUnscaledDeltaTime;
	public float Angle;
	public float OrbitSpeed;

	private Vector3 startOffset;
	private Quaternion startRotation;

	private void Start()
	{
		if (RotateAround == null)
			return;
		startOffset = transform.position - RotateAround.transform.position;
		startRotation = transform.rotation;
		UpdateOrbit();
	}

	private void Update()
	{
		Angle = (Angle + OrbitSpeed * (UseUnscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime)) % 360f;
		UpdateOrbit();
	}

	private void UpdateOrbit()
	{
		if (RotateAround == null)
			return;
		Quaternion orbit = Quaternion.AngleAxis(Angle, Vector3.up);
		transform.position = RotateAround.transform.position + orbit * startOffset;
		transform.rotation = orbit * startRotation;
	}
}
