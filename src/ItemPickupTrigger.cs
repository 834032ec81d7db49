/*
 * Turns a spinning pickup into an item for the first Player that touches it. The pickedUp flag
 * stops further triggers while the pickup animation runs. The coroutine plays a sound, scales the
 * model along a curve, then creates the item for that player with particles attached. It then
 * destroys the pickup and clears any ItemSpawnPoint that still refers to it.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using MEC;

using static Mathfx;

[System.Serializable]
public class ItemPickupTrigger : MonoBehaviour
{
	[SerializeField] private float ModelRotRate = 20;

	[Header("Item Prefab")]
	[SerializeField] private Item Prefab_Item;

	[Header("Model/Effects")]
	[SerializeField] private GameObject Model;
	[SerializeField] private AnimationCurve OnPickup_ModelScaleVsTime;
	[SerializeField] private AudioClip SE_Pickup;
	[SerializeField] private GameObject Prefab_PickupParticles;

	bool pickedUp = false;

	private void Update()
	{
		Model.transform.localEulerAngles += new Vector3(0, ModelRotRate, 0) * Time.deltaTime;
	}

	private void OnTriggerEnter(Collider other)
	{
		if(pickedUp)
			return;

		// The check uses the collider's root, so a hit on any child collider of a player counts.
		Player player = other.transform.root.GetComponent<Player>();

		if(player != null)
		{
			pickedUp = true;
			Timing.RunCoroutine(_OnPickedUp(player).CancelWith(gameObject));
		}
	}

	private IEnumerator<float> _OnPickedUp(Player player)
	{
		// The sound plays on its own object so it outlives the Destroy call below.
		GameObject SE = new GameObject("WearableItemPickup_SoundEffect");
		AudioSource sesrc = SE.AddComponent<AudioSource>();
		SE.transform.position = transform.position;
		sesrc.spatialBlend = 0.4f;
		sesrc.PlayOneShot(SE_Pickup);
		SE.AddComponent<DestroyOnAudioSourceFinishedPlaying>();

		float elapsed = 0;
		float duration = OnPickup_ModelScaleVsTime.Duration();
		// The do-while scales for at least one frame, even when the curve's duration is zero. The
		// last sample can overshoot the duration by up to one frame's deltaTime.
		do
		{
			elapsed += Time.deltaTime;
			Model.transform.localScale = Vector3.one * OnPickup_ModelScaleVsTime.Evaluate(elapsed);
			yield return float.NegativeInfinity;
		} while(elapsed < duration);

		Item item = Instantiate(Prefab_Item);
		item.ItemOwner = player;
		GameObject pickupParticles = Instantiate(Prefab_PickupParticles, transform.position, Quaternion.identity);
		// The particles become children of the item, so they follow it after the pickup is gone.
		pickupParticles.transform.parent = item.transform;

		// Destroy takes effect at the end of the frame, so the spawn-point cleanup below still
		// runs.
		Destroy(gameObject);

		ItemSpawnPoint occupiedSpawnPoint =
			FindObjectsOfType<ItemSpawnPoint>()
			.Where(s => s.OccupyingItemPickupTrigger == this)
			.FirstOrDefault();
		// Clearing the reference marks the spawn point as free.
		if(occupiedSpawnPoint != null)
			occupiedSpawnPoint.OccupyingItemPickupTrigger = null;
	}
}
