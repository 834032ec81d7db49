/*
 * In the editor, copies the static NetworkRigidbody registry into serialized lists sorted by Id,
 * so the registered bodies and their ids can be viewed in the inspector.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class NetworkRigidbodyDebugger : MonoBehaviour
{
  [SerializeField] List<NetworkRigidbody> AllNetworkRigidbodies;
  [SerializeField] List<short> AllNetworkRigidbodiesIds;

  private void Awake()
  {
    AllNetworkRigidbodies = new List<NetworkRigidbody>();
    AllNetworkRigidbodiesIds = new List<short>();
  }

  private void FixedUpdate()
  {
    // The lists are refreshed only when the registry's size changes, so an id change with no
    // change in count is not shown.
    if (Application.isEditor && AllNetworkRigidbodies.Count != NetworkRigidbody.AllNetworkRigidbodies.Count)
    {
      AllNetworkRigidbodies.Clear();
      AllNetworkRigidbodiesIds.Clear();
      AllNetworkRigidbodies.AddRange(NetworkRigidbody.AllNetworkRigidbodies);
      AllNetworkRigidbodiesIds.AddRange((from n in NetworkRigidbody.AllNetworkRigidbodies select n.Id));

      AllNetworkRigidbodies = (from n in AllNetworkRigidbodies orderby n.Id select n).ToList();
      AllNetworkRigidbodiesIds = (from i in AllNetworkRigidbodiesIds orderby i select i).ToList();
    }
  }
}
