/*
 * Implemented by objects that react to a Player's kick, given the contact point, kick direction
 * and surface normal.
 */
using UnityEngine;

public interface IPlayerKickable
{
    void OnKicked(Player kicker, Vector3 point, Vector3 direction, Vector3 normal);
}
