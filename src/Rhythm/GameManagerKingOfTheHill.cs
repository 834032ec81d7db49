/*
 * King-of-the-hill game manager that stores, per player, whether that player is in the zone.
 * Instance finds the scene's manager on first use and caches it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Deform;
using MEC;
using Rewired;

public class GameManagerKingOfTheHill : GameManager{
	
	[Header ("Game")]
	[SerializeField] private bool[] PlayerInZone = new bool[SBMConstants.MAX_PLAYER_COUNT];
	
	private static GameManagerKingOfTheHill _instance;
	public static GameManagerKingOfTheHill Instance{
		get{
			if (_instance == null){
				_instance = (GameManagerKingOfTheHill)FindObjectOfType(typeof(GameManagerKingOfTheHill));
			}
			
			return _instance;
		}
	}




	private void Update(){
		
	}
	
	public void SetPlayerInZone(int playerIndex, bool inZone){
		// playerIndex is 1-based: player 1 writes slot 0, and 0 or a value above the array length
		// throws.
		PlayerInZone[playerIndex - 1] = inZone;
	}
}
