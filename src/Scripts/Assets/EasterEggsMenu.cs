/*
 * Shows the menu's Easter eggs only during the Easter period, and freezes each egg's X and Z
 * position and gives it the menu physics material.
 */
using System;
using UnityEngine;

public class EasterEggsMenu : MonoBehaviour
{
    [SerializeField] private PhysicMaterial PhysMatEasterEgg_Menu;
    
    private EasterEgg[] easterEggs;

    private void Awake()
    {
        // Passing true includes inactive eggs, so hidden eggs can be switched on.
        easterEggs = GetComponentsInChildren<EasterEgg>(true);

        try
        {
            // If anything throws, the catch ends the loop, and later eggs keep their previous
            // state.
            bool isEasterPeriod = Easter.IsEasterPeriod;
            
            foreach (var easterEgg in easterEggs)
            {
                easterEgg.gameObject.SetActive(isEasterPeriod);
                easterEgg.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
                easterEgg.GetComponent<Collider>().material = PhysMatEasterEgg_Menu;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
