/*
 * Checks the neck joint's force and torque each physics step and kills the owning player with a
 * broken neck when they exceed set limits. A lower torque limit applies while any player holds the
 * head's rigidbody. Kicks run a separate, even lower torque check through OnKicked.
 * SetNeckInvincibleForTime turns off both checks for a while by clearing NeckIsBreakable.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class PlayerHead : MonoBehaviour
{
    [Header("Neck Breaking")]
    public bool NeckIsBreakable;
    [SerializeField] private bool headIsGrabbed;
    [SerializeField] private float neckBreakForce = 250f;
    [SerializeField] private float neckBreakTorque = 15f;
    [SerializeField] private float neckBreakTorqueWhenGrabbed = 11f;
    [SerializeField] private float neckBreakTorqueWhenKicked = 5f;

    [Header("Debug")]
    [SerializeField] private float lastNeckBreakForce;
    [SerializeField] private float lastNeckBreakTorque;

    private Player attachedPlayer;
    private ConfigurableJoint neckJoint;
    private Rigidbody rb;
    
    private void Awake()
    {
        attachedPlayer = GetComponentInParent<Player>();
        neckJoint      = GetComponent<ConfigurableJoint>();
        rb = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        if (NeckIsBreakable && attachedPlayer.Alive)
        {
            float appliedForce  = neckJoint.currentForce.magnitude;
            float appliedTorque = neckJoint.currentTorque.magnitude;

            headIsGrabbed = false;
            // Players are queried at indices 1 through PlayerCount, and the first one found
            // grabbing this head is enough.
            for (int i = 0; i < Player.PlayerCount; i++)
            {
                if (Player.GetByIndex(i+1).arms.GetGrabbedRigidbody() == rb)
                {
                    headIsGrabbed = true;
                    break;
                }
            }

            // With the defaults, a torque of 12 breaks the neck only while the head is grabbed,
            // since 12 exceeds 11 but not 15. Force alone needs to exceed 250.
            if (appliedForce > neckBreakForce || appliedTorque > neckBreakTorque || (headIsGrabbed && appliedTorque > neckBreakTorqueWhenGrabbed))
            {
                attachedPlayer.Kill(DeathType.BrokenNeck);
                lastNeckBreakForce  = appliedForce;
                lastNeckBreakTorque = appliedTorque;
            }
        }
    }

    public void ResetHead()
    {
        transform.localEulerAngles = Vector3.zero;
        transform.localPosition    = new Vector3(-.386f, 0, 0);
    }

    public void SetNeckInvincibleForTime(float duration)
    {
        // Returning while already invincible means a second call neither stacks nor extends the
        // current window.
        if (!NeckIsBreakable) return; // If neck isn't breakable ignore this function

        Timing.RunCoroutine(_SetNeckInvincibleForTime(duration).CancelWith(gameObject));
    }

    private IEnumerator<float> _SetNeckInvincibleForTime(float invincibilityTime)
    {
        NeckIsBreakable = false;
        yield return Timing.WaitForSeconds(invincibilityTime);
        NeckIsBreakable = true;
    }

    public void OnKicked()
    {
        if (!NeckIsBreakable) return; // Invincible

        float appliedForce  = neckJoint.currentForce.magnitude;
        float appliedTorque = neckJoint.currentTorque.magnitude;
        if (appliedTorque > neckBreakTorqueWhenKicked)
        {
            attachedPlayer.Kill(DeathType.BrokenNeck);
            lastNeckBreakForce  = appliedForce;
            lastNeckBreakTorque = appliedTorque;
        }
        
        // Logs every kick that gets past the invincibility check, whether or not it broke the
        // neck.
        Debug.Log("Head kicked. Force: "+appliedForce+", torque: "+appliedTorque);
    }
}
