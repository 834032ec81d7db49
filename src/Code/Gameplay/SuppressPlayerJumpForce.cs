/*
 * Marker component whose flag, on by default, requests that a player's jump force be suppressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class SuppressPlayerJumpForce : MonoBehaviour
{
	public bool SuppressJumpForce = true;
}
