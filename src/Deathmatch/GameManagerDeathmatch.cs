/*
 * Runs deathmatch rounds. Start turns the chosen item spawn rate into a pickup timer range and
 * starts the first round. RestartRound resets the world and players, gives each player
 * LivesPerRound lives and runs a 3-second frozen countdown. OnPlayerDeath takes a life, then
 * either respawns the player or stops tracking them, and once at most one player has lives left it
 * ends the round with the player who has the most lives. While the round is live, Update spawns
 * weighted-random pickups on free spawn points. PlayerLivesRemaining is indexed by PlayerIndex -
 * 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Deform;
using MEC;
using Rewired;
using SBM.UI.Screens;


public class GameManagerDeathmatch : GameManager{

	[Header ("Spawn Times")]
	[SerializeField] private float RagdollDespawnAfter = 2f; //How many seconds until killed player's ragdoll is removed from the level.
	[SerializeField] private float PlayerRespawnAfter = 3f; //How many seconds until killed players are respawned at one of the spawn flags. 
	[Header ("Game Parameters")]
	public int LivesPerRound = 10; //On round restart, the number of times each player is allowed to die on this level before being eliminated.
	private CoroutineHandle ch_endRound;
	
	[HideInInspector] public bool RoundOver = false;

	[Header ("Pickups")]
	[SerializeField] private bool PickupsEnabled = true;
	[SerializeField] private int MaxAllowedPickups = 2;
	[SerializeField] private float Pickups_MinSpawnTime = 5.0f;
	[SerializeField] private float Pickups_MaxSpawnTime = 20.0f;

	[Header ("Current Round Data")]
	[SerializeField] private List<int> PlayerLivesRemaining;
	[SerializeField] private DeathmatchItemSpawnRate itemSpawnRate;
	[SerializeField] private List<ItemSpawnData> ItemsSpawnData;
	[SerializeField] private float pickups_nextSpawnTime;
	[SerializeField] private float pickups_spawnTimerElapsed;
	[SerializeField] private List<ItemPickupTrigger> SpawnedPickups = new List<ItemPickupTrigger>();

	private static GameManagerDeathmatch _instance;
	public static GameManagerDeathmatch Instance{
		get{
			if (_instance == null){
				// Unity's null check also treats a destroyed manager as null, so a later access
				// searches the scene again.
				_instance = (GameManagerDeathmatch)FindObjectOfType(typeof(GameManagerDeathmatch));
			}
			
			return _instance;
		}
	}


	protected override void Awake(){
		base.Awake();
		// Reads one character at position 11 of the scene name as the world number. For example, a
		// twelfth character of '2' gives worldIndex 2. The name must be at least 12 characters
		// long and that character must be a digit, or int.Parse throws.
		this.worldIndex = int.Parse(SceneManager.GetActiveScene().name.Substring(11, 1));
	}


	protected override void Start(){
		base.Start();
		
		// These values override the Inspector range. Off stops Update from ever calling
		// UpdatePickupSpawning, and default keeps the Inspector values.
		switch(this.itemSpawnRate){
		   case DeathmatchItemSpawnRate.Off:
      			PickupsEnabled = false;
				break;
			case DeathmatchItemSpawnRate.Slow:
				Pickups_MinSpawnTime = 8.0f;
				Pickups_MaxSpawnTime = 23.0f;
				break;
			case DeathmatchItemSpawnRate.Normal:
				Pickups_MinSpawnTime = 5.0f;
				Pickups_MaxSpawnTime = 15.0f;
				break;
			case DeathmatchItemSpawnRate.Fast:
				Pickups_MinSpawnTime = 2.0f;
				Pickups_MaxSpawnTime = 10.0f;
				break;
			default:
				break;
		}

		TrackingCamera.Instance.ScheduleCenterOnTargets();
		RestartRound();
	}

	void Update(){
		if (PickupsEnabled && !RoundOver){
			UpdatePickupSpawning();
		}
	}

	public void RestartRound(){
		this.RoundOver = false;
		WorldResetHandler.ResetWorld();
		PlayerSpawnFlag.ShuffleFlags();
		Player.ClearAllPendingRespawns();
		Player.ClearAllPendingRagdollDespawns();
		Player.RespawnAll();
		// Players stay frozen and without input until _StartRoundAfterCountdown releases them.
		Player.SetAllFrozen(true);
		Player.SetAllInputEnabled(false);
		Player.SetAllCrunchyNecks(true);
		Player.SetAllSweatyHands(true);
		// One entry per player. For example, 3 players with LivesPerRound 10 gives [10, 10, 10].
		PlayerLivesRemaining = new List<int>();
		for (int i = 0; i < Player.PlayerCount; i++){
			PlayerLivesRemaining.Add(LivesPerRound);
		}
		pickups_nextSpawnTime = UnityEngine.Random.Range(this.Pickups_MinSpawnTime, this.Pickups_MaxSpawnTime);
		UIScreenDeathmatch.Instance.OnRoundRestart();
		
		Timing.RunCoroutine(_StartRoundAfterCountdown().CancelWith(this.gameObject));
	}


	
	public override void OnPlayerDeath(Player player, DeathType deathType){
		// Deaths during the 2-second end delay don't change lives or pick another winner.
		if (RoundOver){
			return;
		}
		
		// The clamp keeps an eliminated player's count at 0 if they die again.
		PlayerLivesRemaining[player.PlayerIndex - 1] = Mathf.Clamp(PlayerLivesRemaining[player.PlayerIndex - 1] - 1, 0, 999);
		UIScreenDeathmatch.Instance.OnPlayerLifeDecrement(player.PlayerIndex, PlayerLivesRemaining[player.PlayerIndex - 1]);
		if (PlayerLivesRemaining[player.PlayerIndex - 1] > 0){
			player.RespawnAtRandomAvailableFlag(this.PlayerRespawnAfter);
		} else {
			player.CamTarget.SetTrackingEnabledAfterTime(false, 2.0f);
		}

		// The ragdoll despawns whether or not the player respawns.
		player.Ragdoll.DespawnAfterTime(this.RagdollDespawnAfter);
		
		//If we've eliminated all but one player, end the round.
		if (PlayerLivesRemaining.Where(n => n > 0).Count() <= 1){
			// Keeps the first index with the strictly highest lives. For example, [0, 4, 0] gives
			// livesLeft 4 and index 2. If every count is 0, the index stays 0, no player matches
			// it and winner is null.
			int playerIndex_mostLivesLeft = 0;
			int livesLeft = 0;
			for (int i = 0; i < Player.PlayerCount; i++){
				if (PlayerLivesRemaining[i] > livesLeft){
					livesLeft = PlayerLivesRemaining[i];
					playerIndex_mostLivesLeft = i + 1;
				}
			}
			Player winner = Player.AllPlayers.Where(p => p.PlayerIndex == playerIndex_mostLivesLeft).FirstOrDefault();
			ch_endRound = Timing.RunCoroutine(_EndRound(winner));
		}
	}
	
	IEnumerator<float> _StartRoundAfterCountdown(){
		Player.SetAllFrozen(true);
		yield return Timing.WaitForSeconds(3.0f);
		Player.SetAllFrozen(false);
		Player.SetAllInputEnabled(true);
	}

	/// <summary>
	/// Setting RoundOver first stops pickup spawning and death handling at once. Input is disabled
	/// only after the delay.
	/// </summary>
	IEnumerator<float> _EndRound(Player winner){
		this.RoundOver = true;
		yield return Timing.WaitForSeconds(2.0f);
		Player.SetAllInputEnabled(false);
		UIScreenDeathmatch.Instance.OnRoundEnd(winner);
	}
	
	/// <summary>
	/// There is no upper clamp and no RoundOver check, and the UI gets the new total.
	/// </summary>
	public void AddLivesToPlayer(Player p, int livesToAdd){
		PlayerLivesRemaining[p.PlayerIndex - 1] += livesToAdd;
		UIScreenDeathmatch.Instance.OnPlayerLifeIncrement(p.PlayerIndex, PlayerLivesRemaining[p.PlayerIndex - 1]);
	}

	void UpdatePickupSpawning(){
		this.pickups_spawnTimerElapsed += Time.deltaTime;
		// The timer restarts and a new target is drawn even when the cap or a lack of free spawn
		// points prevents a spawn, so the next try waits a full new interval.
		if (this.pickups_spawnTimerElapsed >= this.pickups_nextSpawnTime){
			this.pickups_spawnTimerElapsed = 0.0f;
			this.pickups_nextSpawnTime = UnityEngine.Random.Range(this.Pickups_MinSpawnTime, this.Pickups_MaxSpawnTime);
			
			//Spawn a random item used in the current game mode when the spawn timer elapses
			if (SpawnedPickups.Count < this.MaxAllowedPickups){
				List<ItemSpawnPoint> availableSpawnPoints = FindObjectsOfType<ItemSpawnPoint>().Where(p => p.OccupyingItemPickupTrigger == null).ToList();
				if (availableSpawnPoints.Count > 0){
					ItemSpawnPoint spawnPoint_chosen = availableSpawnPoints[UnityEngine.Random.Range(0, availableSpawnPoints.Count)];
					ItemPickupTrigger pickup_prefab = ChooseItemPickupTriggerFromLottery();
					ItemPickupTrigger pickup_inst = Object.Instantiate(pickup_prefab);
					pickup_inst.transform.position = spawnPoint_chosen.transform.position;
					spawnPoint_chosen.OccupyingItemPickupTrigger = pickup_inst;
					// This entry counts toward MaxAllowedPickups until the pickup is destroyed and
					// the RemoveAll below drops it.
					SpawnedPickups.Add(pickup_inst);
					
				}
			}
		}
		//Conveniently clean up any destroyed references in the list of spawned pickups
		SpawnedPickups.RemoveAll(p => (p == null));
	}
	
	/// <summary>
	/// Weighted lottery that adds each prefab SpawnPriority times. For example, A at 3 and B at 1
	/// gives [A, A, A, B], so A wins 3 times in 4. At least one positive priority is needed for the
	/// list to have an element to pick.
	/// </summary>
	ItemPickupTrigger ChooseItemPickupTriggerFromLottery(){
		List<ItemPickupTrigger> options = new List<ItemPickupTrigger>();
		for (int i = 0; i < ItemsSpawnData.Count; i++){
			for (int j = 0; j < ItemsSpawnData[i].SpawnPriority; j++){
				options.Add(ItemsSpawnData[i].Prefab);
			}
		}
		
		return options[UnityEngine.Random.Range(0, options.Count)];
	}
}
