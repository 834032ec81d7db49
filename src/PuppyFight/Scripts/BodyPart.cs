using System.Collections.Generic;
using UnityEngine;

// One limb of a PlayerBody (a Player or its ragdoll): caches the limb's physics parts and passes hits on to its body
public class BodyPart : MonoBehaviour, IPlayerGrabbable, IPlayerKickable
{
	public BodyPartType PartType;

	public PlayerBody AttachedBody { get; private set; }
	public Rigidbody AttachedRigidbody { get; private set; }
	public Collider AttachedCollider { get; private set; }
	public NetworkRigidbody AttachedNetworkRigidbody { get; private set; }
	public Flammable AttachedFlammable { get; private set; }

	// The neck: impaling or crushing the head kills
	public bool IsCritical { get { return PartType == BodyPartType.Head; } }

	// Players currently holding on to this limb
	readonly List<Player> grabbedByPlayers = new List<Player>();
	static readonly List<Player> releaseList = new List<Player>();

	void Awake()
	{
		if (AttachedBody == null)
			CacheComponents();
	}

	public void CacheComponents()
	{
		AttachedBody = GetComponentInParent<PlayerBody>();
		AttachedCollider = GetComponent<Collider>();
		AttachedRigidbody = GetComponent<Rigidbody>();
		if (AttachedRigidbody == null && AttachedCollider != null)
			AttachedRigidbody = AttachedCollider.attachedRigidbody;
		AttachedNetworkRigidbody = GetComponent<NetworkRigidbody>();
		AttachedFlammable = GetComponent<Flammable>();
	}

	public void InflictBleeding(Vector3 position, Vector3 direction, float startDelay, int emissionCount, float startSpeed)
	{
		if (AttachedBody != null)
			AttachedBody.SpawnBlood(position, direction, startDelay, emissionCount, startSpeed);
	}

	// Makes every player holding this limb let go
	public void ClearGrabbedByPlayers()
	{
		releaseList.Clear();
		releaseList.AddRange(grabbedByPlayers);
		grabbedByPlayers.Clear();

		foreach (Player player in releaseList)
		{
			if (player != null && AttachedRigidbody != null && player.arms.GetGrabbedRigidbody() == AttachedRigidbody)
				player.arms.DestroyGrabJoint();
		}
		releaseList.Clear();
	}

	public void OnGrabbedByPlayer(Player grabbedBy)
	{
		if (!grabbedByPlayers.Contains(grabbedBy))
			grabbedByPlayers.Add(grabbedBy);
	}

	public void OnReleasedByPlayer(Player releasedBy)
	{
		grabbedByPlayers.Remove(releasedBy);
	}

	void IPlayerKickable.OnKicked(Player kicker, Vector3 point, Vector3 direction, Vector3 normal)
	{
		if (AttachedBody is Player player && player != kicker)
			player.OnBodyPartKicked(kicker, PartType);
	}
}
