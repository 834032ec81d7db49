/*
 * Decides, each time UpdateAuthorities runs, which networked rigidbodies the local peer claims and
 * which it leaves to the remote peer. The claim set starts from the local player's body, or its
 * ragdoll after death, and is grouped into chains stored in the fixed pool authChains. It is then
 * trimmed by sleep, activity, death, role and capture rules. Overlaps with the remote peer's
 * claims are settled mostly in the server's favour while the server player is alive. Declarations
 * keeps what survives to be sent, and RemoteAuthorities what the remote peer is taken to own.
 * Awake must fill the chain pool first, and every scene load calls Reset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;

public class AuthorityHandler : MonoBehaviour
{
    [Header("Authority Properties")]
    public int LocalPlayerIndex = 1;
    /// <summary>
    /// When true, sleeping rigidbodies that belong to neither player's body nor either ragdoll are
    /// dropped from Authorities.
    /// </summary>
    [SerializeField] bool deauthoriseSleepingNWRs = true;
    [SerializeField] bool drawAuthGizmos = true;

    [Header("Local authority (calculated)")]
    public List<NetworkRigidbody> Authorities = new List<NetworkRigidbody>();

    /// <summary>
    /// Pool of MaxAuthChains lists created in Awake and reused; only the first authChainCount
    /// entries hold chains from the current update.
    /// </summary>
    [SerializeField]
    List<List<NetworkRigidbody>> authChains = new List<List<NetworkRigidbody>>();

    /// <summary>
    /// Scratch list of claimed bodies not yet placed in any chain.
    /// </summary>
    List<NetworkRigidbody> nonChainedNWRs = new List<NetworkRigidbody>();
    /// <summary>
    /// Work queue of remote claims still to be settled in UpdateAuthorities.
    /// </summary>
    List<NetworkRigidbody> conflictsToProcess = new List<NetworkRigidbody>();

    /// <summary>
    /// Set once the dead local player's ragdoll has been handed to the remote peer, which skips the
    /// ragdoll-claiming branch; only Reset clears it.
    /// </summary>
    bool localRagdollIsDeauthorized = false;

    /// <summary>
    /// RecordAuthChain writes at authChainCount, so the pool size bounds how many chains a single
    /// update can record.
    /// </summary>
    const int MaxAuthChains = 256;
    int authChainCount = 0;

    [Header("Remote authority (estimated)")]
    public List<NetworkRigidbody> RemoteAuthorities = new List<NetworkRigidbody>();

    [Header("Authority Declarations to send")]
    public List<NetworkRigidbody> Declarations = new List<NetworkRigidbody>();

    /// <summary>
    /// These four are set by RefreshPlayerReferences, which maps local/remote onto server/client
    /// from LocalPlayerIndex.
    /// </summary>
    Player localPlayer;
    Player remotePlayer;
    Player clientPlayer;
    Player serverPlayer;

    /// <summary>
    /// Always index 0. If no local body or ragdoll chain was recorded this update, the first chain
    /// found among the other claims lands here, and later checks use that chain instead.
    /// </summary>
    List<NetworkRigidbody> localPlayerAuthChain
    {
        get => authChains[0];
    }

    bool isServer
    {
        get => LocalPlayerIndex == 1;
    }

    bool isClient
    {
        get => !isServer;
    }

    private void OnDrawGizmos()
    {
        if (!drawAuthGizmos)
            return;

        // Player references only exist after UpdateAuthorities has run at least once.
        if (localPlayer == null || remotePlayer == null)
            return;

        var colour = PlayerColors.GetPlayerColor(localPlayer.PlayerIndex);
        foreach (NetworkRigidbody nwr in Authorities)
        {
            for (int i = 0; i < nwr.AuthVolumes.Length; i++)
            {
                HandlesHelper.DrawWireCollider(nwr.AuthVolumes[i], colour);
            }
        }

        colour = PlayerColors.GetPlayerColor(remotePlayer.PlayerIndex);
        foreach (NetworkRigidbody nwr in RemoteAuthorities)
        {
            for (int i = 0; i < nwr.AuthVolumes.Length; i++)
            {
                HandlesHelper.DrawWireCollider(nwr.AuthVolumes[i], colour);
            }
        }
    }

    public static AuthorityHandler Instance;
    UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onSceneLoaded;
    /// <summary>
    /// Replaces any serialized lists with fresh ones, fills the chain pool, and subscribes the
    /// scene-load reset.
    /// </summary>
    void Awake()
    {
        Instance = this;

        // scene transition initialisation
        {
            Authorities = new List<NetworkRigidbody>();
            RemoteAuthorities = new List<NetworkRigidbody>();

            authChains = new List<List<NetworkRigidbody>>();
            // Every slot is created up front so RecordAuthChain can index and reuse them without
            // allocating.
            for (int i = 0; i < MaxAuthChains; i++)
                authChains.Add(new List<NetworkRigidbody>());

            conflictsToProcess = new List<NetworkRigidbody>();
            nonChainedNWRs = new List<NetworkRigidbody>();

            Declarations = new List<NetworkRigidbody>();

            // handle new scene loading event
            SceneManager.sceneLoaded += onSceneLoaded = (Scene scene, LoadSceneMode loadSceneMode) =>
            {
                // NOTE: This is hacky spaghetti-code,
                // consider a more rigorous resetting
                // mechanism for your own works!
                {
                    // State is cleared before ids are reassigned, so no list keeps bodies from the
                    // previous scene.
                    Reset();
                    NetworkRigidbody.AutoAssignIds();
                }
            };
        }
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= onSceneLoaded;
    }

    [SerializeField] bool autoUpdateAuthority = false;
    /// <summary>
    /// Runs only in the editor or debug builds, and only with autoUpdateAuthority. It passes null,
    /// so no conflicts are settled and RemoteAuthorities ends up empty.
    /// </summary>
    void FixedUpdate()
    {
        // dev behaviour only
        if (!Application.isEditor && !Debug.isDebugBuild)
            return;

        if (autoUpdateAuthority)
            UpdateAuthorities(null);
    }

    void RefreshPlayerReferences()
    {
        localPlayer = Player.GetByIndex(LocalPlayerIndex);
        remotePlayer = Player.GetByIndex(LocalPlayerIndex == 1 ? 2 : 1);

        if (isServer)
        {
            serverPlayer = localPlayer;
            clientPlayer = remotePlayer;
        }
        else
        {
            serverPlayer = remotePlayer;
            clientPlayer = localPlayer;
        }
    }

    /// <summary>
    /// Copies the chain's members into the next pooled list and advances authChainCount; the
    /// caller's list is not stored.
    /// </summary>
    void RecordAuthChain(List<NetworkRigidbody> chain)
    {
        authChains[authChainCount].Clear();
        foreach (var nwr in chain)
            authChains[authChainCount].AddDistinct(nwr);

        authChainCount++;
    }

    /// <summary>
    /// remoteAuthorities is the remote peer's claim list; null is treated as no claims.
    /// </summary>
    public void UpdateAuthorities(List<NetworkRigidbody> remoteAuthorities)
    {
        RefreshPlayerReferences();

        // Only the slots used last time need clearing.
        int i = 0;
        for (; i < authChainCount; i++)
            authChains[i].Clear();

        authChainCount = 0;
        // Authorities is not cleared here, so claims from the previous update carry over unless a
        // later step removes them.
        if (localPlayer.Alive)
        {
            // Alive: claim the body, drop the ragdoll, and record the chain reached from the chest
            // as chain 0.
            Authorities.AddRangeDistinct(localPlayer.NetworkRigidbodies);
            Authorities.RemoveCollection(localPlayer.Ragdoll.NetworkRigidbodies);

            RecordAuthChain(localPlayer.nwr_chest.GetAuthorityChain());
            Authorities.AddRangeDistinct(localPlayerAuthChain);
        }
        else if (!localRagdollIsDeauthorized)
        {
            // Dead and ragdoll not yet handed over: claim the ragdoll, drop the body, and record
            // the ragdoll chest's chain.
            Authorities.AddRangeDistinct(localPlayer.Ragdoll.NetworkRigidbodies);
            Authorities.RemoveCollection(localPlayer.NetworkRigidbodies);

            RecordAuthChain(localPlayer.Ragdoll.nwr_chest.GetAuthorityChain());
            Authorities.AddRangeDistinct(localPlayerAuthChain);
        }

        // Collect every claim not in chain 0; these still need chains of their own.
        nonChainedNWRs.Clear();
        foreach (var nwr in Authorities)
            if (!localPlayerAuthChain.Contains(nwr))
                nonChainedNWRs.Add(nwr);

        // Each pass records the chain of the first remaining body, then removes that body and its
        // chain members. For example, bodies A, B and C, where A's chain is {A, B}, give two
        // chains: {A, B} and {C}. Removing the body explicitly ends the loop even if its chain is
        // empty.
        while (nonChainedNWRs.Count > 0)
        {
            var nwr = nonChainedNWRs[0];

            var chain = nwr.GetAuthorityChain();
            RecordAuthChain(chain);

            nonChainedNWRs.Remove(nwr);
            nonChainedNWRs.RemoveCollection(chain);
        }

        // Bodies reached through chains are claimed too, even if they were not claimed before.
        for (i = 0; i < authChainCount; i++)
            Authorities.AddRangeDistinct(authChains[i]);

        // Deauthorise sleeping NWRs
        if (deauthoriseSleepingNWRs)
        {
            // Bodies belonging to either player's body or ragdoll stay claimed even while asleep.
            Authorities.RemoveAll(nwr =>
                nwr.rb.IsSleeping() && // can shorten interpolation delay
                !localPlayer.NetworkRigidbodies.Contains(nwr) &&
                !localPlayer.Ragdoll.NetworkRigidbodies.Contains(nwr) &&
                !remotePlayer.NetworkRigidbodies.Contains(nwr) &&
                !remotePlayer.Ragdoll.NetworkRigidbodies.Contains(nwr)
            );
        }

        // remove any deactivated networked rigidbodies
        // NOTE: might shorten interpolation delay with no interpolation target state resulting
        Authorities.RemoveAll(n => !n.gameObject.activeSelf);

        // A dead remote player's body (not its ragdoll) is never claimed.
        if (remotePlayer.Dead)
        {
            Authorities.RemoveCollection(remotePlayer.NetworkRigidbodies);
        }

        // While the local player is dead, neither player's body is claimed.
        if (localPlayer.Dead)
        {
            Authorities.RemoveCollection(localPlayer.NetworkRigidbodies);
            Authorities.RemoveCollection(remotePlayer.NetworkRigidbodies);
        }

        // The client never claims the server player's body.
        if (isClient)
        {
            Authorities.RemoveCollection(serverPlayer.NetworkRigidbodies);
        }

        // The server gives up the client's body unless some part of it is in the server's own
        // chain 0.
        if (isServer)
        {
            bool authoriseRemoteRagdollForClient = true;
            foreach (NetworkRigidbody rigidbody in clientPlayer.NetworkRigidbodies)
            {
                if (localPlayerAuthChain.Contains(rigidbody))
                {
                    authoriseRemoteRagdollForClient = false;
                    break;
                }
            }
            if (authoriseRemoteRagdollForClient)
                Authorities.RemoveCollection(clientPlayer.NetworkRigidbodies);
        }

        // remove all remote player networked rigidbodies if captured
        if (remotePlayer.CapturedByWormhole)
        {
            Authorities.RemoveCollection(remotePlayer.NetworkRigidbodies);
            Authorities.RemoveCollection(remotePlayer.Ragdoll.NetworkRigidbodies);
        }

        // Prevent detected NWRs from being null
        Authorities.Remove(null);

        // For loading "hit-reaction doll" activation / deactivation
        Authorities.Sort((n1, n2) => n1.Id.CompareTo(n2.Id));

        // Commence solving any conflicts if there are any
        {
            // Declarations starts as a copy of the filtered, id-sorted Authorities and shrinks
            // with each lost conflict.
            Declarations.Clear();
            Declarations.AddRange(Authorities);

            conflictsToProcess.Clear();
            if (remoteAuthorities != null)
                conflictsToProcess.AddRangeDistinct(remoteAuthorities);

            // Each iteration removes the current conflict at the end, so the loop always
            // terminates.
            while (conflictsToProcess.Count > 0)
            {
                var conflict = conflictsToProcess[0];
                // The server keeps a contested body when the server player is alive and either the
                // body is in chain 0 or the client player is dead.
                if (isServer)
                {
                    // Server's authority should always win
                    if ((serverPlayer.Alive && localPlayerAuthChain.Contains(conflict)) ||
                    (serverPlayer.Alive && clientPlayer.Dead))
                    {
                        // Keeping a body also removes its whole chain from the queue, so the other
                        // members are not contested again.
                        conflictsToProcess.Remove(conflict);
                        var chain = conflict.GetAuthorityChain();
                        conflictsToProcess.RemoveCollection(chain);
                    }
                    else
                    {
                        // Losing a body gives up its whole chain, except the server player's own
                        // body parts.
                        Authorities.Remove(conflict);
                        Declarations.Remove(conflict);
                        foreach (var nwr in conflict.GetAuthorityChain())
                        {
                            if (!serverPlayer.NetworkRigidbodies.Contains(nwr))
                            {
                                Authorities.Remove(nwr);
                                Declarations.Remove(nwr);
                                conflictsToProcess.Remove(nwr);
                            }
                        }
                    }
                }
                else if (isClient)
                {
                    // the client's authority should only contest the server's authority
                    // if the client doesn't have the chain, and the server is down or comatosed

                    if (serverPlayer.Alive ||
                        (serverPlayer.Dead && clientPlayer.Alive && !localPlayerAuthChain.Contains(conflict)))
                    {
                        // Server alive: the client always yields. Server dead and client alive:
                        // the client yields unless the body is in its chain 0. Both dead: the
                        // client keeps its claim.
                        Authorities.Remove(conflict);
                        Declarations.Remove(conflict);
                    }
                }

                // remove other references to break cost of conflicting authorities
                conflictsToProcess.Remove(conflict);
            }

            // solve "half-deauthorised ragdoll" issue
            if (!localRagdollIsDeauthorized && remoteAuthorities != null)
            {
                // If the remote peer claims any part of the local ragdoll in one of the listed
                // cases, the whole ragdoll and chain 0 are released.
                foreach (var remoteAuthorised in remoteAuthorities)
                {
                    if (localPlayer.Ragdoll.NetworkRigidbodies.Contains(remoteAuthorised))
                    {
                        bool ragdollConflictCase1 = isClient && serverPlayer.Alive;
                        bool ragdollConflictCase2 = isServer && localPlayer.Dead && remotePlayer.Alive;
                        bool ragdollConflictCase3 = isClient && localPlayer.Dead && remotePlayer.Dead;

                        if (ragdollConflictCase1 || ragdollConflictCase2 || ragdollConflictCase3)
                        {
                            Authorities.RemoveCollection(localPlayer.Ragdoll.NetworkRigidbodies);
                            Declarations.RemoveCollection(localPlayer.Ragdoll.NetworkRigidbodies);

                            Authorities.RemoveCollection(localPlayerAuthChain);
                            Declarations.RemoveCollection(localPlayerAuthChain);

                            // From then on, the ragdoll branch is skipped until Reset.
                            localRagdollIsDeauthorized = true;
                            break;
                        }
                    }
                }
            }

            // handle dynamically allocated remote authorities
            // (cleaned up from conflicts)
            {
                // Rebuilt from the raw remote list each update. On the server, bodies it still
                // claims are removed, so only uncontested remote claims remain; the client keeps
                // the full list.
                RemoteAuthorities.Clear();
                if (remoteAuthorities != null)
                {
                    RemoteAuthorities.AddRangeDistinct(remoteAuthorities);
                }
                if (isServer)
                {
                    RemoteAuthorities.RemoveCollection(Authorities);
                }
            }
        }
    }

    /// <summary>
    /// Returns every list and counter to its empty state, re-enabling the local ragdoll claim; the
    /// pooled chain lists are emptied but kept.
    /// </summary>
    public void Reset()
    {
        Authorities.Clear();
        RemoteAuthorities.Clear();

        foreach (var chain in authChains)
            chain.Clear();

        conflictsToProcess.Clear();
        nonChainedNWRs.Clear();

        Declarations.Clear();

        authChainCount = 0;
        localRagdollIsDeauthorized = false;
    }
}
