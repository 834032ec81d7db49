/*
 * Fills a sky with MaxClouds randomly chosen, randomly scaled cloud prefabs. Each cloud is
 * parented to this object and placed on the "RenderClouds" layer. Every frame, each cloud moves
 * along this object's right axis. Once a cloud reaches the end box's center x, it wraps back to
 * the start box's center x with a new random y, z and scale. The box bounds are cached in
 * OnEnable, which runs before Start uses them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloudSpawner : MonoBehaviour
{
  [Header("Objects")]
  [SerializeField]
  private List<GameObject> CloudPrefabs;

  [SerializeField]
  private BoxCollider StartBounds;

  [SerializeField]
  private BoxCollider EndBounds;

  /// <summary>
  /// Start appends to this list, so any clouds already assigned here are also moved and wrapped by
  /// Update.
  /// </summary>
  [SerializeField]
  private List<GameObject> SpawnedClouds;

  [Header("Spawned clouds")]
  [SerializeField]
  private int MaxClouds = 20;

  public float CloudMoveSpeed = 2f;

  [SerializeField]
  private float MinCloudScale = 1f;

  [SerializeField]
  private float MaxCloudScale = 3f;

  private Vector3 startBoundsCenter;
  private Vector3 startBoundsMin;
  private Vector3 startBoundsMax;
  private Vector3 endBoundsCenter;
  private Vector3 endBoundsMin;
  private Vector3 endBoundsMax;

  private void OnEnable()
  {
    startBoundsMin = StartBounds.bounds.min;
    startBoundsMax = StartBounds.bounds.max;
    startBoundsCenter = StartBounds.bounds.center;

    endBoundsMin = EndBounds.bounds.min;
    endBoundsMax = EndBounds.bounds.max;
    endBoundsCenter = EndBounds.bounds.center;
  }

  // Start is called before the first frame update
  void Start()
  {
    for (int i = 0; i < MaxClouds; i++)
    {
      // Initial positions span from the start box's minimum to the end box's maximum, so the
      // clouds begin scattered across the whole path rather than bunched at the start.
      Vector3 randomPos = new Vector3(Random.Range(startBoundsMin.x, endBoundsMax.x),
        Random.Range(startBoundsMin.y, endBoundsMax.y),
        Random.Range(startBoundsMin.z, endBoundsMax.z));

      // The integer Random.Range excludes its upper bound, so any index from 0 to Count - 1 can be
      // picked.
      var spawnedCloud = Instantiate(CloudPrefabs[Random.Range(0, CloudPrefabs.Count)], randomPos, transform.rotation);
      spawnedCloud.transform.parent = transform;
      spawnedCloud.transform.localScale = Vector3.one * Random.Range(MinCloudScale, MaxCloudScale);
      spawnedCloud.layer = LayerMask.NameToLayer("RenderClouds");

      SpawnedClouds.Add(spawnedCloud);
    }
  }

  // Update is called once per frame
  void Update()
  {
    foreach (GameObject cloud in SpawnedClouds)
    {
      cloud.transform.position += transform.right * CloudMoveSpeed * Time.deltaTime;
      // The wrap test compares world x only.
      if (cloud.transform.position.x >= endBoundsCenter.x)
      {
        cloud.transform.position = new Vector3(startBoundsCenter.x, Random.Range(
          startBoundsMin.y, startBoundsMax.y), Random.Range(startBoundsMin.z, startBoundsMax.z));

        cloud.transform.localScale = Vector3.one * Random.Range(MinCloudScale, MaxCloudScale);
      }
    }
  }
}
