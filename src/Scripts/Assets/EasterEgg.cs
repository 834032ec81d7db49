/*
 * Picks a random material from the list each time the object is enabled, edit mode included.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EasterEgg : MonoBehaviour
{
    [SerializeField] private Material[] easterEggMaterials;
    
    private void OnEnable()
    {
        SetRandomMaterial();
    }

    private void SetRandomMaterial()
    {
        GetComponent<MeshRenderer>().material = easterEggMaterials[Random.Range(0, easterEggMaterials.Length)];
    }
}
