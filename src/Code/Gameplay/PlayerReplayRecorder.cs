/*
 * Records the player's body pose in the editor and writes it to a replay file when a timed run
 * ends. Awake attaches a TransformRecorder to 13 body part transforms. The timer-started event
 * switches all of them on. The timer-stopped event switches them off, saves if a player is still
 * alive, then clears them. The saved file is each recorder's data joined in one fixed order, which
 * TimeAttackGhost reads back in the same order.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Guirao.UltimateTextDamage;
using MEC;
using Rewired;
using Random = UnityEngine.Random;
using RewiredConsts;



public class PlayerReplayRecorder : MonoBehaviour, IWorldResettable
{
	[Header("Replay File")]
	public bool RecordingEnabled;

	private Player player;

	private TransformRecorder TR_Chest;
	private TransformRecorder TR_Head;
	private TransformRecorder TR_Ears;
	private TransformRecorder TR_Arm_Upper_L;
	private TransformRecorder TR_Arm_Upper_R;
	private TransformRecorder TR_Arm_Lower_L;
	private TransformRecorder TR_Arm_Lower_R;
	private TransformRecorder TR_Hips;
	private TransformRecorder TR_Tail;
	private TransformRecorder TR_Thigh_L;
	private TransformRecorder TR_Thigh_R;
	private TransformRecorder TR_Shin_L;
	private TransformRecorder TR_Shin_R;

	private void Awake()
	{
		// If this is a build destroy this script
		if (!Application.isEditor || GameManagerStory.Instance == null)
		{
			// Outside the editor, or without a story game manager, the component removes itself at
			// once so Start and Update never run; the return keeps Awake from touching the player.
			DestroyImmediate(this);
			return;
		}

		player = GetComponent<Player>();

		TR_Ears = player.bp_ears.gameObject.AddComponent<TransformRecorder>();
		TR_Head = player.bp_head.gameObject.AddComponent<TransformRecorder>();
		TR_Chest = player.bp_chest.gameObject.AddComponent<TransformRecorder>();
		TR_Arm_Upper_R = player.bp_arm_upper_R.gameObject.AddComponent<TransformRecorder>();
		TR_Arm_Upper_L = player.bp_arm_upper_L.gameObject.AddComponent<TransformRecorder>();
		TR_Arm_Lower_R = player.bp_arm_lower_R.gameObject.AddComponent<TransformRecorder>();
		TR_Arm_Lower_L = player.bp_arm_lower_L.gameObject.AddComponent<TransformRecorder>();
		TR_Hips = player.bp_hips.gameObject.AddComponent<TransformRecorder>();
		TR_Tail = player.bp_tail.gameObject.AddComponent<TransformRecorder>();
		TR_Thigh_R = player.bp_thigh_R.gameObject.AddComponent<TransformRecorder>();
		TR_Thigh_L = player.bp_thigh_L.gameObject.AddComponent<TransformRecorder>();
		TR_Shin_R = player.bp_shin_R.gameObject.AddComponent<TransformRecorder>();
		TR_Shin_L = player.bp_shin_L.gameObject.AddComponent<TransformRecorder>();

		// Registering lets a world reset stop the recorders and throw away any partial take.
		WorldResetHandler.RegisterWorldResettable(this);
	}

	private void Start()
	{
		// RecordingEnabled is read when the event fires, so toggling it only affects the next
		// timer start.
		GameManagerStory.Instance.OnTimerStarted += () =>
		{
			if (RecordingEnabled)
			{
				SetRecording(RecordingEnabled);
			}
		};

		GameManagerStory.Instance.OnTimerStopped += () =>
		{
			if (RecordingEnabled)
			{
				SetRecording(false);

				// A take is saved only if some player is still alive, but it is cleared in both
				// cases so the next run starts empty.
				if (Player.LivingPlayerCount > 0)
				{
					SaveRecordingToFile();
				}

				DeleteRecording();
			}
		};
	}

	private void Update()
	{
		// The Alpha1 key toggles recording, only when running in the Windows editor.
		if (Application.platform == RuntimePlatform.WindowsEditor && Input.GetKeyDown(KeyCode.Alpha1))
		{
			if (!RecordingEnabled)
			{
				Debug.Log("Player Replay Recording enabled!");
				RecordingEnabled = true;
			}
			else
			{
				Debug.Log("Player Replay Recording disabled!");
				RecordingEnabled = false;
			}
		}
	}

	private void SetRecording(bool recording)
	{
		// All 13 recorders are switched together so their frame counts stay equal.
		TR_Chest.RecordingEnabled = recording;
		TR_Head.RecordingEnabled = recording;
		TR_Ears.RecordingEnabled = recording;
		TR_Arm_Upper_L.RecordingEnabled = recording;
		TR_Arm_Upper_R.RecordingEnabled = recording;
		TR_Arm_Lower_L.RecordingEnabled = recording;
		TR_Arm_Lower_R.RecordingEnabled = recording;
		TR_Hips.RecordingEnabled = recording;
		TR_Tail.RecordingEnabled = recording;
		TR_Thigh_L.RecordingEnabled = recording;
		TR_Thigh_R.RecordingEnabled = recording;
		TR_Shin_L.RecordingEnabled = recording;
		TR_Shin_R.RecordingEnabled = recording;
	}

	private void DeleteRecording()
	{
		TR_Chest.DeleteRecording();
		TR_Head.DeleteRecording();
		TR_Ears.DeleteRecording();
		TR_Arm_Upper_L.DeleteRecording();
		TR_Arm_Upper_R.DeleteRecording();
		TR_Arm_Lower_L.DeleteRecording();
		TR_Arm_Lower_R.DeleteRecording();
		TR_Hips.DeleteRecording();
		TR_Tail.DeleteRecording();
		TR_Thigh_L.DeleteRecording();
		TR_Thigh_R.DeleteRecording();
		TR_Shin_L.DeleteRecording();
		TR_Shin_R.DeleteRecording();
	}

	void IWorldResettable.OnWorldReset()
	{
		// Recording is stopped before the data is deleted, so no frame is added to a cleared
		// recorder.
		SetRecording(false);
		DeleteRecording();
	}

	private void SaveRecordingToFile()
	{
		List<byte> combinedBytes = new List<byte>();
		// This order sets the file layout. The reader splits the bytes into 13 equal blocks in
		// this order, so every recorder must hold the same number of frames.
		combinedBytes.AddRange(TR_Chest.GetRecordData());
		combinedBytes.AddRange(TR_Head.GetRecordData());
		combinedBytes.AddRange(TR_Ears.GetRecordData());
		combinedBytes.AddRange(TR_Arm_Upper_L.GetRecordData());
		combinedBytes.AddRange(TR_Arm_Upper_R.GetRecordData());
		combinedBytes.AddRange(TR_Arm_Lower_L.GetRecordData());
		combinedBytes.AddRange(TR_Arm_Lower_R.GetRecordData());
		combinedBytes.AddRange(TR_Hips.GetRecordData());
		combinedBytes.AddRange(TR_Tail.GetRecordData());
		combinedBytes.AddRange(TR_Thigh_L.GetRecordData());
		combinedBytes.AddRange(TR_Thigh_R.GetRecordData());
		combinedBytes.AddRange(TR_Shin_L.GetRecordData());
		combinedBytes.AddRange(TR_Shin_R.GetRecordData());

		// For example, level index 5 gives Assets/Resources/Replays/TimeAttack_5.bytes, a path
		// relative to the working directory.
		string filename = "TimeAttack_" + GameManagerStory.Instance.LevelIndex;

		File.WriteAllBytes("Assets/Resources/Replays/" + filename + ".bytes", combinedBytes.ToArray());

		// The reported time treats the recording as 60 frames per second, so 5400 chest frames log
		// as 90 seconds.
		Debug.Log("Replay file saved as TextAsset to Assets/Resources/Replays/" + filename + ".bytes. Time Attack time: " + (TR_Chest.framesRecorded / 60f));
	}
}
