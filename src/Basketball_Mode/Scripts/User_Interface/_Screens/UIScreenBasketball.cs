/*
 * Drives the basketball match HUD: both team score panels with team colors and player head icons,
 * the pause panel and the round-over panel. Game code calls OnRoundRestart to reset scores and lay
 * out both sides, OnTeamScore after each basket, and OnRoundEnd to show the winner, while the
 * pause and resume overrides slide the pause panel and the bars. Submit input acts only once a
 * panel is shown and no stored panel lerp is still running, which is tracked through two coroutine
 * handles. Scores are kept per team color and written into whichever side's text
 * GameManagerBasketball reports for that team. On transition in, every button, both panels and the
 * bars are tinted with the current world color.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SBM.UI.Screens;

public class UIScreenBasketball : UIScreenGameMode {

	[Header("UI Components - Misc")]
	[SerializeField] UIBars UI_Bars;
	[SerializeField] UICountdown UI_Countdown;
	/// <summary>
	/// Passed to every UIBars.LerpPosition call, so pause, resume, restart and round end all slide
	/// the bars with the same duration.
	/// </summary>
	[SerializeField]	float UI_Bars_LerpDuration = 0.4f;

	[Header("UI Components - Pause Screen")]
	[SerializeField] UIRectLerper Panel_Pause;
	[SerializeField] UIButton Button_Pause_Resume;
	[SerializeField] UIButton Button_Pause_Menu;
	/// <summary>
	/// Holds the last pause panel lerp, in or out; IsUnpausing and OnSubmitButtonPressed read it to
	/// ignore input mid-animation.
	/// </summary>
	MEC.CoroutineHandle ch_PanelPauseLerp;

	[Header("UI Components - Round Over")]
	[SerializeField] UIRectLerper Panel_RoundOver;
	[SerializeField] UIButton Button_RoundOver_Restart;
	[SerializeField] UIButton Button_RoundOver_Menu;
	[SerializeField] Text Text_Winner;
	/// <summary>
	/// Only OnRoundEnd assigns this; the slide-outs in OnSubmitButtonPressed and OnRoundRestart
	/// don't store their handles.
	/// </summary>
	MEC.CoroutineHandle ch_PanelRoundOverLerp;


	[Header("Team points")]
	[SerializeField] UIRectLerper Panel_TeamScore_Left;
	[SerializeField] UIRectLerper Panel_TeamScore_Right;
	[SerializeField] Image Image_TeamColor_Left;
	[SerializeField] Image Image_TeamColor_Right;
	[SerializeField] RawImage[] Image_TeamPlayerIcons_Left;
	[SerializeField] RawImage[] Image_TeamPlayerIcons_Right;
	[SerializeField] Text	Text_TeamScore_Left;
	[SerializeField] Text	Text_TeamScore_Right;

	/// <summary>
	/// Counted per team color, not per side, and reset to 0 in OnRoundRestart.
	/// </summary>
	int TeamScore_red;
	int TeamScore_blue;

	private static UIScreenBasketball _instance;
	public static UIScreenBasketball Instance {
		// Don't just place this at Awake. UIManager may not be initialized yet.
		get {
			// Searched with inactive children included, so a disabled screen is still found; once
			// found it is cached, and while null the search repeats on every access.
			if (_instance == null)
				_instance = UIManager.Instance.GetComponentInChildren<UIScreenBasketball>(true);
			return _instance;
		}
	}


	/// <summary>
	/// True while the pause lerp is running in either direction, because OnGamePause and
	/// OnGameResume both store into the same handle.
	/// </summary>
	public bool IsUnpausing {
		get { return ch_PanelPauseLerp.IsRunning; }
	}


	public override void OnTransitionInStart () {
	
		// Nothing is selected until OnGamePause or OnRoundEnd assign a default button.
		SelectedButton = null;
		UI_Bars.SetBarState(UIBars.BarState.Hidden);

		var worldColor = UIManager.Instance.GetCurrentWorldColor();
		var allButtons = GetComponentsInChildren<UIButton>(true);
		for (int i = 0; i < allButtons.Length; i ++)
			allButtons[i].SetColor(worldColor);
		Panel_Pause.GetComponent<Image>().color = worldColor;
		Panel_RoundOver.GetComponent<Image>().color = worldColor;
		UI_Bars.SetColors(worldColor);

		// Both panels start hidden and appear only through DoLerp(LerpType.In).
		Panel_Pause.SetHidden(true);
		Panel_RoundOver.SetHidden(true);

	}
		


	public override void OnSubmitButtonPressed () {

		// Submit does nothing during play, and nothing while the round-over or pause panel is
		// still sliding.
		if(!Panel_Pause.IsShown() && !Panel_RoundOver.IsShown()) return;
		if(ch_PanelRoundOverLerp.IsRunning || ch_PanelPauseLerp.IsRunning) return;

		// SelectedButton holds one button, so at most one branch runs; past the guards the sound
		// plays and the selection clears even if none matched.
		if (SelectedButton == Button_Pause_Resume)
			UIManager.Instance.ResumeGame();

		if (SelectedButton == Button_RoundOver_Restart)
			GameManagerBasketball.Instance.RestartRound();

		if (SelectedButton == Button_RoundOver_Menu || SelectedButton == Button_Pause_Menu) {
			Panel_RoundOver.DoLerp(LerpType.Out); // Just in case
			// Makes the menu scene open on the party mode screen after the fade.
			UIManager.Instance.ScreenToDisplayOnNextSceneLoad = UIScreenType.PartyMode;
			UIManager.Instance.FadeOutToScene("Menu", hideGUI : true);
		}
			

		UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
		SelectedButton = null;

	}


	public override void OnBackButtonPressed () {

		// Back only resumes a paused game, and is ignored while the pause panel is moving.
		if (Panel_Pause.IsLerping()) return;

		if (UIManager.Instance.GameIsPaused)
			UIManager.Instance.ResumeGame();

	}

	public override void OnGamePause () {
		// Resume becomes the default, so an immediate submit after the slide-in resumes the game.
		ch_PanelPauseLerp = Panel_Pause.DoLerp(LerpType.In);
		UI_Bars.LerpPosition(UIBars.BarState.Shown, UI_Bars_LerpDuration);
		UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);
		SelectedButton = Button_Pause_Resume;
	}

	public override void OnGameResume () {
		ch_PanelPauseLerp = Panel_Pause.DoLerp(LerpType.Out);
		UI_Bars.LerpPosition(UIBars.BarState.Hidden, UI_Bars_LerpDuration);
		SelectedButton = null;
	}


	/// <summary>
	/// Example: red plays on the right and has 2 points; a red basket makes TeamScore_red 3, sets
	/// Text_TeamScore_Right to "3" and pulses it. Team.None matches no case and changes nothing.
	/// </summary>
	public void OnTeamScore (Team team) {

		switch (team) {
			case Team.Red:
				TeamScore_red ++;

				if (GameManagerBasketball.Instance.Teamside_red == TeamSide.Left) {
					Text_TeamScore_Left.text = TeamScore_red.ToString();
					Text_TeamScore_Left.rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f,0.8f);
				}

				if (GameManagerBasketball.Instance.Teamside_red == TeamSide.Right) {
					Text_TeamScore_Right.text = TeamScore_red.ToString();
					Text_TeamScore_Right.rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f,0.8f);
				}
			break;

			case Team.Blue:				
				TeamScore_blue ++;

				if (GameManagerBasketball.Instance.Teamside_blue == TeamSide.Left) {
					Text_TeamScore_Left.text = TeamScore_blue.ToString();
					Text_TeamScore_Left.rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f,0.8f);
				}

				if (GameManagerBasketball.Instance.Teamside_blue == TeamSide.Right) {
					Text_TeamScore_Right.text = TeamScore_blue.ToString();
					Text_TeamScore_Right.rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f,0.8f);
				}
			break;
		}

	}


	void SetTeamSide (TeamSide side, Team team) {
		
		// List.Sort uses Player's default ordering, which fixes the order of the head icons.
		var players = Player.GetPlayersInTeam(team).ToList();
		players.Sort();
		int playerCount = players.Count();



		switch (side) {
			case TeamSide.Left:
				switch (team) {
					case Team.Red:	Image_TeamColor_Left.color = SBMConstants.Color_Team_Red;	break;
					case Team.Blue:	Image_TeamColor_Left.color = SBMConstants.Color_Team_Blue;	break;
				}

				// Set player heads
				for (int x = 0; x < 3; x ++)
					Image_TeamPlayerIcons_Left[x].gameObject.SetActive(x < playerCount);
				for (int x = 0; x < playerCount; x ++)
					Image_TeamPlayerIcons_Left[x].texture = UIManager.Instance.GetHeadIcon(players[x]);

				// Tell cool little head icons where they should show up, depending on how many players are in the team.
				if (playerCount == 1)
					Image_TeamPlayerIcons_Left[0].rectTransform.anchoredPosition = new Vector2(36, -30);
				if (playerCount == 2) {
					Image_TeamPlayerIcons_Left[0].rectTransform.anchoredPosition = new Vector2(22, -30);
					Image_TeamPlayerIcons_Left[1].rectTransform.anchoredPosition = new Vector2(41, -30);
				} if (playerCount == 3) {
					Image_TeamPlayerIcons_Left[0].rectTransform.anchoredPosition = new Vector2(17, -30);
					Image_TeamPlayerIcons_Left[1].rectTransform.anchoredPosition = new Vector2(32, -30);
					Image_TeamPlayerIcons_Left[2].rectTransform.anchoredPosition = new Vector2(47, -30);
				}


			break;
			case TeamSide.Right:
				switch (team) {
					case Team.Red:	Image_TeamColor_Right.color = SBMConstants.Color_Team_Red;	break;
					case Team.Blue:	Image_TeamColor_Right.color = SBMConstants.Color_Team_Blue;	break;
				}

				// Set player heads
				for (int x = 0; x < 3; x ++)
					Image_TeamPlayerIcons_Right[x].gameObject.SetActive(x < playerCount);
				for (int x = 0; x < playerCount; x ++)
					Image_TeamPlayerIcons_Right[x].texture = UIManager.Instance.GetHeadIcon(players[x]);

				// Tell cool little head icons where they should show up, depending on how many players are in the team.
				if (playerCount == 1)
					Image_TeamPlayerIcons_Right[0].rectTransform.anchoredPosition = new Vector2(-36, -30);
				if (playerCount == 2) {
					Image_TeamPlayerIcons_Right[0].rectTransform.anchoredPosition = new Vector2(-41, -30);
					Image_TeamPlayerIcons_Right[1].rectTransform.anchoredPosition = new Vector2(-22, -30);
				} if (playerCount == 3) {
					Image_TeamPlayerIcons_Right[0].rectTransform.anchoredPosition = new Vector2(-47, -30);
					Image_TeamPlayerIcons_Right[1].rectTransform.anchoredPosition = new Vector2(-32, -30);
					Image_TeamPlayerIcons_Right[2].rectTransform.anchoredPosition = new Vector2(-17, -30);
				}


			break;
		}


	}


	/// <summary>
	/// Hides leftover panels, resets both scores to "0", rebuilds each side's color and heads, then
	/// turns pausing back on after OnRoundEnd disabled it.
	/// </summary>
	public void OnRoundRestart () {

		// Only slides out if not already hidden, so a fresh restart doesn't replay the animation.
		if (!Panel_RoundOver.IsHidden())
			Panel_RoundOver.DoLerp(LerpType.Out);

		if (UI_Bars.GetBarState() != UIBars.BarState.Hidden)
			UI_Bars.LerpPosition(UIBars.BarState.Hidden, UI_Bars_LerpDuration);

		SelectedButton = null;

		Text_Winner.gameObject.SetActive(false);

		UI_Countdown.BeginCountdown();

		TeamScore_red = 0;
		TeamScore_blue = 0;
		Text_TeamScore_Left.text = "0";
		Text_TeamScore_Right.text = "0";

		// Sides are read again on each restart, so the panels follow whatever
		// GameManagerBasketball holds at that moment.
		SetTeamSide(GameManagerBasketball.Instance.Teamside_red, Team.Red);
		SetTeamSide(GameManagerBasketball.Instance.Teamside_blue, Team.Blue);

		UIManager.Instance.PauseAllowed = true;

	}


	public void OnRoundEnd (Team winningTeam) {

		// The stored handle keeps submit ignored until the panel finishes sliding in.
		ch_PanelRoundOverLerp = Panel_RoundOver.DoLerp(LerpType.In);
		switch (winningTeam) {
			case Team.Red:
				Text_Winner.text = "Red team wins!";
				Text_Winner.color = SBMConstants.Color_Team_Red;

			break;

			case Team.Blue:
				Text_Winner.text = "Blue team wins!";
				Text_Winner.color = SBMConstants.Color_Team_Blue;

			break;

			case Team.None:
				// Team.None means a draw and is shown in white.
				Text_Winner.text = "Draw!";
				Text_Winner.color = Color.white;
			break;
		}
		Text_Winner.gameObject.SetActive(true);

		UI_Bars.LerpPosition(UIBars.BarState.Shown, UI_Bars_LerpDuration);

		// Menu is the default choice, and pausing stays off until OnRoundRestart enables it again.
		SelectedButton = Button_RoundOver_Menu;

		UIManager.Instance.PauseAllowed = false;
	}

}
