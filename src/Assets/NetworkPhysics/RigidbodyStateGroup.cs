using System.Collections.Generic;

// A set of network rigidbodies, each with one state, in the order they were added
public class RigidbodyStateGroup
{
	public readonly List<NetworkRigidbody> NetworkRigidbodies = new List<NetworkRigidbody>();
	/// <summary>
	/// The list gives the order and the dictionary gives the state. Every method keeps both holding
	/// the same set of bodies.
	/// </summary>
	private readonly Dictionary<NetworkRigidbody, RigidbodyState> states = new Dictionary<NetworkRigidbody, RigidbodyState>();

	public int Count
	{
		get { return NetworkRigidbodies.Count; }
	}

	public bool Contains(NetworkRigidbody nwr)
	{
		return nwr != null && states.ContainsKey(nwr);
	}

	public RigidbodyState GetState(NetworkRigidbody nwr)
	{
		// Throws KeyNotFoundException for a body that is not in the group; check Contains first.
		return states[nwr];
	}

	// Adds the body, or replaces its state
	public void SetState(NetworkRigidbody nwr, RigidbodyState state)
	{
		if (!states.ContainsKey(nwr))
			NetworkRigidbodies.Add(nwr);
		states[nwr] = state;
	}

	public void RemoveState(NetworkRigidbody nwr)
	{
		if (states.Remove(nwr))
			NetworkRigidbodies.Remove(nwr);
	}

	public void ClearAllStates()
	{
		states.Clear();
		NetworkRigidbodies.Clear();
	}
}
