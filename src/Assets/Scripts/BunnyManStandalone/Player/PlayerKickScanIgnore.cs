using UnityEngine;

public class PlayerKickScanIgnore : MonoBehaviour
{
    // Colliders on objects with this component are ignored by the player's kick check
}
