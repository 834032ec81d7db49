// Stand-in for UnityEngine (Unity particle system): ParticleSystem with its modules, MinMaxCurve, MinMaxGradient, Burst, Particle.
// Nothing is drawn; particles are plain records that are emitted (Emit, rate over time, bursts), age in game time and die.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemShapeType
    {
        Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12,
        MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20
    }

    public enum ParticleSystemMeshShapeType { Vertex = 0, Edge = 1, Triangle = 2 }

    public class ParticleSystemForceField : Behaviour
    {
    }

    public sealed class ParticleSystem : Component
    {
        // Main module
        float m_Duration = 5f;
        bool m_Loop = true, m_Prewarm, m_PlayOnAwake = true;
        MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_StartRotation = 0f;
        MinMaxGradient m_StartColor = Color.white;
        int m_MaxParticles = 1000;
        // Emission module
        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f;
        Burst[] m_Bursts = new Burst[0];
        // Shape module
        bool m_ShapeEnabled = true;
        ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        ParticleSystemMeshShapeType m_MeshShapeType;
        Mesh m_ShapeMesh;
        Vector3 m_ShapePosition, m_ShapeScale = Vector3.one, m_BoxThickness;
        float m_Radius = 1f, m_RadiusThickness = 1f;

        // Playback: m_Playing until stopped (or a non-looping system has run its duration) and its particles are gone;
        // particles age in Time.time.
        bool m_Playing, m_Emitting;
        float m_PlayTime, m_EmitDebt, m_LastTime = float.NaN;
        List<Particle> m_Particles;

        void Awake()
        {
            if (float.IsNaN(m_LastTime)) Advance();
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying
        {
            get
            {
                Advance();
                return m_Playing;
            }
        }

        public bool isEmitting
        {
            get
            {
                Advance();
                return m_Playing && m_Emitting;
            }
        }

        public bool isStopped => !isPlaying;

        public int particleCount
        {
            get
            {
                Advance();
                return m_Particles?.Count ?? 0;
            }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.PlaySelf();
        }

        void PlaySelf()
        {
            Advance();
            if (m_Playing && m_Emitting) return;
            m_Playing = m_Emitting = true;
            m_PlayTime = 0f;
            m_EmitDebt = 0f;
            EmitBursts(-1f, 0f);
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Advance();
                ps.m_Emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Particles = null;
                ps.m_Playing = ps.m_Particles != null && ps.m_Particles.Count > 0;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Advance();
                ps.m_Particles = null;
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.isPlaying || ps.particleCount > 0) return true;
            return false;
        }

        public void Emit(int count)
        {
            Advance();
            EmitNow(count);
        }

        public int GetParticles(Particle[] particles)
        {
            Advance();
            if (m_Particles == null) return 0;
            int n = Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            Advance();
            m_Particles = new List<Particle>(size);
            for (int i = 0; i < size && i < particles.Length; i++)
                if (particles[i].remainingLifetime > 0f) m_Particles.Add(particles[i]);
        }

        void EmitNow(int count)
        {
            // A clone shares the list object with its original until it emits on its own.
            m_Particles = m_Particles == null ? new List<Particle>() : new List<Particle>(m_Particles);
            float t = m_Duration > 0f ? m_PlayTime % m_Duration / m_Duration : 0f;
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
            {
                // Two-value start settings (two constants, two curves, two colours) are taken at
                // lerp 0.5, the middle of the range, so lifetime 2 to 4 gives every particle 3.
                // Unity picks a random value per particle.
                float life = m_StartLifetime.Evaluate(t, 0.5f);
                // Particles always start moving along local forward at start speed. Unity's cone,
                // sphere and other shapes give each particle its own direction.
                m_Particles.Add(new Particle
                {
                    position = m_ShapePosition + ShapePoint(),
                    velocity = Vector3.forward * m_StartSpeed.Evaluate(t, 0.5f),
                    startSize = m_StartSize.Evaluate(t, 0.5f),
                    rotation = m_StartRotation.Evaluate(t, 0.5f) * Mathf.Rad2Deg,
                    startLifetime = life,
                    remainingLifetime = life,
                    startColor = m_StartColor.Evaluate(t, 0.5f)
                });
            }
        }

        // Where a particle starts on the emitter's shape: box (volume, or shell surface) or sphere surface, scaled;
        // successive particles spread over the shape by a low-discrepancy sequence (so runs repeat exactly).
        int m_ShapeEmitted;
        Vector3 ShapePoint()
        {
            if (!m_ShapeEnabled) return Vector3.zero;
            int n = m_ShapeEmitted++;
            float u = (n * 0.618034f) % 1f, v = (n * 0.7548777f) % 1f, w = (n * 0.5698403f) % 1f;
            // Only Box, BoxShell and Sphere place particles; every other type, the default Cone
            // included, starts them at the shape position, unlike Unity, which spreads them over
            // the shape. boxThickness and radiusThickness are never read, so the sphere always
            // emits from its surface, where Unity with radiusThickness 1 fills the volume.
            switch (m_ShapeType)
            {
                case ParticleSystemShapeType.Box:
                case ParticleSystemShapeType.BoxShell:
                    var p = new Vector3(u - 0.5f, v - 0.5f, w - 0.5f);
                    if (m_ShapeType == ParticleSystemShapeType.BoxShell) p[n % 3] = p[n % 3] < 0f ? -0.5f : 0.5f;
                    return Vector3.Scale(p, m_ShapeScale);
                case ParticleSystemShapeType.Sphere:
                    float z = 2f * v - 1f, r = Mathf.Sqrt(1f - z * z), a = 2f * Mathf.PI * u;
                    return Vector3.Scale(new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z) * m_Radius, m_ShapeScale);
            }
            return Vector3.zero;
        }

        // Emits the bursts whose time lies in (from, to] of play time, cycle by cycle when looping.
        void EmitBursts(float from, float to)
        {
            if (!m_EmissionEnabled || m_Bursts.Length == 0) return;
            // Each burst fires once per cycle at its time with the midpoint of its count. Unity's
            // burst cycle count, repeat interval and probability have no counterpart here.
            int last = m_Loop && m_Duration > 0f ? (int)(to / m_Duration) : 0;
            for (int cycle = Math.Max(0, m_Loop && m_Duration > 0f ? (int)(Math.Max(from, 0f) / m_Duration) : 0); cycle <= last; cycle++)
                foreach (Burst b in m_Bursts)
                {
                    float at = cycle * m_Duration + b.time;
                    if (at > from && at <= to && (m_Loop || at <= m_Duration)) EmitNow((int)b.count.Evaluate(0f, 0.5f));
                }
        }

        /// <summary>
        /// The system catches up only when queried, by the whole elapsed Time.time in one step,
        /// with the rate curve read once at the start of that interval. Unity simulates every
        /// frame.
        /// </summary>
        void Advance()
        {
            float now = Time.time;
            if (float.IsNaN(m_LastTime))
            {
                // First look at the system: it plays from here if playOnAwake.
                m_LastTime = now;
                m_Playing = m_Emitting = m_PlayOnAwake;
                if (m_Playing) EmitBursts(-1f, 0f);
                return;
            }
            if (now <= m_LastTime)
            {
                m_LastTime = now;
                return;
            }
            float dt = now - m_LastTime;
            m_LastTime = now;
            if (m_Particles != null && m_Particles.Count > 0)
            {
                var alive = new List<Particle>(m_Particles.Count);
                foreach (Particle p in m_Particles)
                {
                    Particle q = p;
                    q.remainingLifetime -= dt;
                    q.position += q.velocity * dt;
                    if (q.remainingLifetime > 0f) alive.Add(q);
                }
                m_Particles = alive;
            }
            if (!m_Playing) return;
            if (m_Emitting)
            {
                float from = m_PlayTime;
                m_PlayTime += dt;
                float to = m_Loop ? m_PlayTime : Math.Min(m_PlayTime, m_Duration);
                if (m_EmissionEnabled && to > from)
                {
                    float t = m_Duration > 0f ? from % m_Duration / m_Duration : 0f;
                    m_EmitDebt += m_RateOverTime.Evaluate(t, 0.5f) * (to - from);
                    int n = (int)m_EmitDebt;
                    m_EmitDebt -= n;
                    if (n > 0) EmitNow(n);
                }
                EmitBursts(from, to);
                if (!m_Loop && m_PlayTime >= m_Duration) m_Emitting = false;
            }
            if (!m_Emitting && (m_Particles == null || m_Particles.Count == 0)) m_Playing = false;
        }

        public struct MainModule
        {
            readonly ParticleSystem m_PS;
            internal MainModule(ParticleSystem ps) => m_PS = ps;

            public float duration { get => m_PS.m_Duration; set => m_PS.m_Duration = value; }
            public bool loop { get => m_PS.m_Loop; set => m_PS.m_Loop = value; }
            /// <summary>
            /// prewarm is stored but never read. Unity with prewarm on starts a looping system as
            /// if one full duration had already run.
            /// </summary>
            public bool prewarm { get => m_PS.m_Prewarm; set => m_PS.m_Prewarm = value; }
            public bool playOnAwake { get => m_PS.m_PlayOnAwake; set => m_PS.m_PlayOnAwake = value; }
            public MinMaxCurve startLifetime { get => m_PS.m_StartLifetime; set => m_PS.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_PS.m_StartSpeed; set => m_PS.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => m_PS.m_StartSize; set => m_PS.m_StartSize = value; }
            public MinMaxCurve startRotation { get => m_PS.m_StartRotation; set => m_PS.m_StartRotation = value; }
            public MinMaxGradient startColor { get => m_PS.m_StartColor; set => m_PS.m_StartColor = value; }
            public int maxParticles { get => m_PS.m_MaxParticles; set => m_PS.m_MaxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_PS;
            internal EmissionModule(ParticleSystem ps) => m_PS = ps;

            public bool enabled { get => m_PS.m_EmissionEnabled; set => m_PS.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_PS.m_RateOverTime; set => m_PS.m_RateOverTime = value; }
            public int burstCount => m_PS.m_Bursts.Length;

            public void SetBursts(Burst[] bursts) => SetBursts(bursts, bursts.Length);
            public void SetBursts(Burst[] bursts, int size)
            {
                var copy = new Burst[size];
                Array.Copy(bursts, copy, size);
                m_PS.m_Bursts = copy;
            }

            public void SetBurst(int index, Burst burst)
            {
                var copy = (Burst[])m_PS.m_Bursts.Clone();
                if (index >= copy.Length) Array.Resize(ref copy, index + 1);
                copy[index] = burst;
                m_PS.m_Bursts = copy;
            }

            public Burst GetBurst(int index) => m_PS.m_Bursts[index];
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_PS;
            internal ShapeModule(ParticleSystem ps) => m_PS = ps;

            public bool enabled { get => m_PS.m_ShapeEnabled; set => m_PS.m_ShapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => m_PS.m_ShapeType; set => m_PS.m_ShapeType = value; }
            public ParticleSystemMeshShapeType meshShapeType { get => m_PS.m_MeshShapeType; set => m_PS.m_MeshShapeType = value; }
            public Mesh mesh { get => m_PS.m_ShapeMesh; set => m_PS.m_ShapeMesh = value; }
            public Vector3 position { get => m_PS.m_ShapePosition; set => m_PS.m_ShapePosition = value; }
            public Vector3 scale { get => m_PS.m_ShapeScale; set => m_PS.m_ShapeScale = value; }
            public Vector3 boxThickness { get => m_PS.m_BoxThickness; set => m_PS.m_BoxThickness = value; }
            public float radius { get => m_PS.m_Radius; set => m_PS.m_Radius = value; }
            public float radiusThickness { get => m_PS.m_RadiusThickness; set => m_PS.m_RadiusThickness = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }

            public float constant { get => constantMax; set => constantMax = value; }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }

            public MinMaxCurve(float constant) : this()
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max) : this()
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                mode = ParticleSystemCurveMode.Curve;
                curveMultiplier = multiplier;
                curveMax = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this()
            {
                mode = ParticleSystemCurveMode.TwoCurves;
                curveMultiplier = multiplier;
                curveMin = min;
                curveMax = max;
            }

            public float Evaluate(float time) => Evaluate(time, 1f);

            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return curveMax != null ? curveMax.Evaluate(time) * curveMultiplier : 0f;
                    case ParticleSystemCurveMode.TwoCurves:
                        return Mathf.Lerp(curveMin?.Evaluate(time) ?? 0f, curveMax?.Evaluate(time) ?? 0f, lerpFactor) * curveMultiplier;
                    default: return constantMax;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }

            public Color color { get => colorMax; set => colorMax = value; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }

            public MinMaxGradient(Color color) : this()
            {
                mode = ParticleSystemGradientMode.Color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max) : this()
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                mode = ParticleSystemGradientMode.Gradient;
                gradientMax = gradient;
            }

            public Color Evaluate(float time) => Evaluate(time, 1f);

            public Color Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient:
                    // RandomColor evaluates the gradient at the given time instead of picking a
                    // random colour from it as Unity does.
                    case ParticleSystemGradientMode.RandomColor: return gradientMax?.Evaluate(time) ?? Color.white;
                    case ParticleSystemGradientMode.TwoGradients:
                        return Color.Lerp(gradientMin?.Evaluate(time) ?? Color.white, gradientMax?.Evaluate(time) ?? Color.white, lerpFactor);
                    default: return colorMax;
                }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }

            public Burst(float time, short count) : this(time, new MinMaxCurve(count))
            {
            }

            public Burst(float time, MinMaxCurve count) : this()
            {
                this.time = time;
                this.count = count;
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public Color32 startColor { get; set; }

            /// <summary>
            /// Size stays the start size for the particle's whole life. Unity applies size modules
            /// such as size over lifetime here.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) => startSize;
            public Vector3 GetCurrentSize3D(ParticleSystem system) => new Vector3(startSize, startSize, startSize);
        }
    }
}
