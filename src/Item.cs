using UnityEngine;

// Something a player can be given (picked up from an ItemPickupTrigger or handed out by a game mode)
public abstract class Item : MonoBehaviour
{
	private Player itemOwner;

	// Setting the owner hands the item over to that player
	public Player ItemOwner
	{
		get { return itemOwner; }
		set
		{
			itemOwner = value;
			if (itemOwner != null)
				OnGivenToOwner();
		}
	}

	public abstract void OnGivenToOwner();
}
