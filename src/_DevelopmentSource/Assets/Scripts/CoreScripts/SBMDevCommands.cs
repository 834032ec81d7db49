/*
 * Defines developer console commands: each static method marked [Command] can be called from the
 * SickDev console. Each one sets an engine global, destroys a scene object, or drives the
 * NetworkManager, NetworkStats and UIManager singletons. Some commands report the outcome through
 * DevConsole.singleton, while invite, disconnect, interpolation, drawNetworkStats and loadLevel
 * print nothing. The client and server commands differ only in the role they set.
 */
using UnityEngine;

using Facepunch.Steamworks;

using SickDev.CommandSystem;

public class SBMDevCommands : MonoBehaviour
{
    [Command]
    private static void setTimeScale( float value )
    {
        Time.timeScale = value;
		DevConsole.singleton.Log( "Time.timeScale set to " + value );
    }

    [Command]
    private static void setGravity( Vector3 value )
    {
        Physics.gravity = value;
		DevConsole.singleton.Log( "Physics.gravity set to " + value );
    }

    [Command]
    private static void destroy( string name )
    {
        // Looks up by exact name among active objects and takes the first match, so an inactive
        // object is reported as missing.
        GameObject objectToDestroy = GameObject.Find( name );
        if( objectToDestroy != null )
        {
            Destroy( objectToDestroy );
		    DevConsole.singleton.Log( "Destroyed " + name );
        }
        else
        {
            DevConsole.singleton.Log( name + " does not exist. Cannot destroy." );
        }
    }

    [Command]
    private static void client()
    {
        NetworkStats.DrawNetworkStats = true; // Enable Network Stats.

        // The role is set before Debug_PlayOnline so that it is already in place when that call
        // runs.
        NetworkManager.Instance.LocalClientType = NetworkClientType.Client;
        NetworkManager.Instance.Debug_PlayOnline();

		DevConsole.singleton.Log( "Enabled networking (" + NetworkManager.Instance.LocalClientType + ")." );
    }

    [Command]
    private static void server()
    {
        NetworkStats.DrawNetworkStats = true; // Enable Network Stats.

        NetworkManager.Instance.LocalClientType = NetworkClientType.Server;
        NetworkManager.Instance.Debug_PlayOnline();

		DevConsole.singleton.Log( "Enabled networking (" + NetworkManager.Instance.LocalClientType + ")." );
    }

    [Command]
    private static void invite( string steamUsername )
    {
        // Zero marks no match. The first friend whose name equals the input exactly wins, and an
        // unknown name does nothing.
        ulong steamID = 0;
        foreach( var friend in NetworkManager.Instance.SteamClient.Friends.All )
        {
            if( friend.Name == steamUsername )
            {
                steamID = friend.Id;
                break;
            }
        }

        if( steamID != 0 )
        {
            PlayerInvitation.InvitePlayer( steamID );
        }
    }

    [Command]
    private static void disconnect()
    {
        NetworkManager.Instance.Disconnect( true, DisconnectType.LocalPlayerLeft );
    }

    [Command]
    private static void interpolation( bool interpolate )
    {
		NetworkManager.Instance.InterpolateStates = interpolate;
    }

    [Command]
    private static void drawNetworkStats( bool draw )
    {
        NetworkStats.DrawNetworkStats = draw;
    }

    [Command]
    private static void loadLevel( int levelIndex )
    {
        // The valid range is 0 through MaxLevelIndex inclusive, and any value outside it is
        // ignored silently.
        if( levelIndex < 0 ||
            levelIndex > LevelManager.MaxLevelIndex )
        {
            return;
        }

        // Index 0 is the menu scene; for example, 3 becomes Level_3.
        string levelName = (levelIndex == 0) ? "Menu" : "Level_" + levelIndex;
        UIManager.Instance.FadeOutToScene( levelName, playTransitionImmediately:true );
    }
}
