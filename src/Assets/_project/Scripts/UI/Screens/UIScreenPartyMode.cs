/*
 * Runs the party-mode menu as a four-step wizard: player count, then game mode, then team select,
 * then level select, and finally loads a scene named from the game type and level. CurrentPanel
 * records which step is showing. OnSubmitButtonPressed and OnBackButtonPressed branch on it and
 * call TransitionToPanel, which lerps the old panel out and the new one in, then sets up the new
 * panel's selection and contents. On the team select step, Update reads each active player's
 * Rewired roll axes and calls SetTeam on a fresh push, which starts a MEC coroutine to slide that
 * player's face image. Choices stay in fields between visits, and team assignments go through
 * Player's static team methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using MEC;

public class UIScreenPartyMode : UIScreen
{
    #region Inspector Fields

    [Header("UI Bars")]
    [SerializeField] private UIBars UI_Bars;
    [SerializeField] private float UIBarsLerpDuration = 0.4f;

    [Header("Buttons")]
    [SerializeField] private UIButton Button_2Players;
    [SerializeField] private UIButton Button_3Players;
    [SerializeField] private UIButton Button_4Players;
    [SerializeField] private UIButton Button_Deathmatch;
    [SerializeField] private UIButton Button_Basketball;
    [SerializeField] private UIButton Button_CarrotGrab;

    [Header("Panels")]
    [SerializeField] private UIRectLerper Panel_PlayerCount;
    [SerializeField] private UIRectLerper Panel_GameMode;
    [SerializeField] private UIRectLerper Panel_TeamSelect;
    [SerializeField] private UIRectLerper Panel_LevelSelect;
    /// <summary>
    /// Null until the first TransitionToPanel call; every input handler compares it against the
    /// four panel fields to know which step is active.
    /// </summary>
    private UIRectLerper CurrentPanel;

    #endregion

    #region Team Select

    [Header("Team Select")]
    [SerializeField] private Image[] Images_TeamSelectFaceImage;
    [SerializeField] private float TeamChangeDuration = 0.4f;
    /// <summary>
    /// Snapshot of Player.PlayerCount taken each time the player count panel opens, compared on
    /// submit to detect a changed count.
    /// </summary>
    private int previousPlayerCount;
    /// <summary>
    /// Set when the player count changed; TransitionToPanel clears it after reassigning default
    /// teams on team select.
    /// </summary>
    private bool resetTeams = false;
    /// <summary>
    /// One handle per player slot, so each face slide is tracked on its own and SetTeam ignores a
    /// player whose slide is still running.
    /// </summary>
    private CoroutineHandle[] ch_teamChanges = new CoroutineHandle[SBMConstants.MAX_PLAYER_COUNT];
    /// <summary>
    /// Last frame's combined axis per player, so a held direction triggers only on the frame it
    /// starts.
    /// </summary>
    private float[] prevInputDirs = new float[SBMConstants.MAX_PLAYER_COUNT];

    #endregion

    #region Level Select

    enum PartyModeGame
    {
        Deathmatch,
        Basketball,
        CarrotGrab,
    }

    [Header("Level Select")]
    [SerializeField] private UIButton[] Buttons_LevelSelect;
    [SerializeField] private RawImage[] Images_LevelSelect;

    [SerializeField] private Texture2D[] Sprites_LevelSelect_Deathmatch;
    [SerializeField] private Texture2D[] Sprites_LevelSelect_Basketball;
    [SerializeField] private Texture2D[] Sprites_LevelSelect_CarrotGrab;
    private PartyModeGame selectedGameType;

    #endregion

    #region Camera Animation

    [Header("Camera Anim")]
    public Vector3 CameraTargetPos = new Vector3 (-0.6f, 1.47f, 12.02f);

    #endregion

    public static UIScreenPartyMode Instance;

    #region Unity Callbacks

    private void Awake()
    {
        // Static access point; if several instances wake, the last one's Awake wins.
        Instance = this;
    }

    private void Update()
    {
        if(CurrentPanel == Panel_TeamSelect)
        {
            for(int i = 0; i < Player.PlayerCount; i++)
            {
                // The Player team API is 1-based while Rewired players are 0-based, hence i + 1
                // here and i below.
                Team team = Player.GetPlayerTeam(i + 1);
                Rewired.Player player = ReInput.players.GetPlayer(i);

                // Right is positive, e.g. RollLeft 1 and RollRight 0 give -1.
                float moveInput = -player.GetAxis("RollLeft") + player.GetAxis("RollRight");
                // Fires only when input turns positive after being zero or negative, and only for
                // a Red player. Holding right fires on the first frame (previous 0) and not on
                // later frames (previous > 0).
                if(moveInput > 0f && prevInputDirs[i] <= 0f && team == Team.Red)
                {
                    SetTeam(i + 1, Team.Blue);
                }
                if(moveInput < 0f && prevInputDirs[i] >= 0f && team == Team.Blue)
                {
                    SetTeam(i + 1, Team.Red);
                }
                // Stored every frame whether or not a team change happened.
                prevInputDirs[i] = moveInput;
            }
        }
    }

    #endregion

    #region Generic Virtual Methods

    public override void CacheSceneObjects()
    {
        base.CacheSceneObjects();
    }

    public override void OnTransitionInStart()
    {
        UI_Bars.LerpPosition(UIBars.BarState.Shown, UIBarsLerpDuration);
        UI_Bars.SetColors(SBMConstants.SBM_Theme_Blue);

        // All four panels are hidden at once so that only the one chosen below lerps in.
        Panel_PlayerCount.SetHidden(true);
        Panel_GameMode.SetHidden(true);
        Panel_TeamSelect.SetHidden(true);
        Panel_LevelSelect.SetHidden(true);

        MenuCamera.Instance.SetLookTarget(MenuCameraTarget.MainMenu);
        MenuCamera.Instance.SetTargetPos(CameraTargetPos);

        // When UIManager asks for PartyMode, jump straight to level select and snap the camera.
        // The flag is reset to StartScreen so this happens once. Level select then uses whatever
        // selectedGameType holds, which is Deathmatch if it was never set.
        if(UIManager.Instance.ScreenToDisplayOnNextSceneLoad == UIScreenType.PartyMode)
        {
            TransitionToPanel(Panel_LevelSelect);

            MenuCamera.Instance.transform.position = CameraTargetPos;
            UIManager.Instance.ScreenToDisplayOnNextSceneLoad = UIScreenType.StartScreen;
        }
        else
        {
            TransitionToPanel(Panel_PlayerCount);
        }
    }

    public override void OnBackButtonPressed()
    {
        UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);

        // At the first step, back leaves the screen: the bars hide, this screen transitions out,
        // and the main menu comes in from the left.
        if(CurrentPanel == Panel_PlayerCount)
        {
            Panel_PlayerCount.DoLerp(LerpType.Out);
            UI_Bars.LerpPosition(UIBars.BarState.Hidden, UIBarsLerpDuration);

            UIManager.Instance.BeginTransition(UIScreenType.PartyMode, TransitionType.Out, TransitionDirection.Center);
            UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.In, TransitionDirection.Left);
        }
        else if(CurrentPanel == Panel_GameMode)
        {
            TransitionToPanel(Panel_PlayerCount);
        }
        else if(CurrentPanel == Panel_TeamSelect)
        {
            TransitionToPanel(Panel_GameMode);
        }
        else if(CurrentPanel == Panel_LevelSelect)
        {
            // Deathmatch skipped team select on the way in, so back returns to game mode; the team
            // games return to team select.
            if(selectedGameType == PartyModeGame.Deathmatch)
            {
                TransitionToPanel(Panel_GameMode);
            }
            else if(selectedGameType == PartyModeGame.Basketball || selectedGameType == PartyModeGame.CarrotGrab)
            {
                TransitionToPanel(Panel_TeamSelect);
            }
        }
    }

    public override void OnSubmitButtonPressed()
    {
        // Captured once because TransitionToPanel reassigns SelectedButton, and the later
        // if-checks in a branch must still compare against the button that was pressed.
        UIButton selectedButton = SelectedButton;

        if(CurrentPanel == Panel_PlayerCount)
        {
            if(selectedButton == Button_2Players)
            {
                Player.PlayerCount = 2;
            }
            if(selectedButton == Button_3Players)
            {
                Player.PlayerCount = 3;
            }
            if(selectedButton == Button_4Players)
            {
                Player.PlayerCount = 4;
            }
            // E.g. a previous count of 4 and a new count of 2 sets resetTeams, so team select will
            // apply the default split.
            if(previousPlayerCount != Player.PlayerCount)
            {
                resetTeams = true;
            }
            TransitionToPanel(Panel_GameMode);
        }
        else if(CurrentPanel == Panel_GameMode)
        {
            if(selectedButton == Button_Deathmatch)
            {
                selectedGameType = PartyModeGame.Deathmatch;
                TransitionToPanel(Panel_LevelSelect);
            }
            if(selectedButton == Button_Basketball)
            {
                selectedGameType = PartyModeGame.Basketball;
                TransitionToPanel(Panel_TeamSelect);
            }
            if(selectedButton == Button_CarrotGrab)
            {
                selectedGameType = PartyModeGame.CarrotGrab;
                TransitionToPanel(Panel_TeamSelect);
            }
        }
        else if(CurrentPanel == Panel_TeamSelect)
        {
            // Slots above the active count get Team.None, e.g. with 3 players only slot 4 is
            // cleared.
            for(int i = 1; i <= 4; i++)
            {
                if(i >= Player.PlayerCount + 1)
                {
                    Player.SetPlayerTeam(i, Team.None);
                }
            }

            TransitionToPanel(Panel_LevelSelect);
        }
        else if(CurrentPanel == Panel_LevelSelect)
        {
            string id = "";
            switch(selectedGameType)
            {
                case PartyModeGame.Deathmatch:
                {
                    id = "Deathmatch_";
                    break;
                }
                case PartyModeGame.Basketball:
                {
                    id = "Basketball_";
                    break;
                }
                case PartyModeGame.CarrotGrab:
                {
                    id = "CarrotGrab_";
                    break;
                }
            }
            // Buttons map to a 1-based level number; if none of the first four match, levelIndex
            // stays 0.
            int levelIndex = 0;
            if(selectedButton == Buttons_LevelSelect[0])
            {
                levelIndex = 1;
            }
            if(selectedButton == Buttons_LevelSelect[1])
            {
                levelIndex = 2;
            }
            if(selectedButton == Buttons_LevelSelect[2])
            {
                levelIndex = 3;
            }
            if(selectedButton == Buttons_LevelSelect[3])
            {
                levelIndex = 4;
            }
            // The scene name is the prefix plus the number, e.g. Basketball with the second button
            // gives "Basketball_2".
            UIManager.Instance.FadeOutToScene(id + levelIndex, true);
        }
        // Plays after every branch, including the one that starts the scene fade.
        UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
    }

    #endregion

    private void TransitionToPanel(UIRectLerper newPanel)
    {
        // CurrentPanel is set before the lerps so the checks below see the new panel; on the first
        // call oldPanel is null and only the new panel lerps.
        UIRectLerper oldPanel = CurrentPanel;
        CurrentPanel = newPanel;

        if(oldPanel != null)
        {
            oldPanel.DoLerp(LerpType.Out);
        }
        CurrentPanel.DoLerp(LerpType.In);

        if(CurrentPanel == Panel_PlayerCount)
        {
            previousPlayerCount = Player.PlayerCount;

            // Coming back from game mode reselects the button for the current count. Any other
            // entry defaults to 2 players. A count outside 2–4 leaves the selection unchanged.
            if(oldPanel == Panel_GameMode)
            {
                switch(Player.PlayerCount)
                {
                    case 2:
                    {
                        SelectedButton = Button_2Players;
                        return;
                    }
                    case 3:
                    {
                        SelectedButton = Button_3Players;
                        return;
                    }
                    case 4:
                    {
                        SelectedButton = Button_4Players;
                        return;
                    }
                }
            }
            else
            {
                SelectedButton = Button_2Players;
            }
        }
        else if(CurrentPanel == Panel_GameMode)
        {
            // Restores the last chosen mode; on a first visit the enum default selects Deathmatch.
            if(selectedGameType == PartyModeGame.Deathmatch)
            {
                SelectedButton = Button_Deathmatch;
            }
            if(selectedGameType == PartyModeGame.Basketball)
            {
                SelectedButton = Button_Basketball;
            }
            if(selectedGameType == PartyModeGame.CarrotGrab)
            {
                SelectedButton = Button_CarrotGrab;
            }
        }
        else if(CurrentPanel == Panel_TeamSelect)
        {
            // Nothing is selected here; this step is driven by Update's axis reading plus submit.
            SelectedButton = null;

            // Default teams apply when the count changed or either team is empty; otherwise the
            // previous split is kept. E.g. 3 players gives Red {1, 2} and Blue {3}.
            if(resetTeams || Player.GetTeamSize(Team.Red) == 0 || Player.GetTeamSize(Team.Blue) == 0)
            {
                resetTeams = false;
                if(Player.PlayerCount == 2)
                {
                    Player.SetPlayerTeam(1, Team.Red);
                    Player.SetPlayerTeam(2, Team.Blue);
                }
                if(Player.PlayerCount == 3)
                {
                    Player.SetPlayerTeam(1, Team.Red);
                    Player.SetPlayerTeam(2, Team.Red);
                    Player.SetPlayerTeam(3, Team.Blue);
                }
                if(Player.PlayerCount == 4)
                {
                    Player.SetPlayerTeam(1, Team.Red);
                    Player.SetPlayerTeam(2, Team.Red);
                    Player.SetPlayerTeam(3, Team.Blue);
                    Player.SetPlayerTeam(4, Team.Blue);
                }
            }
            // Places all four face images at x -60 for Red and 60 for any other team, and hides
            // slots above the player count.
            for(int i = 1; i <= SBMConstants.MAX_PLAYER_COUNT; i++)
            {
                Team team = Player.GetPlayerTeam(i);
                Image playerFaceImage = Images_TeamSelectFaceImage[i - 1];
                playerFaceImage.rectTransform.anchoredPosition = new Vector3(team == Team.Red ? -60f : 60f, playerFaceImage.rectTransform.anchoredPosition.y, 0f);
                playerFaceImage.gameObject.SetActive((i <= Player.PlayerCount));
            }
        }
        else if(CurrentPanel == Panel_LevelSelect)
        {
            // Fills five thumbnails from the chosen game's array, so each sprite array needs at
            // least five entries. All five are made selectable first, then limited below.
            for(int i = 0; i < 5; i++)
            {
                Texture2D sprite = null;
                switch(selectedGameType)
                {
                    case PartyModeGame.Deathmatch:
                    {
                        sprite = Sprites_LevelSelect_Deathmatch[i];
                        break;
                    }
                    case PartyModeGame.Basketball:
                    {
                        sprite = Sprites_LevelSelect_Basketball[i];
                        break;
                    }
                    case PartyModeGame.CarrotGrab:
                    {
                        sprite = Sprites_LevelSelect_CarrotGrab[i];
                        break;
                    }
                }
                Images_LevelSelect[i].texture = sprite;
                Buttons_LevelSelect[i].IsSelectable = true;
            }
            // The first level button stays selectable in every case, so it is a valid default.
            SelectedButton = Buttons_LevelSelect[0];

            // The fifth level is never selectable. CarrotGrab also disables the third and fourth,
            // leaving two levels against four for the other games.
            Buttons_LevelSelect[4].IsSelectable = false;
            if(selectedGameType == PartyModeGame.CarrotGrab)
            {
                Buttons_LevelSelect[2].IsSelectable = false;
                Buttons_LevelSelect[3].IsSelectable = false;
                Buttons_LevelSelect[4].IsSelectable = false;
            }
        }
    }

    /// <summary>
    /// Changes a player's team on request. A move is allowed only when the target differs and the
    /// current team has more than one member, so no team empties. E.g. with Red {1, 2} and Blue {3,
    /// 4}, player 1 pushing right moves to Blue; player 2 pushing right next gets the Invalid
    /// sound. With two players, a push always swaps both players, keeping one per team.
    /// </summary>
    private void SetTeam(int playerIndex, Team team)
    {
        if(ch_teamChanges[playerIndex - 1].IsRunning)
        {
            return;
        }

        Team currentTeam = Player.GetPlayerTeam(playerIndex);
        bool tryToSwap = true;
        if(currentTeam == team)
        {
            tryToSwap = false;
        }
        if(Player.GetTeamSize(currentTeam) <= 1)
        {
            tryToSwap = false;
        }
        if(Player.PlayerCount == 2)
        {
            ch_teamChanges[0] = Timing.RunCoroutine(_SetTeam(1, Player.GetPlayerTeam(1) == Team.Red ? Team.Blue : Team.Red));
            ch_teamChanges[1] = Timing.RunCoroutine(_SetTeam(2, Player.GetPlayerTeam(2) == Team.Red ? Team.Blue : Team.Red));
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
        }
        else if(tryToSwap)
        {
            ch_teamChanges[playerIndex - 1] = Timing.RunCoroutine(_SetTeam(playerIndex, team));
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
        }
        else
        {
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
        }
    }

    /// <summary>
    /// Reads the start position from the team before it changes, then writes the new team at once,
    /// so team sizes reflect the move while the face slides. The do-while runs at least one frame.
    /// </summary>
    private IEnumerator<float> _SetTeam(int playerIndex, Team team)
    {
        Image playerFaceImage = Images_TeamSelectFaceImage[playerIndex - 1];
        Vector3 startPos = new Vector3(Player.GetPlayerTeam(playerIndex) == Team.Red ? -60f : 60f, playerFaceImage.rectTransform.anchoredPosition.y, 0f);
        Vector3 endPos = new Vector3(team == Team.Red ? -60f : 60f, playerFaceImage.rectTransform.anchoredPosition.y, 0f);

        Player.SetPlayerTeam(playerIndex, team);

        float elapsed = 0f;
        do
        {
            // Unscaled time keeps the slide length at TeamChangeDuration even when the time scale
            // changes.
            elapsed += Time.unscaledDeltaTime;
            playerFaceImage.rectTransform.anchoredPosition = Mathfx.Berp(startPos, endPos, elapsed / TeamChangeDuration);
            yield return Timing.WaitForOneFrame;
        }
        while(elapsed < TeamChangeDuration);
    }
}
