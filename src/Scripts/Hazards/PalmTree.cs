/*
 * Records each trunk body's transform on Awake. World reset restores those records, makes the
 * trunk kinematic and resets every leaf. While kinematic, FixedUpdate waits until every leaf's
 * RestPoseRecorder reports a recorded rest pose, then makes the trunk physical. After that, a
 * sine-wave horizontal force pushes the top trunk body.
 */
using UnityEngine;
using System.Linq;

public class PalmTree : MonoBehaviour, IWorldResettable
{
    [Header("Trunk")]
    [SerializeField]
    private Rigidbody[] TrunkRigidbodies = null;
    /// <summary>
    /// Last() treats the final array entry as the top and throws if the array is empty.
    /// </summary>
    public Rigidbody TrunkTopRigidbody => TrunkRigidbodies.Last();

    /// <summary>
    /// This starts false, so before the first reset the wind branch runs from the first step and
    /// the trunk keeps its scene kinematic setting.
    /// </summary>
    private bool trunkRBsKinematic;

    [Header("Wind")]
    [SerializeField]
    private bool ApplyWindForce = true;
    [SerializeField]
    private float WindForceMax = 10f;
    [SerializeField]
    private float WindPeriod = 5f;
    private float windElapsed;

    private TransformRecord[] trunkBodyRecords;
    private PalmTreeLeaf[] leaves;

    void Awake()
    {
        this.trunkBodyRecords = new TransformRecord[TrunkRigidbodies.Length];
        for (int i = 0; i < this.trunkBodyRecords.Length; i++)
        {
            this.trunkBodyRecords[i] = new TransformRecord(this.TrunkRigidbodies[i].transform);
        }

        leaves = GetComponentsInChildren<PalmTreeLeaf>();
    }

    void FixedUpdate()
    {
        if (trunkRBsKinematic) // If trunk rbs are still kinematic, check if leaves are all back in their rest poses
        {
            bool allLeavesAreRestPosed = true;
            // With no leaves, the loop finds nothing missing and the trunk is released on the
            // first check.
            for (int i = 0; i < leaves.Length; i++)
            {
                if (!leaves[i].RestPoseRecorder.RestPoseRecorded)
                {
                    allLeavesAreRestPosed = false;
                    break;
                }
            }

            if (allLeavesAreRestPosed)
            {
                trunkRBsKinematic = false;
                foreach (Rigidbody rb in TrunkRigidbodies)
                {
                    rb.isKinematic = false;
                }
            }
        }
        else // If trunk is no longer kinematic, then wind can be applied
        {
            if (ApplyWindForce)
            {
                this.windElapsed += Time.fixedDeltaTime;
                // Example: max 10 and period 5 give a force of 10 at 1.25 s, 0 at 2.5 s and -10 at
                // 3.75 s along world X.
                float windSpeed = WindForceMax * Mathf.Sin(2f * Mathf.PI * windElapsed / WindPeriod);
                this.TrunkTopRigidbody.AddForce(Vector3.right * windSpeed);
            } 
        }
    }

    void IWorldResettable.OnWorldReset()
    {
        foreach (TransformRecord record in this.trunkBodyRecords)
        {
            record.Restore();
        }

        foreach (Rigidbody rb in this.TrunkRigidbodies)
        {
            rb.isKinematic = true;
        }
        this.trunkRBsKinematic = true;

        foreach (PalmTreeLeaf leaf in leaves)
        {
            leaf.ResetLeaf();
        }

        // Restarting the timer makes each reset begin the wind cycle at zero force.
        this.windElapsed = 0;
    }
}
