/*
 * Marker component that lets a rope find its segment children by type.
 */
using UnityEngine;

public class RopeSegment : MonoBehaviour
{
}
