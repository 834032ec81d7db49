using UnityEngine;

/// <summary>
/// Tints a material of a mesh towards a burnt color.
/// </summary>
[System.Serializable]
public class BurningMeshData
{
    public MeshRenderer MR;
    public int MaterialIndex;
    public Color BurntColor;

    private Color defaultColor;

    public void Initialize()
    {
        defaultColor = MR.GetColor(MaterialIndex);
    }

    public void SetBurnFactor(float t)
    {
        MR.SetColor(MaterialIndex, Color.Lerp(defaultColor, BurntColor, t));
    }
}
