/*
 * Carries no data or behaviour; only its presence on an object can matter.
 */
using UnityEngine;

public class ScaffoldPipeSingle : MonoBehaviour
{
}
