/*
 * Turns on both score particle objects when a collider enters this trigger whose rigidbody carries
 * a Player. A world reset turns them off again.
 */
using UnityEngine;

public class Fireworks : MonoBehaviour, IWorldResettable
{
    [SerializeField]
    private GameObject ScoreParticles_A;
    [SerializeField]
    private GameObject ScoreParticles_B;

    void IWorldResettable.OnWorldReset()
    {
        ScoreParticles_A.SetActive(false);
        ScoreParticles_B.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Checking the attached rigidbody lets any collider in the player's body set off the
        // effect.
        if (other.attachedRigidbody != null && other.attachedRigidbody.GetComponent<Player>() != null)
        {
            ScoreParticles_A.SetActive(true);
            ScoreParticles_B.SetActive(true);
        }
    }
}
