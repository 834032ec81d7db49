/*
 * A level-select menu button that shows a level's number, earned badges and lock state, and
 * animates itself when highlighted or chosen. Initialize must run before the first Update, because
 * it caches the button's Image and base color, which Update reads every frame. Each frame Update
 * moves a timer toward or away from the selected state to blend the image color, wobbles the image
 * while selected, and spins it without stopping once OnSubmit has been called. The four neighbor
 * references form a navigation grid read through GetButtonNearby.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelButton : MonoBehaviour
{
    [Header("Button Data")]
    public int ButtonIndex = 0;

    // Level Info
    [Header("Level Info")]
    public int LevelIndex = 0;
    [SerializeField] private Text Text_LevelNumber = null;
    [SerializeField] private RectTransform Panel_Badges = null;
    [SerializeField] private Image Badge_Completion = null;
    [SerializeField] private Image Badge_Carrot = null;
    [SerializeField] private Image Badge_TimeAttack = null;
    [SerializeField] private Image BadgeSlot_Completion = null;
    [SerializeField] private Image BadgeSlot_Carrot = null;
    [SerializeField] private Image BadgeSlot_TimeAttack = null;

    // Lock State - Image
    [Header("Lock State Image")]
    public RectTransform Panel_Padlock = null;

    [SerializeField] private Text Text_UnlockRequirement = null;

    [HideInInspector] public bool IsLocked = false;
    [HideInInspector] public bool IsSelected = false;
    float Selected_ColorChangeFactor = 0.17f;
    float Selected_ColorChangeDuration = 0.2f;

    /// <summary>
    /// Runs between 0 and Selected_ColorChangeDuration; its fraction of that duration drives the
    /// color blend in Update.
    /// </summary>
    float selected_elapsed = 0;
    float Selected_RotRange = 10f;
    float Selected_RotRate = 10f;
    float selected_rotElapsed = 0f;
    Quaternion targetRot;

    // Navigation
    [Header("Navigation")]
    public UILevelButton ButtonLeft = null;
    public UILevelButton ButtonRight = null;
    public UILevelButton ButtonUp = null;
    public UILevelButton ButtonDown = null;

    public MEC.CoroutineHandle ch_LockedScaleAnim = new MEC.CoroutineHandle();

    // On Submit
    [Header("On Submit")]
    [SerializeField] private bool submitted = false;
    float OnSubmit_RotRate = -800f;

    UINetworkRemotePlayerIcon levelLocked_remotePlayerIcon;

    public UILevelButton GetButtonNearby(NavigationDirection dir)
    {
        switch (dir)
        {
            case NavigationDirection.Left:
                return ButtonLeft;
            case NavigationDirection.Right:
                return ButtonRight;
            case NavigationDirection.Up:
                return ButtonUp;
            case NavigationDirection.Down:
                return ButtonDown;

            // Any other direction gives null, as does a neighbor left unset, so callers must
            // handle null.
            default: return null;
        }
    }

    Image ButtonImage;
    Color ButtonDefaultColor;
    private Color ButtonSelectedColor
    {
        get
        {
            // Every channel, alpha included, drops by the factor and is clamped, e.g. (0.1, 0.5,
            // 1, 1) becomes (0, 0.33, 0.83, 0.83), so a selected button also turns slightly
            // transparent.
            return new Color(
                Mathf.Clamp01(ButtonDefaultColor.r - Selected_ColorChangeFactor),
                Mathf.Clamp01(ButtonDefaultColor.g - Selected_ColorChangeFactor),
                Mathf.Clamp01(ButtonDefaultColor.b - Selected_ColorChangeFactor),
                Mathf.Clamp01(ButtonDefaultColor.a - Selected_ColorChangeFactor)
                );
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Color Interp
        selected_elapsed += Time.unscaledDeltaTime * (IsSelected ? 1f : -1f);
        // Unscaled time keeps the animation running while Time.timeScale is 0. The clamp caps the
        // timer at 0.2 s, so after any length of selection the color takes at most 0.2 s to
        // return.
        selected_elapsed = Mathf.Clamp(selected_elapsed, 0f, Selected_ColorChangeDuration);

        if (submitted)
        {
            // After submit the image turns 800 degrees per second clockwise, and the selection
            // wobble is skipped.
            ButtonImage.rectTransform.localEulerAngles += new Vector3(0f, 0f, OnSubmit_RotRate * Time.unscaledDeltaTime);
        }
        else
        {
            if (IsSelected)
            {
                selected_rotElapsed += Time.unscaledDeltaTime;
                // Swings within ±10 degrees; with a rate of 10 the sine repeats about every 0.63 s
                // (2π/10).
                targetRot = Quaternion.Euler(0f, 0f, Selected_RotRange * Mathf.Sin(selected_rotElapsed * Selected_RotRate));
            }
            else
            {
                selected_rotElapsed = 0f;
                targetRot = Quaternion.Euler(0f, 0f, 0f);
            }
            // Eases toward the target instead of snapping; at 60 fps each frame covers about a
            // sixth of the remaining angle.
            ButtonImage.rectTransform.rotation = Quaternion.Slerp(ButtonImage.rectTransform.rotation, targetRot, Time.unscaledDeltaTime * Selected_RotRate);
        }
        
        // The blend parameter runs 0 to 1, from default color at 0 to selected color at 1.
        ButtonImage.color = Mathfx.Hermite(ButtonDefaultColor, ButtonSelectedColor, Mathf.Clamp01(selected_elapsed / Selected_ColorChangeDuration));
    }

    public void Initialize(int levelIndex, Color defaultColor)
    {
        ButtonImage = GetComponent<Image>();
        levelLocked_remotePlayerIcon = GetComponentInChildren<UINetworkRemotePlayerIcon>(true);
        ButtonDefaultColor = defaultColor;
        ButtonImage.color = ButtonDefaultColor;

        BadgeData data = BadgeData.LoadFromSaveFile();

        IsLocked = data.LevelIsLocked(levelIndex);

        // Hidden first so a button initialized again does not keep the icon from an earlier call.
        levelLocked_remotePlayerIcon.gameObject.SetActive(false);

        // Online, a level this player has unlocked still counts as locked when the remote player's
        // badge data locks it, and only that case shows the remote player icon.
        if (!IsLocked && NetworkManager.Instance.IsPlayingOnline && NetworkManager.Instance.LastReceived.RemotePlayerBadgeData.LevelIsLocked(levelIndex))
        {
            IsLocked = true;
            levelLocked_remotePlayerIcon.gameObject.SetActive(true);
        }

        Text_LevelNumber.text = levelIndex.ToString();
        // StoryLevels is indexed directly by levelIndex, so the index must be in its range.
        Text_UnlockRequirement.text = LevelManager.StoryLevels[levelIndex].BadgeUnlockRequirement.ToString();

        bool b_completion = SaveLoad.BadgeIsUnlocked(levelIndex, BadgeType.Completion);
        bool b_carrot = SaveLoad.BadgeIsUnlocked(levelIndex, BadgeType.Carrot);
        bool b_timeAttack = SaveLoad.BadgeIsUnlocked(levelIndex, BadgeType.TimeAttack);
        Badge_Completion.gameObject.SetActive(b_completion);
        Badge_Carrot.gameObject.SetActive(b_carrot);
        Badge_TimeAttack.gameObject.SetActive(b_timeAttack);
        BadgeSlot_Completion.gameObject.SetActive(!b_completion);
        BadgeSlot_Carrot.gameObject.SetActive(!b_carrot);
        BadgeSlot_TimeAttack.gameObject.SetActive(!b_timeAttack);

        Text_LevelNumber.gameObject.SetActive(!IsLocked);
        Panel_Badges.gameObject.SetActive(!IsLocked);
        Panel_Padlock.gameObject.SetActive(IsLocked);
        if (IsLocked)
        {
            // Replacing the default color means selection darkening on a locked button starts from
            // the locked color.
            ButtonImage.color = ButtonDefaultColor = UIManager.Instance.LockedLevelColor;
        }

        LevelIndex = levelIndex;
        // Clearing these stops any selection blend or submit spin left from earlier use.
        IsSelected = false;
        submitted = false;
    }

    public void OnSubmit()
    {
        // Only Initialize clears this flag again.
        submitted = true;
    }
}
