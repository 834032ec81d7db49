/*
 * Declares an empty component with no fields, methods or Unity callbacks.
 */
using UnityEngine;

/// <summary>
/// Declares an empty component with no fields, methods or Unity callbacks.
/// </summary>
public class FlammableIgniter : MonoBehaviour
{
}
