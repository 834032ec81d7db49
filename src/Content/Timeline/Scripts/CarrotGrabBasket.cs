/*
 * Counts the carrots inside a box volume placed relative to this basket, once per physics step.
 * FixedUpdate rebuilds the carrot list from a box overlap, skipping the basket's own colliders.
 * CarrotCount reports the size of that list as of the last step.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CarrotGrabBasket : MonoBehaviour, IWorldResettable
{
  [Header("Carrot Grab Basket")]
  public Team Team;

  [SerializeField]
  List<Carrot> carrots = new List<Carrot>();

  [SerializeField]
  private Vector3 volumeExtents;

  [SerializeField]
  private Vector3 volumeOffset;

  /// <summary>
  /// The offset runs along the basket's own axes, so the box moves and turns with it.
  /// </summary>
  private Vector3 OverlapBoxOrigin => transform.position +
      (transform.right * volumeOffset.x) +
      (transform.up * volumeOffset.y) +
      (transform.forward * volumeOffset.z);

  /// <summary>
  /// This buffer is static and shared by every basket, so overlaps beyond 256 colliders are not
  /// seen.
  /// </summary>
  static Collider[] overlapBoxColliders = new Collider[256];

  Collider[] selfColliders;

  public int CarrotCount
  {
    get { return carrots.Count; }
  }

  private void OnDrawGizmos()
  {
    Gizmos.color = Color.red;
    Matrix4x4 matrix = Matrix4x4.TRS(OverlapBoxOrigin, transform.rotation, volumeExtents);
    Matrix4x4 original = Gizmos.matrix;
    Gizmos.matrix *= matrix;
    Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
    Gizmos.matrix = original;
  }

  private void Awake()
  {
    selfColliders = GetComponentsInChildren<Collider>();
  }

  private void FixedUpdate()
  {
    carrots.Clear();

    // volumeExtents is the full box size, as the gizmo shows, so half of it is passed as the
    // half-extents.
    int count = Physics.OverlapBoxNonAlloc(
        OverlapBoxOrigin,
        volumeExtents / 2,
        overlapBoxColliders,
        transform.rotation,
        LayerHelper.DefaultMask,
        QueryTriggerInteraction.Ignore
    );

    for (int i = 0; i < count; i++)
    {
      if (!selfColliders.Contains(overlapBoxColliders[i]))
      {
        // The parent lookup lets any child collider of a carrot count for that carrot.
        var carrot = overlapBoxColliders[i].GetComponentInParent<Carrot>();

        if (carrot != null)
        {
          carrots.AddDistinct(carrot);
        }
      }
    }
  }

  void IWorldResettable.OnWorldReset()
  {
    carrots.Clear();
  }
}
