/*
 * Drives the menu camera as a singleton. Each frame it eases its rotation toward a chosen look
 * target, and it runs MEC coroutines that move it, change its field of view or roll it. Awake
 * places the camera according to the screen UIManager will show after the scene loads.
 * SetLookTarget picks which serialized transform Update aims at. SetTargetPos, LerpFOV and
 * LerpRoll each start a coroutine tied to this GameObject.
 */
using System.Collections.Generic;

using MEC;
using UnityEngine;

/// <summary>
/// Names the look targets; SetLookTarget maps each one to the matching LookTarget_ field.
/// </summary>
public enum MenuCameraTarget
{
    Start,
    MainMenu,
    Settings,
    Story_WorldSelect,
    Story_LevelSelect,
    Story_TransitionOut,
}

public class MenuCamera : MonoBehaviour
{
    [HeaderAttribute( "Menu LookAt Targets" )]
    public bool LookAtEnabled = true;
    [SerializeField] private Transform LookTarget_Start;
    [SerializeField] private Transform LookTarget_MainMenu;
    [SerializeField] private Transform LookTarget_Settings;
    [SerializeField] private Transform LookTarget_Story_WorldSelect;
    [SerializeField] private Transform LookTarget_Story_LevelSelect;
    [SerializeField] private Transform LookTarget_Story_TransitionOut;
    [SerializeField] private float CamTargetLookSlerpRate = 5.0f;

    /// <summary>
    /// While this is null, Update leaves the rotation alone; it is set only through SetLookTarget.
    /// </summary>
    private Transform currentTarget;

    private Camera cam;
    private static MenuCamera _instance;
    public static MenuCamera Instance
    {
        get
        {
            // Falls back to a scene search when the property is read before any Awake has
            // registered an instance.
            if( _instance == null )
            {
                _instance = FindObjectOfType<MenuCamera>();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        cam = GetComponent<Camera>();
        // The first MenuCamera to register stays, and any later one destroys its whole GameObject
        // at once.
        if( _instance == null )
        {
            _instance = this;
        }
        else
        {
            DestroyImmediate( this.gameObject );
        }

        // Screen types not listed here keep the camera at its scene position.
        switch(UIManager.Instance.ScreenToDisplayOnNextSceneLoad)
        {
            case UIScreenType.StoryWorldSelect:
            case UIScreenType.GameMode_Story:
            {
                transform.position = UIScreenStoryWorldSelect.Instance.CamTargetPos_WorldSelect;
            }
            break;

            case UIScreenType.PartyMode:
            case UIScreenType.GameMode_Deathmatch:
            case UIScreenType.GameMode_Basketball:
            case UIScreenType.GameMode_CarrotGrab:
            {
                transform.position = UIScreenPartyMode.Instance.CameraTargetPos;
            }
            break;
        }
    }

    public void Update()
    {
        if( LookAtEnabled &&
            currentTarget != null )
        {
            Quaternion targetRot = Quaternion.LookRotation( ( currentTarget.position - transform.position ).normalized, transform.up );
            // Each frame closes the fraction rate × deltaTime of the remaining turn. At rate 5 and
            // 0.02 s per frame that is 10%, so the camera eases in and slows as it nears the
            // target. Slerp clamps the fraction at 1.
            transform.rotation = Quaternion.Slerp( transform.rotation, targetRot, CamTargetLookSlerpRate * Time.deltaTime );
        }
    }

    public void SetLookTarget( MenuCameraTarget camTarget )
    {
        // A value with no case leaves currentTarget unchanged.
        switch( camTarget )
        {
            case MenuCameraTarget.Start:
            {
                currentTarget = LookTarget_Start;
            }
            break;

            case MenuCameraTarget.MainMenu:
            {
                currentTarget = LookTarget_MainMenu;
            }
            break;

            case MenuCameraTarget.Settings:
            {
                currentTarget = LookTarget_Settings;
            }
            break;

            case MenuCameraTarget.Story_WorldSelect:
            {
                currentTarget = LookTarget_Story_WorldSelect;
            }
            break;

            case MenuCameraTarget.Story_LevelSelect:
            {
                currentTarget = LookTarget_Story_LevelSelect;
            }
            break;

            case MenuCameraTarget.Story_TransitionOut:
            {
                currentTarget = LookTarget_Story_TransitionOut;
            }
            break;
        }
    }

    public void SetTargetPos( Vector3 targetPos )
    {
        // Each call starts a new coroutine, and CancelWith ties its lifetime to this GameObject.
        Timing.RunCoroutine( _LerpCameraToPos( targetPos ).CancelWith( gameObject ) );
    }

    public void LerpFOV( float newFov, float duration ) {
        Timing.RunCoroutine(_LerpCameraFOV(newFov, duration).CancelWith(gameObject));
    }

    public void LerpRoll( float newAngle, float duration ) {
        Timing.RunCoroutine(_LerpCameraRoll(newAngle, duration).CancelWith(gameObject));
    }

    private IEnumerator<float> _LerpCameraFOV( float newFOV, float duration ) {
        float startFOV = cam.fieldOfView;
        float elapsed = 0;
        float t = 0;
        do {
            elapsed += Time.deltaTime;
            // t is not clamped here, so the last frame can pass a value above 1 to Hermite. With
            // duration 0.5 and 0.2 s frames, t goes 0.4, 0.8, 1.2 and then the loop stops.
            t = elapsed / duration;
            cam.fieldOfView = Mathfx.Hermite( startFOV, newFOV, t );
            yield return Timing.WaitForOneFrame;
        } while( t < 1 );
    }

    private IEnumerator<float> _LerpCameraRoll( float newAngle, float duration ) {
        float startRot = transform.localEulerAngles.z;
        float elapsed = 0;
        float t = 0;
        do {
            elapsed += Time.deltaTime;
            t = elapsed / duration;
            // LerpAngle clamps t and turns the short way around the wrap. Going from 350 to 10
            // degrees, it rotates 20 degrees through 0.
            transform.localEulerAngles = new Vector3( transform.localEulerAngles.x, transform.localEulerAngles.y, Mathf.LerpAngle( startRot, newAngle, t ) );
            yield return Timing.WaitForOneFrame;
        } while( t < 1 );
    }

    private IEnumerator<float> _LerpCameraToPos( Vector3 targetPos )
    {
        Vector3 startPos = transform.position;

        float elapsed = 0;
        float t = 0;
        do
        {
            elapsed += Time.deltaTime;
            // The duration comes from UIManager rather than from a parameter. Clamping makes the
            // last frame use exactly t = 1.
            t = Mathf.Clamp01( elapsed / UIManager.Instance.DefaultScreenTransitionDuration );
            transform.position = Mathfx.Hermite( startPos, targetPos, t );
            yield return Timing.WaitForOneFrame;
        } while( t < 1 );
    }
}
