using UnityEngine;

/// <summary>
/// The camera that renders the world models of the world select screen; the screen switches it off
/// while the models are hidden.
/// </summary>
public class WorldModelCamera : MonoBehaviour
{
	public Camera cam;

	private void Awake()
	{
		if (cam == null)
			cam = GetComponent<Camera>();
	}
}
