using System.Collections.Generic;
using UnityEngine;

// Instances of one particle prefab, shared by everything that spawns it: a free instance is handed out, configured by
// the caller, and plays from the end of that frame (so the caller's bursts and start values apply) until it dies out
public class ParticleSystemPool : MonoBehaviour
{
	private static readonly Dictionary<GameObject, ParticleSystemPool> pools = new Dictionary<GameObject, ParticleSystemPool>();

	private GameObject prefab;
	private int size;
	private readonly List<ParticleSystem> instances = new List<ParticleSystem>();
	private readonly List<ParticleSystem> pendingPlay = new List<ParticleSystem>();
	private int nextIndex;

	// The pool made for this prefab, or null if there is none yet
	public static ParticleSystemPool GetPoolOfType(GameObject prefab)
	{
		if (prefab != null && pools.TryGetValue(prefab, out ParticleSystemPool pool) && pool != null)
			return pool;
		return null;
	}

	// The pool for this prefab, made with room for 'size' instances if there is none yet
	public static ParticleSystemPool GetPool(GameObject prefab, int size)
	{
		ParticleSystemPool pool = GetPoolOfType(prefab);
		if (pool == null)
		{
			pool = new GameObject("ParticleSystemPool (" + (prefab != null ? prefab.name : "none") + ")").AddComponent<ParticleSystemPool>();
			DontDestroyOnLoad(pool.gameObject);
			pool.prefab = prefab;
			if (prefab != null)
				pools[prefab] = pool;
		}
		pool.size = Mathf.Max(pool.size, size);
		return pool;
	}

	// A stopped, cleared and active instance, or null when all are still playing (instances are made as they are needed)
	public ParticleSystem GetNextAvailable()
	{
		for (int n = 0; n < instances.Count; n++)
		{
			int i = (nextIndex + n) % instances.Count;
			ParticleSystem ps = instances[i];
			if (ps == null || pendingPlay.Contains(ps))
				continue;
			if (ps.gameObject.activeSelf && ps.IsAlive(true))
				continue;

			nextIndex = (i + 1) % instances.Count;
			return HandOut(ps);
		}

		if (prefab == null || instances.Count >= size)
			return null;

		ParticleSystem created = CreateInstance();
		if (created == null)
			return null;
		nextIndex = 0;
		return HandOut(created);
	}

	private ParticleSystem CreateInstance()
	{
		GameObject instance = Instantiate(prefab, transform);
		ParticleSystem ps = instance.GetComponent<ParticleSystem>();
		if (ps == null)
		{
			Debug.Log("ParticleSystemPool: prefab " + prefab.name + " has no ParticleSystem.");
			Destroy(instance);
			size = instances.Count;
			return null;
		}
		ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		instance.SetActive(false);
		instances.Add(ps);
		return ps;
	}

	private ParticleSystem HandOut(ParticleSystem ps)
	{
		ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		ps.gameObject.SetActive(true);
		pendingPlay.Add(ps);
		return ps;
	}

	private void LateUpdate()
	{
		foreach (ParticleSystem ps in pendingPlay)
		{
			if (ps != null && ps.gameObject.activeInHierarchy)
				ps.Play(true);
		}
		pendingPlay.Clear();
	}
}
