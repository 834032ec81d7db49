// Stand-in for UnityEngine (Unity physics module): Rigidbody state, forces by ForceMode and mass, and the per-step
// move by velocity (no gravity, no contact solving).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        Vector3 m_Velocity, m_AngularVelocity, m_Com, m_Inertia;
        bool m_ComSet, m_InertiaSet, m_Sleeping;
        int m_LowEnergySteps, m_ShapeStep = -1;
        Vector3 m_AutoCom, m_AutoInertia;
        Vector3 m_LinAcc, m_LinDelta, m_AngAcc, m_AngDelta;
        Vector3? m_MovePosition;
        Quaternion? m_MoveRotation;

        public float mass { get; set; } = 1f;
        /// <summary>
        /// Stored only: Step never reads it, so spin is not damped. Unity slows angular velocity by
        /// angular drag each step.
        /// </summary>
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e32f;
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public int solverVelocityIterations { get; set; } = 1;

        public Vector3 velocity
        {
            get => m_Velocity;
            set
            {
                m_Velocity = value;
                if (value != Vector3.zero) WakeUp();
            }
        }

        public Vector3 angularVelocity
        {
            get => m_AngularVelocity;
            set
            {
                m_AngularVelocity = value;
                if (value != Vector3.zero) WakeUp();
            }
        }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public Vector3 centerOfMass
        {
            get
            {
                if (m_ComSet) return m_Com;
                Shape();
                return m_AutoCom;
            }
            set
            {
                m_Com = value;
                m_ComSet = true;
            }
        }

        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        public Vector3 inertiaTensor
        {
            get
            {
                if (m_InertiaSet) return m_Inertia;
                Shape();
                return m_AutoInertia;
            }
            set
            {
                m_Inertia = value;
                m_InertiaSet = true;
            }
        }

        // Unity derives centre of mass and inertia from the attached colliders; here from their bounds (cached per step).
        void Shape()
        {
            if (m_ShapeStep == Physics.s_Step) return;
            m_ShapeStep = Physics.s_Step;
            Vector3 pos = transform.position, weighted = Vector3.zero;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 min = Vector3.positiveInfinity, max = Vector3.negativeInfinity;
            float total = 0f;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || c.isTrigger || c.attachedRigidbody != this) continue;
                c.Box(out Vector3 cmin, out Vector3 cmax);
                Vector3 size = cmax - cmin;
                float w = Mathf.Max(size.x * size.y * size.z, 1e-6f);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? cmin.x : cmax.x, (i & 2) == 0 ? cmin.y : cmax.y, (i & 4) == 0 ? cmin.z : cmax.z);
                    Vector3 local = inv * (corner - pos);
                    min = Vector3.Min(min, local);
                    max = Vector3.Max(max, local);
                }
                weighted += inv * ((cmin + cmax) * 0.5f - pos) * w;
                total += w;
            }
            if (total <= 0f)
            {
                m_AutoCom = Vector3.zero;
                m_AutoInertia = Vector3.one;
                return;
            }
            m_AutoCom = weighted / total;
            Vector3 s = max - min;
            // Inertia is that of one solid box of the body's mass spanning all collider corners in
            // body space, while Unity sums each collider's own shape tensor. For example, a 2 by 1
            // by 1 span at mass 12 gives (1+1, 4+1, 4+1) = (2, 5, 5).
            m_AutoInertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
        }

        public bool IsSleeping() => m_Sleeping;

        public void Sleep()
        {
            m_Sleeping = true;
            m_Velocity = m_AngularVelocity = Vector3.zero;
        }

        public void WakeUp()
        {
            m_Sleeping = false;
            m_LowEnergySteps = 0;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_LinAcc += force / mass; break;
                case ForceMode.Acceleration: m_LinAcc += force; break;
                case ForceMode.Impulse: m_LinDelta += force / mass; break;
                default: m_LinDelta += force; break;
            }
            if (force != Vector3.zero) WakeUp();
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            Vector3 change = torque;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                Quaternion rot = transform.rotation;
                // The local torque is divided axis by axis by the diagonal inertia in the body's
                // own axes. Unity also turns it by inertiaTensorRotation, which has no counterpart
                // here.
                Vector3 local = Quaternion.Inverse(rot) * torque, inertia = inertiaTensor;
                change = rot * new Vector3(Div(local.x, inertia.x), Div(local.y, inertia.y), Div(local.z, inertia.z));
            }
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) m_AngAcc += change;
            else m_AngDelta += change;
            if (torque != Vector3.zero) WakeUp();
        }

        static float Div(float a, float b) => b > 1e-12f ? a / b : 0f;

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        // As Unity: applied at the closest point of the body's colliders, falling off linearly to zero at the radius;
        // the upwards modifier lowers the explosion centre for the direction only.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius,
            float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            Vector3 point = worldCenterOfMass;
            float best = float.PositiveInfinity;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || c.attachedRigidbody != this) continue;
                Vector3 p = c.Closest(explosionPosition);
                float d = (p - explosionPosition).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    point = p;
                }
            }
            float distance = (point - explosionPosition).magnitude;
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 dir = (point - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            AddForceAtPosition(dir * (explosionForce * falloff), point, mode);
        }

        public void MovePosition(Vector3 position)
        {
            m_MovePosition = position;
            WakeUp();
        }

        public void MoveRotation(Quaternion rot)
        {
            m_MoveRotation = rot;
            WakeUp();
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => m_Velocity + Vector3.Cross(m_AngularVelocity, worldPoint - worldCenterOfMass);

        static Vector3 Freeze(Vector3 v, RigidbodyConstraints c, RigidbodyConstraints x, RigidbodyConstraints y, RigidbodyConstraints z) =>
            new Vector3((c & x) != 0 ? 0f : v.x, (c & y) != 0 ? 0f : v.y, (c & z) != 0 ? 0f : v.z);

        internal void Step(float dt)
        {
            Transform t = transform;
            bool moved = m_MovePosition.HasValue || m_MoveRotation.HasValue;
            if (m_MovePosition.HasValue) t.position = m_MovePosition.Value;
            if (m_MoveRotation.HasValue) t.rotation = m_MoveRotation.Value;
            m_MovePosition = null;
            m_MoveRotation = null;
            float energy = 0f;
            if (!isKinematic)
            {
                m_Velocity += m_LinAcc * dt + m_LinDelta;
                m_AngularVelocity += m_AngAcc * dt + m_AngDelta;
                RigidbodyConstraints c = constraints;
                m_Velocity = Freeze(m_Velocity, c, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
                m_AngularVelocity = Freeze(m_AngularVelocity, c, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ);
                if (m_AngularVelocity.magnitude > maxAngularVelocity) m_AngularVelocity = m_AngularVelocity.normalized * maxAngularVelocity;
                if (!m_Sleeping && (m_Velocity != Vector3.zero || m_AngularVelocity != Vector3.zero))
                {
                    Vector3 com = centerOfMass;
                    Quaternion rot = t.rotation;
                    Vector3 worldCom = t.position + rot * com + m_Velocity * dt;
                    float speed = m_AngularVelocity.magnitude;
                    if (speed > 0f) rot = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, m_AngularVelocity / speed) * rot;
                    t.SetPositionAndRotation(worldCom - rot * com, rot);
                }
                // Energy is half the sum of squared linear and angular speeds, with no weighting
                // by mass or inertia. Unity compares mass-normalized kinetic energy with
                // sleepThreshold, so the speed at which a body falls asleep differs.
                energy = 0.5f * (m_Velocity.sqrMagnitude + m_AngularVelocity.sqrMagnitude);
            }
            m_LinAcc = m_LinDelta = m_AngAcc = m_AngDelta = Vector3.zero;
            // PhysX puts a body to sleep after about 0.4 s below the energy threshold.
            if (moved || energy >= sleepThreshold) m_LowEnergySteps = 0;
            else if (!m_Sleeping && ++m_LowEnergySteps >= 20) Sleep();
        }
    }
}
