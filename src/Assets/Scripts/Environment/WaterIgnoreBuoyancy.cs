using UnityEngine;

// Marks a collider that Water leaves alone (no buoyancy, drag or waves)
public class WaterIgnoreBuoyancy : MonoBehaviour
{
}
