/*
 * Records the transform on Awake and restores it on world reset. If a reset arrives first, it
 * records the current transform then.
 */
using UnityEngine;

public class ResettableTransform : MonoBehaviour, IWorldResettable
{
    private TransformRecord transformRecord;

    void Awake()
    {
        this.transformRecord = new TransformRecord(transform);
    }

    void IWorldResettable.OnWorldReset()
    {
        // A reset before Awake records the transform as it is, so that restore leaves it
        // unchanged.
        if (this.transformRecord == null)
        {
            this.transformRecord = new TransformRecord(transform);
        }
        this.transformRecord.Restore();
    }
}
