/*
 * Holds a leaf on the tree's top trunk body with a joint locked in translation, limited in Z
 * rotation and driven by a spring. Exceeding the break torque destroys the joint, and the leaf
 * then falls free. While attached, FixedUpdate re-finds the joint, reapplies its settings and
 * reparents the leaf every step. On detach it unparents the leaf, changes grabbing and plays a
 * sound once. ResetLeaf rebuilds an unbreakable joint, and UpdateBreakability later sets a finite
 * torque on breakable leaves, for the authority only. Grabbing rules depend on whether the tree
 * sits at z ≈ 0.
 */
using UnityEngine;

public class PalmTreeLeaf : MonoBehaviour
{
    [SerializeField]
    private float LeafJoint_Limit = 25; // The amount the leaf is allowed to rotate from rest pose
    [SerializeField]
    private float LeafJoint_Spring = 80; // The amount that the leaf resits being rotated
    [SerializeField]
    private float LeafJoint_BreakTorque = 100; // The amount of torque the leaf can take before being detached from the tree
    [Header("Leaf Physics")]
    public bool LeafIsInPlayerAxis;
    private float timeSinceReset;
    private const float breakableTime = 1f; // The time after reset that the leaf is breakable for

    private PalmTree parentTree;
    ConfigurableJoint leafJoint;
    private PlayerGrabModifier[] playerGrabModifiers;
    private Rigidbody rb;
    private NetworkRigidbody nwr;
    private AudioSource audioSource;

    [HideInInspector]
    public RestPoseRecorder RestPoseRecorder;

    private Vector3 defaultLocalPos;
    private Quaternion defaultLocalRot;
    private Vector3 defaultConnectedAnchor;
    private bool leafJointExistsPrev;
    private bool IsBreakable;
    private bool treeOnPlayerAxis;

    void Awake()
    {
        this.parentTree = this.GetComponentInParent<PalmTree>();
        this.leafJoint = this.GetComponent<ConfigurableJoint>();
        this.playerGrabModifiers = this.GetComponentsInChildren<PlayerGrabModifier>();
        this.rb = this.GetComponent<Rigidbody>();
        this.nwr = this.GetComponent<NetworkRigidbody>();
        this.audioSource = this.GetComponent<AudioSource>();
        RestPoseRecorder = GetComponent<RestPoseRecorder>();

        this.defaultLocalPos = this.transform.localPosition;
        this.defaultLocalRot = this.transform.localRotation;
        // This is the starting local position, reused as the joint's connected anchor while the
        // joint anchor stays at the leaf origin.
        this.defaultConnectedAnchor = this.transform.localPosition;

        // If the parent tree is on the player axis then only leaves on the player axis can be grabbed.
        // But if the palm tree is off axis, we want all of the leaves to be grabbable.
        treeOnPlayerAxis = this.parentTree.transform.position.z > -0.01f && this.parentTree.transform.position.z < 0.01f;
        // Only leaves of a tree within 0.01 of z = 0 are breakable; for others, UpdateBreakability
        // returns early and never sets the torque from LeafJoint_BreakTorque.
        IsBreakable = treeOnPlayerAxis;
        this.nwr.SyncJoints = IsBreakable; // Only breakable leaves sync their joint positions
        foreach (PlayerGrabModifier playerGrabModifier in playerGrabModifiers)
        {
            if (treeOnPlayerAxis)
            {
                playerGrabModifier.CanBeGrabbed = LeafIsInPlayerAxis;
            }
            else
            {
                playerGrabModifier.CanBeGrabbed = true;
            }
        }
    }

    void FixedUpdate()
    {
        // A broken joint is destroyed by Unity, so the reference reads as null until another joint
        // is found on the object.
        if (this.leafJoint == null)
        {
            this.leafJoint = this.GetComponent<ConfigurableJoint>();
        }
        
        if (this.leafJoint != null)
        {
            UpdateBreakability();

            // The leaf is reparented every step while jointed, so it follows the top trunk body.
            this.transform.parent = this.parentTree.TrunkTopRigidbody.transform;
            ApplyLeafJointProperties();
            // Stops any detach sound once the leaf is jointed again.
            this.audioSource.Stop();
        }
        else
        {
            this.transform.parent = null;
            // Once detached, leaves on the player axis become grabbable; the others become
            // ungrabbable and are forced out of any current grab.
            foreach (PlayerGrabModifier playerGrabModifier in playerGrabModifiers)
            {
                if (this.LeafIsInPlayerAxis)
                {
                    playerGrabModifier.CanBeGrabbed = true;
                }
                else
                {
                    playerGrabModifier.CanBeGrabbed = false;
                    playerGrabModifier.ForceGrabRelease();
                }
            }

            // The leaf was only just detached, play sound!
            if (leafJointExistsPrev)
            {
                audioSource.pitch = Random.Range(0.9f, 1.05f);
                audioSource.volume = 1;
                audioSource.Play();
            }
        }

        leafJointExistsPrev = this.leafJoint != null;
    }

    public void ResetLeaf()
    {
        this.rb.velocity = Vector3.zero;
        this.rb.angularVelocity = Vector3.zero;
        this.transform.parent = this.parentTree.TrunkTopRigidbody.transform;
        // The old joint is destroyed at once, not at frame end, so it is gone before the new joint
        // is added.
        DestroyImmediate(leafJoint);
        this.transform.localPosition = defaultLocalPos;
        this.transform.localRotation = defaultLocalRot;
        this.leafJoint = this.gameObject.AddComponent<ConfigurableJoint>();
        this.leafJoint.connectedBody = this.parentTree.TrunkTopRigidbody;
        this.leafJoint.anchor = Vector3.zero;
        this.leafJoint.autoConfigureConnectedAnchor = false;
        this.leafJoint.connectedAnchor = this.defaultConnectedAnchor;

        ApplyLeafJointProperties();
        
        // Marking the joint as present means a break on a later step counts as a fresh detach and
        // plays the sound.
        this.leafJointExistsPrev = true;

        // The new joint cannot break until UpdateBreakability assigns a finite torque after
        // breakableTime.
        this.leafJoint.breakForce = Mathf.Infinity;
        this.leafJoint.breakTorque = Mathf.Infinity;

        this.RestPoseRecorder.RestoreRestPose();

        foreach (PlayerGrabModifier playerGrabModifier in playerGrabModifiers)
        {
            // This is the same rule as in Awake: every leaf on an off-axis tree, otherwise only
            // leaves on the player axis.
            playerGrabModifier.CanBeGrabbed = !treeOnPlayerAxis || LeafIsInPlayerAxis;
        }

        this.audioSource.Stop();

        // Restarts the count that UpdateBreakability compares against breakableTime.
        this.timeSinceReset = 0;
    }

    private void ApplyLeafJointProperties()
    {
        this.leafJoint.anchor = Vector3.zero;
        this.leafJoint.connectedAnchor = this.defaultConnectedAnchor;

        this.leafJoint.xMotion = ConfigurableJointMotion.Locked;
        this.leafJoint.yMotion = ConfigurableJointMotion.Locked;
        this.leafJoint.zMotion = ConfigurableJointMotion.Locked;

        this.leafJoint.angularXMotion = ConfigurableJointMotion.Locked;
        this.leafJoint.angularYMotion = ConfigurableJointMotion.Locked;
        // Only Z rotation is free, within ±LeafJoint_Limit degrees, and the spring drive below
        // pulls the leaf back toward its rest pose.
        this.leafJoint.angularZMotion = ConfigurableJointMotion.Limited;
        this.leafJoint.enablePreprocessing = false;
        SoftJointLimit angularZLimit = this.leafJoint.angularZLimit;
        angularZLimit.limit = LeafJoint_Limit;
        this.leafJoint.angularZLimit = angularZLimit;

        JointDrive angularYZDrive = leafJoint.angularYZDrive;
        angularYZDrive.positionSpring = LeafJoint_Spring;
        angularYZDrive.positionDamper = 5f;
        this.leafJoint.angularYZDrive = angularYZDrive;
    }

    // Sets the break torque back to normal if the object has been reset long enough.
    private void UpdateBreakability()
    {
        if (!IsBreakable) return;
        
        // Example: with a 0.02 s step, it takes 50 attached steps to reach the 1 s breakableTime.
        this.timeSinceReset += Time.fixedDeltaTime;

        if (this.timeSinceReset >= breakableTime)
        {
            this.leafJoint.breakTorque = this.LeafJoint_BreakTorque;
            // Without local authority the torque stays infinite, so only the authoritative side
            // can break the leaf off.
            if (!nwr.LocalPlayerHasAuthority) this.leafJoint.breakTorque = Mathf.Infinity;
        }
    }
}
