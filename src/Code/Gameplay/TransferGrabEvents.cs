/*
 * Relays grab and release events from this object to every IPlayerGrabbable component on
 * TransferTo. This lets this object pass the grabs it receives on to another object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class TransferGrabEvents : MonoBehaviour, IPlayerGrabbable
{
	public GameObject TransferTo;

	public void OnGrabbedByPlayer(Player grabbedBy)
	{
		Component[] grabbableComps = TransferTo.GetComponents(typeof(IPlayerGrabbable));
		foreach (IPlayerGrabbable component in grabbableComps)
		{
			component.OnGrabbedByPlayer(grabbedBy);
		}
	}

	public void OnReleasedByPlayer(Player releasedBy)
	{
		Component[] grabbableComps = TransferTo.GetComponents(typeof(IPlayerGrabbable));
		foreach (IPlayerGrabbable component in grabbableComps)
		{
			component.OnReleasedByPlayer(releasedBy);
		}
	}
}
