using System.Collections.Generic;
using UnityEngine;

public class PlayerGrabModifier : MonoBehaviour, IWorldResettable, IPlayerGrabbable
{
    public    bool          CanBeGrabbed;
    private static List<Player> GrabReleaseList = new List<Player>();

    // Tracks the players currently grabbing this object so they can be released on reset
    public List<Player> GrabbingPlayers = new List<Player>();

    public void OnGrabbedByPlayer(Player grabbedBy)
    {
        if(!CanBeGrabbed) {return;}
        GrabbingPlayers.AddDistinct(grabbedBy);
    }

    public void OnReleasedByPlayer(Player releasedBy)
    {
        GrabbingPlayers.Remove(releasedBy);
    }

    void IWorldResettable.OnWorldReset()
    {
        ForceGrabRelease();
    }

    public void ForceGrabRelease()
    {
        GrabReleaseList.Clear();
        GrabReleaseList.AddRange(GrabbingPlayers);
        GrabReleaseList.RemoveAll(p => p == null); // If the player is not ingame (ie disconnected) or whatever

        foreach (Player player in GrabReleaseList)
        {
            player.arms.DestroyGrabJoint();
        }

        GrabbingPlayers.Clear();
    }
}
