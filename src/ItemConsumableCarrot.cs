/*
 * When given to its owner, it grants that owner extra lives in a deathmatch game, then removes
 * only this component.
 */
using UnityEngine;

public class ItemConsumableCarrot : ItemConsumable
{
	[Header("ItemConsumableCarrot")]
	[SerializeField] private int LivesToAdd = 1;

	public override void OnGivenToOwner()
	{
		if(GameManagerDeathmatch.Instance != null)
			GameManagerDeathmatch.Instance.AddLivesToPlayer(ItemOwner, LivesToAdd);

		Destroy(this);
	}
}
