/*
 * Removes its GameObject when it is notified of a world reset.
 */
using UnityEngine;

public class DestroyOnWorldReset : MonoBehaviour, IWorldResettable
{
    void IWorldResettable.OnWorldReset()
    {
        Destroy(gameObject);
    }
}
