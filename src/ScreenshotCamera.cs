/*
 * Provides an editor-only free camera for screenshots. Pressing 7 switches a mode that freezes
 * time, hides the UI, raises antialiasing to 8 and disables TrackingCamera on this object. While
 * the mode is on, the numpad moves the rig, rotates it while 0 is held, changes the field of view
 * on every child camera, lets time run while / is held, and saves a screenshot on *. Every step
 * uses unscaled delta time, so the controls still work at timeScale 0.
 */
using UnityEngine;

public class ScreenshotCamera : MonoBehaviour
{
	[SerializeField] private float MoveSpeed = 1f;
	[SerializeField] private float RotateSpeed = 25f;
	[SerializeField] private float FOVSpeed = 5f;

	Camera[] cameras;
	TrackingCamera trackingCam;
	bool screenshotMode;

	void Awake()
	{
		cameras = GetComponentsInChildren<Camera>();
		trackingCam = GetComponent<TrackingCamera>();
	}

	void Update()
	{
		if(Application.isEditor && Input.GetKeyDown(KeyCode.Alpha7))
		{
			screenshotMode = !screenshotMode;

			if(screenshotMode)
			{
				Time.timeScale = 0;
				UIManager.Instance.gameObject.SetActive(false);
				QualitySettings.antiAliasing = 8;
				trackingCam.enabled = false;
			}
			else
			{
				Time.timeScale = 1;
				UIManager.Instance.gameObject.SetActive(true);
				// Antialiasing is restored from the saved setting, not from the value it had
				// before.
				QualitySettings.antiAliasing = SaveLoad.Settings_Antialiasing;
				trackingCam.enabled = true;

				// Reset tracking cam's local angles
				transform.localEulerAngles = Vector3.zero;
			}
		}

		if(screenshotMode)
		{
			// Each axis ends up as -1, 0 or 1. When two opposite keys are held, the second check
			// wins; for example, 4 and 6 together give x = -1.
			Vector3 position = new Vector3();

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

			if(Input.GetKey(KeyCode.Keypad0))
			{
				// While 0 is held, the same keys rotate instead of moving: 8 and 5 pitch, 4 and 6
				// yaw, 9 and 7 roll.
				transform.localEulerAngles += new Vector3(-position.z, position.x, -position.y) * RotateSpeed * Time.unscaledDeltaTime;
			}
			else
			{
				transform.position += transform.forward * position.z * MoveSpeed * Time.unscaledDeltaTime;
				transform.position += transform.right * position.x * MoveSpeed * Time.unscaledDeltaTime;
				transform.position += transform.up * position.y * MoveSpeed * Time.unscaledDeltaTime;
			}

			foreach(Camera cam in cameras)
			{
				if(Input.GetKey(KeyCode.KeypadPlus))
					cam.fieldOfView += FOVSpeed * Time.unscaledDeltaTime;
				if(Input.GetKey(KeyCode.KeypadMinus))
					cam.fieldOfView -= FOVSpeed * Time.unscaledDeltaTime;
			}

			// Time runs only while / is held, because it is set back to 0 on every other frame.
			if(Input.GetKey(KeyCode.KeypadDivide))
			{
				Time.timeScale = 1;
			} else
				Time.timeScale = 0;

			if(Input.GetKeyDown(KeyCode.KeypadMultiply))
			{
				string fullPath = System.IO.Directory.GetCurrentDirectory() + "/SBM_Screenshots/";
				if(!System.IO.Directory.Exists(fullPath))
					System.IO.Directory.CreateDirectory(fullPath);
				// Colons and spaces are replaced in the time string so it can be used as a file
				// name. The last argument makes the capture four times the screen resolution.
				ScreenCapture.CaptureScreenshot(fullPath + "SBM_Screenshot_" + System.DateTime.Now.ToLongTimeString().Replace(':', '_').Replace(' ', '_') + ".png", 4);
			}
		}
	}
}
