/*
 * An empty component that declares no fields and does nothing.
 */
using UnityEngine;

public class IceSled : MonoBehaviour
{
}
