using UnityEngine;

// One point of a Water surface, moved by the wave spring simulation (a class: Water changes it through copied references)
[System.Serializable]
public class WaterPoint
{
	public Vector3 Position;
	public float Velocity;
	public float LeftDelta;
	public float RightDelta;
}
