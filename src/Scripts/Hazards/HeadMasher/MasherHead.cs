/*
 * Each physics step reads the local Y component of the ConfigurableJoint's current force. When
 * that force reaches either threshold, it queries a rotated box in front of the head for player
 * body parts. A crushed head breaks the player's neck once the neck threshold is met. A crushed
 * thigh or shin breaks the matching leg once the leg threshold is met. The box centre sits
 * squishBoundsOffset along transform.up, and its size is in local space. OnDrawGizmos draws the
 * same box, so the editor view matches the physics query.
 */
using UnityEngine;

public class MasherHead : MonoBehaviour
{
    //====================================================================================================
    #region Fields and Properties

    [SerializeField]
    private float neckBreakCompressionForce;

    [SerializeField]
    private float legBreakCompressionForce;

    [SerializeField]
    private float squishBoundsOffset; // The offset from the MasherHead's GameObject to the centre of the squish bounds, applied in the direction this GameObject is facing
    [SerializeField]
    private Vector3 squishBoundsSize; // The size of the squish bounds, in local space

    [Header("Player crushing")]
    [SerializeField]
    private bool enablePlayerCrushing = true;

    [Header("Runtime")]
    [SerializeField]
    private float compressionForce; // The compression force on the hinge joint (in the local-space Y direction)
    /// <summary>
    /// OverlapBoxNonAlloc fills at most this buffer's 32 slots, and any overlaps beyond that are
    /// not reported.
    /// </summary>
    private Collider[] squishedColliders = new Collider[32];  // Colliders currently inside the squish bounds

    ConfigurableJoint masherJoint;
    /// <summary>
    /// Example: an offset of 0.5 at position (0,2,0) with up (0,1,0) gives a centre of (0,2.5,0).
    /// </summary>
    private Vector3 squishBoundsCenter => transform.position + transform.up * squishBoundsOffset;

    #endregion


    //====================================================================================================
    #region Debug & Gizmos

    void OnDrawGizmos()
    {
        // The world-space centre is converted back into the transform's local space so the cube
        // lines up with the rotated box queried in FixedUpdate.
        DebugExtension.DrawLocalCube(transform, this.squishBoundsSize, Color.cyan, transform.InverseTransformPoint(squishBoundsCenter));
    }

    #endregion


    //====================================================================================================
    #region Main Functionality

    void Awake()
    {
        // FixedUpdate reads this joint every step, so the ConfigurableJoint must sit on the same
        // GameObject.
        masherJoint = GetComponent<ConfigurableJoint>();
    }

    void FixedUpdate()
    {
        // Only the component along the head's local Y is kept, and its sign matters: negative
        // values never reach positive thresholds.
        compressionForce = transform.InverseTransformDirection(masherJoint.currentForce).y;
        // Either threshold alone is enough to run the query, and each branch below re-checks its
        // own threshold before acting.
        if (compressionForce >= neckBreakCompressionForce || compressionForce >= legBreakCompressionForce)
        {
            if (this.enablePlayerCrushing)
            {
                // The box takes half extents, so the full local size is halved; triggers and
                // layers outside the default mask are skipped.
                int squishedCount = Physics.OverlapBoxNonAlloc(this.squishBoundsCenter, this.squishBoundsSize / 2, this.squishedColliders, transform.rotation, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);

                for (int i = 0; i < squishedCount; i++)
                {
                    BodyPart squishedBodyPart = this.squishedColliders[i].GetComponent<BodyPart>();
                    // A collider counts only if it carries a BodyPart directly and that part
                    // belongs to a Player.
                    if (squishedBodyPart != null && squishedBodyPart.AttachedBody is Player crushedPlayer)
                    {
                        // A head below the neck threshold falls to the leg branch, where the
                        // switch has no head case, so nothing happens to it.
                        if (squishedBodyPart.PartType == BodyPartType.Head && this.compressionForce >= this.neckBreakCompressionForce)
                        {
                            crushedPlayer.Kill(DeathType.BrokenNeck);
                        }
                        else if (this.compressionForce >= this.legBreakCompressionForce)
                        {
                            // Any part other than a thigh or shin is left untouched; the crushing
                            // repeats every step while the force stays high.
                            switch (squishedBodyPart.PartType)
                            {
                                // Legs
                                case BodyPartType.Thigh_L:
                                case BodyPartType.Shin_L:
                                    crushedPlayer.legs.BreakLeg(PlayerLegs.LegSide.Left);
                                    break;
                                case BodyPartType.Thigh_R:
                                case BodyPartType.Shin_R:
                                    crushedPlayer.legs.BreakLeg(PlayerLegs.LegSide.Right);
                                    break;
                            }
                        }
                    }

                }
            }
        }
    }

    #endregion
}
