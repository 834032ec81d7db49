/*
 * Runs the story-mode HUD: the play timer, the pause panel, the level-complete panel with its
 * badge awards, and a network-timeout notice. Awake registers for world resets and calls
 * ResetStoryUI. That method snapshots the local and remote badge data and the previous time record
 * before the level is played. When the level ends, _DoEnd compares those snapshots with the run's
 * results to pick which badges are new and whether the next level unlocks, then starts staggered
 * _AwardBadge coroutines. The UIManager hooks (transition, pause, resume, submit) show and hide
 * panels and act on SelectedButton. Each CoroutineHandle is kept so a later call can kill or test
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using MEC;
using SBM.UI.Screens;

/// <summary>
/// Provides accessible components of this screen's UI, such as for editing text values.
/// 
/// All the UI components of Story Mode are stored as children in this GameObject, which take
/// up the full width of the screen.
/// </summary>
public class UIScreenStoryMode : UIScreenGameMode, IWorldResettable {
	////////////////////////////////////////////////////////
	// Serialized Fields

	[SerializeField] private float UI_Bars_LerpDuration = 0.4f;

	[Header("UI Components - Misc")]
	[SerializeField] private UIBars UI_Bars; // Top of screen
	[SerializeField] private Text Text_PlayTime;
	[SerializeField] private Text Text_BarsTitle; // "World 1 - Level 1", "Level Complete!", "Paused", etc.
	[SerializeField] private Text Text_StoryBadgeCount;
	[SerializeField] private UIRectLerper Image_Carrot;
	/// <summary>
	/// Kept so each new badge pulse can kill the one before it.
	/// </summary>
	private CoroutineHandle ch_BadgeCount_TextScalePulse; // "Hermite" version of scaling pulse animation, for being used with UIRectLerpers
	UIButton[] buttons;

	[Header("UI Components - Pause Screen")]
	[SerializeField] private UIRectLerper Panel_Pause;
	[SerializeField] private Text Text_Pause_LevelName;
	[SerializeField] private RectTransform Badge_Pause_Completion;
	[SerializeField] private RectTransform Badge_Pause_Carrot;
	[SerializeField] private RectTransform Badge_Pause_TimeAttack;
	[SerializeField] private UIButton Button_Pause_Resume;
	[SerializeField] private UIButton Button_Pause_Menu;
	[SerializeField] private RectTransform Panel_Networking;
	private CoroutineHandle ch_PanelPauseLerp;


	[Header("UI Components - Level Complete")]
	[SerializeField] private UIRectLerper Panel_LC;
	[SerializeField] private Text Text_LC_LevelName;
	[SerializeField] private UIRectLerper Badge_LC_Completion;
	[SerializeField] private UIRectLerper Badge_LC_Carrot;
	[SerializeField] private UIRectLerper Badge_LC_TimeAttack;
	[SerializeField] private UIButton Button_LC_Restart;
	[SerializeField] private UIButton Button_LC_Menu;
	[SerializeField] private UIButton Button_LC_NextLevel;
	[SerializeField] private Image Image_LC_NextLevelArrow;
	[SerializeField] private Image Image_LC_NextLevelLock;
	[SerializeField] private Text Text_LC_NextLevelUnlockRequirement;
	[SerializeField] private Text Text_LC_MoreLevelsComingSoon;
	[SerializeField] private UINetworkRemotePlayerIcon nextLevelLocked_RemotePlayerIcon;
	/// <summary>
	/// These handles let ResetStoryUI stop an end sequence or badge animation that is still
	/// running, and let the properties and submit guards test them.
	/// </summary>
	private CoroutineHandle ch_DoEnd;
	private CoroutineHandle ch_AwardBadge_Completion;
	private CoroutineHandle ch_AwardBadge_Carrot;
	private CoroutineHandle ch_AwardBadge_TimeAttack;
	private CoroutineHandle ch_panel_LC_lerping;
	/// <summary>
	/// Badge data as it stood at the last reset, before this playthrough; _DoEnd treats a badge as
	/// newly earned only if it is missing here.
	/// </summary>
	private BadgeData initialBadgeData_LocalPlayer;
	private BadgeData initialBadgeData_RemotePlayer;
	/// <summary>
	/// Running count shown in the top corner; each awarded badge adds one to it.
	/// </summary>
	private int initial_BadgeCount;
	[SerializeField] private float DelayToAwardBadges = 0.5f; // Allows the score meters to finish moving before displaying the badge animation

	[Header("UI Components - Time Details")]
	[SerializeField] private UIRectLerper Panel_TimeDetails;
	[SerializeField] private Text Text_TimeAttack;
	[SerializeField] private GameObject Panel_NewRecord;
	[SerializeField] private Text Text_TimeRecord;
	[SerializeField] private Text Text_RecordDiff;
	private const float TimerFlashPeriod = 0.3f;
	/// <summary>
	/// int.MaxValue means "no record yet", so no finish time can show as a new record.
	/// </summary>
	private int previousTimeRecord_ms;
	private bool DoTimerTextFlashing;
	private float timerTextFlashElapsed;

	[Header("UI Components - Networking")]
	[SerializeField] private UIRectLerper RectLerper_NetworkTimeout;
	private Text Text_NetworkTimeout;

	[Header("Sound Effects")]
	[SerializeField] private AudioClip SE_BadgeAward;
	private const float BadgeAwardStaggerDelay = 0.4f;

	////////////////////////////////////////////////////////
	// Singleton instancing

	// Static singleton instance.
	private static UIScreenStoryMode _instance;

	// Static singleton property.
	public static UIScreenStoryMode Instance
	{
		// Found on first use, including inactive children, then cached; it is searched for again
		// if the cached object was destroyed and compares equal to null.
		get {
			// Instance required for the first time, we look for it.
			if (_instance == null) {
				_instance = UIManager.Instance.GetComponentInChildren<UIScreenStoryMode>(true);
			}

			return _instance;
		}
	}


	////////////////////////////////////////////////////////
	// Properties

	public bool IsUnpausing { get { return ch_PanelPauseLerp.IsRunning; } }
	/// <summary>
	/// True while the level-complete panel is lerping, which happens both when it slides in at
	/// level end and when ResetStoryUI slides it out.
	/// </summary>
	public bool ResettingLevel { get { return ch_panel_LC_lerping.IsRunning; } }


	////////////////////////////////////////////////////////
	// Unity methods

	void Awake() {
		// Without includeInactive, buttons that are inactive at Awake are not cached and are not
		// recoloured in OnTransitionInStart.
		buttons = GetComponentsInChildren<UIButton>();
		Text_NetworkTimeout = RectLerper_NetworkTimeout.GetComponent<Text>();

		// Registration comes before the first reset, so later world resets call ResetStoryUI again
		// through OnWorldReset.
		WorldResetHandler.RegisterWorldResettable(this);

		ResetStoryUI();
	}

	void Update () {
		Text_PlayTime.text = TimeConverter.ConvertMillisecondsToStopwatchString(GameManagerStory.Instance.PlayTime_ms);

		// Flash the timer text if any players are dead
		if (Player.DeadPlayerCount > 0) {
			// Update timer
			timerTextFlashElapsed += Time.deltaTime;
			// Toggles visibility each time 0.3 s builds up, so one off-and-on blink takes 0.6 s;
			// any time past 0.3 s is dropped when the counter resets.
			if (timerTextFlashElapsed >= TimerFlashPeriod) {
				timerTextFlashElapsed = 0;
				Text_PlayTime.gameObject.SetActive(!Text_PlayTime.gameObject.activeSelf);
			}
		}
		else {
			Text_PlayTime.gameObject.SetActive(true);
		}

		// Networking
		if (NetworkManager.Instance.IsPlayingOnline) {

			// Network Error UI Element
			if (NetworkManager.Instance.IsTimingOut) {
				// The lerp starts only when the panel is fully hidden or shown and idle, so the
				// check does not restart it every frame.
				if (!RectLerper_NetworkTimeout.IsShown() && !RectLerper_NetworkTimeout.IsLerping()) {
					RectLerper_NetworkTimeout.DoLerp(LerpType.In);
				}
			}
			else {
				if (!RectLerper_NetworkTimeout.IsHidden() && !RectLerper_NetworkTimeout.IsLerping()) {
					RectLerper_NetworkTimeout.DoLerp(LerpType.Out);
				}
			}
			// Shows the seconds left before disconnect, rounded to a whole number.
			Text_NetworkTimeout.text = "Lost connection! Retrying... " + Mathf.RoundToInt(NetworkManager.Instance.TimeoutUntilDisconnect);
		}
	}

	public override void OnTransitionInStart() {
		UIManager.Instance.PauseAllowed = true;

		// Apply colours
		Color col = UIManager.Instance.GetWorldColor(GameManagerStory.Instance.WorldIndex);
		// Every cached button, the bars and both panels take the current world's colour; then
		// every panel and the bars start hidden.
		UI_Bars.SetColors(col);
		foreach (UIButton button in buttons) {
			button.SetColor(col);
		}

		// Pause stuff
		Panel_Pause.GetComponent<Image>().color = col;
		Panel_LC.GetComponent<Image>().color = col;

		// Top bar
		Text_BarsTitle.text = "";
		UI_Bars.SetBarState(UIBars.BarState.Hidden);

		Image_Carrot.SetHidden(true);

		// Time details
		Panel_TimeDetails.SetHidden(true);
		Panel_Pause.SetHidden(true);
		Panel_LC.SetHidden(true);

		// Networking
		RectLerper_NetworkTimeout.SetHidden(true);
	}

	public override void OnGamePause() {
		// Pause screen
		ch_PanelPauseLerp = Panel_Pause.DoLerp(LerpType.In);

		// Top bar
		UI_Bars.LerpPosition(UIBars.BarState.Shown, UI_Bars_LerpDuration);
		UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);

		// Time details
		Panel_TimeDetails.DoLerp(LerpType.In);

		// Text
		Text_BarsTitle.text = "Paused!";
		SelectedButton = Button_Pause_Resume;

		// Networking message
		Panel_Networking.gameObject.SetActive(false);
		Panel_Networking.gameObject.SetActive(NetworkManager.Instance.IsPlayingOnline);
	}

	public override void OnGameResume() {
		// Pause screen
		ch_PanelPauseLerp = Panel_Pause.DoLerp(LerpType.Out);

		// Top bar
		UI_Bars.LerpPosition(UIBars.BarState.Hidden, UI_Bars_LerpDuration);
		UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);

		// Time details
		Panel_TimeDetails.DoLerp(LerpType.Out);

		SelectedButton = null;
	}

	public override void OnSubmitButtonPressed() {
		// Input is ignored unless a panel is up, the end sequence has finished and the pause panel
		// is not mid-lerp.
		if (!Panel_Pause.IsShown() && !Panel_LC.IsShown()) {
			return;
		}
		if (ch_DoEnd.IsRunning) {
			return;
		}
		if (ch_PanelPauseLerp.IsRunning) {
			return;
		}

		// Resume
		if (SelectedButton == Button_Pause_Resume) {
			UIManager.Instance.ResumeGame();
		}

		// Exit to menu, pause
		if (SelectedButton == Button_Pause_Menu) {
			Panel_Pause.DoLerp(LerpType.Out);

			// Scene transition
			UIManager.Instance.ScreenToDisplayOnNextSceneLoad = UIScreenType.StoryWorldSelect;
			UIManager.Instance.FadeOutToScene("Menu", forceExitPause: true);
		}

		// Restart level
		if (SelectedButton == Button_LC_Restart) {
			GameManagerStory.Instance.ResetStoryWorld(incrementWorldResetCount: true);
		}

		// Exit to menu, LC
		if (SelectedButton == Button_LC_Menu) {
			Panel_LC.DoLerp(LerpType.Out);

			// Scene transition
			UIManager.Instance.ScreenToDisplayOnNextSceneLoad = UIScreenType.StoryWorldSelect;
			UIManager.Instance.FadeOutToScene("Menu", forceExitPause: true);
		}

		// Exit to next level
		if (SelectedButton == Button_LC_NextLevel) {
			// For example, LevelIndex 3 loads scene "Level_4".
			int nextLevel = GameManagerStory.Instance.LevelIndex + 1;

			Panel_LC.DoLerp(LerpType.Out);

			// Sanity checking: Do a last-moment data reload to ensure level unlock
			BadgeData badgeData = BadgeData.LoadFromSaveFile();
			bool shouldBeLocked = badgeData.LevelIsLocked(GameManagerStory.Instance.LevelIndex + 1);
			if (shouldBeLocked) {
				return;
			}
			
			// Scene transition
			UIManager.Instance.FadeOutToScene("Level_" + nextLevel);
		}

		UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
		SelectedButton = null;
	}

	public void OnLevelEnded() {
		// Killing the previous run first means only one end sequence runs at a time.
		Timing.KillCoroutines(ch_DoEnd);
		ch_DoEnd = Timing.RunCoroutine(_DoEnd().CancelWith(gameObject));
	}
	private IEnumerator<float> _DoEnd() {
		Panel_Networking.gameObject.SetActive(false);
		Panel_Networking.gameObject.SetActive(NetworkManager.Instance.IsPlayingOnline);

		// Previous values
		int LastLevelIndex = GameManagerStory.Instance.LevelIndex;
		int LastWorldIndex = GameManagerStory.Instance.WorldIndex;

		// Actions "next level" button if it exists
		int nextLevelIndex = LastLevelIndex + 1;
		// doesNextLevelExist picks between the Next Level button and the "more levels coming soon"
		// text.
		bool doesNextLevelExist = nextLevelIndex <= LevelManager.MaxLevelIndex;
		bool isLevelLocked = BadgeData.LoadFromSaveFile().LevelIsLocked(LastLevelIndex + 1);
		Button_LC_NextLevel.gameObject.SetActive(doesNextLevelExist);
		Text_LC_MoreLevelsComingSoon.gameObject.SetActive(!doesNextLevelExist);

		Panel_TimeDetails.DoLerp(LerpType.In);
		Text_TimeRecord.text = "Record: " + TimeConverter.ConvertMillisecondsToStopwatchString (SaveLoad.GetStoryLevelTimeRecord_ms(LastLevelIndex));
		// Display "new record" time and positive diff, if applicable
		if (previousTimeRecord_ms != int.MaxValue && GameManagerStory.Instance.PlayTime_ms < previousTimeRecord_ms) {
			Panel_NewRecord.SetActive(true);
			Text_RecordDiff.text = "-" + TimeConverter.ConvertMillisecondsToStopwatchString (previousTimeRecord_ms - GameManagerStory.Instance.PlayTime_ms);
		}

		// Actions
		ch_panel_LC_lerping = Panel_LC.DoLerp(LerpType.In);
		Text_BarsTitle.text = "Level complete!";
		if (!Panel_Pause.IsHidden()) {
			Panel_Pause.DoLerp(LerpType.Out);
		}

		if (UI_Bars.GetBarState() != UIBars.BarState.Shown) {
			UI_Bars.LerpPosition(UIBars.BarState.Shown, UI_Bars_LerpDuration);
		}

		// Alert badge(s)
		bool badgeUnlocked_completion = true;
		bool badgeUnlocked_carrot = GameManagerStory.Instance.CarrotCaptured;

		// Strictly faster than the level's time-attack target; an equal time does not earn the
		// badge.
		bool badgeUnlocked_timeAttack = GameManagerStory.Instance.PlayTime_ms < LevelManager.StoryLevels[LastLevelIndex].TimeAttack_ms;

		// Remote player "unlocked level" calc, part 1
		nextLevelLocked_RemotePlayerIcon.gameObject.SetActive(false);
		// Counts the remote player's badges after this run. For example, with 5 badges, lacking
		// carrot and time attack, and earning only the carrot here, the total is 5+0+1+0 = 6,
		// which is checked against the next level's requirement. A shortfall locks the button and
		// shows the remote-player icon.
		if (NetworkManager.Instance.IsPlayingOnline && !isLevelLocked) {
			// Check if the remote player's badges after this playthrough are enough to unlock the next level
			bool enoughUnlockBadges = initialBadgeData_RemotePlayer.BadgeCount
				+ (!initialBadgeData_RemotePlayer.HasBadge(BadgeType.Completion, LastLevelIndex) && badgeUnlocked_completion ? 1 : 0)
				+ (!initialBadgeData_RemotePlayer.HasBadge(BadgeType.Carrot, LastLevelIndex) && badgeUnlocked_carrot ? 1 : 0)
				+ (!initialBadgeData_RemotePlayer.HasBadge(BadgeType.TimeAttack, LastLevelIndex) && badgeUnlocked_timeAttack ? 1 : 0)
				>= LevelManager.StoryLevels[LastLevelIndex+1].BadgeUnlockRequirement;
			// If not, force lock the button anyway
			if (!enoughUnlockBadges) {
				isLevelLocked = true;
				nextLevelLocked_RemotePlayerIcon.gameObject.SetActive(true);
			}
		}

		// "Next Level"/"Retry" button stuff
		SelectedButton = isLevelLocked || !doesNextLevelExist? Button_LC_Restart : Button_LC_NextLevel;

		Button_LC_NextLevel.SetColor(isLevelLocked || !doesNextLevelExist? UIManager.Instance.LockedLevelColor : UIManager.Instance.GetWorldColor(LastWorldIndex));
		Image_LC_NextLevelLock.gameObject.SetActive(isLevelLocked);
		Text_LC_NextLevelUnlockRequirement.text = LevelManager.StoryLevels[nextLevelIndex].BadgeUnlockRequirement.ToString();
		Image_LC_NextLevelArrow.gameObject.SetActive(!isLevelLocked);

		Button_LC_NextLevel.IsSelectable = !isLevelLocked && doesNextLevelExist;

		// Badge animations wait until the panel has finished sliding in.
		yield return Timing.WaitUntilDone(ch_panel_LC_lerping);

		// Animate new badge(s), if unlocked
		bool gettingLocalBadge_Completion = !initialBadgeData_LocalPlayer.HasBadge(BadgeType.Completion, LastLevelIndex) && badgeUnlocked_completion;
		bool gettingLocalBadge_Carrot = !initialBadgeData_LocalPlayer.HasBadge(BadgeType.Carrot, LastLevelIndex) && badgeUnlocked_carrot;
		bool gettingLocalBadge_TimeAttack = !initialBadgeData_LocalPlayer.HasBadge(BadgeType.TimeAttack, LastLevelIndex) && badgeUnlocked_timeAttack;
		// The delays stack: with all three badges new, they start at 0.5, 0.9 and 1.3 s; with only
		// carrot and time attack new, at 0.5 and 0.9 s.
		if (gettingLocalBadge_Completion) {
			ch_AwardBadge_Completion = Timing.RunCoroutine(_AwardBadge(BadgeType.Completion, DelayToAwardBadges));
		}
		if (gettingLocalBadge_Carrot) {
			float delay = DelayToAwardBadges + (gettingLocalBadge_Completion ? BadgeAwardStaggerDelay : 0);
			ch_AwardBadge_Carrot = Timing.RunCoroutine(_AwardBadge(BadgeType.Carrot, delay));
		}
		if (gettingLocalBadge_TimeAttack) {
			float delay = DelayToAwardBadges + (gettingLocalBadge_Completion ? BadgeAwardStaggerDelay : 0) + (gettingLocalBadge_Carrot ? BadgeAwardStaggerDelay : 0);
			ch_AwardBadge_TimeAttack = Timing.RunCoroutine(_AwardBadge(BadgeType.TimeAttack, delay));
		}

		// Tell the network guy to do the same thing for remote player
		// Remote player "unlocked level" calc, part 2
		if (NetworkManager.Instance.IsPlayingOnline) {
			// The remote player's badge display gets the same new-badge test and stagger, based on
			// the remote snapshot.
			bool gettingRemoteBadge_Completion = !initialBadgeData_RemotePlayer.HasBadge(BadgeType.Completion, LastLevelIndex) && badgeUnlocked_completion;
			bool gettingRemoteBadge_Carrot = !initialBadgeData_RemotePlayer.HasBadge(BadgeType.Carrot, LastLevelIndex) && badgeUnlocked_carrot;
			bool gettingRemoteBadge_TimeAttack = !initialBadgeData_RemotePlayer.HasBadge(BadgeType.TimeAttack, LastLevelIndex) && badgeUnlocked_timeAttack;
			if (gettingRemoteBadge_Completion) {
				UINetworkRemotePlayerBadges.instance.AwardBadge(BadgeType.Completion, DelayToAwardBadges);
			}
			if (gettingRemoteBadge_Carrot) {
				float delay = DelayToAwardBadges + (gettingRemoteBadge_Completion ? BadgeAwardStaggerDelay : 0);
				UINetworkRemotePlayerBadges.instance.AwardBadge(BadgeType.Carrot, delay);
			}
			if (gettingRemoteBadge_TimeAttack) {
				float delay = DelayToAwardBadges + (gettingRemoteBadge_Completion ? BadgeAwardStaggerDelay : 0) + (gettingRemoteBadge_Carrot ? BadgeAwardStaggerDelay : 0);
				UINetworkRemotePlayerBadges.instance.AwardBadge(BadgeType.TimeAttack, delay);
			}
		}
	}
	/// <summary>
	/// Maps the badge type to its level-complete icon, waits, lerps the icon in, then raises the
	/// top-corner count by one, pulses it and plays the award sound.
	/// </summary>
	private IEnumerator<float> _AwardBadge(BadgeType type, float delay) {
		UIRectLerper badge = null;
		switch (type) {
		case BadgeType.Completion: badge = Badge_LC_Completion; break;
		case BadgeType.Carrot: badge = Badge_LC_Carrot; break;
		case BadgeType.TimeAttack: badge = Badge_LC_TimeAttack; break;
		}

		yield return Timing.WaitForSeconds(delay);

		// Display the badge in the level complete screen
		badge.gameObject.SetActive(true);
		yield return Timing.WaitUntilDone(badge.DoLerp(LerpType.In));

		// Then display the change in the top-right corner
		initial_BadgeCount++;
		Text_StoryBadgeCount.text = initial_BadgeCount.ToString();
		// Stopping the previous pulse keeps close-together awards from running two scale
		// animations at once.
		Timing.KillCoroutines(ch_BadgeCount_TextScalePulse);
		ch_BadgeCount_TextScalePulse = Text_StoryBadgeCount.GetComponent<RectTransform>().StartUIAnim_HermiteScalePulse(1, BadgeAwardStaggerDelay, BadgeAwardStaggerDelay);

		UIManager.Instance.PlayOneShotSoundEffect(SE_BadgeAward);
	}

	private void ResetStoryUI() {
		// Returns without changes unless the story game manager is the one running.
		if (GameManager.Instance is GameManagerStory == false) {
			return;
		}

		int LastLevelIndex = GameManagerStory.Instance.LevelIndex;

		// Stop coroutine handles
		Timing.KillCoroutines(ch_DoEnd);
		Timing.KillCoroutines(ch_AwardBadge_Completion);
		Timing.KillCoroutines(ch_AwardBadge_Carrot);
		Timing.KillCoroutines(ch_AwardBadge_TimeAttack);

		// Stop badge animations
		Badge_LC_Completion.KillLerpCoroutine();
		Badge_LC_Carrot.KillLerpCoroutine();
		Badge_LC_TimeAttack.KillLerpCoroutine();

		// Badges
		Text_StoryBadgeCount.text = SaveLoad.GetStoryBadgeCount().ToString();

		// Time Details
		Text_TimeAttack.text = "Time attack: " + TimeConverter.ConvertMillisecondsToStopwatchString(LevelManager.StoryLevels[LastLevelIndex].TimeAttack_ms);
		Panel_TimeDetails.SetHidden(true);
		Panel_NewRecord.SetActive(false);

		int existingRecordTime_ms = SaveLoad.GetStoryLevelTimeRecord_ms(LastLevelIndex);
		// A stored record of zero or less counts as none: the text shows dashes and
		// previousTimeRecord_ms becomes int.MaxValue.
		if (existingRecordTime_ms <= 0) {
			previousTimeRecord_ms = int.MaxValue;
			Text_TimeRecord.text = "Record: --:--:--";
		}
		else {
			previousTimeRecord_ms = existingRecordTime_ms;
			Text_TimeRecord.text = "Record: " + TimeConverter.ConvertMillisecondsToStopwatchString (existingRecordTime_ms);
		}

		// Timer
		Text_PlayTime.gameObject.SetActive(true);
		DoTimerTextFlashing = false;
		timerTextFlashElapsed = 0;

		// Colors
		Color col = UIManager.Instance.GetWorldColor(GameManagerStory.Instance.WorldIndex);
		Button_Pause_Resume.SetColor(col);
		Button_Pause_Menu.SetColor(col);
		Panel_Pause.GetComponent<Image>().color = col;
		Panel_LC.GetComponent<Image>().color = col;
		Button_LC_Restart.SetColor(col);
		Button_LC_Menu.SetColor(col);

		// Level names
		Text_Pause_LevelName.text = "Level " + LastLevelIndex;
		Text_LC_LevelName.text = "Level " + LastLevelIndex;


		// Alert badges
		initialBadgeData_LocalPlayer = BadgeData.LoadFromSaveFile();
		initial_BadgeCount = initialBadgeData_LocalPlayer.BadgeCount;
		if (NetworkManager.Instance.IsPlayingOnline) {
			initialBadgeData_RemotePlayer = NetworkManager.Instance.LastReceived.RemotePlayerBadgeData;
		}

		bool hasBadge_Completion = initialBadgeData_LocalPlayer.HasBadge(BadgeType.Completion, LastLevelIndex);
		bool hasBadge_Carrot = initialBadgeData_LocalPlayer.HasBadge(BadgeType.Carrot, LastLevelIndex);
		bool hasBadge_TimeAttack = initialBadgeData_LocalPlayer.HasBadge(BadgeType.TimeAttack, LastLevelIndex);
		Badge_Pause_Completion.gameObject.SetActive(hasBadge_Completion);
		Badge_Pause_Carrot.gameObject.SetActive(hasBadge_Carrot);
		Badge_Pause_TimeAttack.gameObject.SetActive(hasBadge_TimeAttack);

		// Level-complete icons start hidden for badges not yet owned, so only newly earned ones
		// animate in.
		Badge_LC_Completion.SetHidden(!hasBadge_Completion);
		Badge_LC_Carrot.SetHidden(!hasBadge_Carrot);
		Badge_LC_TimeAttack.SetHidden(!hasBadge_TimeAttack);

		Image_Carrot.SetHidden(true);

		// Level Complete
		if (!Panel_LC.IsHidden()) {
			// The handle is stored, so ResettingLevel reports true while the panel leaves.
			ch_panel_LC_lerping = Panel_LC.DoLerp(LerpType.Out);
		}

		// UI_Bars
		if (UI_Bars.GetBarState() != UIBars.BarState.Hidden && !Panel_Pause.IsShown()) {
			UI_Bars.LerpPosition(UIBars.BarState.Hidden, UI_Bars_LerpDuration);
			SelectedButton = null;
		}
	}
	/// <summary>
	/// Explicit interface implementation, called by WorldResetHandler.
	/// </summary>
	void IWorldResettable.OnWorldReset() {
		ResetStoryUI();
	}

	public void OnCarrotCollected() {
		Image_Carrot.DoLerp(LerpType.In);
	}

}
