using UnityEngine;

/// <summary>
/// Tints the materials of this object's renderers with a colour, e.g. the goal lights of
/// Basketball and Carrot Grab taking the colour of the team that owns their side.
/// </summary>
public class ApplyColorToMaterial : MonoBehaviour
{
	public void SetColor(Color color)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			foreach (Material m in r.materials)
				m.color = color;
		}
	}
}
