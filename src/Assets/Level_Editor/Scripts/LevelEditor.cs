using CommandSystem;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Allows for manipulating blocks in the level into the desired shape.
/// </summary>
public class LevelEditor : MonoBehaviour
{
}
