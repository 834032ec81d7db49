using UnityEngine;

// Tells whether this transform's position is under the surface of a Water in the scene
public class WaterSubmersionChecker : MonoBehaviour
{
	public bool IsSubmersed
	{
		get { return Water.PointIsUnderwater(transform.position); }
	}

	// Height relative to the water surface above this point: negative when under water, 0 when not in water
	public float Depth
	{
		get
		{
			Water.PointIsUnderwater(transform.position, out float depth);
			return depth;
		}
	}
}
