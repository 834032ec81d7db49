/*
 * Each frame, aims this light at player 1 and enables it only while that player is within the
 * light's range.
 */
using UnityEngine;

public class TrackingSpotlight : MonoBehaviour
{
	private Light spotlight;

	private void Start()
	{
		spotlight = GetComponent<Light>();
	}

	private void Update()
	{
		var player = Player.GetByIndex(1);

		if (Vector3.Distance(player.transform.position, transform.position) <= spotlight.range)
		{
			transform.LookAt(player.transform.position);
			spotlight.enabled = true;
		}
		else spotlight.enabled = false;
	}
}
