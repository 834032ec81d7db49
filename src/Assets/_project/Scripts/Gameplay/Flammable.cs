/*
 * Lets an object catch fire, burn and spread fire to nearby objects of the same type. Other
 * objects raise a 0 to 100 burn meter through Burn. The meter decays each physics step, and when
 * it reaches 100 Ignite creates a fire particle system shaped to the collider. While burning,
 * FixedUpdate runs UpdateFireParticles, which moves fire strength with rigidbody speed and
 * acceleration and restyles the flames. It then runs UpdateIgnitionSpreading, which burns
 * neighbours from flame positions, and strength reaching zero puts the fire out. Update tints the
 * listed meshes by fire strength, and Ignited is simply whether a fire system exists.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Flammable : MonoBehaviour, IWorldResettable
{
    [Header("Flammable properties")]
    public bool IgnitedOnAwake = false;

    /// <summary>
    /// Burn meter, kept within 0 to 100 by Burn and by the decay in FixedUpdate; ignition happens
    /// on the first physics step where it is at least 100.
    /// </summary>
    [SerializeField]
    private float currentBurnAmount = 0f;

    /// <summary>
    /// Meter points lost per second while not burning; at 50 with a 0.02 s fixed step that is 1
    /// point per step.
    /// </summary>
    public float BurnRecoveryRate = 50f;

    [SerializeField]
    private bool debugBurnSpheres = false;

    /// <summary>
    /// Kept within 0 to 1 while burning; it drives flame size, lifetime, emission, smoke rate and
    /// the mesh tint, and reaching 0 extinguishes the fire.
    /// </summary>
    public float CurrentFireStrength = 0f;
    private const float InitialFireStrength = 0.15f;
    [Header("Fire strength")]
    public float FireStrengthRecoveryRate = 0.2f;
    private const float FireStrengthInvincibilityPeriod = 1f;
    /// <summary>
    /// Counts up from 0 after each ignition; motion cannot weaken the fire until it reaches
    /// FireStrengthInvincibilityPeriod, giving one second of protection.
    /// </summary>
    private float FireStrengthInvincibilityTimer = 0f;

    [Header("Extinguishment via accelerations (quick direction changes)")]
    public float AccelerationExtinguishmentRateFactor = 0.45f;
    public float AccelerationExtinguishmentRate_Max = 1f;
    public float MovementExtinguishmentFactor_IndividualParticleLifetime = 5f;
    private Vector3 lastVelocity = Vector3.zero;

    [Header("Extinguishment via speed (wind)")]
    public float SpeedExtinguishmentRateFactor = 0.01f;
    public float SpeedExtinguishmentRate_Max = 0.01f;

    [Header("Fire particles")]
    public int MaxFireParticles = 10;

    private float SmokeParticlesElapsed = 0f;
    [Header("Smoke particles")]
    public float SmokeParticles_FireStrengthRateFactor = 1f;
    /// <summary>
    /// Static, so every Flammable shares one pool of 400 smoke systems, created by the first
    /// instance to run Awake.
    /// </summary>
    private static ParticleSystemPool ps_pool_smoke;
    private const int SmokeParticlesPoolSize = 400;

    [Header("Custom Particle Emission")]
    public bool OverrideFinalEmissionRate = false;
    public float OverridenFinalEmissionRate;
    public Vector3 ps_fire_shape_AdditionalScale;

    [Header("Override PS Mesh")]
    [SerializeField]
    private Mesh OverridePSMesh;

    [Header("Burn Color Changes")]
    [SerializeField]
    private BurningMeshData[] burningMeshes;

    /// <summary>
    /// Padding added around the collider bounds for the spreading pre-check and its gizmo.
    /// </summary>
    private float ignitionFirstPassAdditionalSize = 0.5f;

    [Header("Debug/Test")]
    [SerializeField]
    private bool debugIgniteNow;

    private Collider attachedCollider;

    ParticleSystem ps_fire;
    ParticleSystem.MainModule ps_fire_main;
    ParticleSystem.ShapeModule ps_fire_shape;
    ParticleSystem.EmissionModule ps_fire_emission;
    ParticleSystem.Particle[] ps_fire_particles;
    int ps_fire_particles_count;
    const float ps_fire_ParticleTargetRotRate = 2.5f;
    const float ps_fire_ParticleTargetRotVelocityFactor = 1f;
    const float ps_fire_emissionRate_VolumeMultiplier = 250f;
    const float ps_fire_emissionRate_IncreaseRate_Percentage = 0.2f;
    const float ps_fire_emissionRate_Min = 1f;
    float ps_fire_emissionRate_Max;

    /// <summary>
    /// Shared by the box pre-check and the sphere burns; each query returns at most 50 hits and
    /// overwrites the previous query's results.
    /// </summary>
    readonly Collider[] overlapSphere_hits = new Collider[50];


    const float ps_fire_particleSize_min = 0.4f;
    const float ps_fire_particleSize_max = 0.75f;

    const float ps_fire_startingLifetime_Min = 0.5f;
    const float ps_fire_startingLifetime_Max = 4f;
    float fireParticlesStartingLifetime;

    const float ps_fire_scaleInflateAmount_boxCollider = 0.03f;
    const float ps_fire_scaleInflateAmount_capsuleCollider = 0f;
    const float ps_fire_scaleInflateAmount_sphereCollider = 0.1f;

    /// <summary>
    /// Volume of the emission shape, set by Ignite for capsule, box and sphere colliders and
    /// multiplied into the maximum emission rate.
    /// </summary>
    [HideInInspector]
    public float
        ps_volume = 0f;
    /// <summary>
    /// Burn points per second given to a neighbour for each detection sphere that overlaps it: 60 *
    /// 0.02 = 1.2 per sphere per step, against that neighbour's own decay of 1 per step at the
    /// default recovery rate.
    /// </summary>
    const float ps_fire_sizeVsBurnRate = 60f;
    /// <summary>
    /// Detection spheres are placed along each flame as fractions of its height; for a flame 1 unit
    /// tall the lower sphere sits 0.15 up with radius 0.25, and the upper one sits 0.6 up with
    /// radius 0.2.
    /// </summary>
    const float ps_fire_sizeVsOverlapSphereOrigin_Lower = 0.15f;
    const float ps_fire_sizeVsOverlapSphereRadius_Lower = 0.25f;
    const float ps_fire_sizeVsOverlapSphereOrigin_Upper = 0.6f;
    const float ps_fire_sizeVsOverlapSphereRadius_Upper = 0.2f;

    private struct Sphere
    {
        public Vector3 origin;
        public float radius;
    }

    /// <summary>
    /// Detection spheres from the latest spreading pass, recorded only in the editor with
    /// debugBurnSpheres on, for OnDrawGizmos.
    /// </summary>
    private List<Sphere> gizmos_fireOverlapSpheres = new List<Sphere>();

    public bool Ignited
    {
        get
        {
            return ps_fire != null;
        }
    }

    private void OnDrawGizmos()
    {
        if (debugBurnSpheres && Application.isPlaying)
        {
            Gizmos.color = "FF6C0BFF".ColorFromHexCode();
            // With no spheres recorded, either because no unlit neighbour was found or because no
            // spreading pass has run, the box around the collider bounds is drawn instead, at
            // least 1 unit on each side.
            if (gizmos_fireOverlapSpheres.Count == 0)
            {
                Vector3 size = attachedCollider.bounds.size + Vector3.one * ignitionFirstPassAdditionalSize;
                size.x = Mathf.Max(1f, size.x);
                size.y = Mathf.Max(1f, size.y);
                size.z = Mathf.Max(1f, size.z);
                Gizmos.DrawWireCube(attachedCollider.bounds.center, size);
            }
            else
            {
                foreach (Sphere sphere in gizmos_fireOverlapSpheres)
                {
                    Gizmos.DrawWireSphere(sphere.origin, sphere.radius);
                }
            }
        }
    }

    void Awake()
    {
        // A MeshCollider is preferred over any other collider on the object, and Ignite picks the
        // emission shape from this collider's type.
        attachedCollider = gameObject.GetComponent<MeshCollider>();
        if (attachedCollider == null)
        {
            attachedCollider = gameObject.GetComponent<Collider>();
        }

        if (ps_pool_smoke == null)
        {
            ps_pool_smoke = ParticleSystemPool.GetPool(Resources.Load("Prefabs/Particles/Particles_Fire_Smoke") as GameObject, SmokeParticlesPoolSize);
        }

        if (IgnitedOnAwake)
        {
            Ignite();
            CurrentFireStrength = 1f;
            // Prewarm makes a fire that starts lit play as if already running, and strength starts
            // at full instead of InitialFireStrength.
            ps_fire_main.prewarm = true;
        }
    }

    void Start()
    {
        // Default colours are read here, after Awake, so the tint in Update blends from each
        // mesh's own colour.
        foreach (BurningMeshData burningData in burningMeshes)
        {
            burningData.Initialize();
        }
    }

    void IWorldResettable.OnWorldReset()
    {
        // Objects lit on awake are left burning across world resets; all others lose their fire
        // and their burn meter.
        if (!IgnitedOnAwake)
        {
            ResetIgnition();
        }
        if (Application.isEditor) gizmos_fireOverlapSpheres.Clear();
    }

    void FixedUpdate()
    {
        if (debugIgniteNow)
        {
            debugIgniteNow = false;
            // Setting the meter to 100 makes the normal ignition path below run in this same step.
            currentBurnAmount = 100f;
        }

        if (!Ignited)
        {
            if (currentBurnAmount >= 100f)
            {
                // After ignition, the Ignited block below runs in the same step with the new
                // system.
                Ignite();
            }
            else
            {
                currentBurnAmount = Mathf.Clamp(currentBurnAmount - BurnRecoveryRate * Time.fixedDeltaTime, 0f, 100f);
            }
        }
        if (Ignited)
        {
            UpdateFireParticles();
            // When strength reaches zero the meter is cleared, so the object must be heated again
            // from 0; a smoke effect is spawned where the fire was and the fire system is
            // destroyed.
            if (CurrentFireStrength <= 0f)
            {
                currentBurnAmount = 0f;
                GameObject go = PrefabHandler.GetPrefab("Prefabs/Particles/Particles_Fire_Smoke");
                go.transform.position = ps_fire.transform.position;
                go.transform.up = Vector3.up;

                Destroy(ps_fire.gameObject);
            }
            else
            {
                // Spreading only runs while the fire still has strength.
                UpdateIgnitionSpreading();
            }
        }
    }


    void Update()
    {
        // Runs every rendered frame: strength 0 gives each mesh its default colour and strength 1
        // gives BurntColor.
        foreach (BurningMeshData burningData in burningMeshes)
        {
            burningData.SetBurnFactor(CurrentFireStrength);
        }
    }

    void UpdateFireParticles()
    {
        // Regrows the buffer if MaxFireParticles was raised after ignition, so GetParticles can
        // return every live flame.
        if (ps_fire_particles.Length < MaxFireParticles)
            ps_fire_particles = new ParticleSystem.Particle[MaxFireParticles];
        ps_fire_particles_count = ps_fire.GetParticles(ps_fire_particles);

        // Reset to 0 by Ignite and held at the period once reached.
        FireStrengthInvincibilityTimer = Mathf.Clamp(FireStrengthInvincibilityTimer + Time.fixedDeltaTime, 0f, FireStrengthInvincibilityPeriod);

        //Extinguish tick
        float extinguishRate = 0;
        // Only objects with a rigidbody can be weakened by motion; without one, strength only
        // recovers.
        if (attachedCollider.attachedRigidbody != null)
        {
            //Speed extinguishment
            float speed = attachedCollider.attachedRigidbody.velocity.magnitude;

            //Acceleration extinguishment
            float acceleration = (attachedCollider.attachedRigidbody.velocity - lastVelocity).magnitude;
            lastVelocity = attachedCollider.attachedRigidbody.velocity;

            // Acceleration is the change in velocity since the previous step, not divided by time.
            // Example: a change of 2 gives min(0.45*2, 1) = 0.9, and a speed of 5 gives
            // min(0.01*5, 0.01) = 0.01, so strength drops 0.91 per second while recovery adds 0.2,
            // a net loss of 0.71 per second.
            if (FireStrengthInvincibilityTimer >= FireStrengthInvincibilityPeriod)
            {
                extinguishRate =
                    Mathf.Clamp(AccelerationExtinguishmentRateFactor * acceleration, 0f, AccelerationExtinguishmentRate_Max) +
                    Mathf.Clamp(SpeedExtinguishmentRateFactor * speed, 0f, SpeedExtinguishmentRate_Max);
            }
            CurrentFireStrength -= extinguishRate * Time.fixedDeltaTime;
        }

        //Recover fire strength
        CurrentFireStrength += FireStrengthRecoveryRate * Time.fixedDeltaTime;
        // With no motion, strength climbs from InitialFireStrength 0.15 to 1 in 4.25 seconds at
        // the default recovery rate of 0.2.
        CurrentFireStrength = Mathf.Clamp(CurrentFireStrength, 0f, 1f);

        //Update particle settings
        fireParticlesStartingLifetime = Mathf.Lerp(ps_fire_startingLifetime_Min, ps_fire_startingLifetime_Max, CurrentFireStrength);

        // Movement also ages existing flames: each loses extinguishRate * 5 seconds of remaining
        // life per second, so an extinguish rate of 0.91 removes 4.55 s of lifetime per second.
        float newParticleLifetime = extinguishRate * MovementExtinguishmentFactor_IndividualParticleLifetime;
        for (int i = 0; i < ps_fire_particles_count; i++)
        {
            ps_fire_particles[i].remainingLifetime = Mathf.Clamp(ps_fire_particles[i].remainingLifetime - newParticleLifetime * Time.fixedDeltaTime, 0f, ps_fire_startingLifetime_Max);
        }

        //Shrink flames according to extinguish tick
        float newParticleSize = Mathf.Lerp(ps_fire_particleSize_min, ps_fire_particleSize_max, CurrentFireStrength);
        // All live flames get the same size, from 0.4 at zero strength to 0.75 at full strength;
        // at the initial 0.15 that is about 0.45.
        for (int i = 0; i < ps_fire_particles_count; i++)
        {
            ps_fire_particles[i].startSize = newParticleSize;
        }

        //Set emission
        ps_fire_emission.rateOverTime = new ParticleSystem.MinMaxCurve(Mathf.Lerp(0f, OverrideFinalEmissionRate ? OverridenFinalEmissionRate : ps_fire_emissionRate_Max, CurrentFireStrength));
        // The emission rate above scales linearly with strength up to the volume-based maximum or
        // the override rate, while maxParticles still caps how many flames exist at once.
        ps_fire_main.maxParticles = MaxFireParticles;

        //Turn particles to the velocity direction
        if (attachedCollider.attachedRigidbody != null)
        {
            // Velocity at the fire's own position includes the body's spin, so a rotating body
            // tilts its flames too.
            Vector3 velocityAtPt = attachedCollider.attachedRigidbody.GetPointVelocity(ps_fire.transform.position);
            // startRotation is stored in radians, while particle rotation and the angle helper
            // work in degrees, which is why the value is converted both ways.
            ps_fire_main.startRotation = new ParticleSystem.MinMaxCurve(GetFireParticleAngle(ps_fire_main.startRotation.constant * Mathf.Rad2Deg, velocityAtPt) * Mathf.Deg2Rad);

            for (int i = 0; i < ps_fire_particles_count; i++)
            {
                ps_fire_particles[i].rotation = GetFireParticleAngle(ps_fire_particles[i].rotation, velocityAtPt);
            }
        }

        //Emit smoke particles
        float extraParticleDensity = CurrentFireStrength * SmokeParticles_FireStrengthRateFactor;
        SmokeParticlesElapsed += extraParticleDensity * Time.fixedDeltaTime;
        // The counter gains strength * factor per second, so at full strength with factor 1 one
        // smoke puff is placed per second, at the tip of a randomly chosen flame; the counter then
        // restarts at zero.
        if (SmokeParticlesElapsed >= 1f)
        {
            SmokeParticlesElapsed = 0f;

            int index = UnityEngine.Random.Range(0, ps_fire_particles_count);
            ParticleSystem.Particle targetParticle = ps_fire_particles[index];

            ParticleSystem ps = ps_pool_smoke.GetNextAvailable();

            // A null from the pool skips this puff.
            if (ps != null)
            {
                ps.transform.position = GetParticleWorldPos(targetParticle) + GetParticleUpDir(targetParticle) * GetParticleHeight(targetParticle);
            }
        }

        // Writes the edited lifetime, size and rotation back to the system; edits to the buffer
        // copy do not reach the particles without this call.
        ps_fire.SetParticles(ps_fire_particles, ps_fire_particles_count);
    }

    /// <summary>
    /// Turns an angle in degrees toward the average of straight up and the velocity's x and negated
    /// y, ignoring z. Example: velocity (2,0,0) gives a target direction of (1, 0.5) and a target
    /// of about -63 degrees; each call closes 2.5 * fixedDeltaTime of the remaining gap, which is
    /// 5% at 0.02 s.
    /// </summary>
    float GetFireParticleAngle(float currentAngle, Vector3 velocity)
    {
        Vector2 up = Vector2.up;
        Vector2 particleVelocity = new Vector2(velocity.x, -velocity.y);

        Vector2 targetDirection = (up + particleVelocity * ps_fire_ParticleTargetRotVelocityFactor) / 2;
        float targetAngle = Vector2.SignedAngle(Vector2.up, targetDirection);

        return Mathf.LerpAngle(currentAngle, targetAngle, ps_fire_ParticleTargetRotRate * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Creates the fire system as a child with an identity local pose, fits its emission shape to
    /// the collider, and restarts the fire at InitialFireStrength with a fresh protection timer and
    /// smoke counter.
    /// </summary>
    void Ignite()
    {
        ps_fire = PrefabHandler.GetPrefab("Prefabs/Particles/Particles_Fire").GetComponent<ParticleSystem>();
        ps_fire.transform.parent = transform;
        ps_fire.transform.localPosition = Vector3.zero;
        ps_fire.transform.localEulerAngles = Vector3.zero;
        ps_fire.transform.localScale = Vector3.one;
        ps_fire_main = ps_fire.main;
        ps_fire_shape = ps_fire.shape;
        ps_fire_emission = ps_fire.emission;
        ps_fire_particles = new ParticleSystem.Particle[MaxFireParticles];

        ps_fire_main.maxParticles = MaxFireParticles;

        //Configure emission shape
        Vector3 colliderScale = attachedCollider.transform.localScale;

        // An assigned override mesh takes precedence over the collider's type.
        if (OverridePSMesh != null)
        {
            ps_fire_shape.shapeType = ParticleSystemShapeType.Mesh;
            ps_fire_shape.meshShapeType = ParticleSystemMeshShapeType.Edge;
            ps_fire_shape.mesh = OverridePSMesh;
            ps_fire_shape.scale = colliderScale;
        }
        else if (attachedCollider is CapsuleCollider)
        {
            CapsuleCollider capsuleCollider = attachedCollider as CapsuleCollider;
            ps_fire_shape.shapeType = ParticleSystemShapeType.BoxShell;
            ps_fire_shape.boxThickness = Vector3.zero;

            Vector3 colliderPos = capsuleCollider.center;
            ps_fire_shape.position = new Vector3(colliderPos.x * colliderScale.x, colliderPos.y * colliderScale.y, colliderPos.z * colliderScale.z);

            float dimensions = capsuleCollider.radius * 2f;
            // Capsule direction 0, 1 and 2 are its x, y and z axes; the height goes on that axis
            // and the diameter on the other two. Example: radius 0.5 and height 2 along y at unit
            // scale give a 1 x 2 x 1 box, a volume of 2 and a maximum emission of 500 per second.
            switch (capsuleCollider.direction)
            {
                case 0:
                    ps_fire_shape.scale = new Vector3(capsuleCollider.height, dimensions, dimensions);
                    break;
                case 1:
                    ps_fire_shape.scale = new Vector3(dimensions, capsuleCollider.height, dimensions);
                    break;
                case 2:
                    ps_fire_shape.scale = new Vector3(dimensions, dimensions, capsuleCollider.height);
                    break;
            }
            ps_fire_shape.scale = new Vector3(
                ps_fire_shape.scale.x * colliderScale.x + ps_fire_scaleInflateAmount_capsuleCollider,
                ps_fire_shape.scale.y * colliderScale.y + ps_fire_scaleInflateAmount_capsuleCollider,
                ps_fire_shape.scale.z * colliderScale.z + ps_fire_scaleInflateAmount_capsuleCollider);
            ps_volume = ps_fire_shape.scale.x * ps_fire_shape.scale.y * ps_fire_shape.scale.z;
        }
        else if (attachedCollider is BoxCollider)
        {
            BoxCollider boxCollider = attachedCollider as BoxCollider;
            ps_fire_shape.shapeType = ParticleSystemShapeType.BoxShell;
            ps_fire_shape.boxThickness = Vector3.zero;

            Vector3 colliderPos = boxCollider.center;
            ps_fire_shape.position = new Vector3(colliderPos.x * colliderScale.x, colliderPos.y * colliderScale.y, colliderPos.z * colliderScale.z);
            // A unit box at unit scale becomes 1.03 per side, which gives a volume of about 1.09
            // and a maximum emission of about 273 per second.
            ps_fire_shape.scale = new Vector3(
                boxCollider.size.x * colliderScale.x + ps_fire_scaleInflateAmount_boxCollider,
                boxCollider.size.y * colliderScale.y + ps_fire_scaleInflateAmount_boxCollider,
                boxCollider.size.z * colliderScale.z + ps_fire_scaleInflateAmount_boxCollider);
            ps_volume = ps_fire_shape.scale.x * ps_fire_shape.scale.y * ps_fire_shape.scale.z;
        }
        else if (attachedCollider is SphereCollider)
        {
            SphereCollider sphereCollider = attachedCollider as SphereCollider;
            ps_fire_shape.shapeType = ParticleSystemShapeType.Sphere;
            // The radius uses the largest local-scale axis, and the volume below depends only on
            // this radius, so doubling it multiplies the maximum emission by eight.
            ps_fire_shape.radius = sphereCollider.radius * Mathf.Max(colliderScale.x, colliderScale.y, colliderScale.z);
            ps_fire_shape.radiusThickness = 0f;

            Vector3 colliderPos = sphereCollider.center;
            ps_fire_shape.position = new Vector3(colliderPos.x * colliderScale.x, colliderPos.y * colliderScale.y, colliderPos.z * colliderScale.z);
            ps_fire_shape.scale = new Vector3(
                colliderScale.x + ps_fire_scaleInflateAmount_sphereCollider,
                colliderScale.y + ps_fire_scaleInflateAmount_sphereCollider,
                colliderScale.z + ps_fire_scaleInflateAmount_sphereCollider);
            ps_volume = (4.18879032f * Mathf.Pow(ps_fire_shape.radius, 3f));
        }
        else if (attachedCollider is MeshCollider)
        {
            // Mesh shapes leave ps_volume as it was, so the maximum emission comes from its
            // existing value unless the override rate is used.
            MeshCollider meshCollider = attachedCollider as MeshCollider;
            ps_fire_shape.shapeType = ParticleSystemShapeType.Mesh;
            ps_fire_shape.meshShapeType = ParticleSystemMeshShapeType.Edge;
            ps_fire_shape.mesh = meshCollider.sharedMesh;
            ps_fire_shape.scale = colliderScale;
        }

        // This is added after ps_volume is computed, so the extra scale does not change the
        // emission rate.
        ps_fire_shape.scale += ps_fire_shape_AdditionalScale;

        ps_fire_emissionRate_Max = ps_volume * ps_fire_emissionRate_VolumeMultiplier;

        CurrentFireStrength = InitialFireStrength; //The fire is not that strong in the beggining
        FireStrengthInvincibilityTimer = 0f;
        SmokeParticlesElapsed = 0f;

        // One flame is emitted at once, so the next step's buffer read has a flame to place
        // spreading spheres and smoke on.
        ps_fire.Emit(1);
    }

    /// <summary>
    /// Runs a cheap box check first, and runs the per-flame sphere checks only when an unlit
    /// Flammable is inside the box.
    /// </summary>
    void UpdateIgnitionSpreading()
    {
        if (debugBurnSpheres && Application.isEditor)
        {
            gizmos_fireOverlapSpheres.Clear();
        }

        // The box reaches 0.5 beyond the collider bounds on each side and is at least 1 unit
        // across on every axis.
        Vector3 boxExtent = attachedCollider.bounds.extents + Vector3.one * ignitionFirstPassAdditionalSize;
        boxExtent.x = Mathf.Max(0.5f, boxExtent.x);
        boxExtent.y = Mathf.Max(0.5f, boxExtent.y);
        boxExtent.z = Mathf.Max(0.5f, boxExtent.z);

        int count = Physics.OverlapBoxNonAlloc(
            attachedCollider.bounds.center,
            boxExtent, overlapSphere_hits, Quaternion.identity,
             LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
        bool flammableNearby = false;
        for (int i = 0; i < count; i++)
        {
            Flammable flammable = overlapSphere_hits[i].GetComponent<Flammable>();
            if (flammable != null && flammable != this && !flammable.Ignited)
            {
                flammableNearby = true;
                // One unlit neighbour is enough to start the sphere checks, so the remaining hits
                // are skipped.
                break;
            }
        }

        if (flammableNearby)
        {
            // Each flame casts two spheres, so a neighbour overlapped by several spheres is burned
            // once per sphere in the same step.
            for (int i = 0; i < ps_fire_particles_count; i++)
            {
                Vector3 particleWorldPos = GetParticleWorldPos(ps_fire_particles[i]);
                Vector3 particleUpDir = GetParticleUpDir(ps_fire_particles[i]);
                float particleHeight = GetParticleHeight(ps_fire_particles[i]);

                Vector3 detectionPoint_Lower = particleWorldPos + particleUpDir * particleHeight * ps_fire_sizeVsOverlapSphereOrigin_Lower;
                Vector3 detectionPoint_Upper = particleWorldPos + particleUpDir * particleHeight * ps_fire_sizeVsOverlapSphereOrigin_Upper;
                float detectionPointRange_Lower = particleHeight * ps_fire_sizeVsOverlapSphereRadius_Lower;
                float detectionPointRange_Upper = particleHeight * ps_fire_sizeVsOverlapSphereRadius_Upper;

                BurnFlammablesInRange(detectionPoint_Lower, detectionPointRange_Lower);
                BurnFlammablesInRange(detectionPoint_Upper, detectionPointRange_Upper);
            }
        }
    }

    /// <summary>
    /// Divides the particle position by this object's world scale before the fire system's
    /// transform is applied. Because the system is parented with unit local scale, its transform
    /// carries that same scale, so the position ends up rotated and moved but not scaled.
    /// </summary>
    Vector3 GetParticleWorldPos(ParticleSystem.Particle particle)
    {
        return ps_fire.transform.TransformPoint(Vector3.Scale(particle.position,
            new Vector3(1 / transform.lossyScale.x, 1 / transform.lossyScale.y, 1 / transform.lossyScale.z)));
    }

    Vector3 GetParticleUpDir(ParticleSystem.Particle particle)
    {
        // Particle rotation is in degrees around z; rotating up by its negation gives the flame's
        // up direction.
        return (Quaternion.AngleAxis(-particle.rotation, Vector3.forward) * Vector3.up).normalized;
    }

    float GetParticleHeight(ParticleSystem.Particle particle)
    {
        return particle.GetCurrentSize3D(ps_fire).y;
    }

    /// <summary>
    /// The result stays within 0 to 100 and is checked for ignition in this object's next
    /// FixedUpdate; a negative amount cools the object.
    /// </summary>
    public void Burn(float amount)
    {
        currentBurnAmount = Mathf.Clamp(currentBurnAmount + amount, 0f, 100f);
    }

    private void BurnFlammablesInRange(Vector3 origin, float range)
    {
        int count = Physics.OverlapSphereNonAlloc(origin, range, overlapSphere_hits, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            Flammable flammable = overlapSphere_hits[i].GetComponent<Flammable>();
            // Objects that are already burning are still burned; this check only skips this object
            // itself.
            if (flammable != null && flammable != this)
            {
                flammable.Burn(ps_fire_sizeVsBurnRate * Time.fixedDeltaTime);
            }
        }

        if (debugBurnSpheres && Application.isEditor)
        {
            gizmos_fireOverlapSpheres.Add(new Sphere { origin = origin, radius = range });
        }
    }

    /// <summary>
    /// The protection timer and smoke counter are not touched here, because Ignite resets them.
    /// </summary>
    public void ResetIgnition()
    {
        if (ps_fire != null)
        {
            Destroy(ps_fire.gameObject);
        }

        currentBurnAmount = 0f;
        CurrentFireStrength = 0f;
    }

    /// <summary> Copies the ignition state to a new Flammable. (for when a flammable is replaced by another, like hotdog characters)</summary>
    public void TransferFlammableState(Flammable other)
    {
        // Moving the fire under the other object keeps it alive if this object is destroyed later,
        // and keeps the fire's local offset and rotation.
        if (ps_fire != null)
        {
            //parent this to another object to override the lifetime
            Vector3 originalParticleSystemPosition = ps_fire.transform.localPosition;
            Vector3 originalParticleSystemRotation = ps_fire.transform.localEulerAngles;
            ps_fire.transform.parent = other.transform;
            ps_fire.transform.localPosition = originalParticleSystemPosition;
            ps_fire.transform.localEulerAngles = originalParticleSystemRotation;
        }

        // Both objects now refer to the same fire system. The other object uses its own collider
        // and rigidbody for extinguishment and spreading, while the emission shape stays fitted to
        // this object's collider. If there is no fire here, the other object ends up unlit but
        // takes this object's strength and meter.
        other.ps_fire = ps_fire;
        other.ps_fire_main = ps_fire_main;
        other.ps_fire_shape = ps_fire_shape;
        other.ps_fire_emission = ps_fire_emission;
        other.ps_fire_particles = ps_fire_particles;
        other.ps_fire_particles_count = ps_fire_particles_count;
        other.ps_volume = ps_volume;
        other.ps_fire_emissionRate_Max = ps_fire_emissionRate_Max;
        other.MaxFireParticles = MaxFireParticles;
        other.BurnRecoveryRate = BurnRecoveryRate;
        other.FireStrengthRecoveryRate = FireStrengthRecoveryRate;
        other.AccelerationExtinguishmentRateFactor = AccelerationExtinguishmentRateFactor;
        other.AccelerationExtinguishmentRate_Max = AccelerationExtinguishmentRate_Max;
        other.MovementExtinguishmentFactor_IndividualParticleLifetime = MovementExtinguishmentFactor_IndividualParticleLifetime;
        other.SpeedExtinguishmentRateFactor = SpeedExtinguishmentRateFactor;
        other.SpeedExtinguishmentRate_Max = SpeedExtinguishmentRate_Max;
        other.SmokeParticles_FireStrengthRateFactor = SmokeParticles_FireStrengthRateFactor;
        other.OverrideFinalEmissionRate = OverrideFinalEmissionRate;
        other.OverridenFinalEmissionRate = OverridenFinalEmissionRate;
        other.CurrentFireStrength = CurrentFireStrength;
        other.currentBurnAmount = currentBurnAmount;
        other.FireStrengthInvincibilityTimer = FireStrengthInvincibilityTimer;
        other.lastVelocity = lastVelocity;
        other.SmokeParticlesElapsed = SmokeParticlesElapsed;
    }

}
