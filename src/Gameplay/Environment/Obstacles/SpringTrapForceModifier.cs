/*
 * Scales the spring trap's launch impulse for the object it sits on; 1 leaves it unchanged.
 */
using UnityEngine;

public class SpringTrapForceModifier : MonoBehaviour
{
    public float Modifier = 1f;
}
