/*
 * Runs rounds of a two-team ball game: Awake finds the ball and the two hoops once, and each
 * RestartRound randomly puts red and blue on the left or right, colors the goal lights, headbands
 * and hoops to match, resets the world and players, and releases play after a three-second
 * countdown. A hoop reports a score through OnHoopScored, which locks scoring, credits the team on
 * that hoop's side and despawns the ball. OnBallDespawned respawns the ball after a delay unless a
 * team has reached PointsToWin, in which case the round ends two seconds after the score. Every
 * coroutine is started with CancelWith on this GameObject.
 */
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;

public class GameManagerBasketball : GameManager
{
    private static GameManagerBasketball _instance;
	/// <summary>
	/// Looks up the first scene instance on first access and caches it; while none exists it
	/// returns null and searches again on the next access.
	/// </summary>
	public static GameManagerBasketball Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (GameManagerBasketball)FindObjectOfType(typeof(GameManagerBasketball));
			}
			return _instance;
		}
	}

    [Header("Ball Spawning")]
    [SerializeField] private float BallRespawnTimeAfterScoring = 1;

    [Header("Scoring")]
    [SerializeField] private bool scoringEnabled = true;
    [SerializeField] private int PointsToWin = 3;

    [SerializeField] private int Score_TeamRed;
    [SerializeField] private int Score_TeamBlue;

    private Basketball ball;

    [HideInInspector] public bool RoundOver;

    private BasketballHoop Hoop_L;
    private BasketballHoop Hoop_R;

    [HideInInspector] public TeamSide Teamside_red;
    [HideInInspector] public TeamSide Teamside_blue;

    private const float RagdollDespawnDelay = 3;
    private const float PlayerRespawnDelay = 4;

	protected override void Awake()
	{
        base.Awake();
        ball = FindObjectOfType<Basketball>();

        // Hoops are sorted by x, so the lowest x is the left hoop and the highest is the right;
        // with a single hoop both fields refer to it, and with none First throws.
        List<BasketballHoop> hoops = FindObjectsOfType<BasketballHoop>().OrderBy(h => h.transform.position.x).ToList();
        Hoop_L = hoops.First();
        Hoop_R = hoops.Last();
    }

	protected override void Start()
    {
        base.Start();

        RestartRound();
    }

    public void RestartRound()
    {
        RoundOver = false;

        // randomize team side assignments
        Teamside_red = Random.Range(0, 100) >= 50 ? TeamSide.Left : TeamSide.Right;
        // Blue always takes the side red did not get.
        Teamside_blue = Teamside_red == TeamSide.Right ? TeamSide.Left : TeamSide.Right;

        // apply team colors to goal lights
        IEnumerable<ApplyColorToMaterial> colorables_Left = FindObjectsOfType<ApplyColorToMaterial>().Where(a => a.transform.position.x < 0);
        foreach (ApplyColorToMaterial colorable in colorables_Left)
        {
            colorable.SetColor(Teamside_red == TeamSide.Right ? SBMConstants.Color_Team_Blue : SBMConstants.Color_Team_Red);
        }

        // apply team colors to goal lights
        IEnumerable<ApplyColorToMaterial> colorables_Right = FindObjectsOfType<ApplyColorToMaterial>().Where(a => a.transform.position.x > 0);
        foreach (ApplyColorToMaterial colorable in colorables_Right)
        {
            colorable.SetColor(Teamside_red == TeamSide.Right ? SBMConstants.Color_Team_Red : SBMConstants.Color_Team_Blue);
        }

        // set hoop team numbers, for scoring internally
        Hoop_L.Team = Teamside_red == TeamSide.Left ? Team.Red : Team.Blue;
        Hoop_R.Team = Teamside_red == TeamSide.Right ? Team.Red : Team.Blue;

        Score_TeamRed = 0;
        Score_TeamBlue = 0;

        scoringEnabled = true;

        WorldResetHandler.ResetWorld();

        PlayerSpawnFlag.ShuffleFlags();

        // Pending respawns and ragdoll despawns queued by OnPlayerDeath are cleared before
        // everyone respawns; players then stay frozen with input off until
        // _BeginRoundAfterCountdown releases them.
        Player.ClearAllPendingRespawns();
        Player.ClearAllPendingRagdollDespawns();
        Player.RespawnAll();
        Player.SetAllFrozen(true);
        Player.SetAllInputEnabled(false);

        Player.SetAllCrunchyNecks(true);
        Player.SetAllSweatyHands(true);

        // set player headbands to team colors
        foreach (Player p in Player.AllPlayers)
        {
            Team team = Player.GetPlayerTeam(p.PlayerIndex);
            p.SetHeadband(true, team == Team.Red ? SBMConstants.Color_Team_Red : SBMConstants.Color_Team_Blue);
            p.Ragdoll.SetHeadband(true, team == Team.Red ? SBMConstants.Color_Team_Red : SBMConstants.Color_Team_Blue);
        }

        // Replaces the serialized value with the saved setting each round.
        PointsToWin = SaveLoad.GetConfig_BallGame_PointsToWin();

        if (UIScreenBasketball.Instance != null)
        {
            UIScreenBasketball.Instance.OnRoundRestart();
        }

        // Start the game when the timer reaches 0
        Timing.RunCoroutine(_BeginRoundAfterCountdown().CancelWith(gameObject));

        // The ball spawns right away, while players are still frozen.
        ball.Respawn();
    }

    public void OnHoopScored(BasketballHoop hoop)
    {
        // Protection against both hoops colliding within the same physics frame
        if (scoringEnabled)
        {
            // Stays false until _RespawnBallAfterTime finishes, so each ball counts at most once;
            // after a winning score it stays false until RestartRound.
            scoringEnabled = false;

            // Score point
            if (hoop == Hoop_L)
            {
                // A goal is credited to the team whose side matches the hoop, so with red on the
                // left a score in Hoop_L gives red a point.
                if (Teamside_red == TeamSide.Left)
                {
                    Score_TeamRed++;
                    UIScreenBasketball.Instance.OnTeamScore(Team.Red);
                }
                else if (Teamside_blue == TeamSide.Left)
                {
                    Score_TeamBlue++;
                    UIScreenBasketball.Instance.OnTeamScore(Team.Blue);
                }
            }
            else if (hoop == Hoop_R)
            {
                if (Teamside_red == TeamSide.Right)
                {
                    Score_TeamRed++;
                    UIScreenBasketball.Instance.OnTeamScore(Team.Red);
                }
                else if (Teamside_blue == TeamSide.Right)
                {
                    Score_TeamBlue++;
                    UIScreenBasketball.Instance.OnTeamScore(Team.Blue);
                }
            }

            // Despawn ball but don't respawn
            ball.Despawn();

            // Check if won

            if (Score_TeamRed >= PointsToWin)
            {
                // Both totals are checked separately; with PointsToWin 3, red's third point
                // schedules EndRound two seconds later, while the ball is left despawned.
                Timing.RunCoroutine(_EndRoundAfterTime(Team.Red, 2).CancelWith(gameObject));
            }
            if (Score_TeamBlue >= PointsToWin)
            {
                Timing.RunCoroutine(_EndRoundAfterTime(Team.Blue, 2).CancelWith(gameObject));
            }
        }
    }

    private IEnumerator<float> _EndRoundAfterTime(Team winningTeam, float time)
    {
        yield return Timing.WaitForSeconds(time);
        EndRound(winningTeam);
    }

    private void EndRound(Team winningTeam)
    {
        RoundOver = true;

        // Stop accepting input
        Player.SetAllInputEnabled(false);

        UIScreenBasketball.Instance.OnRoundEnd(winningTeam);
    }

    public override void OnPlayerDeath(Player player, DeathType deathType)
    {
        // Once the round is over, dead players are neither despawned nor respawned.
        if (RoundOver) { return; }

        player.Ragdoll.DespawnAfterTime(RagdollDespawnDelay);
        player.RespawnAtRandomAvailableFlag(PlayerRespawnDelay);
    }

    public void OnBallDespawned()
    {
        // Only respawn the ball if the game hasn't finished yet
        if (Score_TeamBlue < PointsToWin &&
            Score_TeamRed < PointsToWin)
        {
            // With PointsToWin 3 and scores 2 to 1, the ball comes back; at 3 to 1 it stays gone.
            Timing.RunCoroutine(_RespawnBallAfterTime(BallRespawnTimeAfterScoring).CancelWith(gameObject));
        }
    }

    private IEnumerator<float> _RespawnBallAfterTime(float time)
    {
        float elapsed = 0;
        // The do-while always waits at least one frame and sums scaled frame time, so a one-second
        // delay at 60 frames per second takes about 60 frames.
        do
        {
            elapsed += Time.deltaTime;
            yield return Timing.WaitForOneFrame;
        }
        while (elapsed < time);

        ball.Respawn();
        scoringEnabled = true;
    }

    private IEnumerator<float> _BeginRoundAfterCountdown()
    {
        yield return Timing.WaitForSeconds(3);

        Player.SetAllFrozen(false);
        Player.SetAllInputEnabled(true);
    }
}
