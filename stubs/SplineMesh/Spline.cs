// Stand-in for SplineMesh (spline component library): Spline of SplineNodes joined by cubic Bezier curves, sampled by distance.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SplineMesh
{
    [Serializable]
    public class SplineNode
    {
        public Vector3 Position;
        public Vector3 Direction;
        public Vector3 Up = Vector3.up;

        public SplineNode(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }
    }

    public struct CurveSample
    {
        public Vector3 location;
        public Vector3 tangent;
        public Vector3 normal;

        public CurveSample(Vector3 location, Vector3 tangent, Vector3 normal)
        {
            this.location = location;
            this.tangent = tangent;
            this.normal = normal;
        }
    }

    public class CubicBezierCurve
    {
        private const int Steps = 30;
        private readonly SplineNode n1;
        private readonly SplineNode n2;
        private readonly float[] arc = new float[Steps + 1];

        public float Length { get; }

        public CubicBezierCurve(SplineNode n1, SplineNode n2)
        {
            this.n1 = n1;
            this.n2 = n2;
            Vector3 prev = GetLocation(0f);
            for (int i = 1; i <= Steps; i++)
            {
                Vector3 p = GetLocation((float)i / Steps);
                arc[i] = arc[i - 1] + Vector3.Distance(prev, p);
                prev = p;
            }
            Length = arc[Steps];
        }

        // Control points: start, start handle (Direction is a point), mirrored end handle, end.
        private void Controls(out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            p0 = n1.Position;
            p1 = n1.Direction;
            p2 = 2f * n2.Position - n2.Direction;
            p3 = n2.Position;
        }

        public Vector3 GetLocation(float t)
        {
            Controls(out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        public Vector3 GetTangent(float t)
        {
            Controls(out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            float u = 1f - t;
            Vector3 d = 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
            return d.normalized;
        }

        public CurveSample GetSample(float t)
        {
            Vector3 tangent = GetTangent(t);
            Vector3 up = Vector3.Lerp(n1.Up, n2.Up, t);
            Vector3 normal = (up - Vector3.Dot(up, tangent) * tangent).normalized;
            return new CurveSample(GetLocation(t), tangent, normal);
        }

        public CurveSample GetSampleAtDistance(float d)
        {
            // A distance outside 0 to Length is clamped to that range here, whereas SplineMesh's
            // CubicBezierCurve throws an ArgumentException for it.
            d = Mathf.Clamp(d, 0f, Length);
            int i = 1;
            while (i < Steps && arc[i] < d)
            {
                i++;
            }
            float span = arc[i] - arc[i - 1];
            float f = span > 0f ? (d - arc[i - 1]) / span : 0f;
            return GetSample((i - 1 + f) / Steps);
        }
    }

    public class Spline : MonoBehaviour
    {
        public List<SplineNode> nodes = new List<SplineNode>();
        private readonly List<CubicBezierCurve> curves = new List<CubicBezierCurve>();

        public List<CubicBezierCurve> Curves
        {
            get
            {
                if (curves.Count != Math.Max(0, nodes.Count - 1))
                {
                    RefreshCurves();
                }
                return curves;
            }
        }

        public float Length
        {
            get
            {
                float length = 0f;
                foreach (CubicBezierCurve c in Curves)
                {
                    length += c.Length;
                }
                return length;
            }
        }

        public void AddNode(SplineNode node)
        {
            nodes.Add(node);
            RefreshCurves();
        }

        // Call after moving nodes, as the curves keep their measured lengths.
        public void RefreshCurves()
        {
            curves.Clear();
            for (int i = 0; i + 1 < nodes.Count; i++)
            {
                curves.Add(new CubicBezierCurve(nodes[i], nodes[i + 1]));
            }
        }

        public CurveSample GetSampleAtDistance(float d)
        {
            List<CubicBezierCurve> list = Curves;
            if (list.Count == 0)
            {
                throw new ArgumentException("Spline has fewer than two nodes.");
            }
            if (d < 0f || d > Length)
            {
                throw new ArgumentException("Distance must be between 0 and spline length: " + d);
            }
            foreach (CubicBezierCurve c in list)
            {
                if (d <= c.Length)
                {
                    return c.GetSampleAtDistance(d);
                }
                d -= c.Length;
            }
            CubicBezierCurve last = list[list.Count - 1];
            return last.GetSampleAtDistance(last.Length);
        }
    }
}
