/*
 * Moves the camera along world axes with the numeric keypad and changes its field of view with
 * plus and minus, scaled by frame time.
 */
using UnityEngine;

public class ManualCameraControl : MonoBehaviour
{
	[SerializeField] private float MoveSpeed = 1, FOVSpeed = 5;

	Camera cam;

	void Start()
	{
		cam = GetComponent<Camera>();
	}

	void Update()
	{
		Vector3 position = new Vector3();

		// When opposite keys are held together, the later check wins; holding 6 and 4 gives x =
		// -1.
		if(Input.GetKey(KeyCode.Keypad6))
			position.x = 1;
		if(Input.GetKey(KeyCode.Keypad4))
			position.x = -1;

		if(Input.GetKey(KeyCode.Keypad8))
			position.z = 1;
		if(Input.GetKey(KeyCode.Keypad5))
			position.z = -1;

		if(Input.GetKey(KeyCode.Keypad9))
			position.y = 1;
		if(Input.GetKey(KeyCode.Keypad7))
			position.y = -1;

		// Movement is in world space, not camera space; holding three axes at once moves √3 times
		// faster.
		transform.position += position * MoveSpeed * Time.deltaTime;

		if(Input.GetKey(KeyCode.KeypadPlus))
			cam.fieldOfView += FOVSpeed * Time.deltaTime;
		if(Input.GetKey(KeyCode.KeypadMinus))
			cam.fieldOfView -= FOVSpeed * Time.deltaTime;
	}

}
