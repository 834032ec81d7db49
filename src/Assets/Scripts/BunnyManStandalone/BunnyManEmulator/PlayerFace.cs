/*
 * Drives the character's face materials each frame. UpdateEyes eases the two pupils toward target
 * positions, which can be picked at random on a fixed interval. UpdateFace then picks a face
 * texture offset from Expression. Both pupils share one shader vector, with the left pupil in xy
 * and the right in zw, and it is read back and eased each frame. Because UpdateFace runs after
 * UpdateEyes, the Scared case recentres the pupil targets, overriding random or inspector values
 * before the next frame's easing.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class PlayerFace : MonoBehaviour
{
    private static readonly int shaderProp_EyePupilPos = Shader.PropertyToID("_PupilPos");
    private static readonly int shaderProp_MainTex     = Shader.PropertyToID("_MainTex");


    private const float PupilEdgeBounds = 0.2f;
    private const float EyeMoveRate     = 20f;

    [Header("Face")] public SuperBunnyManExpression Expression;

    [Header("Random eye movement")]
    [SerializeField] private bool randomEyeMovement;

    /// <summary>
    /// About 0.857 seconds between random pupil jumps.
    /// </summary>
    private const float timeBetweenRandomEyeMoves = 6f / 7f;
    private float       randomEyeMovement_Timer;

    private SkinnedMeshRenderer skinnedMeshRenderer;
    private Material            mat_face;
    private Material            mat_eye;

    [Header("Eyes")]
    [SerializeField] private Vector2 eyePos_L = new Vector2(.5f, .5f);
    [SerializeField] private Vector2 eyePos_R = new Vector2(.5f, .5f);

    private CoroutineHandle ch_LerpEyePos;
    private CoroutineHandle ch_LerpEyeScale;

    private void Awake()
    {
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        // Renderer.materials gives this renderer its own material instances, so the per-frame
        // writes below change only this face.
        mat_face            = skinnedMeshRenderer.materials[1];
        mat_eye             = skinnedMeshRenderer.materials[4];
    }

    private void Update()
    {
        UpdateEyes();
        UpdateFace();
    }

    // Face
    private void UpdateEyes()
    {
        // Random
        if (randomEyeMovement)
        {
            randomEyeMovement_Timer += Time.deltaTime;

            if (randomEyeMovement_Timer >= timeBetweenRandomEyeMoves)
            {
                // Modulo keeps the overshoot instead of resetting to zero, so the interval does
                // not drift with frame length. For example, a timer of 0.9 becomes about 0.043.
                randomEyeMovement_Timer %= timeBetweenRandomEyeMoves;

                // Both eyes get the same random point, so they look the same way.
                Vector2 randomEyePos = new Vector2(Random.Range(PupilEdgeBounds, 1 - PupilEdgeBounds), Random.Range(PupilEdgeBounds, 1 - PupilEdgeBounds));
                eyePos_L = eyePos_R = randomEyePos;
            }
        }

        // Keep pupils inside the eye
        eyePos_L = new Vector2(Mathf.Clamp(eyePos_L.x, PupilEdgeBounds, 1 - PupilEdgeBounds), Mathf.Clamp(eyePos_L.y, PupilEdgeBounds, 1 - PupilEdgeBounds));
        eyePos_R = new Vector2(Mathf.Clamp(eyePos_R.x, PupilEdgeBounds, 1 - PupilEdgeBounds), Mathf.Clamp(eyePos_R.y, PupilEdgeBounds, 1 - PupilEdgeBounds));

        // Move towards desired value - frame perfect
        var currentEyePos = mat_eye.GetVector(shaderProp_EyePupilPos);
        var currentEyePosL = new Vector2(currentEyePos.x, currentEyePos.y);
        var currentEyePosR = new Vector2(currentEyePos.z, currentEyePos.w);

        // The lerp factor is 20 times the frame time. At 60 fps each frame covers a third of the
        // remaining distance. At 20 fps or slower the factor reaches 1 and the pupil snaps
        // straight to the target.
        var newEyePosL = Vector2.Lerp(currentEyePosL, eyePos_L, EyeMoveRate * Time.deltaTime);
        var newEyePosR = Vector2.Lerp(currentEyePosR, eyePos_R, EyeMoveRate * Time.deltaTime);
        mat_eye.SetVector(shaderProp_EyePupilPos, new Vector4(newEyePosL.x, newEyePosL.y, newEyePosR.x, newEyePosR.y));
    }

    private void UpdateFace()
    {
        switch (Expression)
        {
            case SuperBunnyManExpression.Default:
                mat_face.SetTextureOffset(shaderProp_MainTex, new Vector2(0, 0));
                break;
            case SuperBunnyManExpression.Scared:
                // Each expression shifts the face texture horizontally in quarter steps. Only
                // Scared also changes the eye scale and pupil targets.
                mat_face.SetTextureOffset(shaderProp_MainTex, new Vector2(.25f, 0));
                SetEyeScale(1.1f);
                eyePos_L = eyePos_R = new Vector2(.5f, .5f);
                break;
            case SuperBunnyManExpression.WTF:
                mat_face.SetTextureOffset(shaderProp_MainTex, new Vector2(.5f, 0));
                break;
            case SuperBunnyManExpression.Dead:
                mat_face.SetTextureOffset(shaderProp_MainTex, new Vector2(.75f, 0));
                break;
        }
    }

    public void SetEyeScale(float newScale)
    {
        // Killing the previous handle first keeps at most one scale coroutine running. CancelWith
        // ties the coroutine's life to this game object.
        Timing.KillCoroutines(ch_LerpEyeScale);
        ch_LerpEyeScale = Timing.RunCoroutine(_LerpEyeScale(newScale).CancelWith(gameObject));
    }

    private IEnumerator<float> _LerpEyeScale(float newScale)
    {
        yield return Timing.WaitForOneFrame;
    }
}
