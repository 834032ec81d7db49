using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of PoolSize inactive copies of Prefab. GetNextAvailable activates and returns an inactive one,
/// or null when all are in use; an object goes back to the pool when it is deactivated. Clear deactivates all.
/// </summary>
public class ObjectPool : MonoBehaviour
{
	public GameObject Prefab;
	public int PoolSize;

	private readonly List<GameObject> pooledObjects = new List<GameObject>();

	public void Populate()
	{
		pooledObjects.RemoveAll(o => o == null);
		while (pooledObjects.Count < PoolSize)
		{
			GameObject pooled = Instantiate(Prefab);
			pooled.SetActive(false);
			pooledObjects.Add(pooled);
		}
	}

	public GameObject GetNextAvailable()
	{
		foreach (GameObject pooled in pooledObjects)
		{
			if (pooled != null && !pooled.activeSelf)
			{
				Rigidbody rb = pooled.GetComponent<Rigidbody>();
				if (rb != null)
				{
					rb.velocity = Vector3.zero;
					rb.angularVelocity = Vector3.zero;
				}
				pooled.SetActive(true);
				return pooled;
			}
		}
		return null;
	}

	public void Clear()
	{
		foreach (GameObject pooled in pooledObjects)
		{
			if (pooled != null)
				pooled.SetActive(false);
		}
	}
}
