/*
 * On wake, rounds x to a whole unit, zeroes z, removes the player-group spawner, then resets the
 * world.
 */
using UnityEngine;

public class SBMPlayHereHelper : MonoBehaviour
{
    void Awake()
    {
        transform.position = new Vector3(Mathf.RoundToInt(transform.position.x), transform.position.y, 0);
        Destroy(FindObjectOfType<PlayerGroupSpawner>().gameObject);
        WorldResetHandler.ResetWorld();
    }
}
