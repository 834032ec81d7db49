/*
 * Drives the deathmatch in-game interface: pause panel, round-over panel, bars, countdown and
 * per-player life counters. Outside code calls the public hooks for pause, resume, life changes,
 * round restart and round end; these start panel lerps and keep their coroutine handles. The input
 * handlers check those handles and the panels' visibility, so a submit does nothing while no panel
 * is shown or one is still animating. SelectedButton is set when a panel opens and cleared when it
 * closes or after a submit. PauseAllowed is turned off at round end and on again at restart.
 */
using MEC;
using SBM.Core;
using UnityEngine;
using UnityEngine.UI;
using SBM.UI.Elements;

namespace SBM.UI.Screens
{
    public class UIScreenDeathmatch : UIScreenGameMode
    {
        [Header("UI Components - Misc")]
        [SerializeField] private UIBars UI_Bars;
        [SerializeField] private float UI_Bars_LerpDuration = 0.4f;
        [SerializeField] private UICountdown UI_Countdown;
        
        [Header("UI Components - Pause Screen")]
        [SerializeField] private UIRectLerper Panel_Pause;
        [SerializeField] private UIButton Button_Pause_Resume;
        [SerializeField] private UIButton Button_Pause_Menu;
        /// <summary>
        /// Overwritten on every pause and resume, so IsUnpausing is true while either the pause-in
        /// or the pause-out lerp is running.
        /// </summary>
        private CoroutineHandle ch_PanelPauseLerp;
        
        [Header("UI Components - Round Over")]
        [SerializeField] private UIRectLerper Panel_RoundOver;
        [SerializeField] private UIButton Button_RoundOver_Restart;
        [SerializeField] private UIButton Button_RoundOver_Menu;
        [SerializeField] private Text Text_Winner;
        /// <summary>
        /// Set by OnRoundEnd and by the menu choice, but not by the lerp out in OnRoundRestart.
        /// </summary>
        private CoroutineHandle ch_PanelRoundOverLerp;
        
        [Header("Player Lives")]
        [SerializeField] private UIRectLerper[] PlayerLiveImages;
        [SerializeField] private Text[] Texts_PlayerLives;

        private static UIScreenDeathmatch _instance;
        public static UIScreenDeathmatch Instance
        {
            get
            {
                // Found on first access and cached; the true argument lets the search also find
                // the screen on an inactive object.
                if (_instance == null)
                {
                    _instance = UIManager.Instance.GetComponentInChildren<UIScreenDeathmatch>(true);
                }
                return _instance;
            }
        }
        public bool IsUnpausing { get { return ch_PanelPauseLerp.IsRunning; } }
        /// <summary>
        /// Tints every child button, both panels and the bars with the current world color, then
        /// hides the panels and bars at once with no animation.
        /// </summary>
        public override void OnTransitionInStart()
        {
            SelectedButton = null;
            UI_Bars.SetBarState(UIBars.BarState.Hidden);
            Color worldColor = UIManager.Instance.GetCurrentWorldColor();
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
            // Submit only counts while a panel is on screen and neither panel lerp is running.
            if ((!Panel_Pause.IsShown() && 
                !Panel_RoundOver.IsShown()))
            {
                return;
            }
            if (ch_PanelRoundOverLerp.IsRunning || 
                ch_PanelPauseLerp.IsRunning)
            {
                return;
            }
            // Each button is checked on its own, so the submit sound plays and the selection is
            // cleared even when SelectedButton matches no button.
            if (SelectedButton == Button_Pause_Resume)
            {
                UIManager.Instance.ResumeGame();
            }
            if (SelectedButton == Button_RoundOver_Restart)
            {
                GameManagerDeathmatch.Instance.RestartRound();
            }
            if (SelectedButton == Button_RoundOver_Menu ||
                SelectedButton == Button_Pause_Menu)
            {
                // The round-over lerp out starts even when leaving from the pause panel, and its
                // handle blocks further submits while it runs.
                ch_PanelRoundOverLerp = Panel_RoundOver.DoLerp(LerpType.Out);
                UIManager.Instance.ScreenToDisplayOnNextSceneLoad = UIScreenType.PartyMode;
                UIManager.Instance.FadeOutToScene("Menu", true);
            }
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
            SelectedButton = null;
        }
        public override void OnBackButtonPressed()
        {
            // Back presses are ignored while the pause panel animates, so lerps are not started on
            // top of each other.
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
            SelectedButton = Button_Pause_Resume;
        }
        public override void OnGameResume()
        {
            ch_PanelPauseLerp = Panel_Pause.DoLerp(LerpType.Out);
            UI_Bars.LerpPosition(UIBars.BarState.Hidden, UI_Bars_LerpDuration);
            SelectedButton = null;

        }
        public void OnPlayerLifeDecrement(int playerIndex, int livesRemaining)
        {
            // playerIndex is 1-based: player 1 writes Texts_PlayerLives[0], and an index of 0
            // would be out of range.
            Texts_PlayerLives[playerIndex - 1].text = livesRemaining.ToString();
            Texts_PlayerLives[playerIndex - 1].rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f, 0.8f);
        }
        public void OnPlayerLifeIncrement(int playerIndex, int livesRemaining)
        {
            Texts_PlayerLives[playerIndex - 1].text = livesRemaining.ToString();
            Texts_PlayerLives[playerIndex - 1].rectTransform.StartUIAnim_HermiteScalePulse(1f, 0.2f, 0.8f);
        }
        public void OnRoundRestart()
        {
            if (!Panel_RoundOver.IsHidden())
            {
                Panel_RoundOver.DoLerp(LerpType.Out);
            }
            if (UI_Bars.GetBarState() != UIBars.BarState.Hidden)
            {
                UI_Bars.LerpPosition(UIBars.BarState.Hidden, UI_Bars_LerpDuration);
            }
            SelectedButton = null;
            Text_Winner.gameObject.SetActive(false);
            UI_Countdown.BeginCountdown();
            foreach (var text in Texts_PlayerLives)
            {
                // Every counter is reset, including those of absent players.
                text.text = GameManagerDeathmatch.Instance.LivesPerRound.ToString();
            }
            // With a maximum of 4 and PlayerCount 2, images 0 and 1 lerp in while 2 and 3 are
            // hidden at once.
            for (int i = 0; i < SBMConstants.MAX_PLAYER_COUNT; i++)
            {
                if (i + 1 <= Player.PlayerCount)
                {
                    PlayerLiveImages[i].DoLerp(LerpType.In);
                }
                else
                {
                    PlayerLiveImages[i].SetHidden(true);
                }

            }
            // Turns pausing back on after OnRoundEnd turned it off.
            UIManager.Instance.PauseAllowed = true;
        }
        public void OnRoundEnd(Player winner)
        {
            ch_PanelRoundOverLerp = Panel_RoundOver.DoLerp(LerpType.In);
            // Every life image lerps out, including those of absent players.
            foreach (var lifeImage in PlayerLiveImages)
            {
                lifeImage.DoLerp(LerpType.Out);
            }
            UI_Bars.LerpPosition(UIBars.BarState.Shown, UI_Bars_LerpDuration);
            Text_Winner.gameObject.SetActive(true);
            Text_Winner.text = "Player " + winner.PlayerIndex + " wins!";
            // The round-over panel opens with Menu selected, not Restart.
            SelectedButton = Button_RoundOver_Menu;
            UIManager.Instance.PauseAllowed = false;
        }
    }
}
