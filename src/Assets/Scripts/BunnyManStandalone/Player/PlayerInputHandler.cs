/*
 * Samples this player's Rewired controls once per frame into a compact state: roll as a signed
 * byte, and jump and grab as 0 or 1. The previous frame's state is kept so the getters can report
 * presses and releases. The getters read only these stored values, so pausing, frozen time and
 * disabling all reach callers through them.
 */
using UnityEngine;

public class PlayerInputHandler : MonoBehaviour
{
    [Header("Player Input")] [SerializeField] private PlayerInputState CurrentState;
    [SerializeField] private PlayerInputState PreviousState;

    private Player         attachedPlayer;
    private Rewired.Player rewiredPlayer;
    public int rewiredPlayerIndex;

    [Header("Debug")]
    [SerializeField] private bool Debug_Kick;
    [SerializeField] private bool Debug_Grab;

    private void Awake()
    {
        attachedPlayer = GetComponent<Player>();
    }
      
    private void Start()
    {
        CurrentState = new PlayerInputState {Roll = 0, Jump = 0, Grab = 0};
        PreviousState = new PlayerInputState {Roll = 0, Jump = 0, Grab = 0};

        // Online play reads the first Rewired player. Locally, player 1 maps to Rewired player 0,
        // player 2 to 1, and so on.
        rewiredPlayerIndex = NetworkManager.Instance.IsPlayingOnline ? 0 : attachedPlayer.PlayerIndex - 1;
        rewiredPlayer      = Rewired.ReInput.players.GetPlayer(rewiredPlayerIndex);
    }

    private void Update()
    {
        // No input while time is frozen
        if (Time.timeScale <= 0) return;

        if (attachedPlayer.IsNetworkControlled) return;

        // The last state must move into PreviousState before the new one is written. The early
        // returns above skip this, so both stored states stay unchanged while time is frozen.
        PreviousState = CurrentState;
        float roll = rewiredPlayer.GetAxis("RollRight") - rewiredPlayer.GetAxis("RollLeft");
        bool  jump = rewiredPlayer.GetButton("Jump") || Debug_Kick;
        bool  grab = rewiredPlayer.GetButton("Grab") || Debug_Grab;

        // if paused
        if (UIManager.Instance.GameIsPaused)
        {
            // Forcing the buttons off means a button held when the pause starts reports a release
            // on that frame.
            roll = 0;
            jump = false;
            grab = false;
        }

        // For example, a roll of 0.5 becomes 63.5 and is truncated to 63, which GetAxis_Roll
        // returns as about 0.496.
        CurrentState.Roll = (sbyte) (Mathf.Clamp(roll, -1, 1) * 127);
        CurrentState.Jump = (byte) (jump ? 1 : 0);
        CurrentState.Grab = (byte) (grab ? 1 : 0);
    }

    private void OnDisable()
    {
        // Zeroing both states means nothing reads as held after re-enabling. A button still held
        // at that point reports a fresh press on the next Update.
        CurrentState.Roll  = 0;
        CurrentState.Jump  = 0;
        CurrentState.Grab  = 0;
        PreviousState.Roll = 0;
        PreviousState.Jump = 0;
        PreviousState.Grab = 0;
    }

    public void SetInputIndex(int index)
    {
        rewiredPlayerIndex = index;
        rewiredPlayer = Rewired.ReInput.players.GetPlayer(rewiredPlayerIndex);
    }

    // Inputs are read from the stored state so that pausing is respected
    public float GetAxis_Roll()
    {
        return (float) CurrentState.Roll / 127;
    }

    public bool GetButtonDown_Jump()
    {
        return CurrentState.Jump == 1 && PreviousState.Jump == 0;
    }

    public bool GetButtonUp_Jump()
    {
        return CurrentState.Jump == 0 && PreviousState.Jump == 1;
    }

    public bool GetButtonDown_Grab()
    {
        return CurrentState.Grab == 1 && PreviousState.Grab == 0;
    }

    public bool GetButtonUp_Grab()
    {
        return CurrentState.Grab == 0 && PreviousState.Grab == 1;
    }

    public bool GetButton_Jump()
    {
        return CurrentState.Jump == 1;
    }

    public bool GetButton_Grab()
    {
        return CurrentState.Grab == 1;
    }
}
