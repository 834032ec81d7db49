/*
 * Attaches a pendulum object to the bottom segment of the rope on this object and places it below
 * that segment. This runs at Start and whenever the object is selected outside play mode, so the
 * pendulum follows the rope's current children, for example after RegenerateRope.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class RopeSwing : MonoBehaviour
{
    #region inspector references

    [SerializeField]
    GameObject RopeSwingPendulum;

    [SerializeField]
    float PendulumOffset;

    #endregion

    #region private fields

    Rope _rope;

    Rope rope 
    { 
        get
        {
            if (_rope == null)
            {
                _rope = GetComponent<Rope>();
            }
            return _rope;
        }
        set
        {
            _rope = value;
        }
    }


    #endregion

    void OnDrawGizmosSelected()
    {
        // In play mode the joint physics moves the pendulum, so it is only placed here while
        // editing.
        if (!Application.isPlaying)
        {
            SetPendulumPosition();
        }
    }

    void Start() { SetPendulumPosition(); }        

    void SetPendulumPosition()
    {
        var ropeSegments = rope.GetRopeSegments();
        // With one segment or none, the pendulum is left untouched.
        if (ropeSegments.Count > 1)
        {
            // connect the pendulum to the last rope segment
            var lastRopeSegment = ropeSegments.Last();

            RopeSwingPendulum.GetComponent<ConfigurableJoint>().connectedBody = lastRopeSegment.GetComponent<Rigidbody>();

            // Example: PendulumOffset 0.1, SegmentHeight 0.2 and pendulum height 0.4 put the
            // centre 0.5 below the last pivot. That is 0.2 to the segment's end, a 0.1 gap, and
            // 0.2 to the pendulum's centre.
            RopeSwingPendulum.transform.position = lastRopeSegment.transform.position -
                (PendulumOffset + rope.SegmentHeight + RopeSwingPendulum.transform.lossyScale.y / 2) * lastRopeSegment.transform.up;
        }
    }
}
