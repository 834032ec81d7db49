/*
 * Scrolls a RawImage's texture by shifting its uvRect each frame, easing the speed up toward
 * TargetScrollSpeed while ScrollEnabled is set and back down to zero when it is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent ( typeof ( RawImage ) )]
public class RawImageUVScroll : MonoBehaviour {

	public bool ScrollEnabled;
	[SerializeField] private Vector2 TargetScrollSpeed;
	[SerializeField] private float TimeToReachTargetSpeed = 0.4f;

	RawImage rawImage;
	[SerializeField] float scrollElapsed;

	private void Awake ()
	{
		rawImage = GetComponent<RawImage> ();
	}
	private void Update ()
	{
		scrollElapsed += ( ( ScrollEnabled ) ? 1f : -1f ) * Time.unscaledDeltaTime;
		scrollElapsed = Mathf.Clamp ( scrollElapsed, 0f, TimeToReachTargetSpeed );

		// Speed scales linearly with ramp progress: with the default 0.4 s, 0.1 s elapsed gives a
		// quarter of TargetScrollSpeed.
		Vector2 scrollSpeed = Vector2.Lerp ( Vector2.zero, TargetScrollSpeed, scrollElapsed / TimeToReachTargetSpeed );
		rawImage.uvRect = new Rect (
			rawImage.uvRect.x + ( scrollSpeed.x * Time.unscaledDeltaTime ),
			rawImage.uvRect.y + ( scrollSpeed.y * Time.unscaledDeltaTime ),
			rawImage.uvRect.width, rawImage.uvRect.height );
	}
}
