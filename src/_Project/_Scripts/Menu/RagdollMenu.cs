/*
 * Animates a menu character in two parts. The head turns toward a random look target at random
 * intervals, and the arm IK controllers move between each dance move's start and end transforms,
 * timed in music bars. Update runs the head step and then the dance step every frame. Dance moves
 * form a chain through NextDanceMoveIndex, each repeating PlayCount times. SetDanceMove jumps
 * straight to a move and resets the timer and play count that UpdateDancing advances. The class
 * can also make the character hop along an animation curve, freeze its rigidbodies, and play or
 * fade voice clips.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MEC;
using Rewired;
using System;
using System.Linq;
using Facepunch.Steamworks;
using UnityEngine.SceneManagement;

/// <summary>
/// One entry in RagdollMenu.DanceMoves. NextDanceMoveIndex indexes that same list and is used
/// without a range check.
/// </summary>
[Serializable]
public class SuperBunnyDanceMove
{
	public float DurationMusicBars;
	public bool IsPingPong;
	/// <summary>
	/// UpdateDancing tests plays &gt;= PlayCount after incrementing, so 0 and 1 both advance to the
	/// next move after one play.
	/// </summary>
	public int PlayCount = 1;
	public int NextDanceMoveIndex;
	/// <summary>
	/// Blends the controllers in from where the previous move left them, during the first half of
	/// this move's first play.
	/// </summary>
	public bool LerpInFromPrevious;
	public bool Jumping;
	public Transform IKT_Start_Hand_L;
	public Transform IKT_End_Hand_L;
	public Transform IKT_Start_Hand_R;
	public Transform IKT_End_Hand_R;
	public Transform IKT_Start_Elbow_L;
	public Transform IKT_End_Elbow_L;
	public Transform IKT_Start_Elbow_R;
	public Transform IKT_End_Elbow_R;
}

public class RagdollMenu : MonoBehaviour {

	[Header ( "Misc" )]
	public int PlayerIndex;
	public string RagdollTag;
	public WormholeSuckableMesh wormholeSuckableMesh;
	public Rigidbody head;
	public Rigidbody torso;
	public Collider torsoCollider;

	[HeaderAttribute ( "Head" )]
	[SerializeField] private GameObject RagdollHead;
	[SerializeField] private float MinTimeBetweenHeadDirChange = 0.5f;
	[SerializeField] private float MaxTimeBetweenHeadDirChange = 6f;
	[SerializeField] private Vector3 MinHeadLookTargetPos;
	[SerializeField] private Vector3 MaxHeadLookTargetPos;
	[SerializeField] private float HeadMoveDuration = 0.3f;
	private CoroutineHandle ch_LerpHeadDirection;
	private Vector3 randomHeadLookDir;
	/// <summary>
	/// Seconds to wait after the last look change. Awake sets 1.5 for the first one, and later
	/// values come from the Min/Max range.
	/// </summary>
	private float NextHeadMoveTime;
	private float headMoveTimerElapsed;
	private Quaternion targetHeadRot;
	private Vector3 headLookTargetPos;
	[HideInInspector] public PlayerFace Face;

	[Header ( "IK Controller Transforms" )]
	[SerializeField] private Transform IK_Controller_Hand_L;
	[SerializeField] private Transform IK_Controller_Hand_R;
	[SerializeField] private Transform IK_Controller_Elbow_L;
	[SerializeField] private Transform IK_Controller_Elbow_R;

	[Header ( "Dance Moves" )]
	public bool DancingEnabled = true;
	[SerializeField] private bool DanceOnStart = true;
	[SerializeField] private List<SuperBunnyDanceMove> DanceMoves;
	[SerializeField] int currentDanceMovePlays = 0;
	[SerializeField] int currentDanceMoveIndex = 0;
	[SerializeField] float currentDanceTimer = 0f;
	/// <summary>
	/// Set whenever the move changes, so a LerpInFromPrevious move knows which poses to blend from.
	/// </summary>
	int previousDanceMoveIndex;
	[HeaderAttribute ( "Jumping While Dancing" )]
	public bool JumpDancingEnabled = true;
	[SerializeField] AnimationCurve JumpDanceTimeVsYPos;
	float jumpDancingElapsed = 0f;
	/// <summary>
	/// Baseline y for hopping. It is recaptured every frame no hop runs, so a hop starts from the
	/// current height.
	/// </summary>
	float jumpDanceStartHeight;
	CoroutineHandle ch_DoDanceMove;
	/// <summary>
	/// Throws if DanceMoves is empty or the index is out of range. Every per-frame path in
	/// UpdateDancing reads this.
	/// </summary>
	SuperBunnyDanceMove CurrentDanceMove { get { return DanceMoves[ currentDanceMoveIndex ]; } }
	SuperBunnyDanceMove PreviousDanceMove { get { return DanceMoves[ previousDanceMoveIndex ]; } }
	/// <summary>
	/// For example, 2 bars with a 1.5 s bar gives 3 s.
	/// </summary>
	float CurrentDanceMoveDuration { get { return CurrentDanceMove.DurationMusicBars * AudioManager.MusicBarDuration; } }

	[HeaderAttribute ( "Freezable Rigidbodies" )]
	[SerializeField] private List<Rigidbody> FreezableRBs;

	[Header ( "Sound Effects" )]
	[SerializeField] private AudioClip[] SE_VoiceClips;
	AudioSource aSource;
	SkinnedMeshRenderer skinnedMeshRenderer;
	#region UNITY METHODS
	private void OnDrawGizmosSelected ()
	{
		// Red marks start targets, blue marks end targets, cyan marks the live IK controllers with
		// a line from each start to its end, and magenta marks the head look target.
		if ( Application.isPlaying && CurrentDanceMove != null ) {

			Gizmos.color = Color.red;

			Gizmos.DrawWireSphere ( CurrentDanceMove.IKT_Start_Hand_L.position, 0.02f );
			Gizmos.DrawWireSphere ( CurrentDanceMove.IKT_Start_Hand_R.position, 0.02f );
			Gizmos.DrawWireSphere ( CurrentDanceMove.IKT_Start_Elbow_L.position, 0.02f );
			Gizmos.DrawWireSphere ( CurrentDanceMove.IKT_Start_Elbow_R.position, 0.02f );

			Gizmos.color = Color.blue;

			Gizmos.DrawWireSphere ( CurrentDanceMove.IKT_End_Hand_L.position, 0.02f );
			Gizmos.DrawWireSphere ( CurrentDanceMove.IKT_End_Hand_R.position, 0.02f );
			Gizmos.DrawWireSphere ( CurrentDanceMove.IKT_End_Elbow_L.position, 0.02f );
			Gizmos.DrawWireSphere ( CurrentDanceMove.IKT_End_Elbow_R.position, 0.02f );

			Gizmos.color = Color.cyan;

			Gizmos.DrawWireSphere ( IK_Controller_Hand_R.position, 0.02f );
			Gizmos.DrawWireSphere ( IK_Controller_Hand_L.position, 0.02f );
			Gizmos.DrawWireSphere ( IK_Controller_Elbow_R.position, 0.02f );
			Gizmos.DrawWireSphere ( IK_Controller_Elbow_L.position, 0.02f );

			Gizmos.DrawLine ( CurrentDanceMove.IKT_Start_Hand_L.position, CurrentDanceMove.IKT_End_Hand_L.position );
			Gizmos.DrawLine ( CurrentDanceMove.IKT_Start_Hand_R.position, CurrentDanceMove.IKT_End_Hand_R.position );
			Gizmos.DrawLine ( CurrentDanceMove.IKT_Start_Elbow_L.position, CurrentDanceMove.IKT_End_Elbow_L.position );
			Gizmos.DrawLine ( CurrentDanceMove.IKT_Start_Elbow_R.position, CurrentDanceMove.IKT_End_Elbow_R.position );

			Gizmos.color = Color.magenta;

			Gizmos.DrawWireSphere ( headLookTargetPos, 0.03f );
		}
	}
	void Awake ()
	{
		aSource = GetComponent<AudioSource> ();

		Face = GetComponentInChildren<PlayerFace> ();

		skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer> ();
		// Tints the material in slot 2 with this player's color, so the renderer needs at least
		// three materials.
		skinnedMeshRenderer.materials[ 2 ].color = PlayerColors.GetPlayerColor ( PlayerIndex );

		RandomizeHeadLookDir ();

		NextHeadMoveTime = 1.5f;

		jumpDanceStartHeight = transform.localPosition.y;

		if ( DanceOnStart )
			SetDanceMove ( UIManager.Instance.ScreenToDisplayOnNextSceneLoad == UIScreenType.LevelSelect ? 0 : 1 );
	}
	private void Start ()
	{
		head.isKinematic = true;
		torso.isKinematic = true;

		// Being sucked in stops dancing. UpdateDancing then keeps the timer and play count at zero
		// until SetDanceMove runs again.
		wormholeSuckableMesh.OnSuckedIn += ( wormhole ) => { DancingEnabled = false; };
	}
	private void Update ()
	{
		UpdateHeadMovement ();
		UpdateDancing ();
	}
	#endregion
	void UpdateHeadMovement ()
	{
		headMoveTimerElapsed += Time.deltaTime;

		if ( headMoveTimerElapsed >= NextHeadMoveTime ) {

			// Keeps the overshoot, using the old interval before it is replaced. For example, 2.1
			// s elapsed against 2.0 s leaves 0.1 s.
			headMoveTimerElapsed %= NextHeadMoveTime;

			NextHeadMoveTime = UnityEngine.Random.Range ( MinTimeBetweenHeadDirChange, MaxTimeBetweenHeadDirChange );
			RandomizeHeadLookDir ();
		}

		// The target is offset from the root: x along up, y along -right, z along -forward. It is
		// recomputed every frame so it follows the root as it moves.
		headLookTargetPos =
			( this.transform.position ) +
			( this.transform.up * randomHeadLookDir.x ) +
			( this.transform.right * -randomHeadLookDir.y ) +
			( this.transform.forward * -randomHeadLookDir.z );

		// The slerp fraction is elapsed / HeadMoveDuration, clamped to 1, and each frame starts
		// from the current rotation. The head therefore settles on the target within about
		// HeadMoveDuration and then holds there.
		RagdollHead.transform.rotation = Quaternion.Slerp ( RagdollHead.transform.rotation, Quaternion.LookRotation ( headLookTargetPos - RagdollHead.transform.position, -this.transform.right ), Mathf.Clamp01 ( headMoveTimerElapsed / HeadMoveDuration ) );
	}
	void UpdateDancing ()
	{
		if ( DancingEnabled ) {

			currentDanceTimer += Time.deltaTime;

			if ( currentDanceTimer >= CurrentDanceMoveDuration ) {

				// Carries the overshoot into the next play. If the move changes below, that
				// remainder is measured against the new move's duration next frame.
				currentDanceTimer %= CurrentDanceMoveDuration;

				currentDanceMovePlays++;

				if ( currentDanceMovePlays >= CurrentDanceMove.PlayCount ) {

					currentDanceMovePlays = 0;
					previousDanceMoveIndex = currentDanceMoveIndex;
					currentDanceMoveIndex = CurrentDanceMove.NextDanceMoveIndex;
				}
			}

			// For example, 1.5 s into a 3 s move gives a ratio of 0.5.
			float ratio = Mathf.Clamp01 ( currentDanceTimer / CurrentDanceMoveDuration );
			float newRatio = ratio;

			// Convert ratio to PING-PONGED if the dance move is PING PONGED
			if ( CurrentDanceMove.IsPingPong ) {

				// Maps 0→0.5→1 onto 0→1→0: 0.25 gives 0.5, 0.75 gives 0.5 and 1 gives 0.
				if ( ratio <= 0.5f )
					newRatio = ratio * 2f;
				else
					newRatio = 1f - ( ( ratio - 0.5f ) * 2f );
			}

			// Lerp in from the previous dance move's positions during the first half of the first play, if the dance move lerps in from previous
			if ( currentDanceMovePlays == 0 && CurrentDanceMove.LerpInFromPrevious && ratio <= 0.5f ) {

				// A ping-pong move finishes back at its start pose, so the blend begins there. Any
				// other move finishes at its end pose. When the current move is ping-pong,
				// newRatio reaches 1 at the midpoint, so the blend ends exactly on the current end
				// pose where the normal path takes over.
				if ( PreviousDanceMove.IsPingPong ) {

					IK_Controller_Hand_L.transform.position = Mathfx.Hermite ( PreviousDanceMove.IKT_Start_Hand_L.position, CurrentDanceMove.IKT_End_Hand_L.position, newRatio );
					IK_Controller_Hand_R.transform.position = Mathfx.Hermite ( PreviousDanceMove.IKT_Start_Hand_R.position, CurrentDanceMove.IKT_End_Hand_R.position, newRatio );
					IK_Controller_Elbow_L.transform.position = Mathfx.Hermite ( PreviousDanceMove.IKT_Start_Elbow_L.position, CurrentDanceMove.IKT_End_Elbow_L.position, newRatio );
					IK_Controller_Elbow_R.transform.position = Mathfx.Hermite ( PreviousDanceMove.IKT_Start_Elbow_R.position, CurrentDanceMove.IKT_End_Elbow_R.position, newRatio );
				}
				else {

					IK_Controller_Hand_L.transform.position = Mathfx.Hermite ( PreviousDanceMove.IKT_End_Hand_L.position, CurrentDanceMove.IKT_End_Hand_L.position, newRatio );
					IK_Controller_Hand_R.transform.position = Mathfx.Hermite ( PreviousDanceMove.IKT_End_Hand_R.position, CurrentDanceMove.IKT_End_Hand_R.position, newRatio );
					IK_Controller_Elbow_L.transform.position = Mathfx.Hermite ( PreviousDanceMove.IKT_End_Elbow_L.position, CurrentDanceMove.IKT_End_Elbow_L.position, newRatio );
					IK_Controller_Elbow_R.transform.position = Mathfx.Hermite ( PreviousDanceMove.IKT_End_Elbow_R.position, CurrentDanceMove.IKT_End_Elbow_R.position, newRatio );
				}
			}
			else {

				// Normal path: each controller goes from the move's start transform toward its end
				// by newRatio.
				IK_Controller_Hand_L.transform.position = Mathfx.Hermite ( CurrentDanceMove.IKT_Start_Hand_L.position, CurrentDanceMove.IKT_End_Hand_L.position, newRatio );
				IK_Controller_Hand_R.transform.position = Mathfx.Hermite ( CurrentDanceMove.IKT_Start_Hand_R.position, CurrentDanceMove.IKT_End_Hand_R.position, newRatio );
				IK_Controller_Elbow_L.transform.position = Mathfx.Hermite ( CurrentDanceMove.IKT_Start_Elbow_L.position, CurrentDanceMove.IKT_End_Elbow_L.position, newRatio );
				IK_Controller_Elbow_R.transform.position = Mathfx.Hermite ( CurrentDanceMove.IKT_Start_Elbow_R.position, CurrentDanceMove.IKT_End_Elbow_R.position, newRatio );
			}
		}
		else {

			// Keeps the state at zero while disabled, so dancing resumes at the start of a play.
			currentDanceTimer = 0f;
			currentDanceMovePlays = 0;
		}

		// This uses the current move's Jumping flag even while dancing is disabled, so a jumping
		// move keeps hopping.
		if ( JumpDancingEnabled && CurrentDanceMove.Jumping ) {

			jumpDancingElapsed += Time.deltaTime;
			// Wraps elapsed by the curve's Duration(), so the hop loops. The curve value is added
			// to the baseline height rather than replacing it.
			jumpDancingElapsed %= JumpDanceTimeVsYPos.Duration ();

			transform.localPosition = new Vector3 ( transform.localPosition.x,
				jumpDanceStartHeight + JumpDanceTimeVsYPos.Evaluate ( jumpDancingElapsed ),
				transform.localPosition.z );

		}
		else {

			jumpDanceStartHeight = transform.localPosition.y;
		}
	}
	/// <summary>
	/// Does not range-check the index. Any index goes into CurrentDanceMove on the next Update.
	/// </summary>
	public void SetDanceMove ( int danceMoveIndex )
	{
		currentDanceTimer = 0f;
		currentDanceMovePlays = 0;

		// Records the move being left, so a LerpInFromPrevious target blends from it.
		previousDanceMoveIndex = currentDanceMoveIndex;
		currentDanceMoveIndex = danceMoveIndex;

		DancingEnabled = true;
	}
	void RandomizeHeadLookDir ()
	{
		randomHeadLookDir = new Vector3 (
			UnityEngine.Random.Range ( MinHeadLookTargetPos.x, MaxHeadLookTargetPos.x ),
			UnityEngine.Random.Range ( MinHeadLookTargetPos.y, MaxHeadLookTargetPos.y ),
			UnityEngine.Random.Range ( MinHeadLookTargetPos.z, MaxHeadLookTargetPos.z ) );
	}
	public void BeginPanicAnim ()
	{
		// Move 5 is the one this method switches to. Returning when it is already active stops the
		// move and the expression from restarting.
		if ( currentDanceMoveIndex == 5 )
			return;

		DancingEnabled = false;
		Face.Expression = SuperBunnyManExpression.Scared;
		SetDanceMove ( 5 );
	}
	/// <summary>
	/// True makes every listed body kinematic, so physics no longer moves it. False hands the
	/// bodies back to physics.
	/// </summary>
	public void FreezeRigidbodies ( bool frozen )
	{
		foreach ( var rb in FreezableRBs ) {

			rb.isKinematic = frozen;
		}
	}
	public void PlayVoiceSound ()
	{
		// Random pitch for each call, from 0.95 to 1.1.
		aSource.pitch = UnityEngine.Random.Range ( 0.95f, 1.1f );
		// The integer Range excludes its maximum, so any clip index can be picked. An empty array
		// throws here.
		aSource.PlayOneShot ( SE_VoiceClips[ UnityEngine.Random.Range ( 0, SE_VoiceClips.Length ) ] );
	}
	public void FadeVoiceVolume ( float startVol, float endVol, float duration )
	{
		aSource.FadeVolume ( startVol, endVol, duration );
	}
}
