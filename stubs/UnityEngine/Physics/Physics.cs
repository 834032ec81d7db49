// Stand-in for UnityEngine (Unity physics module): Physics world, queries on collider bounds, the simulation step
// with trigger/collision messages, and the hit/contact types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    /// <summary>
    /// PhysicMaterial holds no settings in this stub, unlike Unity's, which has friction,
    /// bounciness and their combine modes.
    /// </summary>
    public class PhysicMaterial : Object
    {
        public PhysicMaterial()
        {
        }
    }

    /// <summary>
    /// RaycastHit gives only point, normal, distance and collider here; Unity's also gives the hit
    /// rigidbody, transform and texture coordinates.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
    }

    /// <summary>
    /// ContactPoint has only a point and the two colliders here, with no normal or separation as
    /// Unity's has.
    /// </summary>
    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Collider thisCollider, Collider otherCollider)
        {
            this.point = point;
            this.thisCollider = thisCollider;
            this.otherCollider = otherCollider;
        }

        public Vector3 point { get; }
        public Collider thisCollider { get; }
        public Collider otherCollider { get; }
    }

    public class Collision
    {
        internal Collision(Collider self, Collider other, bool touching)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            self.Box(out var amin, out var amax);
            other.Box(out var bmin, out var bmax);
            // The one contact is the middle of the overlap of the two bounds boxes, unlike Unity,
            // which reports points on the touching surfaces.
            Vector3 point = (Vector3.Max(amin, bmin) + Vector3.Min(amax, bmax)) * 0.5f;
            Rigidbody own = self.attachedRigidbody;
            relativeVelocity = (rigidbody != null ? rigidbody.GetPointVelocity(point) : Vector3.zero)
                - (own != null ? own.GetPointVelocity(point) : Vector3.zero);
            contacts = touching ? new[] { new ContactPoint(point, self, other) } : new ContactPoint[0];
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;
        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }
    }

    /// <summary>
    /// Collision2D is empty here, unlike Unity's, which describes a 2D contact.
    /// </summary>
    public class Collision2D
    {
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;
        const float Inf = float.PositiveInfinity;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool autoSimulation { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }
        public static int defaultSolverVelocityIterations { get; set; } = 1;

        internal static int s_Step;
        static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider a, Collider b, bool trigger)> s_Pairs = new Dictionary<(int, int), (Collider, Collider, bool)>();

        static (int, int) Key(Object a, Object b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) s_Ignored.Add(Key(collider1, collider2));
            else s_Ignored.Remove(Key(collider1, collider2));
        }

        // The layer collision matrix (project settings): pairs of layers whose colliders never touch.
        static readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = layer1 < layer2 ? (layer1, layer2) : (layer2, layer1);
            if (ignore) s_IgnoredLayers.Add(key);
            else s_IgnoredLayers.Remove(key);
        }

        static bool LayersIgnored(int layer1, int layer2) =>
            s_IgnoredLayers.Contains(layer1 < layer2 ? (layer1, layer2) : (layer2, layer1));

        // ---- queries ----
        static IEnumerable<Collider> Live(int mask, QueryTriggerInteraction q) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        static int Fill<T>(IEnumerable<T> found, T[] results)
        {
            int n = 0;
            foreach (T item in found)
            {
                if (n >= results.Length) break;
                results[n++] = item;
            }
            return n;
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-8f) return hits;
            direction /= len;
            foreach (Collider c in Live(mask, q))
                if (c.RayHit(origin, direction, maxDistance, out RaycastHit hit)) hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToList();
        }

        /// <summary>
        /// QueryTriggerInteraction.UseGlobal counts triggers in every query here, as Unity does
        /// with its default queriesHitTriggers, a setting this stub does not have.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Hits come sorted nearest first here, for RaycastAll and RaycastNonAlloc alike, while
        /// Unity gives them in no set order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction), results);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        static bool BoxesOverlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax) =>
            amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;

        static bool Near(Collider c, Vector3 min, Vector3 max)
        {
            c.Box(out Vector3 cmin, out Vector3 cmax);
            return BoxesOverlap(cmin, cmax, min, max);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var r = new Vector3(radius, radius, radius);
            return Live(layerMask, queryTriggerInteraction)
                .Where(c => Near(c, position - r, position + r) && (c.Closest(position) - position).sqrMagnitude <= radius * radius)
                .ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);

        // The oriented query box is tested by its world bounds.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 ax = orientation * new Vector3(halfExtents.x, 0f, 0f), ay = orientation * new Vector3(0f, halfExtents.y, 0f),
                az = orientation * new Vector3(0f, 0f, halfExtents.z);
            Vector3 e = Collider.Abs(ax) + Collider.Abs(ay) + Collider.Abs(az);
            // Each collider is also judged by its bounds box alone, so the query can return
            // colliders whose shapes it misses, unlike Unity, which tests the shapes.
            return Live(layerMask, queryTriggerInteraction).Where(c => Near(c, center - e, center + e)).ToArray();
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction), results);

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var r = new Vector3(radius, radius, radius);
            Vector3 min = Vector3.Min(point0, point1) - r, max = Vector3.Max(point0, point1) + r;
            return Fill(Live(layerMask, queryTriggerInteraction)
                .Where(c => Near(c, min, max) && SegmentDistance(c, point0, point1) <= radius), results);
        }

        // Distance from a segment to a convex collider shape: ternary search over the segment parameter.
        static float SegmentDistance(Collider c, Vector3 a, Vector3 b)
        {
            float D(float t)
            {
                Vector3 p = a + (b - a) * t;
                return (c.Closest(p) - p).magnitude;
            }
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (D(m1) <= D(m2)) hi = m2;
                else lo = m1;
            }
            return D((lo + hi) * 0.5f);
        }

        // ---- simulation ----
        public static void Simulate(float step)
        {
            if (step <= 0f) return;
            s_Step++;
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) body.Step(step);
            UpdateContacts();
        }

        static bool Alive(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        /// <summary>
        /// Pairs count as touching when their bounds boxes overlap, not their shapes as in Unity,
        /// so collision and trigger messages can arrive while the shapes are still apart.
        /// </summary>
        static void UpdateContacts()
        {
            var cols = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).Select(c =>
            {
                c.Box(out Vector3 min, out Vector3 max);
                return (c, min, max, rb: c.attachedRigidbody);
            }).OrderBy(e => e.min.x).ToArray();

            var jointed = new HashSet<(int, int)>();
            foreach (Joint j in Object.FindObjectsOfType<Joint>())
            {
                Rigidbody own = j.GetComponent<Rigidbody>();
                if (!j.enableCollision && own != null && j.connectedBody != null) jointed.Add(Key(own, j.connectedBody));
            }

            var now = new Dictionary<(int, int), (Collider a, Collider b, bool trigger)>();
            for (int i = 0; i < cols.Length; i++)
            {
                var A = cols[i];
                for (int k = i + 1; k < cols.Length && cols[k].min.x <= A.max.x; k++)
                {
                    var B = cols[k];
                    if (!BoxesOverlap(A.min, A.max, B.min, B.max)) continue;
                    if (A.rb == null && B.rb == null || A.rb == B.rb) continue;
                    if (A.rb != null && !A.rb.detectCollisions || B.rb != null && !B.rb.detectCollisions) continue;
                    var key = Key(A.c, B.c);
                    if (s_Ignored.Contains(key) || LayersIgnored(A.c.gameObject.layer, B.c.gameObject.layer)) continue;
                    bool trigger = A.c.isTrigger || B.c.isTrigger;
                    if (!trigger)
                    {
                        bool dynamic = A.rb != null && !A.rb.isKinematic || B.rb != null && !B.rb.isKinematic;
                        if (!dynamic || A.rb != null && B.rb != null && jointed.Contains(Key(A.rb, B.rb))) continue;
                    }
                    now[key] = (A.c, B.c, trigger);
                }
            }

            var previous = s_Pairs;
            s_Pairs = now;
            foreach (var kv in now)
            {
                bool stay = previous.TryGetValue(kv.Key, out var old) && old.trigger == kv.Value.trigger;
                Send(kv.Value, stay ? "Stay" : "Enter");
            }
            foreach (var kv in previous)
                if (!now.ContainsKey(kv.Key) && Alive(kv.Value.a) && Alive(kv.Value.b)) Send(kv.Value, "Exit");
        }

        static void Send((Collider a, Collider b, bool trigger) pair, string phase)
        {
            string message = (pair.trigger ? "OnTrigger" : "OnCollision") + phase;
            Deliver(pair.a, pair.b, message, pair.trigger, phase != "Exit");
            Deliver(pair.b, pair.a, message, pair.trigger, phase != "Exit");
        }

        // As Unity: to the collider's object and, if elsewhere, to its rigidbody's object.
        static void Deliver(Collider self, Collider other, string message, bool trigger, bool touching)
        {
            if (self == null || other == null) return;
            object arg = trigger ? other : new Collision(self, other, touching);
            Rigidbody body = self.attachedRigidbody;
            self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != self.gameObject)
                body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
