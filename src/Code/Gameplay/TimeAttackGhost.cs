using System;
using System.Linq;
using System.Collections.Generic;
using Deform;
using UnityEngine;
using MEC;



/// <summary>
/// Plays back a recorded run on a ghost mesh, one TransformRecordPlayer per body part, and fades
/// the ghost material's alpha in and out.
/// </summary>
public class TimeAttackGhost : MonoBehaviour, IWorldResettable
{
	[Header("Replay Files")]
	[SerializeField] private List<TextAsset> ReplayFiles;

	[Header("Debugging")]
	[SerializeField] private bool Debug_ForcePlay;
	[SerializeField] private int TimeAttackFPS;

	[SerializeField] private float TimeAttackDuration;
	[SerializeField] private int TotalFrameCount;
	[SerializeField] private int CurrentFrame;

	private bool GhostEnabled;
	private bool playing;
	private float currentPlayTime;

	[Header("Transforms")]
	public TransformRecordPlayer T_Chest;
	public TransformRecordPlayer T_Head;
	public TransformRecordPlayer T_Ears;
	public TransformRecordPlayer T_Arm_Upper_L;
	public TransformRecordPlayer T_Arm_Upper_R;
	public TransformRecordPlayer T_Arm_Lower_L;
	public TransformRecordPlayer T_Arm_Lower_R;
	public TransformRecordPlayer T_Hips;
	public TransformRecordPlayer T_Tail;
	public TransformRecordPlayer T_Thigh_L;
	public TransformRecordPlayer T_Thigh_R;
	public TransformRecordPlayer T_Shin_L;
	public TransformRecordPlayer T_Shin_R;

	[Header("Fade effect")]
	[SerializeField] private SkinnedMeshRenderer meshRenderer;
	[SerializeField] private Material mat_TimeAttackGhost;
	[SerializeField] private float FadedInAlpha = 0.43f;
	[SerializeField] private float FadeInDuration = 1.0f;
	[SerializeField] private float FadeOutDuration = 0.6f;
	private bool fading;

	private void Awake()
	{
		// The material is a shared reference, so the alpha is changed on the material itself.
		// OnDestroy restores the faded-in alpha.
		SetMaterialAlpha(0f);
	}

	private void Start()
	{
		if (GameManagerStory.Instance != null)
		{
			GameManagerStory.Instance.OnTimerStarted += () =>
			{
				if (GhostEnabled)
				{
					BeginGhostReplay();
				}
			};
			GameManagerStory.Instance.OnTimerStopped += () =>
			{
			};
		}

		LoadReplayFile();
	}

	private void OnDestroy()
	{
		SetMaterialAlpha(FadedInAlpha);
	}

	private void LoadReplayFile()
	{
		// Time attack ghost is only viable in locations that can be time attacked!!!
		bool loadFailed = (GameManagerStory.Instance == null || GameManagerStory.Instance.LevelIndex == 0);

		if (!loadFailed)
		{
			// Get the replay file for the current level
			var replayFile = ReplayFiles[GameManagerStory.Instance.LevelIndex - 1];

			if (replayFile != null)
			{
				var combinedBytes = replayFile.bytes;
				int transformCount = 13;
				// Integer division splits the file into equal per-part blocks, and any remainder
				// bytes are ignored. For example, 52000 bytes gives 4000 bytes per part, which is
				// 100 frames if BytesPerFrame is 40.
				int transformByteCount = combinedBytes.Count() / transformCount;

				// Time Attack Parameters
				float timeAttackFPS = GetTimeAttackFPS();
				TotalFrameCount = transformByteCount / TransformRecorder.BytesPerFrame;	// per frame = Vector3 + Quaternion + Vector3 = (3 x 4) + (4 x 4) + (3 x 4) = 12 + 16 + 12 = 40
				// For example, 5400 frames at 90 fps gives a 60 s duration.
				TimeAttackDuration = TotalFrameCount * (1f / timeAttackFPS);

				Debug.Log("Time Attack Ghost loaded with time of: " + (TotalFrameCount / timeAttackFPS));

				// Parse bytes into transform data belonging to the appropriate TransformRecordPlayer
				for (int transformIndex = 0; transformIndex < transformCount; transformIndex++) // 13 transforms are being recorded; position, rotation, & scale data are stored in order for each transform recorder
				{
					// These cases must follow the order in which PlayerReplayRecorder concatenated
					// the parts.
					TransformRecordPlayer curPlayer = null;
					switch (transformIndex)
					{
						case 0: curPlayer = T_Chest; break;
						case 1: curPlayer = T_Head; break;
						case 2: curPlayer = T_Ears; break;
						case 3: curPlayer = T_Arm_Upper_L; break;
						case 4: curPlayer = T_Arm_Upper_R; break;
						case 5: curPlayer = T_Arm_Lower_L; break;
						case 6: curPlayer = T_Arm_Lower_R; break;
						case 7: curPlayer = T_Hips; break;
						case 8: curPlayer = T_Tail; break;
						case 9: curPlayer = T_Thigh_L; break;
						case 10: curPlayer = T_Thigh_R; break;
						case 11: curPlayer = T_Shin_L; break;
						case 12: curPlayer = T_Shin_R; break;
					}

					// Only add keyframes if there's a corresponding player
					if (curPlayer != null)
					{
						// Clearing first means a reload through Alpha3 replaces the keyframes
						// instead of appending a second copy.
						curPlayer.TimeVsPosition.Clear();
						curPlayer.TimeVsRotation.Clear();
						curPlayer.TimeVsScale.Clear();

						for (int frameIndex = 0; frameIndex < TotalFrameCount; frameIndex++)
						{
							// Position
							byte[] positionBytes = combinedBytes.RangeSubset(transformIndex * transformByteCount + frameIndex * TransformRecorder.BytesPerFrame, 12);  // 12 is pos bytes
							Vector3 position = new Vector3(BitConverter.ToSingle(positionBytes, 0), BitConverter.ToSingle(positionBytes, 4), BitConverter.ToSingle(positionBytes, 8));

							// Rotation
							byte[] rotationBytes = combinedBytes.RangeSubset(transformIndex * transformByteCount + frameIndex * TransformRecorder.BytesPerFrame + 12, 16); // 16 is rot bytes
							Quaternion rotation = new Quaternion(BitConverter.ToSingle(rotationBytes, 0), BitConverter.ToSingle(rotationBytes, 4), BitConverter.ToSingle(rotationBytes, 8), BitConverter.ToSingle(rotationBytes, 12));

							//Scale
							byte[] scaleBytes = combinedBytes.RangeSubset(transformIndex * transformByteCount + frameIndex * TransformRecorder.BytesPerFrame + 28, 12); // 12 is scale bytes
							Vector3 scale = new Vector3(BitConverter.ToSingle(scaleBytes, 0), BitConverter.ToSingle(scaleBytes, 4), BitConverter.ToSingle(scaleBytes, 8));

							curPlayer.TimeVsPosition.Add(position);
							curPlayer.TimeVsRotation.Add(rotation);
							curPlayer.TimeVsScale.Add(scale);
						}
					}
				}
			}
			else
			{
				loadFailed = true;
			}
		}
		if (loadFailed)
		{
			Debug.Log("WARNING! NO TIME ATTACK GHOST REPLAY FOUND FOR THIS LEVEL");
			// Once the object is inactive, Update and FixedUpdate stop, so the Alpha3 reload can
			// no longer reach it.
			gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (Application.platform == RuntimePlatform.WindowsEditor && Input.GetKeyDown(KeyCode.Alpha3))
		{
			LoadReplayFile();
			// Debug_ForcePlay takes effect only when GhostEnabled is recomputed at the next world
			// reset.
			Debug_ForcePlay = true;
			Debug.Log("Time Attack Ghost reloaded and enabled.");
		}
	}

	private void FixedUpdate()
	{
		if (playing)
		{
			// Time attack FPS is frames per second
			if (TimeAttackFPS == 60)
			{
				// set the frame on every tick, using physics 
				CurrentFrame++;
			}
			else
			{
				// 90FPS means we need to smooth it between frames, then convert it to recorded frames in our transform data
				currentPlayTime += Time.deltaTime;
				// For example, 0.5 s into a 60 s, 5400-frame run gives frame 45.
				CurrentFrame = Mathf.RoundToInt(currentPlayTime / TimeAttackDuration * TotalFrameCount);
			}

			// Stop playing when the ghosts reaches the end of its recording -- the timer is probably being stopped at the end of this level instead
			if (CurrentFrame >= TotalFrameCount)
			{
				playing = false;
				Timing.RunCoroutine(_DoFade(false).CancelWith(gameObject));
			}
		}

		// Update the current frame on every player (length of recordings should always be same)
		T_Chest.ApplyFrameNumber(CurrentFrame);
		T_Head.ApplyFrameNumber(CurrentFrame);
		T_Ears.ApplyFrameNumber(CurrentFrame);
		T_Arm_Upper_L.ApplyFrameNumber(CurrentFrame);
		T_Arm_Upper_R.ApplyFrameNumber(CurrentFrame);
		T_Arm_Lower_L.ApplyFrameNumber(CurrentFrame);
		T_Arm_Lower_R.ApplyFrameNumber(CurrentFrame);
		T_Hips.ApplyFrameNumber(CurrentFrame);
		T_Tail.ApplyFrameNumber(CurrentFrame);
		T_Thigh_L.ApplyFrameNumber(CurrentFrame);
		T_Thigh_R.ApplyFrameNumber(CurrentFrame);
		T_Shin_L.ApplyFrameNumber(CurrentFrame);
		T_Shin_R.ApplyFrameNumber(CurrentFrame);
	}

	private void ResetGhost()
	{
		CurrentFrame = 0;
		currentPlayTime = 0f;
		playing = false;
		// The fade loop checks this flag, so a fade in progress exits after its current step.
		fading = false;
		meshRenderer.enabled = false;
	}

	private void BeginGhostReplay()
	{
		CurrentFrame = 0;
		playing = true;
		meshRenderer.enabled = true;

		Timing.RunCoroutine(_DoFade(true).CancelWith(gameObject));
	}

	void IWorldResettable.OnWorldReset()
	{
		// && binds tighter than ||, so Debug_ForcePlay alone enables the ghost, even with no story
		// manager. Otherwise it needs the Completion and Carrot badges and must not have the
		// TimeAttack badge yet.
		GhostEnabled = GameManagerStory.Instance != null && SaveLoad.BadgeIsUnlocked(GameManagerStory.Instance.LevelIndex, BadgeType.Completion)
			&& SaveLoad.BadgeIsUnlocked(GameManagerStory.Instance.LevelIndex, BadgeType.Carrot)
			&& !SaveLoad.BadgeIsUnlocked(GameManagerStory.Instance.LevelIndex, BadgeType.TimeAttack)
			|| Debug_ForcePlay;

		ResetGhost();
		SetMaterialAlpha(0f);
	}

	private void SetMaterialAlpha(float alpha)
	{
		mat_TimeAttackGhost.color = new Color(mat_TimeAttackGhost.color.r, mat_TimeAttackGhost.color.g, mat_TimeAttackGhost.color.b, alpha);
	}

	private IEnumerator<float> _DoFade(bool fadeIn)
	{
		fading = true;
		float duration = fadeIn ? FadeInDuration : FadeOutDuration;

		float elapsed = 0f;
		// Alpha is set before elapsed grows, so the last value set can fall just short of the
		// target alpha.
		do
		{
			float t = Mathf.Clamp01(elapsed / duration);
			float value = fadeIn ? Mathfx.Hermite(0f, FadedInAlpha, t) : Mathfx.Hermite(FadedInAlpha, 0f, t);
			SetMaterialAlpha(value);

			elapsed += Time.deltaTime;
			yield return Timing.WaitForOneFrame;
		}
		while (elapsed < duration && fading);

		fading = false;
		// Only a fade-out hides the renderer, and only when the loop ends.
		if (!fadeIn)
		{
			meshRenderer.enabled = false;
		}

		yield break;
	}

	/// <summary>
	/// Levels 1–21 and 25 use 90 fps. Levels 22–24, 26–30 and everything above 30 use 60.
	/// </summary>
	private int GetTimeAttackFPS()
	{
		// Default to 60 fps
		int timeAttackFPS = 60;

		// Calculate which TAS FPS to use based on level difficulty, as some higher levels are held to a 60FPS standard
		if (GameManagerStory.Instance.LevelIndex <= 30)
		{
			// Default to 90 fps
			timeAttackFPS = 90;
		}
		if (GameManagerStory.Instance.LevelIndex == 22 || GameManagerStory.Instance.LevelIndex == 23 || GameManagerStory.Instance.LevelIndex == 24
		 || GameManagerStory.Instance.LevelIndex == 26 || GameManagerStory.Instance.LevelIndex == 27 || GameManagerStory.Instance.LevelIndex == 28
		 || GameManagerStory.Instance.LevelIndex == 29 || GameManagerStory.Instance.LevelIndex == 30)
		{
			// Update FPS
			timeAttackFPS = 60;
		}

		return timeAttackFPS;
	}
}
