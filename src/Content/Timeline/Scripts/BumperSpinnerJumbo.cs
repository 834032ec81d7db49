/*
 * Shows or hides the spikes child according to HasSpikes. It also stops the pad's colliders from
 * colliding with the spikes' colliders and centres the pad body's mass on its origin.
 */
using UnityEngine;

public class BumperSpinnerJumbo : MonoBehaviour
{
  [SerializeField]
  private GameObject bumperPad;

  [SerializeField]
  private bool HasSpikes;

  private void OnValidate()
  {
    GetComponentInChildren<Spikes>(true).gameObject.SetActive(HasSpikes);
  }

  private void Awake()
  {
    var spikes = GetComponentInChildren<Spikes>(true);
    spikes.gameObject.SetActive(HasSpikes);

    foreach (var col in bumperPad.GetComponents<Collider>())
    {
      foreach (var spikecol in spikes.GetComponents<Collider>())
      {
        Physics.IgnoreCollision(col, spikecol, true);
      }
    }

    bumperPad.GetComponent<Rigidbody>().centerOfMass = Vector3.zero;
  }
}
