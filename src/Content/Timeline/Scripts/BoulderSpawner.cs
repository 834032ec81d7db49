/*
 * Launches pooled boulders from this transform at a fixed or pseudo-random interval, with an
 * optional start delay. Awake builds a pool of MaxBoulders instances. Update waits out the
 * stagger, advances a timer and calls SpawnBoulder. SpawnBoulder places, scales and impulses the
 * next free boulder, or does nothing when none is free. Random intervals come from a 64-entry
 * table that is refilled on each world reset and read in a loop.
 */
using UnityEngine;

public class BoulderSpawner : MonoBehaviour, IWorldResettable
{
  [Header("Spawn Parameters")]
  [SerializeField]
  private GameObject prefabSpawnedBoulder;
  [SerializeField]
  private float TimeBetweenSpawns = 2f;
  [SerializeField]
  private int MaxBoulders = 4;
  [SerializeField]
  private Vector3 InitialForce;
  [SerializeField]
  private Vector3 InitialTorque;
  [SerializeField]
  private float BoulderSize = 1f;
  [SerializeField]
  private float staggerTime = 1f;

  private float spawnTimerElapsed;
  private ObjectPool pool_boulders;

  [Header("Stagger Spawn")]
  [SerializeField]
  private bool staggerFirstSpawn = false;
  private float staggerElapsed = 0f;

  [Header("Random Spawning")]
  [SerializeField]
  private bool RandomSpawnTime = false;

  [SerializeField]
  private float MinRandomSpawnDelay = 1f;

  [SerializeField]
  private float MaxRandomSpawnDelay = 1.5f;

  private float[] randomSpawnTimes = new float[64];
  private float nextSpawnTime;
  private int randomSpawnTimeIndex;

  void Awake()
  {
    pool_boulders = gameObject.AddComponent<ObjectPool>();
    pool_boulders.Prefab = prefabSpawnedBoulder;
    pool_boulders.PoolSize = MaxBoulders;
    pool_boulders.Populate();

    nextSpawnTime = RandomSpawnTime ? GetRandomSpawnTime() : TimeBetweenSpawns;
    // Starting the timer at the interval makes the first Update after Awake spawn at once.
    spawnTimerElapsed = nextSpawnTime;
  }

  // Update is called once per frame
  void Update()
  {
    staggerElapsed += Time.deltaTime;

    if (staggerFirstSpawn && staggerElapsed < staggerTime)
    {
      return;
    }

    spawnTimerElapsed += Time.deltaTime;

    if (spawnTimerElapsed >= nextSpawnTime)
    {
      // The modulo keeps the overshoot. For example, with an interval of 2 and a timer of 2.3, 0.3
      // counts toward the next spawn.
      spawnTimerElapsed %= nextSpawnTime;

      if (RandomSpawnTime)
      {
        nextSpawnTime = GetRandomSpawnTime();
        SpawnBoulder();
      }
      else
      {
        SpawnBoulder();
      }
    }
  }

  private float GetRandomSpawnTime()
  {
    float ret = randomSpawnTimes[randomSpawnTimeIndex];

    randomSpawnTimeIndex++;
    // The index wraps after the last entry, so the table repeats every 64 spawns.
    randomSpawnTimeIndex %= randomSpawnTimes.Length;

    return ret;
  }

  private void SpawnBoulder()
  {
    var spawnedBoulder = pool_boulders.GetNextAvailable();

    if (spawnedBoulder == null)
    {
      return;
    }

    spawnedBoulder.transform.position = this.transform.position;
    spawnedBoulder.transform.rotation = this.transform.rotation;
    spawnedBoulder.transform.localScale = Vector3.one * BoulderSize;
    var spawnedBoulderRB = spawnedBoulder.GetComponent<Rigidbody>();
    spawnedBoulderRB.AddForce(InitialForce, ForceMode.Impulse);
    spawnedBoulderRB.AddTorque(InitialTorque, ForceMode.Impulse);
  }

  void IWorldResettable.OnWorldReset()
  {
    for (int i = 0; i < randomSpawnTimes.Length; i++)
    {
      randomSpawnTimes[i] = Random.Range(MinRandomSpawnDelay, MaxRandomSpawnDelay);
    }

    randomSpawnTimeIndex = 0;
    staggerElapsed = 0;
    // Unlike Awake, a reset starts the timer at zero. The first spawn then waits a full interval,
    // plus staggerTime when staggering is on.
    spawnTimerElapsed = 0;
    nextSpawnTime = RandomSpawnTime ? GetRandomSpawnTime() : TimeBetweenSpawns;

    if (pool_boulders != null)
    {
      pool_boulders.Clear();
    }
  }
}
