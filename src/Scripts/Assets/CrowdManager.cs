/*
 * Writes CrowdExcitementFactor to the shared crowd material every frame, edit mode included.
 * RegenerateAllCrowds gives every Crowd in the scene this palette before rebuilding it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CrowdManager : MonoBehaviour
{
    public float CrowdExcitementFactor = 2f;

    [SerializeField]
    private Material CrowdMaterial;
    [SerializeField]
    private Color[] CrowdColors;

    private void Update()
    {
        CrowdMaterial.SetFloat("_ExcitementFactor", CrowdExcitementFactor);
    }

    public void RegenerateAllCrowds()
    {
        foreach (Crowd c in FindObjectsOfType<Crowd>())
        {
            c.CrowdColors = CrowdColors;
            c.Regenerate();
        }
    }
}
