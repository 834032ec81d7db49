using System;

/// <summary>
/// An item pickup that Deathmatch can spawn, and its weight in the pickup lottery
/// (SpawnPriority tickets out of the sum of all).
/// </summary>
[Serializable]
public class ItemSpawnData
{
	public ItemPickupTrigger Prefab;
	public int SpawnPriority = 1;
}
