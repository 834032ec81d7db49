/*
 * A trigger volume that hides any entering object carrying a Boulder.
 */
using UnityEngine;

public class BoulderDeactivator : MonoBehaviour
{
  private void OnTriggerEnter(Collider col)
  {
    if (col.GetComponent<Boulder>() != null)
    {
      col.gameObject.SetActive(false);
    }
  }
}
