/*
 * Keeps a static list of IWorldResettable components, filled by explicit registration or by
 * ScanForResettables, which walks every object in the active scene, including inactive ones.
 * ResetWorld calls OnWorldReset on each entry, and ResetWorldAfterTime does the same after a delay
 * in an MEC coroutine. Destroyed components are pruned before each registration and reset.
 */
using System.Collections.Generic;

using MEC;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class WorldResetHandler
{
    private static readonly List< IWorldResettable > resettables = new List< IWorldResettable >();
    private static CoroutineHandle ch_ResetWorldAfterTime;

    private static string GetWRName( IWorldResettable wr )
    {
        var comp = (wr as Component);
        return comp.gameObject.name + " [" + comp.GetType() + "]";
    }

    public static void RegisterWorldResettable( IWorldResettable wr )
    {
        // Unity's overloaded null check treats destroyed components as null, so stale entries drop
        // out here.
        resettables.RemoveAll( ( r ) => { return (( r as Component ) == null); } );

        if( wr != null )
        {
            resettables.AddDistinct( wr );
        }
    }

    public static void ScanForResettables()
    {
        GameObject[] rootObjects = SceneManager.GetActiveScene().GetRootGameObjects();
        foreach( GameObject rootObject in rootObjects )
        {
            Component[] comps = rootObject.GetComponentsInChildren<Component>( true );
            foreach( Component comp in comps )
            {
                IWorldResettable wr;
                if( (wr = (comp as IWorldResettable)) != null )
                {
                    RegisterWorldResettable( wr );
                }
            }
        }
    }

    public static void ResetWorld()
    {
        resettables.RemoveAll( ( r ) => { return ((r as Component) == null); } );

        foreach( var wr in resettables )
        {
            wr.OnWorldReset();
        }
    }

    public static void ResetWorldAfterTime( float time )
    {
        // Each call starts a new coroutine and overwrites the stored handle.
        ch_ResetWorldAfterTime = Timing.RunCoroutine( _ResetWorldAfterTime( time ) );
    }
    private static IEnumerator<float> _ResetWorldAfterTime( float time )
    {
        float elapsed = 0;
        // The do-while waits at least one frame even for zero or negative time, and it counts
        // scaled time; for example, 0.5 seconds at 60 fps is about 30 frames.
        do
        {
            elapsed += Time.deltaTime;
            yield return Timing.WaitForOneFrame;
        } while( elapsed < time );

        ResetWorld();
    }
}
