/*
 * Empty component with no fields or methods; it only marks a GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class VibrateControllerOnKicked : MonoBehaviour
{
}
