/*
 * Swings this transform about Z along a looping curve and launches carrots along its current up
 * axis at random intervals. Live carrots are tracked so that spawning stops while MaxCarrots of
 * them exist. Destroyed carrots drop out of the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CarrotSpawner : MonoBehaviour
{
  [SerializeField]
  private GameObject CarrotPrefab;
  [SerializeField]
  private AnimationCurve TimeVsRot;

  [SerializeField]
  private float MinRandomSpawnDelay = 1f;

  [SerializeField]
  private float MaxRandomSpawnDelay = 1.5f;

  [SerializeField]
  private int MaxCarrots = 4;

  [Header("Spawn Parameters")]
  [SerializeField]
  private float InitialForce;
  [SerializeField]
  private float InitialTorque;

  private float spawnTimerElapsed;
  private List<GameObject> SpawnedCarrots = new List<GameObject>();
  private float nextSpawnTime;
  private float elapsed;

  // Start is called before the first frame update
  void Start()
  {
    nextSpawnTime = Random.Range(MinRandomSpawnDelay, MaxRandomSpawnDelay);
    // Starting the timer at the delay lets the first Update spawn immediately.
    spawnTimerElapsed = nextSpawnTime;
  }

  // Update is called once per frame
  void Update()
  {
    spawnTimerElapsed += Time.deltaTime;

    if (spawnTimerElapsed >= nextSpawnTime && SpawnedCarrots.Count < MaxCarrots)
    {
      spawnTimerElapsed = 0;
      nextSpawnTime = Random.Range(MinRandomSpawnDelay, MaxRandomSpawnDelay);
      Spawn();
    }

    SpawnedCarrots = SpawnedCarrots.Distinct().ToList();
    // Destroyed carrots compare equal to null, so removing them frees their slots toward
    // MaxCarrots.
    SpawnedCarrots.RemoveAll(c => c == null);

    elapsed += Time.deltaTime;
    // The loop length is the time of the last key, and elapsed restarts at zero once it reaches
    // that time.
    if (elapsed >= TimeVsRot.keys.Last().time)
    {
      elapsed = 0;
    }
    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, TimeVsRot.Evaluate(elapsed));
  }

  private void Spawn()
  {
    GameObject spawnedCarrot = PrefabHandler.GetPrefab(CarrotPrefab);
    spawnedCarrot.transform.position = transform.position;
    spawnedCarrot.transform.rotation = transform.rotation;
    // The launch direction follows the swing, since transform.up tilts with the curve angle.
    spawnedCarrot.GetComponent<Rigidbody>().AddForce(InitialForce * transform.up, ForceMode.Impulse);
    spawnedCarrot.GetComponent<Rigidbody>().AddRelativeTorque(InitialTorque * new Vector3(1, 1, 0), ForceMode.Impulse);
    SpawnedCarrots.Add(spawnedCarrot);
  }
}
