// Stand-in for UnityEngine (Unity physics module): joints keep their settings (no solving); the force and torque they
// report are what would pull their anchors and their bodies' rotation at connection back together in one fixed step,
// plus a ConfigurableJoint's y drive.
namespace UnityEngine
{
    public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

    public struct JointDrive
    {
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public struct JointLimits
    {
        public float min;
        public float max;
    }

    public class Joint : Component
    {
        Rigidbody m_ConnectedBody;
        Vector3 m_Anchor, m_ConnectedAnchor;
        bool m_AutoConfigure = true, m_Configured;

        public Vector3 axis { get; set; } = Vector3.right;
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public bool enableCollision { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        Quaternion? m_RestRotation;

        // The body's rotation relative to the connected body (or the world) when it was connected.
        void Rest() => m_RestRotation = (m_ConnectedBody != null ? Quaternion.Inverse(m_ConnectedBody.transform.rotation) : Quaternion.identity) * transform.rotation;

        public Vector3 currentForce
        {
            get
            {
                Rigidbody own = GetComponent<Rigidbody>();
                if (own == null) return Vector3.zero;
                Vector3 target = m_ConnectedBody != null ? m_ConnectedBody.transform.TransformPoint(connectedAnchor) : connectedAnchor;
                return (target - transform.TransformPoint(m_Anchor)) * (own.mass / (Time.fixedDeltaTime * Time.fixedDeltaTime)) + DriveForce(own);
            }
        }

        internal virtual Vector3 DriveForce(Rigidbody own) => Vector3.zero;

        public Vector3 currentTorque
        {
            get
            {
                Rigidbody own = GetComponent<Rigidbody>();
                if (own == null) return Vector3.zero;
                if (m_RestRotation == null) Rest();
                Quaternion rest = (m_ConnectedBody != null ? m_ConnectedBody.transform.rotation : Quaternion.identity) * m_RestRotation.Value;
                (rest * Quaternion.Inverse(transform.rotation)).ToAngleAxis(out float angle, out Vector3 axis);
                Vector3 inertia = own.inertiaTensor;
                return axis * (angle * Mathf.Deg2Rad * (inertia.x + inertia.y + inertia.z) / 3f / (Time.fixedDeltaTime * Time.fixedDeltaTime));
            }
        }

        public Rigidbody connectedBody
        {
            get => m_ConnectedBody;
            set
            {
                m_ConnectedBody = value;
                if (transform != null) Rest();
                Configure();
            }
        }

        public Vector3 anchor
        {
            get => m_Anchor;
            set
            {
                m_Anchor = value;
                Configure();
            }
        }

        public bool autoConfigureConnectedAnchor
        {
            get => m_AutoConfigure;
            set
            {
                m_AutoConfigure = value;
                Configure();
            }
        }

        // With auto configuration the connected anchor is where the anchor is now, in the connected body's space
        // (in world space when there is none), worked out whenever the joint is configured.
        public Vector3 connectedAnchor
        {
            get
            {
                if (!m_Configured) Configure();
                return m_ConnectedAnchor;
            }
            set
            {
                m_ConnectedAnchor = value;
                m_Configured = true;
            }
        }

        void Configure()
        {
            m_Configured = true;
            if (!m_AutoConfigure || transform == null) return;
            Vector3 world = transform.TransformPoint(m_Anchor);
            m_ConnectedAnchor = m_ConnectedBody != null ? m_ConnectedBody.transform.InverseTransformPoint(world) : world;
        }
    }

    public class ConfigurableJoint : Joint
    {
        static readonly JointDrive DefaultDrive = new JointDrive { maximumForce = float.MaxValue };

        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public SoftJointLimit linearLimit { get; set; }
        public SoftJointLimit angularZLimit { get; set; }
        public JointDrive yDrive { get; set; } = DefaultDrive;
        public JointDrive angularYZDrive { get; set; } = DefaultDrive;
        public Vector3 targetPosition { get; set; }
        public Quaternion targetRotation { get; set; } = Quaternion.identity;

        // The y drive's spring and damper (as Unity, it drives the anchor towards -targetPosition along the joint's y,
        // the body's local y here), up to the drive's maximum, as the reaction on what holds the joint: up while it
        // presses its body down (the stand-in solves no joints, so the body stays where it is held).
        internal override Vector3 DriveForce(Rigidbody own)
        {
            JointDrive drive = yDrive;
            if (yMotion == ConfigurableJointMotion.Locked || drive.positionSpring == 0f && drive.positionDamper == 0f) return Vector3.zero;
            Vector3 up = transform.up, held = connectedBody != null ? connectedBody.transform.TransformPoint(connectedAnchor) : connectedAnchor;
            float offset = Vector3.Dot(transform.TransformPoint(anchor) - held, up);
            float speed = Vector3.Dot(own.velocity - (connectedBody != null ? connectedBody.velocity : Vector3.zero), up);
            return up * Mathf.Clamp(drive.positionSpring * (targetPosition.y + offset) + drive.positionDamper * speed, -drive.maximumForce, drive.maximumForce);
        }
    }

    public class HingeJoint : Joint
    {
        public JointSpring spring { get; set; }
        public JointLimits limits { get; set; }
    }
}
