/*
 * Runs the story-mode world and level selection screen: the player steps left and right through
 * five worlds, submits to open that world's ten level buttons, then submits a level to play a
 * wormhole sequence that loads the level scene. The screen has two modes held in currentState;
 * back, submit and navigation input are each checked against in-flight animations and open network
 * panels before the mode switch runs. World models, arrows, title texts, camera targets and the
 * menu ragdolls are moved by MEC coroutines whose handles are kept so they can be killed or
 * polled. CacheSceneObjects must run before the transition and input callbacks, because it fills
 * the lerper, ragdoll and world-model references they use.
 */
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Screen controller with two modes, choosing a world and choosing a level, plus the coroutines
/// that animate the change between them and the exit into a level.
/// </summary>
public class UIScreenStoryWorldSelect : UIScreen
{
	[Header("UI Top/Bottom Bars")]
	[SerializeField]
	UIBars UI_Bars;

	[Header("UI Networking")]
	[SerializeField]
	UIButton Button_NetworkInvite;
	[SerializeField]
	UIPanelNetworkInvite Panel_NetworkInvite;
	[SerializeField]
	UIRectLerper uiRectLerper_NetworkPlayerInfo;
	[SerializeField]
	UIRectLerper Panel_NetworkDisconnect;
	[SerializeField]
	UIRectLerper Panel_NetworkDisconnectMessage;
	[SerializeField]
	RawImage Panel_NetworkDisconnect_BG_Image;
	[SerializeField]
	UIButton Button_NetworkDisconnect_Yes;
	[SerializeField]
	UIButton Button_NetworkDisconnect_No;
	[SerializeField]
	UIButton Button_NetworkDisconnectMsg_Ok;
	[SerializeField]
	bool debug_InvitePlayer; // Used for UI tweaks, not working gameplay!

	// Network lerpers
	UIRectLerper Button_NetworkInvite_RectLerper;
	UIColorLerper Button_NetworkInvite_ColorLerper;

	// Miscellaneous
	bool networkJoinInProgress;

	[Header("Camera Anim")]
	public Vector3 CamTargetPos_WorldSelect = new Vector3(-0.6f, 5.4f, 20.16f);

	[Header("UI Arrows")]
	[SerializeField]
	UIRectLerper ArrowLeft;
	[SerializeField]
	UIRectLerper ArrowRight;
	[SerializeField]
	float ArrowLerpDuration = 0.7f;
	[SerializeField]
	AnimationCurve ArrowScaleAnimOnNav;

	/// <summary>
	/// Arrow alpha used by SetArrowsDimmed(true), when focus moves to the invite button.
	/// </summary>
	[SerializeField]
	float AlphaOnWorldButtonDeselect = 0.1f;
	[SerializeField]
	float ColorLerpDurOnWorldButtonDeselect = 0.3f;

	/// <summary>
	/// Filled from the arrow objects in CacheSceneObjects; SetArrowsDimmed drives both of them.
	/// </summary>
	UIColorLerper ArrowLeft_ColorLerper;
	UIColorLerper ArrowRight_ColorLerper;

	[SerializeField]
	float WorldModelMoveDuration = 0.3f;
	[SerializeField]
	float WorldModelsHeightShiftDuration = 0.6f;

	[Header("UI WorldLock")]
	// Locked worlds
	[SerializeField]
	bool selectedWorldIsLocked = false;
	[SerializeField]
	UIRectLerper UIImage_WorldLock;
	[SerializeField]
	Image UIImage_WorldLock_RemotePlayerIcon;
	[SerializeField]
	Text UIText_WorldLockBadgeCount;
	/// <summary>
	/// Shared by the world padlock and the per-level padlock decline animations; its Duration()
	/// sets how long each one runs.
	/// </summary>
	[SerializeField]
	AnimationCurve WorldLock_OnSubmitDeclinedScaleAnim;
	/// <summary>
	/// Only honoured inside the editor: it clears the world and level lock flags just before they
	/// are tested on submit.
	/// </summary>
	public bool debug_UnlockAll;

	float worldLockPosLerpElapsed;
	/// <summary>
	/// Blocks further submits until the world padlock shake finishes, so the shake cannot start
	/// twice.
	/// </summary>
	bool worldLock_DeclinedAnimInProgress = false;

	[HideInInspector]
	public int SelectedWorldIndex = 1;

	[Header("World Models")]
	WorldModelCamera WorldModelCam;
	UIWorldModels WorldModels;
	[SerializeField]
	Text[] WorldTitleTexts; // Default [w1, w2, w3, w4, w5]

	/// <summary>
	/// World n sits at local x = (n - 1) * 5, so the parent is moved by the negative of that; world
	/// 3 puts the parent at x = -10.
	/// </summary>
	const float WorldModelSeparation = 5f; // Horizontal distance between world model origins
	/// <summary>
	/// Model height while worlds are being browsed.
	/// </summary>
	const float WorldModelHeightOffset = -0.65f;
	/// <summary>
	/// Height used for level mode and for the exit into a level; reaching it or more turns off the
	/// world model camera.
	/// </summary>
	const float WorldModelHeight_Hidden = 4.35f;

	/// <summary>
	/// Set for the whole of _DoWorldChangeTransition; it blocks a new world step and blocks submit.
	/// </summary>
	bool worldSelectTransitionInProgress;

	[Header("UI World/Level Buttons Panel")]
	[SerializeField]
	UIButton Button_WorldSelect;
	[SerializeField]
	UIRectLerper Panel_LevelButtons;
	[SerializeField]
	GameObject Prefab_LevelButton;
	/// <summary>
	/// SelectingWorld or SelectingLevel; decides what back, submit and navigation do.
	/// </summary>
	public WorldLevelSelectState currentState;
	/// <summary>
	/// Clamped from the save data when the screen opens; used to preselect that level's button when
	/// its world is entered again.
	/// </summary>
	int lastPlayedLevelIndex;
	int lastPlayedWorldIndex;

	/// <summary>
	/// Collected once, inactive ones included, and reused for every world by re-initialising them
	/// with new level numbers.
	/// </summary>
	UILevelButton[] levelButtons;
	UILevelButton selectedLevelButton;

	[SerializeField]
	Vector3 CamTargetPos_LevelSelect = new Vector3(-0.715f, 3.6f, 21.3f);

	[SerializeField]
	float[] CoopLerpTargets_X = new float[2] { -0.6f, 0.5f };
	[Header("Level Select Ragdoll")]
	[SerializeField]
	float SinglePlayerLerpTarget_X = 0f;
	[SerializeField]
	AnimationCurve VerticalHeightVsLerpTime;

	[SerializeField]
	float TimeBetweenEulAngYChange_Min = 0.3f;
	[SerializeField]
	float TimeBetweenEulAngYChange_Max = 0.6f;
	[SerializeField]
	float EulAngYDelta_Min = 30f;
	[SerializeField]
	float EulAngYDelta_Max = 90f;
	/// <summary>
	/// Slerp factor per unscaled second; at 10 and a 0.016 s frame, each frame closes about 16% of
	/// the remaining angle.
	/// </summary>
	[SerializeField]
	float EulAngLerpRate = 10f;

	/// <summary>
	/// Slot 0 is tagged LevelSelect_P1 and slot 1 LevelSelect_P2; the loops only go up to
	/// Player.PlayerCount, so with one player slot 1 is never animated.
	/// </summary>
	RagdollMenu[] LevelSelectRagdolls = new RagdollMenu[2];
	/// <summary>
	/// One handle per ragdoll; while either one is running, the dance spin in
	/// UpdateRagdollDanceRotation is paused.
	/// </summary>
	CoroutineHandle[] ch_LerpRagdolls = new CoroutineHandle[2];

	/// <summary>
	/// Pose set at the start of each lerp in, and also the rotation _FaceRagdollForward turns the
	/// ragdolls back to before the wormhole drop.
	/// </summary>
	Quaternion ragdollStartRot = Quaternion.Euler(330f, 0f, 270f);
	/// <summary>
	/// Per-ragdoll rotation that the dance spin slerps toward; it is reset when the screen opens
	/// and when a ragdoll lerps in.
	/// </summary>
	Quaternion[] ragdollTargetRots = new Quaternion[2];

	/// <summary>
	/// Unscaled seconds since the last new spin target; compared against NextEulAngChangeTime.
	/// </summary>
	float EulAngY_elapsed;
	float NextEulAngChangeTime;

	/// <summary>
	/// Shared by both ragdolls: each _LerpRagdoll sets them when it starts and again when it ends,
	/// so they show whichever ragdoll coroutine touched them last.
	/// </summary>
	bool ragdollsLerpedIn;
	bool ragdollsLerpedOut;
	bool ragdollsLerpingIn;
	bool ragdollsLerpingOut;

	#region Transition Out (aka going into level)

	[SerializeField]
	float WormholeSuckInAssistDuration = 1f;

	[Header("Transition Out")]
	[SerializeField]
	Vector3 CamTargetPos_LevelSelectTransitionOut = new Vector3(-0.6f, 5.4f, 20.16f);

	[SerializeField]
	float RagdollFaceForwardDuration = 0.4f;

	/// <summary>
	/// Filled per player so _TransitionOutToLevel can wait on each facing-forward coroutine in
	/// turn.
	/// </summary>
	CoroutineHandle[] ch_RagdollsFacingForwards = new CoroutineHandle[2];

	#endregion

	/// <summary>
	/// Kept so that LerpWorldModelHeight can kill any height lerp still running before it starts a
	/// new one; navigation is also ignored while it runs.
	/// </summary>
	CoroutineHandle ch_SetWorldModelsHeight;
	CoroutineHandle ch_TransitionOutToSelectedLevel;

	/// <summary>
	/// True only while the wormhole exit coroutine is running; most input handlers in this class
	/// return early in that case.
	/// </summary>
	public bool IsTransitioningOutToStoryLevel
	{
		get
		{
			return ch_TransitionOutToSelectedLevel.IsRunning;
		}
	}

	/// <summary>
	/// Assigned in CacheSceneObjects rather than Awake, so it stays null until the screen's objects
	/// have been cached.
	/// </summary>
	public static UIScreenStoryWorldSelect Instance;

	Vector3 gizmosDrawPoint;
	/// <summary>
	/// Editor-only marker; gizmosDrawPoint is never assigned by the code shown here, so the sphere
	/// stays at its default position.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(gizmosDrawPoint, 0.15f);
	}

	void Awake()
	{
		uiRectLerper_NetworkPlayerInfo.SetHidden(true);
	}

	/// <summary>
	/// The transition curve values are computed and clamped, but only the ragdoll dance update
	/// affects the scene each frame.
	/// </summary>
	void Update()
	{
		switch (transitionState)
		{
			// Smooth camera pos onto target
			case TransitionState.TransitioningIn:
				{
					float t = Mathf.Pow(Transition_T - 1f, 5f) + 1f;
					t = Mathf.Clamp01(t);
					break;
				}
			case TransitionState.TransitioningOut:
				{
					float t = Mathf.Pow(Transition_T, 5f);
					t = Mathf.Clamp01(t);
					break;
				}
			default:
				break;
		}

		UpdateRagdollDanceRotation();
	}

	/// <summary>
	/// Slowly spins the level-select ragdolls about Y while the player picks a level. It does
	/// nothing while a ragdoll is lerping, while the level exit is running, or while the screen is
	/// transitioning. It uses unscaled time, so it keeps running when the time scale is changed.
	/// </summary>
	void UpdateRagdollDanceRotation()
	{
		for (int i = 0; i < ch_LerpRagdolls.Length; i++)
			if (ch_LerpRagdolls[i].IsRunning)
				return;

		if (ch_TransitionOutToSelectedLevel.IsRunning)
			return;

		if (transitionState != TransitionState.Idle)
			return;

		if (currentState == WorldLevelSelectState.SelectingLevel)
		{
			EulAngY_elapsed += Time.unscaledDeltaTime;
			if (EulAngY_elapsed >= NextEulAngChangeTime)
			{
				EulAngY_elapsed = 0f;
				NextEulAngChangeTime = Random.Range(TimeBetweenEulAngYChange_Min, TimeBetweenEulAngYChange_Max);
				// A new target is built from each ragdoll's current local angles, so every change
				// adds to the pose it already has rather than to a fixed heading.
				for (int i = 0; i < LevelSelectRagdolls.Length; i++)
					ragdollTargetRots[i] = Quaternion.Euler(LevelSelectRagdolls[i].transform.localEulerAngles + new Vector3(0f, Random.Range(EulAngYDelta_Min, EulAngYDelta_Max), 0f));
			}

			for (int i = 0; i < LevelSelectRagdolls.Length; i++)
				LevelSelectRagdolls[i].transform.rotation = Quaternion.Slerp(LevelSelectRagdolls[i].transform.rotation, ragdollTargetRots[i], EulAngLerpRate * Time.unscaledDeltaTime);
		}
	}

	/// <summary>
	/// Caches component and scene references. The screen's own lerpers and level buttons are found
	/// in every scene; the ragdolls, world model camera, world models and wormhole are only looked
	/// up in the Menu scene, so the later methods that use them depend on that scene.
	/// </summary>
	public override void CacheSceneObjects()
	{
		Instance = this;

		Button_NetworkInvite_RectLerper = Button_NetworkInvite.GetComponent<UIRectLerper>();
		Button_NetworkInvite_ColorLerper = Button_NetworkInvite.GetComponent<UIColorLerper>();

		ArrowLeft_ColorLerper = ArrowLeft.GetComponent<UIColorLerper>();
		ArrowRight_ColorLerper = ArrowRight.GetComponent<UIColorLerper>();

		levelButtons = GetComponentsInChildren<UILevelButton>(true);

		if (SceneManager.GetActiveScene().name != "Menu")
			return;

		// Ragdolls!
		var ragdolls = FindObjectsOfType<RagdollMenu>();
		LevelSelectRagdolls[0] = ragdolls.FirstOrDefault(r => r.RagdollTag == "LevelSelect_P1");
		LevelSelectRagdolls[1] = ragdolls.FirstOrDefault(r => r.RagdollTag == "LevelSelect_P2");
		// Ragdolls stay hidden until LerpInRagdolls activates them.
		foreach (RagdollMenu r in LevelSelectRagdolls)
			r.gameObject.SetActive(false);

		WorldModelCam = FindObjectOfType<WorldModelCamera>();
		WorldModels = FindObjectOfType<UIWorldModels>();

		Wormhole.Instance.gameObject.SetActive(false);
	}

	/// <summary>
	/// Resets the screen every time it is shown. The world comes from the last played level, the
	/// level buttons are numbered for that world, and then one of two branches runs: a direct
	/// return from a finished level opens straight into level mode with the camera snapped into
	/// place, while a normal entry animates into world mode.
	/// </summary>
	public override void OnTransitionInStart()
	{
		// Ragdolls!
		for (int i = 0; i < LevelSelectRagdolls.Length; i++)
		{
			LevelSelectRagdolls[i].Face.Expression = SuperBunnyManExpression.Default;
			LevelSelectRagdolls[i].transform.localScale = Vector3.one;
			LevelSelectRagdolls[i].FreezeRigidbodies(false);
			LevelSelectRagdolls[i].gameObject.SetActive(false);
			// Keeps the X and Z tilt but clears the Y spin, so the dance starts from a known
			// heading.
			ragdollTargetRots[i] = Quaternion.Euler(LevelSelectRagdolls[i].transform.localEulerAngles.x, 0f, LevelSelectRagdolls[i].transform.localEulerAngles.z);
			LevelSelectRagdolls[i].SetDanceMove(1);
		}

		MenuCamera.Instance.SetTargetPos(CamTargetPos_WorldSelect);
		MenuCamera.Instance.SetLookTarget(MenuCameraTarget.Story_WorldSelect);
		MenuCamera.Instance.LookAtEnabled = true; // Probably duplicate
		MenuCamera.Instance.LerpFOV(80f, 1f);
		MenuCamera.Instance.LerpRoll(0f, 1f);

		ArrowLeft.SetHidden(true);
		ArrowRight.SetHidden(true);

		Panel_NetworkInvite.gameObject.SetActive(false);
		uiRectLerper_NetworkPlayerInfo.SetHidden(true);
		Button_NetworkInvite_RectLerper.SetHidden(true);
		Panel_NetworkDisconnect.SetHidden(true);
		UIImage_WorldLock.SetHidden(true);

		// With two players, an online session shows the remote player info and a local session
		// offers the invite button instead.
		if (Player.PlayerCount == 2)
		{
			if (NetworkManager.Instance.IsPlayingOnline)
				uiRectLerper_NetworkPlayerInfo.DoLerp(LerpType.In);
			else
				Button_NetworkInvite_RectLerper.DoLerp(LerpType.In);
		}

		lastPlayedLevelIndex = SaveLoad.LastPlayedStoryLevel;
		// Keeps the saved value inside the valid level range, so a save with 0 still maps to level
		// 1 and world 1.
		lastPlayedLevelIndex = Mathf.Clamp(lastPlayedLevelIndex, 1, LevelManager.MaxLevelIndex);
		lastPlayedWorldIndex = LevelManager.GetStoryLevelWorldIndex(lastPlayedLevelIndex);
		SelectedWorldIndex = lastPlayedWorldIndex;

		// Update LevelButtons
		UpdateLockedLevels();

		Panel_LevelButtons.SetHidden(true);
		// World w, button i gets level 10 * (w - 1) + i + 1; in world 3 the fifth button (i = 4)
		// gets level 25.
		for (int i = 0; i < levelButtons.Length; i++)
			levelButtons[i].Initialize(10 * (SelectedWorldIndex - 1) + (i + 1), // 10 levels per world
								UIManager.Instance.GetWorldColor(SelectedWorldIndex));

		// Set WorldModels horizontal position
		WorldModels.transform.localPosition = new Vector3((SelectedWorldIndex - 1) * -WorldModelSeparation, WorldModels.transform.localPosition.y, WorldModels.transform.localPosition.z);

		foreach (Text text in WorldTitleTexts)
			text.gameObject.SetActive(false);
		// Only the selected world's title is shown, centred; the others are deactivated so the
		// world-change slide starts clean.
		Text worldTitle = WorldTitleTexts[SelectedWorldIndex - 1];
		worldTitle.rectTransform.anchoredPosition = Vector2.zero;
		worldTitle.gameObject.SetActive(true);

		// When loading up from a completed level, ie. transitioning to this screen directly from a level
		if (UIManager.Instance.ScreenToDisplayOnNextSceneLoad == UIScreenType.StoryWorldSelect)
		{
			// The flag is used up right away, so a later normal entry takes the standard branch.
			UIManager.Instance.ScreenToDisplayOnNextSceneLoad = UIScreenType.StartScreen; // Assume default if user exits between GameMenu -> Scene load

			currentState = WorldLevelSelectState.SelectingLevel;

			SelectedButton = null;
			// First throws if no button has that level number; the clamp above and the world
			// mapping keep the saved level inside the buttons just numbered.
			selectedLevelButton = levelButtons.First(l => l.LevelIndex == lastPlayedLevelIndex);
			selectedLevelButton.IsSelected = true;

			Color levelColor = UIManager.Instance.GetWorldColor(SelectedWorldIndex);
			UI_Bars.SetColors(levelColor);
			Button_NetworkInvite_ColorLerper.SetColor(levelColor);
			UI_Bars.SetBarState(UIBars.BarState.Shown);

			ArrowLeft.SetHidden(true);
			ArrowRight.SetHidden(true);

			// Models are placed at the hidden height at once instead of lerped, because the screen
			// opens directly in level mode.
			WorldModels.transform.localPosition = new Vector3(WorldModels.transform.localPosition.x, WorldModelHeight_Hidden, WorldModels.transform.localPosition.z);
			MenuCamera.Instance.SetTargetPos(CamTargetPos_LevelSelect);
			MenuCamera.Instance.SetLookTarget(MenuCameraTarget.Story_LevelSelect);
			MenuCamera.Instance.gameObject.transform.position = CamTargetPos_LevelSelect;

			Panel_LevelButtons.DoLerp(LerpType.In);
			Button_NetworkInvite_RectLerper.SetHidden(true);

			// Ragdolls!
			LerpInRagdolls();
		}
		// Standard on screen transition
		else
		{
			Color worldColor = UIManager.Instance.GetWorldColor(SelectedWorldIndex);
			UI_Bars.SetColors(worldColor);
			Button_NetworkInvite_ColorLerper.SetColor(worldColor);
			UI_Bars.LerpPosition(UIBars.BarState.Shown, UIManager.Instance.DefaultScreenTransitionDuration);
			LerpWorldModelHeight(WorldModelHeightOffset);

			Panel_LevelButtons.gameObject.SetActive(false);

			LerpArrows(false);
			SetArrowsDimmed(false);

			SelectedButton = Button_WorldSelect;
		}
	}

	/// <summary>
	/// Hides the arrows and drops the world models well below their browsing height as the screen
	/// leaves.
	/// </summary>
	public override void OnTransitionOutStart()
	{
		MenuCamera.Instance.LookAtEnabled = false; // Probably duplicate

		selectedWorldIsLocked = false;

		LerpArrows(true);
		LerpWorldModelHeight(-5.65f);
	}

	/// <summary>
	/// Back input: it is ignored during panel lerps, the level exit, or while a network panel is
	/// open. In world mode it either toggles the disconnect prompt (online) or returns to the main
	/// menu; in level mode it goes back to world mode and reverses what submit did.
	/// </summary>
	public override void OnBackButtonPressed()
	{
		if (Panel_LevelButtons.IsLerping()) return;
		if (ch_TransitionOutToSelectedLevel.IsRunning) return;
		if (Panel_NetworkInvite.gameObject.activeSelf) return;
		if (Panel_NetworkDisconnect.IsLerping()) return;
		if (Panel_NetworkDisconnectMessage.gameObject.activeSelf) return;

		UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);

		if (Panel_NetworkDisconnectMessage.gameObject.activeSelf)
		{
			Panel_NetworkDisconnectMessage.DoLerp(LerpType.Out);
			Button_NetworkInvite_RectLerper.DoLerp(LerpType.In);

			SelectedButton = Button_WorldSelect;
			return;
		}

		switch (currentState)
		{
			case WorldLevelSelectState.SelectingWorld:
				// Online, back does not leave the screen; it opens the disconnect prompt, with No
				// selected first and tinted in the current world's colour, or closes the prompt if
				// it is already open.
				if (NetworkManager.Instance.IsPlayingOnline)
				{
					if (!Panel_NetworkDisconnect.gameObject.activeSelf)
					{
						Panel_NetworkDisconnect.DoLerp(LerpType.In);
						SelectedButton = Button_NetworkDisconnect_No;

						Color color = UIManager.Instance.GetWorldColor(SelectedWorldIndex);
						Panel_NetworkDisconnect_BG_Image.color = color;
						Button_NetworkDisconnect_Yes.SetColor(color);
						Button_NetworkDisconnect_No.SetColor(color);
					}
					else
					{
						Panel_NetworkDisconnect.DoLerp(LerpType.Out);
						SelectedButton = null;
					}
				}
				else
				{
					// Two transitions start together: the main menu comes in from above and this
					// screen goes out through the centre.
					UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.In, TransitionDirection.Up);
					UIManager.Instance.BeginTransition(UIScreenType.StoryWorldSelect, TransitionType.Out, TransitionDirection.Center);
					UI_Bars.LerpPosition(UIBars.BarState.Hidden, UIManager.Instance.DefaultScreenTransitionDuration);

					if (!UIImage_WorldLock.IsHidden())
						UIImage_WorldLock.DoLerp(LerpType.Out);

					if (!Button_NetworkInvite_RectLerper.IsHidden())
						Button_NetworkInvite_RectLerper.DoLerp(LerpType.Out);
				}
				break;
			case WorldLevelSelectState.SelectingLevel:
				currentState = WorldLevelSelectState.SelectingWorld;
				LerpArrows(false);
				LerpWorldModelHeight(WorldModelHeightOffset);

				MenuCamera.Instance.SetTargetPos(CamTargetPos_WorldSelect);

				// The invite button is hidden first so the lerp in always starts from the hidden
				// pose.
				if (Player.PlayerCount == 2 && !NetworkManager.Instance.IsPlayingOnline)
				{
					Button_NetworkInvite_RectLerper.SetHidden(true);
					Button_NetworkInvite_RectLerper.DoLerp(LerpType.In);
				}

				Panel_LevelButtons.DoLerp(LerpType.Out);

				// Ragdolls!
				LerpOutRagdolls();

				break;
		}
	}

	/// <summary>
	/// Submit input, after the same kind of guards as back. The invite button, the disconnect
	/// prompt and the disconnect message are handled before the mode switch. In world mode a locked
	/// world gives the decline shake; otherwise the level buttons are filled and shown. In level
	/// mode a locked level shakes its padlock, and an open level starts the exit sequence.
	/// </summary>
	public override void OnSubmitButtonPressed()
	{
		if (Panel_LevelButtons.IsLerping()) return;
		if (worldSelectTransitionInProgress) return;
		if (worldLock_DeclinedAnimInProgress) return;
		if (ch_TransitionOutToSelectedLevel.IsRunning) return;
		if (Panel_NetworkInvite.gameObject.activeSelf) return; // Ignore Submit if either players are entering online code
		if (Panel_NetworkDisconnect.IsLerping()) return;
		if (Panel_NetworkDisconnectMessage.gameObject.activeSelf) return;


		if (SelectedButton == Button_NetworkInvite)
		{
			Button_NetworkInvite_RectLerper.DoLerp(LerpType.Out);
			Panel_NetworkInvite.InvitePlayer();
			return;
		}
		if (Panel_NetworkDisconnect.gameObject.activeSelf)
		{
			if (SelectedButton == Button_NetworkDisconnect_Yes)
			{
				UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
				// Confirming disconnect closes the session and then leaves to the main menu, with
				// the same pair of transitions used by back.
				NetworkManager.Instance.Disconnect(sendDisconnectSignal: true, disconnectReason: DisconnectType.LocalPlayerLeft);
				Panel_NetworkDisconnect.DoLerp(LerpType.Out);
				SelectedButton = null;

				uiRectLerper_NetworkPlayerInfo.DoLerp(LerpType.Out);

				UI_Bars.LerpPosition(UIBars.BarState.Hidden, UIManager.Instance.DefaultScreenTransitionDuration);

				if (Player.PlayerCount == 2)
					Button_NetworkInvite_RectLerper.DoLerp(LerpType.Out);

				UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.In, TransitionDirection.Up);
				UIManager.Instance.BeginTransition(UIScreenType.StoryWorldSelect, TransitionType.Out, TransitionDirection.Center);
				return;
			}
			else if (SelectedButton == Button_NetworkDisconnect_No)
			{
				UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
				Panel_NetworkDisconnect.DoLerp(LerpType.Out);
				SelectedButton = null;
				return;
			}
		}
		if (Panel_NetworkDisconnectMessage.gameObject.activeSelf)
		{
			UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);

			Panel_NetworkDisconnectMessage.DoLerp(LerpType.Out);
			Button_NetworkInvite_RectLerper.DoLerp(LerpType.In);

			SelectedButton = Button_WorldSelect;
			return;
		}

		switch (currentState)
		{
			case WorldLevelSelectState.SelectingWorld:
				if (Application.isEditor && debug_UnlockAll) selectedWorldIsLocked = false;
				if (selectedWorldIsLocked)
				{
					Timing.RunCoroutine(_DoWorldLockDeclineAnim().CancelWith(gameObject));
					UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
					break;
				}

				currentState = WorldLevelSelectState.SelectingLevel;
				UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);

				LerpArrows(true);
				LerpWorldModelHeight(WorldModelHeight_Hidden);

				if (!UIImage_WorldLock.IsHidden())
					UIImage_WorldLock.DoLerp(LerpType.Out);

				MenuCamera.Instance.SetTargetPos(CamTargetPos_LevelSelect);
				MenuCamera.Instance.SetLookTarget(MenuCameraTarget.Story_LevelSelect);

				if (!NetworkManager.Instance.IsPlayingOnline)
					Button_NetworkInvite_RectLerper.DoLerp(LerpType.Out);

				// Update level buttons based on selected world index
				// (10 levels per world, index = (10 * (w - 1)) + (idx + 1)) // idx: 0 -> 9
				for (int i = 0; i < levelButtons.Length; i++)
					levelButtons[i].Initialize(10 * (SelectedWorldIndex - 1) + (i + 1), // 10 levels per world
										UIManager.Instance.GetWorldColor(SelectedWorldIndex));

				// If the chosen world is the one last played, the last played level is
				// preselected; otherwise the first level button is.
				SelectLevelButton(SelectedWorldIndex == lastPlayedWorldIndex ? levelButtons.FirstOrDefault(b => b.LevelIndex == lastPlayedLevelIndex) : levelButtons[0]);

				Panel_LevelButtons.SetHidden(true);
				Panel_LevelButtons.DoLerp(LerpType.In);

				// Ragdolls!
				LerpInRagdolls();

				break;
			case WorldLevelSelectState.SelectingLevel:
				if (Application.isEditor && debug_UnlockAll) selectedLevelButton.IsLocked = false;
				if (selectedLevelButton.IsLocked)
				{
					// DO ANIM Declining to load level
					if (!selectedLevelButton.ch_LockedScaleAnim.IsRunning)
					{
						selectedLevelButton.ch_LockedScaleAnim = Timing.RunCoroutine(_DoLockDeclineAnim(selectedLevelButton.Panel_Padlock).CancelWith(gameObject));
						UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
					}
				}
				else
				{
					UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
					selectedLevelButton.OnSubmit();
					// The level number from the button is passed on; _TransitionOutToLevel uses it
					// to load the scene.
					TransitionOutToLevel(selectedLevelButton.LevelIndex);
				}
				break;
		}
	}

	/// <summary>
	/// Navigation input. While the disconnect prompt is open, it is passed to the base class for
	/// ordinary button moves. With the invite button shown, up and down move focus between it and
	/// the world button. In world mode left and right step through worlds 1 to 5; in level mode the
	/// selected button gives its neighbour.
	/// </summary>
	public override void OnNavigation(NavigationDirection dir)
	{
		if (ch_TransitionOutToSelectedLevel.IsRunning) return;
		if (ch_SetWorldModelsHeight.IsRunning) return;
		if (Panel_NetworkInvite.gameObject.activeSelf) return; // Ignore navigation if either players are entering online code
		if (Panel_NetworkDisconnect.IsLerping()) return;
		if (Panel_NetworkDisconnectMessage.gameObject.activeSelf) return;
		if (Panel_NetworkDisconnect.gameObject.activeSelf)
		{
			base.OnNavigation(dir);
			return;
		}

		if (Button_NetworkInvite_RectLerper.IsShown())
		{
			if (dir == NavigationDirection.Down)
			{
				if (SelectedButton == Button_WorldSelect)
				{
					Button_WorldSelect.IsSelected = false;
					WorldModels.EnableScalingAnimation = false;
					SetArrowsDimmed(true);

					// Select NetworkInvite button
					SelectedButton = Button_NetworkInvite;
					Button_NetworkInvite.IsSelected = true;

					UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
				}
				else if (SelectedButton == Button_NetworkInvite)
				{
					UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
				}
			}
			if (dir == NavigationDirection.Up)
			{
				if (SelectedButton == Button_NetworkInvite)
				{
					Button_NetworkInvite.IsSelected = false;

					// Select World select button
					SelectedButton = Button_WorldSelect;
					Button_WorldSelect.IsSelected = true;

					WorldModels.EnableScalingAnimation = true;
					SetArrowsDimmed(false);

					UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
				}
				else if (SelectedButton == Button_WorldSelect)
				{
					UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
				}
			}
		}

		// When the invite button is not shown, focus is forced back to the world button, so stale
		// focus on a hidden button cannot block world steps.
		if (!Button_NetworkInvite_RectLerper.IsShown())
			SelectedButton = Button_WorldSelect;

		switch (currentState)
		{
			case WorldLevelSelectState.SelectingWorld:
				if (SelectedButton == Button_NetworkInvite)
				{
					if (dir == NavigationDirection.Left || dir == NavigationDirection.Right)
					{
						UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
						return;
					}
				}


				if (worldSelectTransitionInProgress) return;

				int prevWorldIndex = SelectedWorldIndex;

				if (dir == NavigationDirection.Left)
				{
					SelectedWorldIndex--;
					// Stepping left from world 1 gives 0, which is reset to 1 with the invalid
					// sound; the step to the right is capped at 5 in the same way.
					if (SelectedWorldIndex <= 0)
					{
						UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
						SelectedWorldIndex = 1;
					}
					else
					{
						UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
					}
				}
				if (dir == NavigationDirection.Right)
				{
					SelectedWorldIndex++;
					if (SelectedWorldIndex > 5)
					{
						UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
						SelectedWorldIndex = 5;
					}
					else
					{
						UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
					}
				}

				// Do transition only if arrow button pressed
				if (prevWorldIndex != SelectedWorldIndex)
					Timing.RunCoroutine(_DoWorldChangeTransition(prevWorldIndex, SelectedWorldIndex).CancelWith(gameObject));

				// The lock state is refreshed on every navigation in world mode, even when the
				// world did not change.
				UpdateLockedLevels();
				break;

			case WorldLevelSelectState.SelectingLevel:
				if (Panel_LevelButtons.IsLerping()) return;
				if (ch_TransitionOutToSelectedLevel.IsRunning) return;

				UILevelButton nearby = selectedLevelButton.GetButtonNearby(dir);
				if (nearby != null)
				{
					SelectLevelButton(nearby);
					UIManager.Instance.PlayUISoundEffect(UISoundEffect.Move);
				}
				else
				{
					UIManager.Instance.PlayUISoundEffect(UISoundEffect.Invalid);
				}

				break;
		}
	}

	/// <summary>
	/// Works out whether the selected world is locked and moves the padlock to match. The badge
	/// needed is read from the world's first level, index (w - 1) * 10 + 1, so world 2 reads level
	/// 11. Online, the world is also locked if the remote player has fewer badges, and the remote
	/// icon shows that case. World 5 is always locked.
	/// </summary>
	public void UpdateLockedLevels()
	{
		int lockedWorldBadgeRequirement = LevelManager.StoryLevels[(SelectedWorldIndex - 1) * 10 + 1].BadgeUnlockRequirement;

		// Example: with 12 badges and a requirement of 15, the world is locked and the padlock
		// shows 15.
		selectedWorldIsLocked = SaveLoad.GetStoryBadgeCount() < lockedWorldBadgeRequirement;

		if (NetworkManager.Instance.IsPlayingOnline && !selectedWorldIsLocked)
		{
			if (NetworkManager.Instance.LastReceived.RemotePlayerBadgeData.BadgeCount < lockedWorldBadgeRequirement)
			{
				selectedWorldIsLocked = true;
			}

			UIImage_WorldLock_RemotePlayerIcon.gameObject.SetActive(selectedWorldIsLocked);
		}
		else
		{
			UIImage_WorldLock_RemotePlayerIcon.gameObject.SetActive(false);
		}

		if (selectedWorldIsLocked)
		{
			UIText_WorldLockBadgeCount.text = lockedWorldBadgeRequirement.ToString();
		}

		// Hard lock on world 5
		if (SelectedWorldIndex == 5)
		{
			selectedWorldIsLocked = true;
			UIText_WorldLockBadgeCount.text = "Coming soon!";
			UIImage_WorldLock_RemotePlayerIcon.gameObject.SetActive(false);
		}

		// Trigger world lock slide in
		if (selectedWorldIsLocked && !UIImage_WorldLock.IsShown())
		{
			// Snapping to hidden before the lerp makes the padlock always slide in from its hidden
			// pose.
			UIImage_WorldLock.SetHidden(true);
			UIImage_WorldLock.DoLerp(LerpType.In);
		}
		// Slide out world lock
		if (!selectedWorldIsLocked && !UIImage_WorldLock.IsHidden())
		{
			UIImage_WorldLock.SetHidden(false);
			UIImage_WorldLock.DoLerp(LerpType.Out);
		}
	}

	/// <summary>
	/// Both arrows fade to the deselect alpha or back to fully opaque over the same duration.
	/// </summary>
	public void SetArrowsDimmed(bool dimmed)
	{
		ArrowLeft_ColorLerper.LerpColor(new Color(1f, 1f, 1f, dimmed ? AlphaOnWorldButtonDeselect : 1f), ColorLerpDurOnWorldButtonDeselect);
		ArrowRight_ColorLerper.LerpColor(new Color(1f, 1f, 1f, dimmed ? AlphaOnWorldButtonDeselect : 1f), ColorLerpDurOnWorldButtonDeselect);
	}

	public void SetFocusToWorldSelectButton()
	{
		// Select World select button
		SelectedButton = Button_WorldSelect;
		Button_WorldSelect.IsSelected = true;
		SetArrowsDimmed(false);
	}

	public void LerpInNetworkInviteButton()
	{
		Button_NetworkInvite_RectLerper.DoLerp(LerpType.In);
	}

	/// <summary>
	/// Called when a remote invitation is accepted. It returns the screen to world mode with the
	/// arrows shown but dimmed, hides the level panel and invite button, lowers the world models
	/// back to browsing height, and lerps out any active ragdolls. A snap is used instead of a lerp
	/// for the invite button when a screen transition is already running.
	/// </summary>
	public void OnNetworkRemoteInvitationAccepted()
	{
		if (!UIManager.Instance.TransitionInProgress)
			Button_NetworkInvite_RectLerper.DoLerp(LerpType.Out);
		else
			Button_NetworkInvite_RectLerper.SetHidden(true);

		currentState = WorldLevelSelectState.SelectingWorld;

		if (!ArrowLeft.IsShown())
			ArrowLeft.DoLerp(LerpType.In);
		if (!ArrowRight.IsShown())
			ArrowRight.DoLerp(LerpType.In);

		SetArrowsDimmed(true);

		MenuCamera.Instance.SetTargetPos(CamTargetPos_WorldSelect);
		Panel_LevelButtons.SetHidden(true);

		SelectedButton = Button_WorldSelect;

		uiRectLerper_NetworkPlayerInfo.SetHidden(true);

		LerpWorldModelHeight(WorldModelHeightOffset);

		LerpOutRagdolls();

		Panel_NetworkInvite.OnRemoteInvitationAccepted();
	}

	/// <summary>
	/// Called when the remote user disconnects. It returns to world mode like an accepted invite,
	/// and then shows the disconnect message with its OK button selected; while that message is
	/// active, back and navigation are ignored, and submit closes it.
	/// </summary>
	public void OnNetworkRemoteUserDisconnect()
	{
		Button_NetworkInvite_RectLerper.SetHidden(true);
		if (!UIManager.Instance.TransitionInProgress)
		{
			uiRectLerper_NetworkPlayerInfo.DoLerp(LerpType.Out);
		}
		else
		{
			uiRectLerper_NetworkPlayerInfo.SetHidden(true);
			Button_NetworkInvite_RectLerper.SetHidden(true);
		}

		currentState = WorldLevelSelectState.SelectingWorld;

		if (!ArrowLeft.IsShown())
			ArrowLeft.DoLerp(LerpType.In);
		if (!ArrowRight.IsShown())
			ArrowRight.DoLerp(LerpType.In);

		SetArrowsDimmed(true);

		MenuCamera.Instance.SetTargetPos(CamTargetPos_WorldSelect);
		Panel_LevelButtons.SetHidden(true);

		SelectedButton = Button_NetworkDisconnectMsg_Ok;

		LerpWorldModelHeight(WorldModelHeightOffset);

		LerpOutRagdolls();

		Panel_NetworkDisconnectMessage.SetHidden(true);
		Panel_NetworkDisconnectMessage.DoLerp(LerpType.In);
	}

	/// <summary>
	/// Slides the world models from one world to the next with a Hermite ease. At the same time it
	/// lerps the bar and invite button colours, pulses the arrow on the side of the move, and
	/// slides the old title out while the new one comes in from the opposite edge. The old title is
	/// deactivated only when t reaches 1.
	/// </summary>
	IEnumerator<float> _DoWorldChangeTransition(int previousWorldIndex, int nextWorldIndex)
	{
		worldSelectTransitionInProgress = true;

		var transDir = (nextWorldIndex > previousWorldIndex) ? TransitionDirection.Right : TransitionDirection.Left;

		// Lerp WorldModels local position
		Vector3 startPos = WorldModels.transform.localPosition;
		Vector3 endPos = new Vector3((nextWorldIndex - 1) * -WorldModelSeparation, WorldModels.transform.localPosition.y, WorldModels.transform.localPosition.z);

		// Change color scheme
		Color nextColor = UIManager.Instance.GetWorldColor(nextWorldIndex);
		UI_Bars.LerpColors(nextColor, WorldModelMoveDuration);
		Button_NetworkInvite_ColorLerper.LerpColor(nextColor, WorldModelMoveDuration);

		// Scale highlighted world change arrow
		UIRectLerper arrow = transDir == TransitionDirection.Left ? ArrowLeft : ArrowRight;
		// The arrow's scaler is turned off so the scale set here is not overwritten; it is turned
		// back on at the end.
		arrow.GetComponent<UIScaler>().enabled = false;
		Vector2 arrowStartScale = arrow.transform.localScale;

		// Toggle world titles
		Text prevWorldTitle = WorldTitleTexts[previousWorldIndex - 1];
		Text nextWorldTitle = WorldTitleTexts[nextWorldIndex - 1];
		// The new title starts one bar width off-screen on the side the worlds are coming from: to
		// the left for a move right, to the right for a move left.
		nextWorldTitle.rectTransform.anchoredPosition = new Vector3(UI_Bars.width * (transDir == TransitionDirection.Right ? -1f : +1f), 0f, 0f);
		nextWorldTitle.gameObject.SetActive(true);

		float elapsed = 0f;
		float t = 0f;
		do
		{
			elapsed += Time.deltaTime;
			t = Mathf.Clamp01(elapsed / WorldModelMoveDuration);
			WorldModels.transform.localPosition = Mathfx.Hermite(startPos, endPos, t);

			arrow.transform.localScale = ArrowScaleAnimOnNav.Evaluate(elapsed) * arrowStartScale;

			if (transDir == TransitionDirection.Left)
			{
				prevWorldTitle.rectTransform.anchoredPosition = Mathfx.Berp(Vector3.zero, new Vector3(UI_Bars.width, 0f, 0f), t);
				nextWorldTitle.rectTransform.anchoredPosition = Mathfx.Berp(new Vector3(-UI_Bars.width, 0f, 0f), Vector3.zero, t);
			}
			if (transDir == TransitionDirection.Right)
			{
				prevWorldTitle.rectTransform.anchoredPosition = Mathfx.Berp(Vector3.zero, new Vector3(-UI_Bars.width, 0f, 0f), t);
				nextWorldTitle.rectTransform.anchoredPosition = Mathfx.Berp(new Vector3(UI_Bars.width, 0f, 0f), Vector3.zero, t);
			}

			yield return Timing.WaitForOneFrame;
		} while (t < 1f);

		prevWorldTitle.gameObject.SetActive(false);

		arrow.GetComponent<UIScaler>().enabled = true;

		worldSelectTransitionInProgress = false;
	}

	/// <summary>
	/// Killing the previous height coroutine first stops two lerps fighting over the models' Y
	/// position.
	/// </summary>
	void LerpWorldModelHeight(float height)
	{
		Timing.KillCoroutines(ch_SetWorldModelsHeight);
		ch_SetWorldModelsHeight = Timing.RunCoroutine(_SetWorldModelsHeight(height).CancelWith(gameObject));
	}

	/// <summary>
	/// Eases the world models' Y to the given height over WorldModelsHeightShiftDuration, keeping X
	/// and Z. The world model camera is switched on first, and only switched off if the target is
	/// at or above the hidden height.
	/// </summary>
	IEnumerator<float> _SetWorldModelsHeight(float height)
	{
		WorldModelCam.cam.enabled = true;

		Vector3 startPos = WorldModels.transform.localPosition;
		Vector3 endPos = new Vector3(WorldModels.transform.localPosition.x, height, WorldModels.transform.localPosition.z);

		float elapsed = 0f;
		float t = 0f;
		do
		{
			elapsed += Time.deltaTime;
			t = Mathf.Clamp01(elapsed / WorldModelsHeightShiftDuration);
			WorldModels.transform.localPosition = Mathfx.Hermite(startPos, endPos, t);

			yield return Timing.WaitForOneFrame;
		} while (t < 1f);

		if (height >= WorldModelHeight_Hidden)
			WorldModelCam.cam.enabled = false;
	}

	/// <summary>
	/// Shakes the world padlock by scaling it along the decline curve from its starting scale, with
	/// the UIScaler turned off during the shake.
	/// </summary>
	IEnumerator<float> _DoWorldLockDeclineAnim()
	{
		worldLock_DeclinedAnimInProgress = true;

		Vector2 startScale = UIImage_WorldLock.RT.localScale;
		UIImage_WorldLock.GetComponent<UIScaler>().enabled = false; // Use local scaler

		float elapsed = 0f;
		float duration = WorldLock_OnSubmitDeclinedScaleAnim.Duration();
		do
		{
			elapsed += Time.deltaTime;
			UIImage_WorldLock.RT.localScale = startScale * WorldLock_OnSubmitDeclinedScaleAnim.Evaluate(elapsed);
			yield return Timing.WaitForOneFrame;
		} while (elapsed < duration);

		UIImage_WorldLock.GetComponent<UIScaler>().enabled = true; // Set back to global scaler

		worldLock_DeclinedAnimInProgress = false;
	}

	/// <summary>
	/// The same curve-driven shake applied to a single level button's padlock transform; it keeps
	/// no busy flag, because the caller checks the button's own coroutine handle instead.
	/// </summary>
	IEnumerator<float> _DoLockDeclineAnim(RectTransform lockImage)
	{
		Vector2 startScale = lockImage.localScale;
		lockImage.GetComponent<UIScaler>().enabled = false; // Use local scaler

		float elapsed = 0f;
		float duration = WorldLock_OnSubmitDeclinedScaleAnim.Duration();
		do
		{
			elapsed += Time.deltaTime;
			lockImage.localScale = startScale * WorldLock_OnSubmitDeclinedScaleAnim.Evaluate(elapsed);
			yield return Timing.WaitForOneFrame;
		} while (elapsed < duration);

		lockImage.GetComponent<UIScaler>().enabled = true; // Set back to global scaler
	}

	void LerpArrows(bool hideArrows)
	{
		LerpType lerpType = hideArrows ? LerpType.Out : LerpType.In;
		ArrowLeft.DoLerp(lerpType);
		ArrowRight.DoLerp(lerpType);
	}

	/// <summary>
	/// The old selection is cleared first, so only one level button is highlighted at a time.
	/// </summary>
	void SelectLevelButton(UILevelButton button)
	{
		if (selectedLevelButton != null)
			selectedLevelButton.IsSelected = false;

		button.IsSelected = true;
		selectedLevelButton = button;
	}

	/// <summary>
	/// Raises each present player's ragdoll into view at its X position, replacing any lerp already
	/// running on that ragdoll.
	/// </summary>
	void LerpInRagdolls()
	{
		for (int i = 0; i < Player.PlayerCount; i++)
		{
			float xTargetPos = Player.PlayerCount > 1 ? CoopLerpTargets_X[i] : SinglePlayerLerpTarget_X;
			Timing.KillCoroutines(ch_LerpRagdolls[i]);
			ch_LerpRagdolls[i] = Timing.RunCoroutine(_LerpRagdoll(LevelSelectRagdolls[i], true, xTargetPos).CancelWith(gameObject));
		}
	}

	void LerpOutRagdolls()
	{
		// Only active ragdolls are lerped out, so ragdolls that were never shown are not made
		// visible just to be hidden again.
		for (int i = 0; i < Player.PlayerCount; i++)
		{
			if (LevelSelectRagdolls[i].gameObject.activeSelf)
			{
				Timing.KillCoroutines(ch_LerpRagdolls[i]);
				ch_LerpRagdolls[i] = Timing.RunCoroutine(_LerpRagdoll(LevelSelectRagdolls[i], false, 0f).CancelWith(gameObject));
			}
		}
	}

	/// <summary>
	/// Moves one ragdoll vertically along VerticalHeightVsLerpTime. Going in, it resets the pose
	/// and follows the curve forward at the given X, then enables jump dancing. Going out, it plays
	/// the curve backwards from its end while keeping X, then deactivates the ragdoll.
	/// </summary>
	IEnumerator<float> _LerpRagdoll(RagdollMenu ragdoll, bool lerpIn, float targetXPos)
	{
		ragdollsLerpedIn = false;
		ragdollsLerpedOut = false;
		ragdollsLerpingIn = lerpIn;
		ragdollsLerpingOut = !lerpIn;

		ragdoll.gameObject.SetActive(true);
		ragdoll.JumpDancingEnabled = false;

		float elapsed = 0f;
		float duration = VerticalHeightVsLerpTime.Duration();
		if (lerpIn)
		{
			ragdoll.transform.localRotation = ragdollStartRot;

			// Maps the ragdoll back to its slot so its dance target can be reset to the start
			// pose.
			int ragdollIndex = (ragdoll == LevelSelectRagdolls[0]) ? 0 : 1;
			ragdollTargetRots[ragdollIndex] = ragdollStartRot; // Reset dance rotation
			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				ragdoll.transform.localPosition = new Vector3(targetXPos, VerticalHeightVsLerpTime.Evaluate(elapsed), ragdoll.transform.localPosition.z);
				yield return Timing.WaitForOneFrame;
			}

			ragdoll.JumpDancingEnabled = true;
		}
		else
		{
			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				// Evaluating at duration - elapsed, clamped to zero or more, reverses the curve;
				// with a 1 s curve, 0.25 s in reads the curve at 0.75 s.
				ragdoll.transform.localPosition = new Vector3(ragdoll.transform.localPosition.x, VerticalHeightVsLerpTime.Evaluate(Mathf.Clamp(duration - elapsed, 0f, duration)), ragdoll.transform.localPosition.z);
				yield return Timing.WaitForOneFrame;
			}

			ragdoll.gameObject.SetActive(false);
		}

		ragdollsLerpedIn = lerpIn;
		ragdollsLerpedOut = !lerpIn;
		ragdollsLerpingIn = false;
		ragdollsLerpingOut = false;
	}

	/// <summary>
	/// Keeping the handle lets IsTransitioningOutToStoryLevel and the input guards tell when the
	/// exit is running.
	/// </summary>
	public void TransitionOutToLevel(int levelIndex)
	{
		ch_TransitionOutToSelectedLevel = Timing.RunCoroutine(_TransitionOutToLevel(levelIndex).CancelWith(gameObject));
	}

	/// <summary>
	/// Exit sequence into a level. It hides the level UI and world models, recolours the bars and
	/// title for the level's world, and moves the camera. Then it opens the wormhole, turns the
	/// ragdolls forward, releases them one at a time to be pulled in, waits for the pull to end and
	/// for the wormhole to close, and fades to the scene named "Level_" plus the index, for example
	/// Level_23.
	/// </summary>
	IEnumerator<float> _TransitionOutToLevel(int levelIndex)
	{
		UIManager.Instance.NextSceneIndex = levelIndex;

		Panel_LevelButtons.DoLerp(LerpType.Out);

		if (!ArrowLeft.IsHidden())
			ArrowLeft.DoLerp(LerpType.Out);
		if (!ArrowRight.IsHidden())
			ArrowRight.DoLerp(LerpType.Out);

		if (!UIImage_WorldLock.IsHidden())
			UIImage_WorldLock.DoLerp(LerpType.Out);

		LerpWorldModelHeight(WorldModelHeight_Hidden);
		SelectedButton = null;


		int lvlWorldIndex = LevelManager.GetStoryLevelWorldIndex(levelIndex);
		Color worldColor = UIManager.Instance.GetWorldColor(lvlWorldIndex);
		UI_Bars.LerpColors(worldColor, WorldModelMoveDuration);

		foreach (Text text in WorldTitleTexts)
			text.gameObject.SetActive(false);
		Text worldTitle = WorldTitleTexts[lvlWorldIndex - 1];
		worldTitle.gameObject.SetActive(true);
		worldTitle.rectTransform.anchoredPosition = Vector3.zero;

		MenuCamera.Instance.SetTargetPos(CamTargetPos_LevelSelectTransitionOut);
		MenuCamera.Instance.SetLookTarget(MenuCameraTarget.Story_TransitionOut);

		// Ragdolls!
		if (!ragdollsLerpedIn && !ragdollsLerpingIn && !ragdollsLerpingOut)
		{
			LerpInRagdolls();
		}

		// Ragdolls sequence here:
		for (int i = 0; i < Player.PlayerCount; i++)
		{
			LevelSelectRagdolls[i].gameObject.SetActive(true);
			LevelSelectRagdolls[i].BeginPanicAnim();
		}

		// Torso colliders are off during the opening and the turn, and come back on just before
		// the ragdolls are released.
		for (int i = 0; i < Player.PlayerCount; i++)
			LevelSelectRagdolls[i].torsoCollider.enabled = false;

		Wormhole.Instance.gameObject.SetActive(true);
		while (Wormhole.Instance.IsOpening)
		{
			yield return Timing.WaitForOneFrame;
		}

		for (int i = 0; i < Player.PlayerCount; i++)
		{
			ch_RagdollsFacingForwards[i] = Timing.RunCoroutine(_FaceRagdollForward(LevelSelectRagdolls[i]).CancelWith(gameObject));
		}
		// Waits for each ragdoll's turn in sequence; the turns themselves already run in parallel.
		for (int i = 0; i < Player.PlayerCount; i++)
		{
			yield return Timing.WaitUntilDone(ch_RagdollsFacingForwards[i]);
		}

		for (int i = 0; i < Player.PlayerCount; i++)
		{
			LevelSelectRagdolls[i].BeginPanicAnim();
		}

		yield return Timing.WaitForSeconds(0.4f);

		for (int i = 0; i < Player.PlayerCount; i++)
			LevelSelectRagdolls[i].torsoCollider.enabled = true;

		// Players are released in reverse order, 0.35 s apart, each with its voice sound played
		// and faded out over one second, and its torso made non-kinematic so physics can take
		// over.
		for (int i = Player.PlayerCount - 1; i >= 0; i--)
		{
			RagdollMenu thisRagdoll = LevelSelectRagdolls[i];

			thisRagdoll.PlayVoiceSound();
			thisRagdoll.FadeVoiceVolume(1, 0, 1f);
			thisRagdoll.JumpDancingEnabled = false;
			thisRagdoll.torso.isKinematic = false;

			yield return Timing.WaitForSeconds(0.35f);
		}

		// Wait until suck delay finished and resume drop
		yield return Timing.WaitUntilFalse(() => Wormhole.Instance.IsSuckingIn);
		Wormhole.Instance.Close();
		while (Wormhole.Instance.IsClosing)
		{
			yield return Timing.WaitForOneFrame;
		}

		// Transition to level
		UIManager.Instance.FadeOutToScene("Level_" + UIManager.Instance.NextSceneIndex, true);
		yield return Timing.WaitUntilFalse(() => UIManager.Instance.FadingOutToScene);
	}

	/// <summary>
	/// Turns a ragdoll back to ragdollStartRot over RagdollFaceForwardDuration. On the last frame t
	/// can go past 1, and Quaternion.Slerp clamps it, so the ragdoll ends exactly on the target
	/// rotation.
	/// </summary>
	IEnumerator<float> _FaceRagdollForward(RagdollMenu ragdoll)
	{
		Quaternion startRot = ragdoll.transform.rotation;

		float elapsed = 0f;
		do
		{
			elapsed += Time.deltaTime;
			float t = elapsed / RagdollFaceForwardDuration;
			ragdoll.transform.rotation = Quaternion.Slerp(startRot, ragdollStartRot, t);

			yield return Timing.WaitForOneFrame;
		} while (elapsed < RagdollFaceForwardDuration);
	}
}
