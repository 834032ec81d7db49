/*
 * Base game manager for a level: Awake first requests any missing manager prefabs and loads saved
 * data, which happens only when running in the editor, then regenerates players in every run.
 * Start scans the world for resettable objects, and subclasses extend both Awake and Start.
 * Subclasses override the empty player death, respawn and first-input hooks, and can poll
 * ResetButtonIsDown for a restart press from any player slot.
 */
using MEC;
using Rewired;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    private static GameManager _instance;
	/// <summary>
	/// Finds the first GameManager in the scene on first access and caches it for later calls.
	/// </summary>
	public static GameManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (GameManager)FindObjectOfType(typeof(GameManager));
			}
			return _instance;
		}
	}

	protected int levelIndex;
	public int LevelIndex => levelIndex;

	protected int worldIndex;
	public int WorldIndex => worldIndex;

	protected virtual void Awake()
	{
		if (Application.isEditor)
		{
			if (SBM_InputManager.Instance == null)
			{
				PrefabHandler.GetPrefab("Prefabs/InputManager");
			}
			if (AudioManager.Instance == null)
			{
				PrefabHandler.GetPrefab("Prefabs/AudioManager");
			}
			if (UIManager.Instance == null)
			{
				PrefabHandler.GetPrefab("Prefabs/UI/UIManager");
			}
			if (NetworkManager.Instance == null)
			{
				PrefabHandler.GetPrefab("Prefabs/NetworkManager");
			}

			// The save is loaded only if SaveLoad reports it is not loaded yet, so a second Awake
			// does not reload it.
			if (!SaveLoad.Loaded)
			{
				SaveLoad.LoadAll();
			}
		}

		Player.RegeneratePlayers();
	}

	protected virtual void Start()
    {
        WorldResetHandler.ScanForResettables();
    }

	public virtual void OnPlayerDeath(Player player, DeathType deathType)
	{

	}

	public virtual void OnPlayerRespawned(Player player)
	{

	}

	public virtual void OnPlayerFirstInput(Player player)
	{
		
	}

	protected bool ResetButtonIsDown()
	{
		bool result = false;

		// The loop checks every slot up to MAX_PLAYER_COUNT without stopping early, so any one
		// player pressing Restart this frame makes the result true.
		for (int i = 0; i < SBMConstants.MAX_PLAYER_COUNT; i++)
		{
			if (ReInput.players.GetPlayer(i).GetButtonDown("Restart"))
			{
				result = true;
			}
		}

		return result;
	}
}
