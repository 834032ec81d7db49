/*
 * Gathers the colliders of this object and its children once, in Awake, into Colliders.
 */
using UnityEngine;

public class HotdogKart : MonoBehaviour
{
    /// <summary>
    /// This gameobject's colliders.
    /// </summary>
    [HideInInspector]
    public Collider[] Colliders;

    private void Awake()
    {
        Colliders = GetComponentsInChildren<Collider>();
    }
}
