/*
 * Registers each spawn flag in a shared static list and removes it when the flag is destroyed.
 * Every Awake re-sorts the list left to right by x position and renumbers PlayerIndex from 1.
 * Static helpers find the flag for a player index and shuffle the indices among the first
 * PlayerCount flags. They also collect the flags that are not blocked, where a flag counts as
 * blocked if its child CollisionChecker reports a collision.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Deform;
using DG.Tweening;
using Rewired;
using MEC;

public class PlayerSpawnFlag : MonoBehaviour
{
	public static List<PlayerSpawnFlag> AllSpawnFlags = new List<PlayerSpawnFlag>();
	private static readonly List<PlayerSpawnFlag> unblockedSpawners = new List<PlayerSpawnFlag>();

    public int PlayerIndex = 1;
	private CollisionChecker colChecker;

	public static PlayerSpawnFlag GetSpawnFlagByPlayerIndex(int playerIndex)
	{
		// Returns the first match, or null when no flag has that index.
		PlayerSpawnFlag ret = null;

		foreach (PlayerSpawnFlag spawnFlag in AllSpawnFlags)
		{
			if (spawnFlag.PlayerIndex == playerIndex)
			{
				ret = spawnFlag;
				break;
			}
		}

		return ret;
	}

	public static void ShuffleFlags()
	{
		// Create an array from 1 to PlayerCount
		int[] indexArray = new int[Player.PlayerCount];
		for (int i = 0; i < Player.PlayerCount; i++)
		{
			indexArray[i] = i + 1;
		}

		// Shuffle the array
		indexArray.Shuffle();

		// Assign spawn flags the shuffled values
		for (int i = 0; i < Player.PlayerCount; i++)
		{
			// Requires at least PlayerCount flags; for example, 4 players with 3 flags would index
			// past the end of the list.
			AllSpawnFlags[i].PlayerIndex = indexArray[i];
		}
	}

	public static List<PlayerSpawnFlag> GetUnblockedSpawners()
	{
		unblockedSpawners.Clear();
		foreach (var spawner in AllSpawnFlags)
			if(!spawner.SpawnerIsBlocked())
				unblockedSpawners.AddDistinct(spawner);
		// The same static list is cleared and refilled on each call, so a result the caller kept
		// from an earlier call changes too.
		return unblockedSpawners;
	}

	void Awake()
    {
		AllSpawnFlags.AddDistinct(this);

		// Order flag objecs by horizontal position and assign player spawn indices (1 to 4 starting from left)
		AllSpawnFlags = AllSpawnFlags.OrderBy(f => f.transform.position.x).ToList();
		for (int i = 0; i < AllSpawnFlags.Count; i++)
		{
			AllSpawnFlags[i].PlayerIndex = i + 1;
		}

		colChecker = GetComponentInChildren<CollisionChecker>();
	}

	private void OnDestroy()
	{
		AllSpawnFlags.Remove(this);
	}

	private void OnDrawGizmos()
    {
		Gizmos.color = Color.blue;

		Gizmos.DrawWireCube(transform.position + new Vector3(0, 0.5f, 0), Vector3.one);
		Gizmos.DrawWireCube(transform.position + new Vector3(0, 1.5f, 0), Vector3.one);

		Gizmos.DrawSphere(transform.position + new Vector3(0, 1f, 0), 0.2f);
		Gizmos.DrawWireSphere(transform.position + new Vector3(0, 1f, 0), 0.2f);
    }

	public bool SpawnerIsBlocked()
	{
		// A flag with no CollisionChecker child is never treated as blocked.
		return colChecker != null && colChecker.Collided;
	}
}
