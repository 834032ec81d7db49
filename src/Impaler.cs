/*
 * Pins other bodies to a spike-like rigidbody by adding ConfigurableJoints at runtime where its
 * tip strikes them. Each FixedUpdate a short ray from the tip looks for a surface hit nearly
 * head-on and may add one joint: one per dynamic rigidbody, and at most one with no connected body
 * for static geometry. Joints are then released once their anchor has slid behind the tip or, with
 * forward unimpalement enabled, once the body no longer lies along the shaft. Collisions between
 * the impaler's collider and impaled colliders are switched off and tracked in two lists so they
 * can be restored later. The INetworkJointHandler methods keep this bookkeeping in step when
 * joints are created, destroyed or re-bound from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Impaler : MonoBehaviour, INetworkJointHandler
{
    public delegate void DelegateOnImpalement();
    public delegate void DelegateOnUnimpalement();

    [Header("Impaler properties")]
    [SerializeField] private Vector3 tipLocalPosition;
    [SerializeField] private Vector3 tipLocalDir = Vector3.up;
    /// <summary>
    /// The offset moves the ray origin along the tip direction. The length is both the ray length
    /// and the reach limit checked against TipPosition in GetImpaleableCollider.
    /// </summary>
    [SerializeField] private float tipRaycastOffset = 0f;
    [SerializeField] private float tipRaycastLength = 0.02f;
    /// <summary>
    /// Maximum angle in degrees between the tip direction and the hit normal after that normal is
    /// turned 180° about world Z.
    /// </summary>
    [SerializeField] private float tipAngleRange = 20f;
    /// <summary>
    /// Shaft length, used for RearTipPosition and for the lengths of the shaft raycasts.
    /// </summary>
    [SerializeField] private float impalerLength = 1f;

    [SerializeField] private Vector3 centerOfMass;
    [SerializeField] private bool refreshJointsEveryFrame = true;
    /// <summary>
    /// When true, dynamic joints get free Y motion and are also released once no ray along the
    /// shaft hits the connected body.
    /// </summary>
    [SerializeField] private bool allowForwardUnimpalement;
    /// <summary>
    /// Signed distance from the tip to a joint anchor, negative when the anchor lies on the
    /// negative local Y side. For example, an anchor 0.15 behind the tip gives -0.15, which is
    /// below -0.1, so the joint counts as unimpaled.
    /// </summary>
    private const float reverseUnimpaleBias = -0.1f;
    /// <summary>
    /// Capacity of the non-allocating hit buffer; hits past 20 are not returned.
    /// </summary>
    private const int maxImpaledColliders = 20;

    [Header("Dynamic Collider Impalement")]
    [SerializeField] private float dynamicColliderMaxImpaleDistance = 0.8f;
    /// <summary>
    /// Awake replaces these serialized lists with empty ones, so inspector contents never reach
    /// play mode.
    /// </summary>
    [SerializeField] private List<ConfigurableJoint> dynamicImpalementJoints;
    /// <summary>
    /// Removed entries are set to null and only compacted at the end of UpdateIgnoredColliders.
    /// </summary>
    [SerializeField] private List<Collider> ignoredDynamicColliders;

    [Header("Static Collider Impalement (only 1)")]
    [SerializeField] private float staticColliderMaxImpaleDistance = 0.2f;
    /// <summary>
    /// Has no connected body, so its connectedAnchor holds a world position rather than a local
    /// one.
    /// </summary>
    [SerializeField] private ConfigurableJoint staticImpalementJoint;
    [SerializeField] private List<Collider> ignoredStaticColliders;

    private RaycastHit[] impalementRaycastHits;

    private Rigidbody rb;
    private Collider impalerCol;
    /// <summary>
    /// Stored as a field so the gizmos can draw the last hit normal.
    /// </summary>
    private RaycastHit hit_LastImpaleableColliderQuery;
    /// <summary>
    /// Scratch list filled first and destroyed afterwards, because DestroyImpalementJoint removes
    /// from dynamicImpalementJoints while it is being iterated.
    /// </summary>
    private List<ConfigurableJoint> jointRemoveList;

    public Vector3 TipPosition => transform.TransformPoint(tipLocalPosition);
    public Vector3 TipDirection => transform.TransformDirection(tipLocalDir);
    /// <summary>
    /// Example: tip at (0,1,0) pointing up with length 1 gives a rear point at the origin.
    /// </summary>
    public Vector3 RearTipPosition => TipPosition - TipDirection * impalerLength;
    public Vector3 TipRaycastPosition => TipPosition + tipRaycastOffset * TipDirection;
    public Vector3 Velocity => rb.velocity;

    public DelegateOnImpalement OnImpalement;
    public DelegateOnUnimpalement OnUnimpalement;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(TipPosition, 0.01f);

        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(TipRaycastPosition, TipRaycastPosition + tipRaycastLength * TipDirection);

        Gizmos.DrawLine(RearTipPosition,
            RearTipPosition + Vector3.Cross(TipDirection, Vector3.forward) * .05f);
        Gizmos.DrawLine(RearTipPosition,
            RearTipPosition - Vector3.Cross(TipDirection, Vector3.forward) * .05f);

        Gizmos.color = Color.blue;
        // The angle range is drawn rotated about world Z only, matching the axis used to flip
        // normals in GetImpaleableCollider.
        Vector3 dirAngleRangeHigh = Quaternion.AngleAxis(-tipAngleRange, Vector3.forward) * TipDirection;
        Vector3 dirAngleRangeLow = Quaternion.AngleAxis(tipAngleRange, Vector3.forward) * TipDirection;
        Gizmos.DrawLine(TipPosition, TipPosition + dirAngleRangeHigh * 0.25f);
        Gizmos.DrawLine(TipPosition, TipPosition + dirAngleRangeLow * 0.25f);

        if (Application.isPlaying)
        {
            if (rb != null)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawWireSphere(rb.worldCenterOfMass, 0.02f);
            }

            Gizmos.color = Color.blue;
            Gizmos.DrawLine(hit_LastImpaleableColliderQuery.point,
                hit_LastImpaleableColliderQuery.point + hit_LastImpaleableColliderQuery.normal * 0.5f);

            Gizmos.color = Color.red;
            foreach (ConfigurableJoint joint in dynamicImpalementJoints)
            {
                if (joint == null)
                {
                    continue;
                }

                Vector3 impalementPoint = GetImpalementPoint(joint);
                Gizmos.DrawWireSphere(TipPosition, 0.01f);
                Gizmos.DrawLine(TipPosition, impalementPoint);
                Gizmos.DrawWireSphere(impalementPoint, 0.01f);
            }
        }
    }

    private void Awake()
    {
        dynamicImpalementJoints = new List<ConfigurableJoint>();
        impalementRaycastHits = new RaycastHit[maxImpaledColliders];
        ignoredDynamicColliders = new List<Collider>();
        ignoredStaticColliders = new List<Collider>();
        jointRemoveList = new List<ConfigurableJoint>();

        impalerCol = GetComponent<Collider>();
        rb = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        // Needs rb, which Awake fetches.
        rb.centerOfMass = centerOfMass;
    }

    private void FixedUpdate()
    {
        // Joints are updated before the ignore pass so collisions follow this step's joints. A
        // collider released here has its collision restored in the same step.
        UpdateImpalementJoints();

        UpdateIgnoredColliders();

        // Because sometimes you have to mess around with your rigidbody in editor play mode and the
        // center of mass isn't updated properly.
        if (Application.isEditor)
        {
            rb.centerOfMass = centerOfMass;
        }
    }

    private void UpdateImpalementJoints()
    {
        // At most one new joint per fixed step; colImpalePoint is only valid when a collider is
        // returned.
        Collider impaleableCol = GetImpaleableCollider(out Vector3 colImpalePoint);
        if (impaleableCol != null)
        {
            GenerateImpalementJoint(impaleableCol, colImpalePoint);
        }

        jointRemoveList.Clear();
        foreach (ConfigurableJoint impalementJoint in dynamicImpalementJoints)
        {
            if (JointHasUnImpaled(impalementJoint))
            {
                jointRemoveList.Add(impalementJoint);
            }
        }

        // The static joint lives outside the dynamic list, so it is tested separately.
        if (staticImpalementJoint != null && JointHasUnImpaled(staticImpalementJoint))
        {
            jointRemoveList.Add(staticImpalementJoint);
        }

        foreach (ConfigurableJoint impalementJoint in jointRemoveList)
        {
            DestroyImpalementJoint(impalementJoint);
        }
    }

    private void UpdateIgnoredColliders()
    {
        // Restores collisions for dynamic colliders whose body no longer has a joint. An index
        // loop is used because IgnoreCollision nulls entries instead of removing them, so the
        // count does not change.
        for (int i = 0; i < ignoredDynamicColliders.Count; i++)
        {
            Collider col = ignoredDynamicColliders[i];
            if (col != null && GetImpalementJoint(col.attachedRigidbody) == null)
            {
                IgnoreCollision(col, false);
            }
        }

        // Re-ignores every collider owned directly by each impaled body (children with their own
        // rigidbody are skipped) on every step, so colliders added later are covered too.
        foreach (ConfigurableJoint joint in dynamicImpalementJoints)
        {
            Collider[] cols = joint.connectedBody.GetComponentsInChildren<Collider>();
            foreach (Collider col in cols)
            {
                if (col.attachedRigidbody == joint.connectedBody)
                {
                    IgnoreCollision(col, true);
                }
            }
        }

        if (staticImpalementJoint != null)
        {
            // While pinned to static geometry, every static collider on the default mask along a
            // ray starting 0.1 behind the tip and running impalerLength forward is ignored.
            int numCols = Physics.RaycastNonAlloc(TipPosition - TipDirection * 0.1f, TipDirection, impalementRaycastHits,
                impalerLength, LayerHelper.DefaultMask.value, QueryTriggerInteraction.Ignore);

            for (int i = 0; i < numCols; i++)
            {
                Collider col = impalementRaycastHits[i].collider;
                if (col.attachedRigidbody == null)
                {
                    IgnoreCollision(col, true);
                }
            }
        }
        else
        {
            // With no static joint, all ignored static colliders get their collisions back.
            for (int i = 0; i < ignoredStaticColliders.Count; i++)
            {
                Collider col = ignoredStaticColliders[i];
                IgnoreCollision(col, false);
            }
        }

        ignoredDynamicColliders.RemoveAll(c => c == null);
        ignoredStaticColliders.RemoveAll(c => c == null);
    }

    /// <summary>
    /// Toggles the physics ignore and records the collider. Whether it is dynamic or static is
    /// decided by its attachedRigidbody at the moment of the call.
    /// </summary>
    private void IgnoreCollision(Collider col, bool ignore)
    {
        if (col == null)
        {
            return;
        }

        Physics.IgnoreCollision(impalerCol, col, ignore);

        bool dynamic = col.attachedRigidbody != null;
        if (ignore)
        {
            if (dynamic)
            {
                ignoredDynamicColliders.AddDistinct(col);
            }
            else
            {
                ignoredStaticColliders.AddDistinct(col);
            }
        }
        else
        {
            if (dynamic)
            {
                // Setting to null and removing afterward prevents the list from shifting,
                // forcing more updates
                int index = ignoredDynamicColliders.IndexOf(col);
                if (index >= 0)
                {
                    ignoredDynamicColliders[index] = null;
                }
            }
            else
            {
                int index = ignoredStaticColliders.IndexOf(col);
                if (index >= 0)
                {
                    ignoredStaticColliders[index] = null;
                }
            }
        }
    }

    /// <summary>
    /// Skips colliders with ResistSpikes, the impaler's own body, a body that is already jointed,
    /// and static hits while a static joint exists.
    /// </summary>
    private void GenerateImpalementJoint(Collider impaledCol, Vector3 impalePoint)
    {
        ResistSpikes resistSpikes = impaledCol.GetComponent<ResistSpikes>();
        if (resistSpikes != null)
        {
            return;
        }

        Rigidbody impaledRb = impaledCol.attachedRigidbody;
        if (impaledRb == rb)
        {
            return;
        }

        if (GetImpalementJoint(impaledCol.attachedRigidbody) != null)
        {
            return;
        }

        bool dynamicCol = impaledRb != null;
        if (!dynamicCol && staticImpalementJoint != null)
        {
            return;
        }

        Vector3 tipDir = TipDirection;

        ConfigurableJoint joint = gameObject.AddComponent<ConfigurableJoint>();
        joint.autoConfigureConnectedAnchor = false;
        joint.connectedBody = impaledRb;
        // The anchor and connectedAnchor both map to the hit point, so the joint starts with no
        // offset and does not snap the bodies together.
        joint.anchor = transform.InverseTransformPoint(impalePoint);

        if (dynamicCol)
        {
            joint.connectedAnchor = impaledRb.transform.InverseTransformPoint(impalePoint);
        }
        else
        {
            // Set the world position of the anchor
            joint.connectedAnchor = impalePoint;
        }

        if (dynamicCol)
        {
            dynamicImpalementJoints.Add(joint);
        }
        else
        {
            staticImpalementJoint = joint;
        }

        ApplyImpalerSettingsToJoint(joint);

        // Every IImpaleable on the struck collider's GameObject is told the hit point and the tip
        // direction taken before the joint was added.
        Component[] impaleables = impaledCol.GetComponents(typeof(IImpaleable));
        foreach (IImpaleable impaleable in impaleables)
        {
            impaleable?.OnImpalement(this, impalePoint, tipDir);
        }

        OnImpalement?.Invoke();
    }

    /// <summary>
    /// Fires OnUnimpalement for either kind of joint. Collisions are restored later by
    /// UpdateIgnoredColliders, once no joint refers to the body.
    /// </summary>
    private void DestroyImpalementJoint(ConfigurableJoint impalementJoint)
    {
        if (impalementJoint == staticImpalementJoint)
        {
            Destroy(staticImpalementJoint);
            staticImpalementJoint = null;
        }
        else
        {
            dynamicImpalementJoints.Remove(impalementJoint);
            Destroy(impalementJoint);
        }

        OnUnimpalement?.Invoke();
    }

    /// <summary>
    /// Only linear Y may move. Dynamic joints are limited to 0.8 by default, or left free under
    /// forward unimpalement. The static joint is limited to 0.2.
    /// </summary>
    private void ApplyImpalerSettingsToJoint(ConfigurableJoint joint)
    {
        joint.enablePreprocessing = false;

        joint.xMotion = ConfigurableJointMotion.Locked;
        joint.zMotion = ConfigurableJointMotion.Locked;
        joint.angularXMotion = ConfigurableJointMotion.Locked;
        joint.angularYMotion = ConfigurableJointMotion.Locked;
        joint.angularZMotion = ConfigurableJointMotion.Locked;

        if (joint.connectedBody != null)
        {
            if (allowForwardUnimpalement)
            {
                joint.yMotion = ConfigurableJointMotion.Free;
            }
            else
            {
                joint.yMotion = ConfigurableJointMotion.Limited;

                SoftJointLimit linearLimit = joint.linearLimit;
                linearLimit.limit = dynamicColliderMaxImpaleDistance;
                joint.linearLimit = linearLimit;
            }
        }
        else
        {
            joint.yMotion = ConfigurableJointMotion.Limited;

            SoftJointLimit linearLimit = joint.linearLimit;
            linearLimit.limit = staticColliderMaxImpaleDistance;
            joint.linearLimit = linearLimit;
        }
    }

    private bool JointHasUnImpaled(ConfigurableJoint joint)
    {
        Vector3 jointPos = GetImpalementPoint(joint);

        // The sign comes from the local Y of the direction from the tip to the anchor, so the
        // distance is negative when the anchor lies on the rear side.
        Vector3 localDir = transform.InverseTransformDirection((jointPos - TipPosition).normalized);
        if (Vector3.Distance(TipPosition, jointPos) * (localDir.y < 0 ? -1 : 1) < reverseUnimpaleBias)
        {
            return true;
        }

        // Static joints are never released by this test, only by the reverse-distance check above.
        if (allowForwardUnimpalement)
        {
            if (joint.connectedBody == null)
            {
                return false;
            }

            // Two rays cover the shaft: one from the rear point forward, and one from the end of
            // the tip ray backward. If either hits any of the body's own colliders within
            // impalerLength + tipRaycastLength, the body is still impaled.
            Ray dirRay = new Ray
            {
                origin = RearTipPosition,
                direction = TipDirection,
            };

            Ray antiDirRay = new Ray
            {
                origin = TipPosition + TipDirection * tipRaycastLength,
                direction = -TipDirection,
            };

            Collider[] otherCols = joint.connectedBody.GetComponentsInChildren<Collider>();

            foreach (Collider otherCol in otherCols)
            {
                if (otherCol.attachedRigidbody != joint.connectedBody)
                {
                    continue;
                }

                if (otherCol.Raycast(dirRay, out _, impalerLength + tipRaycastLength))
                {
                    return false;
                }
                if (otherCol.Raycast(antiDirRay, out _, impalerLength + tipRaycastLength))
                {
                    return false;
                }
            }

            return true;
        }

        // Without forward unimpalement, only the reverse-distance test releases a joint.
        return false;
    }

    private Collider GetImpaleableCollider(out Vector3 stabPoint)
    {
        bool colCast = Physics.Raycast(TipPosition + TipDirection * tipRaycastOffset, TipDirection, out hit_LastImpaleableColliderQuery, tipRaycastLength,
            LayerHelper.DefaultMask.value, QueryTriggerInteraction.Ignore);

        if (colCast)
        {
            // Reach is measured from TipPosition, not from the ray origin. With an offset of 0.01
            // and a length of 0.02, a hit 0.015 along the ray lies 0.025 from the tip and is
            // rejected.
            bool tipWithinReach = Vector3.Distance(hit_LastImpaleableColliderQuery.point, TipPosition) < tipRaycastLength;
            // Example: with the tip pointing down (0,-1,0) onto a floor whose normal is (0,1,0),
            // turning 180° about Z gives (0,-1,0), an angle of 0, which is accepted within 20.
            float normalAngle = Vector3.Angle(Quaternion.AngleAxis(180, Vector3.forward) * hit_LastImpaleableColliderQuery.normal,
                TipDirection);
            if (tipWithinReach && normalAngle <= tipAngleRange)
            {
                stabPoint = hit_LastImpaleableColliderQuery.point;
                return hit_LastImpaleableColliderQuery.collider;
            }
        }

        // The caller ignores this point whenever the collider is null.
        stabPoint = Vector3.zero;

        return null;
    }

    /// <summary>
    /// Returns the anchor in world space, using the connected body's transform for dynamic joints
    /// and the stored position for the static one.
    /// </summary>
    private Vector3 GetImpalementPoint(ConfigurableJoint impaleJoint)
    {
        Vector3 jointPosition = Vector3.zero;
        if (impaleJoint.connectedBody != null)
        {
            jointPosition = impaleJoint.connectedBody.transform.TransformPoint(impaleJoint.connectedAnchor);
        }
        else
        {
            // Static colliders just have saved world positions
            jointPosition = impaleJoint.connectedAnchor;
        }

        return jointPosition;
    }

    /// <summary>
    /// The parameter hides the rb field. When several joints match, the last one wins, and null is
    /// returned when none does.
    /// </summary>
    private ConfigurableJoint GetImpalementJoint(Rigidbody rb)
    {
        ConfigurableJoint impalementJoint = null;
        foreach (ConfigurableJoint joint in dynamicImpalementJoints)
        {
            if (joint.connectedBody == rb)
            {
                impalementJoint = joint;
            }
        }

        return impalementJoint;
    }

    /// <summary>
    /// Destroys every joint without firing OnUnimpalement and restores all ignored collisions.
    /// IgnoreCollision only nulls entries during the loops, so the indexes stay valid until the
    /// lists are cleared.
    /// </summary>
    public void ResetImpaler()
    {
        foreach (ConfigurableJoint impalerJoint in dynamicImpalementJoints)
        {
            Destroy(impalerJoint);
        }

        dynamicImpalementJoints.Clear();

        if (staticImpalementJoint != null)
        {
            Destroy(staticImpalementJoint);
        }

        staticImpalementJoint = null;

        for (int i = 0; i < ignoredDynamicColliders.Count; i++)
        {
            IgnoreCollision(ignoredDynamicColliders[i], false);
        }

        for (int i = 0; i < ignoredStaticColliders.Count; i++)
        {
            IgnoreCollision(ignoredStaticColliders[i], false);
        }

        ignoredDynamicColliders.Clear();
        ignoredStaticColliders.Clear();
    }

    /// <summary>
    /// Moves the joint to a new body without changing connectedAnchor, which is then read in the
    /// new body's local space. Collisions are restored for the old body's colliders and ignored for
    /// the new body's.
    /// </summary>
    public void SwapImpaledRigidbody(Rigidbody oldRB, Rigidbody newRB)
    {
        ConfigurableJoint joint = GetImpalementJoint(oldRB);
        if (joint == null)
        {
            return;
        }

        joint.connectedBody = newRB;

        Collider[] cols = oldRB.GetComponentsInChildren<Collider>();
        foreach (var col in cols)
        {
            if (col.attachedRigidbody == oldRB)
            {
                IgnoreCollision(col, false);
            }
        }

        cols = newRB.GetComponentsInChildren<Collider>();
        foreach (var col in cols)
        {
            if (col.attachedRigidbody == newRB)
            {
                IgnoreCollision(col, true);
            }
        }
    }

    /// <summary>
    /// A joint with no connected body replaces any existing static joint, which is destroyed first
    /// and fires OnUnimpalement. Settings are reapplied and collision ignores are refreshed
    /// immediately.
    /// </summary>
    void INetworkJointHandler.OnJointCreated(ConfigurableJoint joint)
    {
        if (joint.connectedBody == null)
        {
            if (staticImpalementJoint != null)
            {
                DestroyImpalementJoint(staticImpalementJoint);
            }

            staticImpalementJoint = joint;
        }
        else
        {
            dynamicImpalementJoints.AddDistinct(joint);
        }

        ApplyImpalerSettingsToJoint(joint);
        UpdateIgnoredColliders();

        // Only logs a message; the anchors are expected to be set by hand, as
        // GenerateImpalementJoint does.
        if (joint.autoConfigureConnectedAnchor)
        {
            Debug.Log("Impaler joint created via network with autoConfigureConnectedAnchor = true! ARHGH!");
        }
    }

    /// <summary>
    /// Only drops the references and refreshes collisions; it neither destroys the joint nor fires
    /// OnUnimpalement.
    /// </summary>
    void INetworkJointHandler.OnJointDestroyed(ConfigurableJoint joint)
    {
        if (staticImpalementJoint == joint)
        {
            staticImpalementJoint = null;
        }

        dynamicImpalementJoints.Remove(joint);

        UpdateIgnoredColliders();
    }

    /// <summary>
    /// Moves the joint between the static slot and the dynamic list to match its new connected
    /// body. A static joint that stays static returns early, without refreshing collisions.
    /// </summary>
    void INetworkJointHandler.OnJointConnectedBodyChanged(ConfigurableJoint joint, Rigidbody prevConnectedBody)
    {
        if (staticImpalementJoint == joint)
        {
            if (joint.connectedBody != null)
            {
                staticImpalementJoint = null;
                dynamicImpalementJoints.AddDistinct(joint);
            }
            else
            {
                return;
            }
        }

        if (joint.connectedBody == null)
        {
            if (staticImpalementJoint != null)
            {
                DestroyImpalementJoint(staticImpalementJoint);
            }

            staticImpalementJoint = joint;
            dynamicImpalementJoints.Remove(joint);
        }

        UpdateIgnoredColliders();

        if (joint.autoConfigureConnectedAnchor)
        {
            Debug.Log("Impaler joint connected body changed via network. Now has " +
                "autoConfigureConnectedAnchor = true! ARHGH!");
        }
    }
}
