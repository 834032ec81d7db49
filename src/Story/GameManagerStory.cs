using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using Deform;
using MEC;
using System.Collections.Generic;


public class GameManagerStory : GameManager{

	[Header ("Story Level")]
	public float PlayTime = 0.0f; //This is set to 0 whenever the world is reset.
	public ushort WorldResetCount; //Essentially, how many times the player has died or had to reset the world before finally completing the level.
	[HideInInspector] public bool CarrotCaptured = false;
	[HideInInspector] public bool LevelComplete = false; //This is set to true as soon as the level completion sequence begins.
	
	private bool TimerEnabled = false;
	private CoroutineHandle ch_ResetWorldAfterTime;
	private CoroutineHandle ch_CompleteLevel;

	[HideInInspector] public Event_OnTimerStarted OnTimerStarted;
	[HideInInspector] public Event_OnTimerStopped OnTimerStopped;
	
	public static GameManagerStory Instance;
	public int PlayTime_ms{
		get{ return (int)(this.PlayTime * 1000.0f); }
	}


	protected override void Awake(){
		Instance = this;
		base.Awake();
		
		//Figure out what the current level index and world index are for this level based on the sceneName
		try{
			this.levelIndex = int.Parse(SceneManager.GetActiveScene().name.Remove(0, 6));
			this.worldIndex = LevelManager.GetStoryLevelWorldIndex(this.levelIndex);
		} catch {
			this.levelIndex = 0;
			this.worldIndex = 1;
		}
		
		PrefabHandler.GetPrefab("Prefabs/Level/TimeAttackGhost").transform.parent = transform;
	}

	protected override void Start(){
		base.Start();
		
		//Write the currently played level index to the save file
		SaveLoad.LastPlayedStoryLevel = this.LevelIndex;
		SaveLoad.Save(SBMFileType.SaveData);
		
		//Play the theme for the story world the current level belongs to
		AudioManager.Instance.PlayTheme((SongType)this.worldIndex, true);
		
		TrackingCamera.Instance.ScheduleCenterOnTargets();
		ResetStoryWorld(false);
	}

	void Update(){
		if (!this.LevelComplete && this.TimerEnabled && Player.PlayerCount > 0){
			if (!NetworkManager.Instance.IsPlayingOnline || !NetworkManager.Instance.IsTimingOut){
				this.PlayTime += Time.deltaTime;
				this.PlayTime = Mathf.Clamp(this.PlayTime, 0, 362439f);
			}
		}
		
		//Check for world reset button
		if (ResetButtonIsDown()){
			if (!UIManager.Instance.GameIsPaused){
				if (!UIManager.Instance.TransitionInProgress){
					if (!UIScreenStoryMode.Instance.IsUnpausing){
						if (!UIScreenStoryMode.Instance.ResettingLevel 
						    && !this.LevelComplete
						    ){ //This extra check is here because if a player respawns and presses reset at the same time, or somehow triggers a reset while they're pressing reset, then the world resets a frame later immediately after resetting, which is just weird behavior.
							ResetStoryWorld(true);
						}
					}
				}
			}
		}
	}
	
	public void ResetStoryWorld(bool incrementWorldResetCount){
		if (incrementWorldResetCount){ this.WorldResetCount += 1; }
		UnityEngine.Random.InitState(this.WorldResetCount);
		WorldResetHandler.ResetWorld();
		Timing.KillCoroutines(ch_ResetWorldAfterTime);
		Timing.KillCoroutines(ch_CompleteLevel);
		Time.timeScale = 1.0f;
		TimerEnabled = false;
		LevelComplete = false;
		CarrotCaptured = false;
		UIManager.Instance.PauseAllowed = true;

		this.PlayTime = 0.0f;
		
		//Ugly special case, but alternate spawn points on reset world if there are 2 players and 2 spawn flags, so each player gets a different spawn point each reset world attempt.
		if (Player.PlayerCount == 2){
			int newPlayerIndex = ((this.WorldResetCount % 2) + 1);
			PlayerSpawnFlag.AllSpawnFlags[0].PlayerIndex = newPlayerIndex;
			PlayerSpawnFlag.AllSpawnFlags[1].PlayerIndex = (newPlayerIndex == 1 ? 2 : 1);
		} else {
			PlayerSpawnFlag.AllSpawnFlags[0].PlayerIndex = 1;
		}
		
		Player.RespawnAll();
		Player.SetAllFrozen(true);
		Player.SetAllInputEnabledAfterTime(0.5f);

		Debug.Log("GameManagerStory: Reset world (WorldResetCount = " + this.WorldResetCount + ", LevelIndex = " + this.levelIndex + ", PlayerCount = " + Player.PlayerCount + ")");
	}
	
	void SetTimerEnabled(bool enabled){
		if ((enabled) && (Player.DeadPlayerCount > 0)){
			return;
		}
		
		//Update timer status
		this.TimerEnabled = enabled;
		if (enabled){
			if (this.OnTimerStarted != null){ this.OnTimerStarted.Invoke(); } //Make ingame changes when the timer is started
		} else {
			if (this.OnTimerStopped != null){ this.OnTimerStopped.Invoke(); } //Make ingame changes when the timer is stopped
		}
	}

	IEnumerator<float> _CompleteLevel(){
		SetTimerEnabled(false);
		UIManager.Instance.PauseAllowed = false;
		this.LevelComplete = true;
		Player.SetAllInputEnabled(false);
		
		//Wait for the wormhole to suck in the player(s)
		while (Wormhole.Instance.IsSuckingIn || Wormhole.Instance.IsClosing){
			yield return Timing.WaitForOneFrame;
		}
		
		bool badgeWasUnlocked = false;
		
		//Unlock the story level completion badge
		if (!SaveLoad.BadgeIsUnlocked(this.LevelIndex, BadgeType.Completion)){
			SaveLoad.SetBadgeUnlocked_CampaignLevel(this.LevelIndex, BadgeType.Completion);
			badgeWasUnlocked = true;
			SendEventToAnalytics_BadgeUnlocked(BadgeType.Completion);
		}
		
		//Unlock the coop story level completion badge
		if (!SaveLoad.BadgeIsUnlocked(this.LevelIndex, BadgeType.CoopCompletion) && Player.PlayerCount == 2){
			SaveLoad.SetBadgeUnlocked_CampaignLevel(this.LevelIndex, BadgeType.CoopCompletion);
			badgeWasUnlocked = true;
			SendEventToAnalytics_BadgeUnlocked(BadgeType.CoopCompletion);
		}
		
		//Unlock the carrot hunt badge
		bool carrotBadgeWasAlreadyUnlocked = SaveLoad.BadgeIsUnlocked(this.LevelIndex, BadgeType.Carrot);
		if (this.CarrotCaptured && !carrotBadgeWasAlreadyUnlocked){
			SaveLoad.SetBadgeUnlocked_CampaignLevel(this.LevelIndex, BadgeType.Carrot);
			badgeWasUnlocked = true;
			SendEventToAnalytics_BadgeUnlocked(BadgeType.Carrot);
		}
		
		//Unlock the time attack medal
		bool timeAttackBadgeWasAlreadyUnlocked = SaveLoad.BadgeIsUnlocked(this.LevelIndex, BadgeType.TimeAttack);
		if (this.PlayTime_ms < LevelManager.StoryLevels[this.LevelIndex].TimeAttack_ms && !timeAttackBadgeWasAlreadyUnlocked){
			SaveLoad.SetBadgeUnlocked_CampaignLevel(this.LevelIndex, BadgeType.TimeAttack);
			badgeWasUnlocked = true;
			SendEventToAnalytics_BadgeUnlocked(BadgeType.TimeAttack);
		}
		
		//Overwrite the best recorded level completion time if needed
		int storyLevelTimeRecord_ms = SaveLoad.GetStoryLevelTimeRecord_ms(this.LevelIndex);
		if (this.PlayTime_ms < storyLevelTimeRecord_ms || storyLevelTimeRecord_ms <= 0){
			SaveLoad.SetCampaignLevelTimeRecord(this.LevelIndex, this.PlayTime_ms);
			badgeWasUnlocked = true;
		}

		//Write the data to the save file if a badge was unlocked
		if (badgeWasUnlocked){
			SaveLoad.Save(SBMFileType.SaveData);
		}

		//Display the complete level screen
		//This has to run after the story level completion badge is unlocked
		UIScreenStoryMode.Instance.OnLevelEnded();
		
		Dictionary<string, object> completionEventParameters = new Dictionary<string, object>{
			{"Level", SceneManager.GetActiveScene().name},
			{"CompletionTime",  PlayTime_ms.ToString()},
			{"PlayerCount", Player.PlayerCount.ToString()}
		};
		Analytics.CustomEvent("LevelComplete", completionEventParameters);
	}
	
	void SendEventToAnalytics_BadgeUnlocked(BadgeType badge){
		Dictionary<string, object> completionEventParameters = new Dictionary<string, object>{
			{"Level", SceneManager.GetActiveScene().name},
			{"BadgeType", badge.ToString()},
			{"PlayerCount", Player.PlayerCount.ToString()}
		};
		Analytics.CustomEvent("BadgeUnlock", completionEventParameters);
	}

	public void OnWormholeSuckedInCarrot(){
		this.CarrotCaptured = true;
		UIScreenStoryMode.Instance.OnCarrotCollected();
	}
	
	public void CompleteLevel(){
		ch_CompleteLevel = Timing.RunCoroutine(_CompleteLevel().CancelWith(gameObject));
	}
	
	public override void OnPlayerDeath(Player player, DeathType deathType){
		SetTimerEnabled(false);
		Wormhole.Instance.Close();
		
		//Determine the screen fade in delay length based on how the player died
		float screenFadeInDelay = 0.0f;
		switch(deathType){
			case DeathType.Falling:
				screenFadeInDelay = 2.0f;
				break;
			case DeathType.Drowning:
				screenFadeInDelay = 3.0f;
				break;
			case DeathType.BrokenNeck:
				screenFadeInDelay = 2.0f;
				break;
			case DeathType.Impalement:
				screenFadeInDelay = 3.0f;
				break;
			case DeathType.Explosion:
				screenFadeInDelay = 3.0f;
				break;
			case DeathType.Burning:
				screenFadeInDelay = 3.0f;
				break;
		}

		//If all non-wormhole-captured players are dead, fade/restart the world
		if (Player.DeadPlayerCount + Player.WormholeCapturedPlayerCount == Player.PlayerCount){
			Timing.KillCoroutines(ch_ResetWorldAfterTime);
			ch_ResetWorldAfterTime = Timing.RunCoroutine(_ResetWorldAfterTime(screenFadeInDelay, true).CancelWith(gameObject));
			return;
		} else { 
			//else, if there are still more than zero players alive, only disable this player's tracking camera target.
			player.CamTarget.SetTrackingEnabledAfterTime(false, screenFadeInDelay);
		}
	}
	
	IEnumerator<float> _ResetWorldAfterTime(float seconds, bool incrementWorldResetIndex){
		yield return Timing.WaitForSeconds(seconds);
		ResetStoryWorld(incrementWorldResetIndex);
	}
	
	public override void OnPlayerFirstInput(Player player){
		if (!this.TimerEnabled){
			Player.SetAllFrozen(false);
			SetTimerEnabled(true);
		}
	}
}
