/*
 * Runs a timed carrot-grab match between a red and a blue team. RestartRound randomly picks which
 * side red defends, colours the goal lights and assigns basket teams to match, resets the world
 * and players, and leaves players frozen with input off. It then starts a coroutine that frees
 * them after three seconds and sets RoundInProgress. While that flag is set, FixedUpdate sends
 * basket score changes to the UI, and Update counts the timer down and ends the round by comparing
 * basket counts. Deaths schedule a ragdoll despawn and a respawn until the round is over, and
 * every respawn gives the player an infinite-fuel jetpack.
 */
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;
using SBM.UI.Screens;

public class GameManagerCarrotGrab : GameManager
{
    private static GameManagerCarrotGrab _instance;
	/// <summary>
	/// Keeps its own cached instance, found by the subclass type, separate from the base class
	/// cache.
	/// </summary>
	public static GameManagerCarrotGrab Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (GameManagerCarrotGrab)FindObjectOfType(typeof(GameManagerCarrotGrab));
			}
			return _instance;
		}
	}

    [Header("Spawn Times")]
    [SerializeField] private float RagdollDespawnDelay = 2;
    [SerializeField] private float PlayerRespawnDelay = 3;

    [Header("Carrot Baskets")]
    [SerializeField] private CarrotGrabBasket Basket_L;
    [SerializeField] private CarrotGrabBasket Basket_R;

    public int CarrotsInBasket_L;
    public int CarrotsInBasket_R;

    /// <summary>
    /// Counts from the previous physics step, used to detect a score change.
    /// </summary>
    private int CarrotsInBasket_L_prev;
    private int CarrotsInBasket_R_prev;

    [Header("Round Time")]
    [SerializeField] private float roundTime;
    private bool RoundInProgress = false;
    private const float defaultRoundTime = 91;

    public float RoundTimeRemaining => roundTime;

    [HideInInspector] public bool RoundOver;

    [HideInInspector] public TeamSide Teamside_red;
    [HideInInspector] public TeamSide Teamside_blue;
    
    protected override void Start()
    {
        base.Start();

        // Replace all carrots with easter eggs
        if (Easter.IsEasterPeriod)
        {
            // Each carrot is swapped for an egg under the same parent, with the same position and
            // rotation, scaled to 0.75, and the carrot is then deactivated.
            Carrot[] allCarrots = FindObjectsOfType<Carrot>();
            foreach (Carrot carrot in allCarrots)
            {
                GameObject easter = PrefabHandler.GetPrefab("Prefabs/Level/EasterEgg");
                easter.transform.parent = carrot.transform.parent;
                easter.transform.position = carrot.transform.position;
                easter.transform.rotation = carrot.transform.rotation;
                easter.transform.localScale = Vector3.one * 0.75f;

                carrot.gameObject.SetActive(false);
            }
        }

        RestartRound();
    }

    private void FixedUpdate()
    {
        if (RoundInProgress)
        {
            CarrotsInBasket_L = Basket_L.CarrotCount;
            CarrotsInBasket_R = Basket_R.CarrotCount;

            // The UI is told only when a count differs from the last step. The previous values are
            // updated afterwards, so a change is reported once.
            if (CarrotsInBasket_L != CarrotsInBasket_L_prev)
            {
                UIScreenCarrotGrab.Instance.OnTeamScoreChange(Basket_L.Team, CarrotsInBasket_L);
            }
            if (CarrotsInBasket_R != CarrotsInBasket_R_prev)
            {
                UIScreenCarrotGrab.Instance.OnTeamScoreChange(Basket_R.Team, CarrotsInBasket_R);
            }

            CarrotsInBasket_L_prev = CarrotsInBasket_L;
            CarrotsInBasket_R_prev = CarrotsInBasket_R;
        }
    }

    private void Update()
    {
        if (RoundInProgress)
        {
            // Clamped at zero so the remaining time never shows as negative.
            roundTime = Mathf.Clamp(roundTime - Time.deltaTime, 0, float.MaxValue);

            // Only one branch matches. For example, with L at 4 and R at 2 the left basket's team
            // wins, and equal counts give Team.None. EndRound clears RoundInProgress, so this runs
            // in a single frame.
            if (roundTime <= 0)
            {
                if (Basket_L.CarrotCount > Basket_R.CarrotCount)
                {
                    EndRound(Basket_L.Team);
                }
                if (Basket_R.CarrotCount > Basket_L.CarrotCount)
                {
                    EndRound(Basket_R.Team);
                }
                if (Basket_L.CarrotCount == Basket_R.CarrotCount)
                {
                    EndRound(Team.None);
                }
            }
        }
    }

    public void RestartRound()
    {
        RoundOver = false;

        // randomize team side assignments
        Teamside_red = Random.Range(0, 100) >= 50 ? TeamSide.Left : TeamSide.Right;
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

        // set basket team numbers, for internal scoring
        Basket_L.Team = Teamside_red == TeamSide.Left ? Team.Red : Team.Blue;
        Basket_R.Team = Teamside_red == TeamSide.Right ? Team.Red : Team.Blue;

        WorldResetHandler.ResetWorld();

        PlayerSpawnFlag.ShuffleFlags();

        // Pending respawns and ragdoll despawns are cleared before RespawnAll, so timers started
        // in the previous round do not fire in the new one.
        Player.ClearAllPendingRespawns();
        Player.ClearAllPendingRagdollDespawns();
        Player.RespawnAll();
        // Players stay frozen with input off until _BeginRoundAfterCountdown releases them.
        Player.SetAllFrozen(true);
        Player.SetAllInputEnabled(false);

        Player.SetAllCrunchyNecks(true);
        Player.SetAllSweatyHands(true);

        // set player headbands to team colors
        foreach (Player p in Player.AllPlayers)
        {
            // The headband colour is set on both the player and its ragdoll so they match.
            Team team = Player.GetPlayerTeam(p.PlayerIndex);
            p.SetHeadband(true, team == Team.Red ? SBMConstants.Color_Team_Red : SBMConstants.Color_Team_Blue);
            p.Ragdoll.SetHeadband(true, team == Team.Red ? SBMConstants.Color_Team_Red : SBMConstants.Color_Team_Blue);
        }

        roundTime = defaultRoundTime;

        UIScreenCarrotGrab.Instance.OnRoundRestart();

        // Start the game when the timer reaches 0
        Timing.RunCoroutine(_BeginRoundAfterCountdown().CancelWith(gameObject));
    }

    private void EndRound(Team winningTeam)
    {
        RoundOver = true;
        RoundInProgress = false;

        // Stop accepting input
        Player.SetAllInputEnabled(false);

        UIScreenCarrotGrab.Instance.OnRoundEnd(winningTeam);
    }

    public override void OnPlayerDeath(Player player, DeathType deathType)
    {
        // After the round ends, dead players are neither despawned nor respawned.
        if (RoundOver) { return; }

        player.Ragdoll.DespawnAfterTime(RagdollDespawnDelay);
        player.RespawnAtRandomAvailableFlag(PlayerRespawnDelay);
    }

    public override void OnPlayerRespawned(Player player)
    {
        // Give player a jetpack with infinite fuel, recreated on every respawn
	    ItemWearableJetpack jetpack = PrefabHandler.GetPrefab("Prefabs/Items/ItemWearable_Jetpack").GetComponent<ItemWearableJetpack>();
	    jetpack.InfiniteFuel = true;
        jetpack.ItemOwner = player;
    }

    private IEnumerator<float> _DoRoundCountdown(float countdown_time)
    {
        // Make all players not able to do anything

        Player.SetAllFrozen(true);

        float elapsed = 0;
        // The do-while waits at least one frame, even with a countdown of zero, and adds up
        // Time.deltaTime to measure the elapsed time.
        do
        {
            elapsed += Time.deltaTime;
            yield return Timing.WaitForOneFrame;
        }
        while (elapsed < countdown_time);
        
        Player.SetAllFrozen(false);
        Player.SetAllInputEnabled(true);

        RoundOver = false;
    }

    private IEnumerator<float> _BeginRoundAfterCountdown()
    {
        // Fixed three-second wait before players are unfrozen and given input.
        yield return Timing.WaitForSeconds(3);

        Player.SetAllFrozen(false);
        Player.SetAllInputEnabled(true);

        // Setting this last starts the timer in Update and the score checks in FixedUpdate.
        RoundInProgress = true;
    }
}
