/*
 * When auto-respawn is on, it spawns a fresh item prefab here after a delay once the occupying
 * pickup is gone.
 */
using UnityEngine;

public class ItemSpawnPoint : MonoBehaviour
{
	public ItemPickupTrigger OccupyingItemPickupTrigger;

	[Header("Auto Respawn")]
	[SerializeField] private bool AutoRespawnAfterTime;
	[SerializeField] private float RespawnDelay = 5;
	[SerializeField] private GameObject Prefab_ItemToSpawn;

	float respawnElapsed = 0;

	private void Update()
	{
		// A destroyed trigger compares equal to null under Unity's object comparison, so a
		// collected item starts the timer.
		if(AutoRespawnAfterTime && OccupyingItemPickupTrigger == null)
		{
			respawnElapsed += Time.deltaTime;

			if(respawnElapsed >= RespawnDelay)
			{
				respawnElapsed = 0;

				GameObject spawnedItem = Instantiate(Prefab_ItemToSpawn, transform.position, Quaternion.identity);
				// If the prefab has no ItemPickupTrigger, this stays null and another item spawns
				// every delay.
				OccupyingItemPickupTrigger = spawnedItem.GetComponent<ItemPickupTrigger>();
			}
		}
	}
}
