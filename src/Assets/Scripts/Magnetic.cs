/*
 * Component holding one public force multiplier, set per object, 1.0 by default.
 */
using UnityEngine;

public class Magnetic : MonoBehaviour
{
	public float MagneticForceMultiplier = 1.0f;
}
