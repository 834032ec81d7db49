// Stand-in for TubeRenderer and SplineMaker (Sixth Sensor tube/spline asset): SplineMaker smooths anchor points
// with a Catmull-Rom spline; TubeRenderer keeps its points and radius (draws nothing).
using UnityEngine;
using UnityEngine.Events;

public class TubeRenderer : MonoBehaviour
{
    public Vector3[] points = new Vector3[0];
    public float radius = 0.1f;
    public bool IsDynamic { get; private set; }
    public int UpdateCount { get; private set; }

    public void MarkDynamic()
    {
        IsDynamic = true;
    }

    /// <summary>
    /// This only counts its calls in UpdateCount; the asset's version rebuilds the tube mesh from
    /// the points and radius.
    /// </summary>
    public void ForceUpdate()
    {
        UpdateCount++;
    }
}

public class SplineMaker : MonoBehaviour
{
    public class PointsEvent : UnityEvent<Vector3[]>
    {
    }

    private const int PointsPerSegment = 5;
    private Vector3[] anchors = new Vector3[0];

    public UnityEvent<Vector3[]> onUpdated = new PointsEvent();

    public Vector3[] points { get; private set; } = new Vector3[0];

    public Vector3[] anchorPoints
    {
        get => anchors;
        set
        {
            anchors = value ?? new Vector3[0];
            points = Smooth(anchors);
            onUpdated.Invoke(points);
        }
    }

    private static Vector3[] Smooth(Vector3[] a)
    {
        int n = a.Length;
        if (n < 2)
        {
            return (Vector3[])a.Clone();
        }
        Vector3[] result = new Vector3[(n - 1) * PointsPerSegment + 1];
        for (int i = 0; i < n - 1; i++)
        {
            Vector3 p0 = a[Mathf.Max(i - 1, 0)], p1 = a[i], p2 = a[i + 1], p3 = a[Mathf.Min(i + 2, n - 1)];
            for (int s = 0; s < PointsPerSegment; s++)
            {
                float t = (float)s / PointsPerSegment, t2 = t * t, t3 = t2 * t;
                result[i * PointsPerSegment + s] = 0.5f * (2f * p1 + (p2 - p0) * t
                    + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
            }
        }
        result[result.Length - 1] = a[n - 1];
        return result;
    }
}
