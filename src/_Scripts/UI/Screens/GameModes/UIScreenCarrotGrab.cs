/*
 * Runs the in-game screen for the carrot grab mode: a round timer that pulses whenever its
 * whole-second value changes, two team score panels, a pause panel and a round-over panel, all
 * tinted with the current world color when the screen transitions in. GameManagerCarrotGrab's
 * round flow reaches it through OnRoundRestart, OnTeamScoreChange and OnRoundEnd, and OnGamePause
 * and OnGameResume open and close the pause panel. Handles to the panel lerps are kept so submit
 * input can be ignored while a panel is still moving. Handles to the score and timer pulses are
 * kept so each pulse can be killed before a new one starts. OnRoundRestart turns pausing on and
 * OnRoundEnd turns it off.
 */
using System.Linq;
using MEC;
using SBM.Core;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using SBM.UI.Elements;

namespace SBM.UI.Screens
{
    public class UIScreenCarrotGrab : UIScreenGameMode
    {
        [Header("UI Components - Misc")]
        [SerializeField] private UIBars UI_Bars;

        /// <summary>
        /// Seconds used for every bar slide, on pause, resume, restart and round end.
        /// </summary>
        [SerializeField] private float UI_Bars_LerpDuration = 0.4f;
        [SerializeField] private UICountdown UI_Countdown;
        [FormerlySerializedAs("Text_RoundTime_Lerper")] [SerializeField] private UIRectLerper text_RoundTime_RectLerper;
        private Text Text_RoundTime;
        /// <summary>
        /// Whole seconds shown on the last frame; it starts at 0, so the first frame with one or
        /// more seconds left writes the text and pulses.
        /// </summary>
        private int lastRoundTimeSeconds;
        /// <summary>
        /// Handle of the running timer pulse, killed before each new pulse so two pulses never
        /// drive the text scale at once.
        /// </summary>
        private CoroutineHandle ch_CountdownScaleAnim;
        
        [Header("UI Components - Pause Screen")]
        [SerializeField] private UIRectLerper Panel_Pause;
        [SerializeField] private UIButton Button_Pause_Resume;
        [SerializeField] private UIButton Button_Pause_Menu;
        /// <summary>
        /// Handle of the latest pause panel lerp, in or out; IsUnpausing and OnSubmitButtonPressed
        /// check whether it is still running.
        /// </summary>
        private CoroutineHandle ch_PanelPauseLerp;
        
        [Header("UI Components - Round Over")]
        [SerializeField] private UIRectLerper Panel_RoundOver;
        [SerializeField] private UIButton Button_RoundOver_Restart;
        [SerializeField] private UIButton Button_RoundOver_Menu;
        [SerializeField] private Text Text_Winner;
        /// <summary>
        /// Handle of the latest round-over panel lerp; submit presses are dropped while it runs.
        /// </summary>
        private CoroutineHandle ch_PanelRoundOverLerp;
        
        [Header("Team points")]
        [SerializeField] private UIRectLerper Panel_TeamScore_Left;
        [SerializeField] private UIRectLerper Panel_TeamScore_Right;
        [SerializeField] private Image Image_TeamColor_Left;
        [SerializeField] private Image Image_TeamColor_Right;
        [SerializeField] private RawImage[] Image_TeamPlayerIcons_Left;
        [SerializeField] private RawImage[] Image_TeamPlayerIcons_Right;
        [SerializeField] private Text Text_TeamScore_Left;
        [SerializeField] private Text Text_TeamScore_Right;
        /// <summary>
        /// One pulse handle per side, so a quick second score restarts that side's pulse instead of
        /// overlapping it.
        /// </summary>
        private CoroutineHandle ch_Text_Teamscore_Left_Anim;
        private CoroutineHandle ch_Text_Teamscore_Right_Anim;

        private static UIScreenCarrotGrab _instance;
        /// <summary>
        /// Found once among UIManager's children, inactive ones included, then cached; if none is
        /// found, the lookup repeats on the next access.
        /// </summary>
        public static UIScreenCarrotGrab Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = UIManager.Instance.GetComponentInChildren<UIScreenCarrotGrab>(true);
                }
                return _instance;
            }
        }
        /// <summary>
        /// True while the latest pause panel lerp runs, whether OnGamePause or OnGameResume started
        /// it.
        /// </summary>
        public bool IsUnpausing { get { return ch_PanelPauseLerp.IsRunning; } }
        
        private void Awake()
        {
            // The timer text sits on the same object as its rect lerper, so it is fetched once
            // here for Update to use.
            Text_RoundTime = text_RoundTime_RectLerper.GetComponent<Text>();
        }
        private void Update()
        {
            // The cast truncates, so 12.7 seconds shows as 12 and the text changes once per whole
            // second.
            int roundTimeSeconds = (int)GameManagerCarrotGrab.Instance.RoundTimeRemaining;
            if (roundTimeSeconds != lastRoundTimeSeconds)
            {
                Text_RoundTime.text = roundTimeSeconds.ToString();
                // Above 10 seconds the pulse uses 0.1 s and 0.4; from 10 down it uses 0.3 s and
                // 0.1. For example, 11 gives 0.1/0.4 and 10 gives 0.3/0.1.
                float pulseDuration = roundTimeSeconds > 10 ? 0.1f : 0.3f;
                float pulseStayScale = roundTimeSeconds > 10 ? 0.4f : 0.1f;
                Timing.KillCoroutines(ch_CountdownScaleAnim);
                ch_CountdownScaleAnim = Text_RoundTime.rectTransform.StartUIAnim_HermiteScalePulse(1f, pulseDuration, pulseStayScale);
            }
            // Stored every frame, changed or not, so the next frame compares against the current
            // value.
            lastRoundTimeSeconds = roundTimeSeconds;
        }
        /// <summary>
        /// Starts the screen bare: no selection, hidden bars, timer and panels, and every tint set
        /// to the world color; OnRoundRestart later brings the timer back.
        /// </summary>
        public override void OnTransitionInStart()
        {
            SelectedButton = null;
            UI_Bars.SetBarState(UIBars.BarState.Hidden);
            text_RoundTime_RectLerper.SetHidden(true);
            Color worldColor = UIManager.Instance.GetCurrentWorldColor();
            // Inactive buttons are included, so buttons on the hidden panels get the world color
            // too.
            foreach (var button in GetComponentsInChildren<UIButton>(true))
            {
                button.SetColor(worldColor);
            }
            Panel_Pause.GetComponent<Image>().color = worldColor;
            Panel_RoundOver.GetComponent<Image>().color = worldColor;
            UI_Bars.SetColors(worldColor);
            Panel_Pause.SetHidden(true);
            Panel_RoundOver.SetHidden(true);
        }
        public override void OnSubmitButtonPressed()
        {
            // Submit only acts while the pause or round-over panel is shown; otherwise it returns
            // without playing a sound.
            if ((!Panel_Pause.IsShown() && !Panel_RoundOver.IsShown()))
            {
                return;
            }
            // Presses during either panel's lerp are dropped, so a button cannot fire
            // mid-transition.
            if (ch_PanelRoundOverLerp.IsRunning || 
                ch_PanelPauseLerp.IsRunning)
            {
                return;
            }
            // The selected button matches at most one of these fields, so at most one action runs;
            // with no match, only the submit sound plays.
            if (SelectedButton == Button_Pause_Resume)
            {
                UIManager.Instance.ResumeGame();
            }
            if (SelectedButton == Button_RoundOver_Restart)
            {
                GameManagerCarrotGrab.Instance.RestartRound();
            }
            // Both menu buttons slide the round-over panel out, set UIManager to show the party
            // mode screen after the next scene load, and then fade to the "Menu" scene.
            if (SelectedButton == Button_RoundOver_Menu ||
                SelectedButton == Button_Pause_Menu)
            {
                ch_PanelRoundOverLerp = Panel_RoundOver.DoLerp(LerpType.Out);
                UIManager.Instance.ScreenToDisplayOnNextSceneLoad = UIScreenType.PartyMode;
                UIManager.Instance.FadeOutToScene("Menu", true);
            }
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
            // With the selection cleared, a second press before anything is selected only plays
            // the sound.
            SelectedButton = null;
        }
        public override void OnBackButtonPressed()
        {
            // Back presses are ignored while the pause panel moves; otherwise they resume a paused
            // game, and they do nothing when the game is not paused.
            if (Panel_Pause.IsLerping())
            {
                return;
            }
            if (UIManager.Instance.GameIsPaused)
            {
                UIManager.Instance.ResumeGame();
            }
        }
        public override void OnGamePause()
        {
            ch_PanelPauseLerp = Panel_Pause.DoLerp(LerpType.In);
            UI_Bars.LerpPosition(UIBars.BarState.Shown, UI_Bars_LerpDuration);
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);
            // Preselecting Resume means a plain submit unpauses.
            SelectedButton = Button_Pause_Resume;
        }
        public override void OnGameResume()
        {
            ch_PanelPauseLerp = Panel_Pause.DoLerp(LerpType.Out);
            UI_Bars.LerpPosition(UIBars.BarState.Hidden, UI_Bars_LerpDuration);
            SelectedButton = null;
        }
        /// <summary>
        /// Writes the score to whichever side the game manager has placed the team on. It resets
        /// that side's scale to one before restarting the pulse, so an interrupted pulse does not
        /// leave the text resized. Teams other than Red and Blue change nothing.
        /// </summary>
        public void OnTeamScoreChange(Team team, int newScore)
        {
            switch (team)
            {
                case Team.Red:
                    if (GameManagerCarrotGrab.Instance.Teamside_red == TeamSide.Left)
                    {
                        Text_TeamScore_Left.text = newScore.ToString();
                        Timing.KillCoroutines(ch_Text_Teamscore_Left_Anim);
                        Text_TeamScore_Left.rectTransform.localScale = Vector3.one;
                        ch_Text_Teamscore_Left_Anim = Text_TeamScore_Left.rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f, 0.4f);
                    }
                    if (GameManagerCarrotGrab.Instance.Teamside_red == TeamSide.Right)
                    {
                        Text_TeamScore_Right.text = newScore.ToString();
                        Timing.KillCoroutines(ch_Text_Teamscore_Right_Anim);
                        Text_TeamScore_Right.rectTransform.localScale = Vector3.one;
                        ch_Text_Teamscore_Right_Anim = Text_TeamScore_Right.rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f, 0.4f);
                    }
                    break;
                case Team.Blue:
                    if (GameManagerCarrotGrab.Instance.Teamside_blue == TeamSide.Left)
                    {
                        Text_TeamScore_Left.text = newScore.ToString();
                        Timing.KillCoroutines(ch_Text_Teamscore_Left_Anim);
                        Text_TeamScore_Left.rectTransform.localScale = Vector3.one;
                        ch_Text_Teamscore_Left_Anim = Text_TeamScore_Left.rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f, 0.4f);
                    }
                    if (GameManagerCarrotGrab.Instance.Teamside_blue == TeamSide.Right)
                    {
                        Text_TeamScore_Right.text = newScore.ToString();
                        Timing.KillCoroutines(ch_Text_Teamscore_Right_Anim);
                        Text_TeamScore_Right.rectTransform.localScale = Vector3.one;
                        ch_Text_Teamscore_Right_Anim = Text_TeamScore_Right.rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f, 0.4f);
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills one side's panel for a team: team color, one head icon per player, and icon
        /// positions centered for the team size. The loops expect each icon array to hold at least
        /// three entries and the team to have at most three players.
        /// </summary>
        private void SetTeamSide(TeamSide side, Team team)
        {
            var playerIndicies = Player.GetPlayersInTeam(team).ToList();
            // Sorting ascending keeps icon order matching player order; for example, players 2 and
            // 0 show 0 first, then 2.
            playerIndicies.Sort();
            int teamSize = playerIndicies.Count();

            switch (side)
            {
                case TeamSide.Left:
                    if (team == Team.Red)
                    {
                        Image_TeamColor_Left.color = SBMConstants.Color_Team_Red;
                    }
                    if (team == Team.Blue)
                    {
                        Image_TeamColor_Left.color = SBMConstants.Color_Team_Blue;
                    }
                    // All three slots are toggled, so icons left over from a larger earlier team
                    // are hidden.
                    for (int i = 0; i < 3; i++)
                    {
                        Image_TeamPlayerIcons_Left[i].gameObject.SetActive(i < teamSize);
                    }
                    for (int i = 0; i < teamSize; i++)
                    {
                        Image_TeamPlayerIcons_Left[i].texture = UIManager.Instance.GetHeadIcon(playerIndicies[i]);
                    }
                    // Left icons are centered by count, all at y -30: one at x 36; two at 22 and
                    // 41; three at 17, 32 and 47. An empty team hides every icon and leaves
                    // positions unchanged.
                    if (teamSize == 1)
                    {
                        Image_TeamPlayerIcons_Left[0].rectTransform.anchoredPosition = new Vector2(36f, -30f);
                    }
                    if (teamSize == 2)
                    {
                        Image_TeamPlayerIcons_Left[0].rectTransform.anchoredPosition = new Vector2(22f, -30f);
                        Image_TeamPlayerIcons_Left[1].rectTransform.anchoredPosition = new Vector2(41f, -30f);
                    }
                    if (teamSize == 3)
                    {
                        Image_TeamPlayerIcons_Left[0].rectTransform.anchoredPosition = new Vector2(17f, -30f);
                        Image_TeamPlayerIcons_Left[1].rectTransform.anchoredPosition = new Vector2(32f, -30f);
                        Image_TeamPlayerIcons_Left[2].rectTransform.anchoredPosition = new Vector2(47f, -30f);
                    }
                    break;
                case TeamSide.Right:
                    if (team == Team.Red)
                    {
                        Image_TeamColor_Right.color = SBMConstants.Color_Team_Red;
                    }
                    if (team == Team.Blue)
                    {
                        Image_TeamColor_Right.color = SBMConstants.Color_Team_Blue;
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        Image_TeamPlayerIcons_Right[i].gameObject.SetActive(i < teamSize);
                    }
                    for (int i = 0; i < teamSize; i++)
                    {
                        Image_TeamPlayerIcons_Right[i].texture = UIManager.Instance.GetHeadIcon(playerIndicies[i]);
                    }
                    if (teamSize == 1)
                    {
                        // The right side mirrors the left with negated x, slot 0 outermost; for
                        // three players, x is -47, -32 and -17.
                        Image_TeamPlayerIcons_Right[0].rectTransform.anchoredPosition = new Vector2(-36f, -30f);
                    }
                    if (teamSize == 2)
                    {
                        Image_TeamPlayerIcons_Right[0].rectTransform.anchoredPosition = new Vector2(-41f, -30f);
                        Image_TeamPlayerIcons_Right[1].rectTransform.anchoredPosition = new Vector2(-22f, -30f);
                    }
                    if (teamSize == 3)
                    {
                        Image_TeamPlayerIcons_Right[0].rectTransform.anchoredPosition = new Vector2(-47f, -30f);
                        Image_TeamPlayerIcons_Right[1].rectTransform.anchoredPosition = new Vector2(-32f, -30f);
                        Image_TeamPlayerIcons_Right[2].rectTransform.anchoredPosition = new Vector2(-17f, -30f);
                    }
                    break;
            }
        }

        
        /// <summary>
        /// Resets the screen for a new round: it closes the round-over panel and bars if they are
        /// out, hides the winner, starts the countdown, and brings the timer in after 3 seconds. It
        /// also zeroes both scores and re-enables pausing.
        /// </summary>
        public void OnRoundRestart()
        {
            if (!Panel_RoundOver.IsHidden())
            {
                ch_PanelRoundOverLerp = Panel_RoundOver.DoLerp(LerpType.Out);
            }
            if (UI_Bars.GetBarState() != UIBars.BarState.Hidden)
            {
                UI_Bars.LerpPosition(UIBars.BarState.Hidden, UI_Bars_LerpDuration);
            }
            Text_Winner.gameObject.SetActive(false);
            UI_Countdown.BeginCountdown();
            text_RoundTime_RectLerper.DoLerpAfterTime(LerpType.In, 3f);
            Text_TeamScore_Left.text = "0";
            Text_TeamScore_Right.text = "0";
            // Team sides are read again at each restart, so a side change between rounds shows up
            // in the panels.
            SetTeamSide(GameManagerCarrotGrab.Instance.Teamside_red, Team.Red);
            SetTeamSide(GameManagerCarrotGrab.Instance.Teamside_blue, Team.Blue);
            UIManager.Instance.PauseAllowed = true;
        }
        /// <summary>
        /// Slides the round-over panel in and the timer out, and sets the winner text and color.
        /// Team.None shows a white "Draw!", and any other value keeps the earlier text. It then
        /// shows the bars, preselects Menu, and disables pausing until the next OnRoundRestart.
        /// </summary>
        public void OnRoundEnd(Team winningTeam)
        {
            ch_PanelRoundOverLerp = Panel_RoundOver.DoLerp(LerpType.In);
            text_RoundTime_RectLerper.DoLerp(LerpType.Out);
            switch (winningTeam)
            {
                case Team.Red:
                    Text_Winner.text = "Red team wins!";
                    Text_Winner.color = SBMConstants.Color_Team_Red;
                    break;
                case Team.Blue:
                    Text_Winner.text = "Blue team wins!";
                    Text_Winner.color = SBMConstants.Color_Team_Blue;
                    break;
                case Team.None:
                    Text_Winner.text = "Draw!";
                    Text_Winner.color = Color.white;
                    break;
            }
            Text_Winner.gameObject.SetActive(true);
            UI_Bars.LerpPosition(UIBars.BarState.Shown, UI_Bars_LerpDuration);
            SelectedButton = Button_RoundOver_Menu;
            UIManager.Instance.PauseAllowed = false;

        }
    }
}
