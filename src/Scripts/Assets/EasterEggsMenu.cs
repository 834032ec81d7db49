using System;
using UnityEngine;

public class EasterEggsMenu : MonoBehaviour
{
    [SerializeField] private PhysicMaterial PhysMatEasterEgg_Menu;
    
    private EasterEgg[] easterEggs;

    private void Awake()
    {
        easterEggs = GetComponentsInChildren<EasterEgg>(true);

        try
        {
            bool isEasterPeriod = Easter.IsEasterPeriod;
            
            foreach (var t in easterEggs)
            {
                var c = (Component)t;
                c.gameObject.SetActive(isEasterPeriod);
                c.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
                c.GetComponent<Collider>().material = PhysMatEasterEgg_Menu;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
