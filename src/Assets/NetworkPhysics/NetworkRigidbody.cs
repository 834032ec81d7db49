/*
 * Wraps a Unity Rigidbody for network sync. Each instance registers itself in a static list and in
 * a Rigidbody-to-instance lookup. GetState captures the body's pose, velocities and
 * ConfigurableJoint data into a RigidbodyState, and ApplyState writes a received state back,
 * creating or destroying joints to match. Its trigger colliders form an authority range:
 * registered bodies entering them are tracked, and leaving bodies are dropped at once or after a
 * delay that FixedUpdate enforces. GetAuthorityChain walks outward from this body through those
 * tracked bodies and joint connections, caching the result until the next physics step.
 * AutoAssignIds rebuilds the registry and numbers bodies by their placement in the scene.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
[RequireComponent(typeof(Rigidbody))]
public class NetworkRigidbody : MonoBehaviour, IWorldResettable
{
  #region Declarations

  #region ID
  /// <summary>
  /// Identifies this body in serialized packets; 0 is treated as "no body" by GetById and by the
  /// deserializer.
  /// </summary>
  [Header("ID")]
  public short Id = 0;
  /// <summary>
  /// When true, AutoAssignIds overwrites Id; when false, the Id set here is kept.
  /// </summary>
  public bool AutoAssignId = true;

  #endregion
  #region Joints
  [Header("Joints")]
  public bool SyncJoints;
  [SerializeField] bool debugDrawJointSolverForces;
  [SerializeField] bool debugLogJointStateChanges;

  #endregion
  #region Velocities
  /// <summary>
  /// Turning either flag off lets ApplyState move the body by position and rotation only, keeping
  /// the locally simulated velocity.
  /// </summary>
  [Header("Velocities")]
  [SerializeField] bool ApplyVelocity = true;
  [SerializeField] bool ApplyAngularVelocity = true;

  #endregion
  #region Grouping
  [Header("Grouping")]
  public List<NetworkRigidbody> Group;
  public bool AutoPopulateGroupMembersLists = false;

  #endregion
  #region Authority
  [SerializeField] float authRangeReleaseTime; // Time to wait after chars leave AuthVolume before releasing authority
  [Header("Authority")]
  [SerializeField] List<NetworkRigidbody> authVolumeBodies = new List<NetworkRigidbody>(); // Liggidyrigidbodies within colliding with attachedRigidbody's trigger colliders
  /// <summary>
  /// Reset to false every FixedUpdate, so GetAuthorityChain rebuilds the chain at most once per
  /// physics step.
  /// </summary>
  bool authorityChainValid = false;
  /// <summary>
  /// Reused buffer returned by GetAuthChainLink; its contents are replaced on every call.
  /// </summary>
  [SerializeField] List<NetworkRigidbody> authChainLink = new List<NetworkRigidbody>();
  [SerializeField] List<NetworkRigidbody> authChain = new List<NetworkRigidbody>();

  /// <summary>
  /// Holds at most one entry per body, kept so by ScheduleAuthRangeRelease; ReleaseTime is compared
  /// against Time.realtimeSinceStartup.
  /// </summary>
  [SerializeField] List<AuthRangeRelease> authRangeReleaseSchedule = new List<AuthRangeRelease>();
  /// <summary>
  /// Trigger colliders on this object or its children whose attachedRigidbody is this body,
  /// collected in Awake.
  /// </summary>
  [HideInInspector] public Collider[] AuthVolumes;

  readonly DepthFirstSearcher<NetworkRigidbody> dps_AuthRange = new DepthFirstSearcher<NetworkRigidbody>();

  [System.Serializable]
  struct AuthRangeRelease
  {
    public NetworkRigidbody NetworkRigidbody;
    public float ReleaseTime;
  }

  #endregion

  /// <summary> Array of list of all NetworkRigidbody components. Share the same indicies as the world state.</summary>
  public static readonly List<NetworkRigidbody> AllNetworkRigidbodies = new List<NetworkRigidbody>();
  /// <summary>
  /// Lets trigger callbacks find the NetworkRigidbody behind a collider's attachedRigidbody with a
  /// single lookup; AutoAssignIds rebuilds it.
  /// </summary>
  static readonly Dictionary<Rigidbody, NetworkRigidbody> NWRLookup_Rigidbody = new Dictionary<Rigidbody, NetworkRigidbody>();

  ///<summary> Get the encompassing rigidbody for this NWR object</summary>
  public Rigidbody rb
  {
    get
    {
      // Looked up once and then cached; it stays null if the GameObject has no Rigidbody, which
      // Awake checks for.
      if (_rb == null)
      {
        _rb = GetComponent<Rigidbody>();
      }

      return _rb;
    }
  }
  Rigidbody _rb;

  readonly List<ConfigurableJoint> joints = new List<ConfigurableJoint>();
  readonly List<INetworkJointHandler> jointHandlers = new List<INetworkJointHandler>();
  RigidbodyState previousRbState;

  const int MinRigidbodyId = 73;

  #endregion
  #region Methods

  #region Mono Methods

  /// <summary>
  /// In play mode, draws each joint's current solver force (red) and torque (blue) from the centre
  /// of mass, scaled by 0.01, so a force of 100 draws a line one unit long.
  /// </summary>
  void OnDrawGizmos()
  {
    if (debugDrawJointSolverForces && Application.isPlaying)
    {
      foreach (var joint in GetComponents<Joint>())
      {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(rb.worldCenterOfMass, rb.worldCenterOfMass + joint.currentForce * 0.01f);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(rb.worldCenterOfMass, rb.worldCenterOfMass + joint.currentTorque * 0.01f);
      }
    }
  }
  /// <summary>
  /// Removes itself if another NetworkRigidbody is already on the GameObject or if there is no
  /// Rigidbody. Otherwise it registers itself, collects its authority trigger volumes and
  /// optionally spreads group membership.
  /// </summary>
  private void Awake()
  {
    if (GetComponents<NetworkRigidbody>().Length > 1)
    {
      Debug.Log("NetworkRigidbody: WARNING! Multiple NetworkRigidbody components detected on GameObject: " + base.name);
      DestroyImmediate(this);
      return;
    }

    if (rb == null)
    {
      Debug.Log("NetworkRigidbody: WARNING! NetworkRigidbody component was created on a GameObject with no rigidbody! (GameObject = " + base.name + " )");
      DestroyImmediate(this);
      return;
    }

    // Add to nwrs list. There are nwr static methods that need this.
    AllNetworkRigidbodies.AddDistinct(this);

    // Add to perf lookup
    if (!NWRLookup_Rigidbody.ContainsKey(rb))
      NWRLookup_Rigidbody.Add(rb, this);

    // Guarantees that later loops over Group never see null.
    if (Group == null)
      Group = new List<NetworkRigidbody>();

    // Add to AuthVolumes list
    AuthVolumes = GetComponentsInChildren<Collider>().Where(c => c.attachedRigidbody == rb).Where(c => c.isTrigger).ToArray();

    // AutoPopulate Group member lists
    if (AutoPopulateGroupMembersLists)
    {
      // Makes membership symmetric. Each listed member gains every other member plus this body,
      // and drops itself. Example: if A has Group [B, C], B.Group gains C and A and B is removed,
      // so B ends with C and A added to whatever it already had.
      foreach (var gMember in Group)
      {
        gMember.Group.AddRangeDistinct(Group);
        gMember.Group.AddDistinct(this);
        gMember.Group.Remove(gMember);
      }
    }
  }
  /// <summary>
  /// Unregisters the body so that lookups and the authority search stop finding it.
  /// </summary>
  void OnDestroy()
  {
    AllNetworkRigidbodies.Remove(this);
    NWRLookup_Rigidbody.Remove(rb);
  }
  void Start()
  {
    // Handlers are gathered only once here, so handlers added to children later are not told about
    // joint changes.
    foreach (INetworkJointHandler jointHandler in GetComponentsInChildren(typeof(INetworkJointHandler)))
      jointHandlers.Add(jointHandler);

    RefreshColliders();
  }
  /// <summary>
  /// Invalidates the cached authority chain for this step, then releases every scheduled body whose
  /// time has passed.
  /// </summary>
  private void FixedUpdate()
  {
    authorityChainValid = false;

    // Check the releaseSchedule and release as necessary
    bool shouldCheckList = true;
    // The scan restarts after each removal because RemoveAt shifts later entries down; the loop
    // ends when a full pass removes nothing.
    while (shouldCheckList)
    {
      shouldCheckList = false;
      for (int i = 0; i < authRangeReleaseSchedule.Count; i++)
      {
        if (authRangeReleaseSchedule[i].ReleaseTime <= Time.realtimeSinceStartup)
        {
          authVolumeBodies.Remove(authRangeReleaseSchedule[i].NetworkRigidbody);
          authRangeReleaseSchedule.RemoveAt(i);
          shouldCheckList = true;
          break;
        }
      }
    }
  }
  /// <summary>
  /// Only non-trigger colliders whose rigidbody is in the lookup count. Entering also cancels any
  /// pending delayed release, so a body that leaves and comes back stays tracked.
  /// </summary>
  private void OnTriggerEnter(Collider other)
  {
    if (!gameObject.activeSelf)
      return;

    if (other.isTrigger)
      return;

    if (other.attachedRigidbody == null)
    {
      return;
    }

    if (!NWRLookup_Rigidbody.ContainsKey(other.attachedRigidbody))
    {
      return;
    }

    var nwr = NWRLookup_Rigidbody[other.attachedRigidbody];

    authVolumeBodies.AddDistinct(nwr);

    // Remove any authRangeReleaseSchdules referencing this NetworkRigidbody
    authRangeReleaseSchedule.RemoveAll(a => a.NetworkRigidbody == nwr);
  }

  private void OnTriggerExit(Collider other)
  {
    if (!gameObject.activeSelf)
      return;

    if (other.isTrigger)
      return;

    if (other.attachedRigidbody == null)
    {
      return;
    }

    if (!NWRLookup_Rigidbody.ContainsKey(other.attachedRigidbody))
    {
      return;
    }

    var nwr = NWRLookup_Rigidbody[other.attachedRigidbody];

    // With a positive delay, the body stays in range until FixedUpdate reaches its release time;
    // entering again before then cancels the release in OnTriggerEnter.
    if (authRangeReleaseTime > 0)
    {
      ScheduleAuthRangeRelease(nwr, Time.realtimeSinceStartup + authRangeReleaseTime);
    }
    else
    {
      authVolumeBodies.Remove(nwr);
    }
  }

  /// <summary>
  /// Clears all authority tracking, because enter and exit events from before the reset no longer
  /// match body positions, and then toggles colliders so contacts are re-detected.
  /// </summary>
  void IWorldResettable.OnWorldReset()
  {
    authChainLink.Clear();
    authChain.Clear();
    authVolumeBodies.Clear();
    authRangeReleaseSchedule.Clear();

    RefreshColliders();
  }

  void RefreshColliders()
  {
    // Fixes bug where colliders and triggers would stop interacting with other rigidbodies after world reset.
    // Toggle all colliders within authranges on and off (so that enter/exit triggers resolve on next fixedupdate)
    var colliders = GetComponentsInChildren<Collider>(true);
    foreach (var c in colliders)
    {
      // Inactive children are included by the true argument, but colliders belonging to other
      // rigidbodies are skipped.
      if (c.attachedRigidbody != rb)
        continue;

      c.enabled = !c.enabled;
      c.enabled = !c.enabled;
    }
  }

  #endregion

  /// <summary>
  /// Runs a depth-first search from this body, using GetAuthChainLink as the neighbour function.
  /// The same list object is returned each time and is refilled on the first call after each
  /// FixedUpdate.
  /// </summary>
  public List<NetworkRigidbody> GetAuthorityChain()
  {
    // We want this to only ever contains NetworkRigidbody components that are in range of AuthorityVolumes. 
    if (!authorityChainValid)
    {
      authChain.Clear();

      // Build the list
      authChain.AddRange(dps_AuthRange.Search(this, nwr => nwr.GetAuthChainLink()));

      authorityChainValid = true;
    }

    return authChain;
  }
  /// <summary>
  /// A body's neighbours are the bodies inside its authority volumes, any registered body whose
  /// joint connects to this rigidbody, and any body this one's joints connect to.
  /// </summary>
  List<NetworkRigidbody> GetAuthChainLink()
  {
    // NetworkRigidbodies connected, via joint, to ourselves.
    authChainLink.Clear();
    authChainLink.AddRange(authVolumeBodies);

    var allNetworkRigidbodies = AllNetworkRigidbodies;

    for (int i = 0; i < allNetworkRigidbodies.Count; i++)
    {
      var nwr = allNetworkRigidbodies[i];

      // The joints list is filled only by ApplyState while SyncJoints is on, so a body that has
      // never applied a state contributes no joint links.
      for (int j = 0; j < nwr.joints.Count; j++)
      {
        if (nwr.joints[j] == null)
          continue;

        if (nwr.joints[j].connectedBody == rb)
        {
          authChainLink.AddDistinct(nwr);
        }
      }
      // This covers the reverse direction, so a link is found whichever side owns the joint.
      for (int j = 0; j < joints.Count; j++)
      {
        if (joints[j] == null)
          continue;

        if (joints[j].connectedBody == nwr.rb)
        {
          authChainLink.AddDistinct(nwr);
        }
      }
    }

    return authChainLink;
  }

  public RigidbodyState GetState()
  {
    RigidbodyState state = new RigidbodyState
    {
      Position = rb.position,
      Rotation = rb.rotation,
      Velocity = rb.velocity,
      AngularVelocity = rb.angularVelocity,
    };

    // Joints
    if (SyncJoints)
    {
      var rbJoints = rb.GetComponents<ConfigurableJoint>();
      for (int i = 0; i < rbJoints.Length; i++)
      {
        // JointCount doubles as the next free slot. Joints past the fourth are still counted but
        // not stored.
        switch (state.JointCount)
        {
          case 0:
            state.Joint0_Data = JointData.GetFromJoint(rbJoints[i]);
            break;

          case 1:
            state.Joint1_Data = JointData.GetFromJoint(rbJoints[i]);
            break;

          case 2:
            state.Joint2_Data = JointData.GetFromJoint(rbJoints[i]);
            break;

          case 3:
            state.Joint3_Data = JointData.GetFromJoint(rbJoints[i]);
            break;

          default:
            break;
        }

        state.JointCount++;
      }

      // Clamps the count so the serialized value never exceeds MaxJoints. For example, six joints
      // against a MaxJoints of four leaves a count of four and logs a warning.
      if (state.JointCount > RigidbodyState.MaxJoints)
      {
        state.JointCount = (byte)RigidbodyState.MaxJoints;
        Debug.Log("NetworkRigidbodyGroupSerializer: WARNING! NetworkRigidbody(" + base.name + ":id=" + Id + ") attempted to serialize more than the maximum supported amount of joints!");
      }
    }

    return state;
  }

  public void ApplyState(RigidbodyState state)
  {
    // Bodies on the hidden layer ignore incoming states entirely.
    if (base.gameObject.layer == LayerHelper.HiddenLayer)
      return;

    rb.MovePosition(state.Position);
    rb.MoveRotation(state.Rotation);

    if (ApplyVelocity)
      rb.velocity = state.Velocity;

    if (ApplyAngularVelocity)
      rb.angularVelocity = state.AngularVelocity;

    if (SyncJoints)
    {
      // Populate joints list
      joints.Clear();
      joints.AddRange(rb.GetComponents<ConfigurableJoint>());

      // A positive value means there are more local joints than the state holds, and the extras
      // are destroyed from the end; a negative value means joints are created. Example: 3 local
      // joints and 2 in the state gives 1, so the last joint goes; 0 local and 2 in the state
      // gives -2, so two are created.
      int jointCreateCount = joints.Count - state.JointCount;

      // Joint creation mini-routine
      if (jointCreateCount < 0)
      {
        for (int i = 0; i < Mathf.Abs(jointCreateCount); i++)
        {
          var newJoint = rb.gameObject.AddComponent<ConfigurableJoint>();
          // The connected anchor comes from the joint data, so Unity must not recompute it.
          newJoint.autoConfigureConnectedAnchor = false;
          joints.Add(newJoint);

          // Each new joint takes the data at its own index, so creating two joints on a body with
          // none fills slot 0 and then slot 1.
          var jointData = state.GetJointData(joints.Count - 1);
          jointData.ApplyToJoint(newJoint);

          foreach (var jointHandler in jointHandlers)
          {
            jointHandler.OnJointCreated(newJoint);
          }

          if (debugLogJointStateChanges)
          {
            Debug.Log("NetworkRigidbody (" + base.name + "): Created a joint at tickNumber = " + NetworkManager.Instance.LocalTickNumber + " (jointCount now = " + joints.Count + ")");
          }
        }
      }

      // Joint deletion mini-routine
      if (jointCreateCount > 0)
      {
        for (int i = 0; i < Mathf.Abs(jointCreateCount); i++)
        {
          var joint = joints.Last();
          joints.Remove(joint);

          // Handlers hear about the joint before DestroyImmediate removes it, so they can still
          // read it.
          foreach (var jointHandler in jointHandlers)
          {
            jointHandler.OnJointDestroyed(joint);
          }

          DestroyImmediate(joint);

          if (debugLogJointStateChanges)
          {
            Debug.Log("NetworkRigidbody (" + base.name + "): Destroyed a joint at tickNumber = " + NetworkManager.Instance.LocalTickNumber + " (jointCount now = " + joints.Count + ")");
          }
        }
      }


      // Joint apply loop
      for (int i = 0; i < joints.Count; i++)
      {
        // The old connection is remembered so that a change made by ApplyToJoint can be reported
        // with both the previous and the new body.
        var prevConnectedBody = joints[i].connectedBody;

        var jointData = state.GetJointData(i);
        jointData.ApplyToJoint(joints[i]);

        if (prevConnectedBody != joints[i].connectedBody)
        {
          foreach (var jointHandler in jointHandlers)
          {
            jointHandler.OnJointConnectedBodyChanged(joints[i], prevConnectedBody);
          }

          if (debugLogJointStateChanges)
          {
            Debug.Log("NetworkRigidbody (" + base.name + "): Changed joint[" + i + "].connectedBody at tickNumber = " + NetworkManager.Instance.LocalTickNumber
                                                         + " (now = " + joints[i].connectedBody?.name + ", prev = " + prevConnectedBody?.name + ")");
          }
        }
      }
    }
  }

  #region Authority

  /// <summary>
  /// When offline, every body is under local authority. A server needs the body in Authorities. A
  /// client needs it in Authorities and absent from RemoteAuthorities.
  /// </summary>
  public bool LocalPlayerHasAuthority
  {
    get
    {
      // This gets used by a bunch of stuff so make sure to keep it fast.
      if (!NetworkManager.Instance.IsPlayingOnline)
        return true;

      switch (NetworkManager.Instance.LocalClientType)
      {
        case NetworkClientType.Server:
          return AuthorityHandler.Instance.Authorities.Contains(this);

        case NetworkClientType.Client:
          // Not server + is authority and not remote auth => authority
          // Authorities list is applied first from NetworkRigidbodySerializer when loading so it should contain what remote clients have added
          return AuthorityHandler.Instance.Authorities.Contains(this) && !AuthorityHandler.Instance.RemoteAuthorities.Contains(this);
      }

      // Any other client type has no authority.
      return false;
    }
  }

  #region Range Volume

  /// <summary>
  /// An existing entry for the body has its time replaced; otherwise a new entry is appended.
  /// </summary>
  void ScheduleAuthRangeRelease(NetworkRigidbody nwr, float releaseTime)  // Maintains seperate authRangeReleaseSchedule per NetworkRigidbody
  {
    for (int i = 0; i < authRangeReleaseSchedule.Count; i++)
    {
      if (authRangeReleaseSchedule[i].NetworkRigidbody == nwr)
      {
        // Update release schedule.
        authRangeReleaseSchedule[i] = new AuthRangeRelease
        {
          NetworkRigidbody = nwr,
          ReleaseTime = releaseTime
        };

        return;
      }
    }

    // Add new release schedule
    var release = new AuthRangeRelease
    {
      NetworkRigidbody = nwr,
      ReleaseTime = releaseTime
    };

    authRangeReleaseSchedule.Add(release);
  }

  #endregion

  #endregion

  #endregion

  #region Static Methods
  /// <summary>
  /// Rebuilds the registry from every NetworkRigidbody in the active scene, inactive ones included,
  /// then assigns ids and refills the lookup.
  /// </summary>
  public static void AutoAssignIds()
  {
    AllNetworkRigidbodies.Clear();
    NWRLookup_Rigidbody.Clear();

    var activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
    var rootObjects = activeScene.GetRootGameObjects();
    foreach (var go in rootObjects)
    {
      var childNetworkRigidbodies = go.GetComponentsInChildren<NetworkRigidbody>(true);
      foreach (var nwr in childNetworkRigidbodies)
      {
        AllNetworkRigidbodies.AddDistinct(nwr);
      }
    }

    // Only AutoAssignId bodies are numbered, ordered by world position, then by rotation
    // components, then by mass, so ids follow placement rather than the order in which bodies were
    // found.
    var seekList = AllNetworkRigidbodies.Where(n => n.AutoAssignId)
                                        .OrderBy(n => n.rb.transform.position.x)
                                        .ThenBy(n => n.rb.transform.position.y)
                                        .ThenBy(n => n.rb.transform.position.z)
                                        .ThenBy(n => n.rb.rotation.x)
                                        .ThenBy(n => n.rb.rotation.y)
                                        .ThenBy(n => n.rb.rotation.z)
                                        .ThenBy(n => n.rb.rotation.w)
                                        .ThenBy(n => n.rb.mass)
                                        .ToList();

    for (short i = 0; i < seekList.Count; i++)
    {
      // The first body gets MinRigidbodyId, the next MinRigidbodyId + 1, and so on. Manually set
      // ids are not checked against this range.
      seekList[i].Id = (short)(MinRigidbodyId + i);
    }

    foreach (var nwr in AllNetworkRigidbodies)
    {
      NWRLookup_Rigidbody.Add(nwr.rb, nwr);
    }
  }

  /// <summary>
  /// Linear scan where the first match wins; id 0 always returns null.
  /// </summary>
  public static NetworkRigidbody GetById(short id)
  {
    if (id == 0)
      return null;

    foreach (var nwr in AllNetworkRigidbodies)
    {
      if (nwr.Id == id && nwr != null)
        return nwr;
    }

    return null;
  }
  #endregion
}
