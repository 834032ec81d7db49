/*
 * Checks every physics step whether the scene's Basketball scores through this hoop. A score
 * counts when the ball moves inside ScoringDistance while above the hoop's height; the manager is
 * then told, this team's particle object is re-enabled and a buzzer plays. If the ball enters from
 * below, a cooldown blocks scoring until it is more than UnderneathScoringResetDistance away.
 */
using System;
using UnityEngine;

public class BasketballHoop : MonoBehaviour
{
	[Header("Hoop Components")]
	[SerializeField]
	private Transform Hoop;

	[Header("Hoop Effects")]
	[SerializeField]
	private GameObject ScoreParticles_A;

	[SerializeField]
	private GameObject ScoreParticles_B;

	[SerializeField]
	private AudioClip SE_ScoreBuzzer;

	[Header("Team")]
	public Team Team;

	private float ScoringDistance = 0.25f;

	private float UnderneathScoringResetDistance = 1f;

	private Basketball ball;

	private AudioSource audioSource;

	private float ballDistance;

	private float ballDistance_prev;

	private bool ballIsAboveHoop;

	private bool ballDistanceCooldown;

	private void OnDrawGizmosSelected()
	{
		if (this.ball != null)
		{
			Gizmos.color = ((!this.ballDistanceCooldown) ? Color.green : Color.red);
			Gizmos.DrawLine(this.Hoop.position, this.ball.transform.position);
		}
	}

	private void Start()
	{
		this.audioSource = base.GetComponent<AudioSource>();
		this.ball = UnityEngine.Object.FindObjectOfType<Basketball>();
	}

	private void FixedUpdate()
	{
		this.ballDistance = Vector3.Distance(this.Hoop.position, this.ball.transform.position);
		this.ballIsAboveHoop = (this.ball.transform.position.y > this.Hoop.position.y);
		// Only the step in which the distance first drops under 0.25 counts, so a ball that stays
		// inside the radius scores once.
		bool ballEnteredScoringDistance = this.ballDistance < this.ScoringDistance && this.ballDistance_prev >= this.ScoringDistance;
		if (this.ballDistanceCooldown)
		{
			if (this.ballDistance > this.UnderneathScoringResetDistance)
			{
				this.ballDistanceCooldown = false;
			}
		}
		else if (ballEnteredScoringDistance && !this.ballIsAboveHoop)
		{
			this.ballDistanceCooldown = true;
		}
		else if (ballEnteredScoringDistance && this.ballIsAboveHoop)
		{
			GameManagerBasketball.Instance.OnHoopScored(this);
			Team team = this.Team;
			if (team != Team.Red)
			{
				if (team == Team.Blue)
				{
					this.ScoreParticles_B.SetActive(false);
					this.ScoreParticles_B.SetActive(true);
				}
			}
			else
			{
				// Switching the object off and then on re-enables it even if it is still active
				// from an earlier score.
				this.ScoreParticles_A.SetActive(false);
				this.ScoreParticles_A.SetActive(true);
			}
			this.audioSource.PlayOneShot(this.SE_ScoreBuzzer);
		}
		this.ballDistance_prev = this.ballDistance;
	}
}
