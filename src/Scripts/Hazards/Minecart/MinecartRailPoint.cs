using UnityEngine;

// A sample of a minecart rail's spline: world position, direction along the rail and its up
public struct MinecartRailPoint
{
	/// <summary>
	/// Nothing here keeps Tangent or Normal at unit length.
	/// </summary>
	public Vector3 Position;
	public Vector3 Tangent;
	public Vector3 Normal;
}
