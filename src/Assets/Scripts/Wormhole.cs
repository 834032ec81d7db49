/*
 * Runs a wormhole that spins, pulls nearby rigidbodies toward itself, swallows objects carrying a
 * WormholeSuckableMesh and then plays a closing sequence once every player is captured. Update
 * eases rotation and squash/stretch toward targets, fires random rays that disturb particle
 * spawners, and loops the idle light. The suck-in, close and entry coroutines (run through MEC
 * Timing) only change those targets, rates and flags. wormholeClosed, applySuctionForce and
 * squashStretchTargetFactor are shared between Update, FixedUpdate and the coroutines. Enabling
 * the object runs the entry animation, and OnWorldReset returns everything to the idle state.
 */
using System;
using System.Collections.Generic;
using Deform;
using MEC;
using UnityEngine;
using UnityEngine.Serialization;

public class Wormhole : MonoBehaviour, IWorldResettable
{
    private static Wormhole _instance;
    [HeaderAttribute("Model rotation")] [SerializeField]
    private MeshRenderer model;

    [SerializeField] private Transform rotationTransform;
    [SerializeField] private float IdleRotRate = 200f;
    [SerializeField] private float SuckInRotRate = 400f;
    [SerializeField] private float CloseRotRate = 400f;
    [SerializeField] private float OpenRotRate = 400f;
    [SerializeField] private float RotAccelRate = 200f;
    /// <summary>
    /// Eased toward targetRotRate in Update at RotAccelRate per second, so a change of target ramps
    /// the spin instead of snapping it.
    /// </summary>
    [SerializeField] private float currentRotRate;
    [SerializeField] private float targetRotRate;

    private SphereCollider suckInCollider;
    [HeaderAttribute("Particles")]
    [SerializeField] private ParticleSystem ps_suckInParticles;
    [SerializeField] private float ps_emissionRate_Idle;
    [SerializeField] private float ps_emissionRate_Closing;
    [SerializeField] private ParticleSystemForceField psff_frontAttractor_Idle;
    [SerializeField] private ParticleSystemForceField psff_frontAttractor_Closing;
    [SerializeField] private Collider particleKiller;
    
    [HeaderAttribute("Suck In attraction force")]
    [SerializeField] private AnimationCurve attractorForceVsDistance;
    
    private bool applySuctionForce;

    /// <summary>
    /// Reusable buffer for the suction overlap query; only the first 64 hits in a physics step
    /// receive force.
    /// </summary>
    private readonly Collider[] attractedColliders = new Collider[64];

    [HeaderAttribute("Suck In Deformers")]
    public List<Deformer> SuckInDeformers;

    [SerializeField] private AnimationCurve suckInDepthAnim;

    [HeaderAttribute("Suck In anim (squash/stretch)")]
    [SerializeField]
    private AnimationCurve SquashStretchAnim_TimeVsFactor;

    /// <summary>
    /// Shared target for the deformer's factor: written by Update's idle loop or by whichever
    /// suck-in or close coroutine is running, and followed by Update at squashStretchTargetRate per
    /// second.
    /// </summary>
    [SerializeField] private float squashStretchTargetFactor;
    [HeaderAttribute("Suck In anim")]
    [SerializeField] private float suckInFinalDepth = 3f;
    [SerializeField] private float suckInRbSlowdownRate = 18f;
    [SerializeField] private AnimationCurve SquashStretchIdleAnim_TimeVsFactor;
    [SerializeField] private float squashStretchTargetRate = 0.5f;
    private SquashAndStretchDeformer deformer_squashStretch;
    private float squashStretchIdleElapsed;

    [HeaderAttribute("Closing anim")]
    [SerializeField]
    private AnimationCurve SquashStretchCloseAnim_TimeVsFactor;

    [SerializeField] private Transform ScaleTransform;
    [SerializeField] private AnimationCurve ScaleCloseAnim_TimeVsScale;
    [SerializeField] private CameraTarget cameraTarget;
    [SerializeField] private ParticleSystem ps_closing;

    [HeaderAttribute("Particle disturbing (via raycast)")]
    [SerializeField] private float raycastStartOffset;

    [SerializeField] private float raycastSpreadMin;
    [SerializeField] private float raycastSpreadMax;
    [SerializeField] private float raycastDistance;
    [SerializeField] private float raycastsPerSecond_Idle;
    [SerializeField] private float raycastsPerSecond_SuckIn;
    [SerializeField] private float raycastsPerSecond_Closing;
    [SerializeField] private float raycastsPerSecond_Opening;
    /// <summary>
    /// Rate Update actually uses; the idle, suck-in, closing and opening values are copied into it
    /// as the phase changes.
    /// </summary>
    [SerializeField] private float raycastsPerSecond_Current;
    /// <summary>
    /// Reusable buffer for each disturbance ray; a ray only processes up to 10 hits.
    /// </summary>
    private readonly RaycastHit[] raycastHits = new RaycastHit[10];
    private float raycastElapsed;

    [HeaderAttribute("Light anim")]
    [SerializeField]
    private Light light;

    [SerializeField] private AnimationCurve LightIntensityAnim_Idle;
    [SerializeField] private AnimationCurve LightIntensityAnim_Close;
    [SerializeField] private AnimationCurve LightIntensityAnim_Sparkle;
    private float lightAnimElapsed;

    [HeaderAttribute("Sound Effects")]
    [SerializeField] private AudioClip se_wormholeIdle;

    [SerializeField] private AudioClip se_wormholeClose;
    private AudioSource audioSource;
    
    [HeaderAttribute("Open anim")]
    [SerializeField]
    private AnimationCurve OpenAnim_Scale;

    [SerializeField] private AnimationCurve OpenAnim_LightIntensity;
    private CoroutineHandle ch_open;

    /// <summary>
    /// True while opening or closing or after closing; it blocks new suck-ins, stops Close from
    /// starting and stops Update from driving the light.
    /// </summary>
    private bool wormholeClosed;
    private CoroutineHandle ch_close;
    /// <summary>
    /// Objects already being swallowed, so a second trigger contact from the same mesh is ignored.
    /// </summary>
    private readonly List<WormholeSuckableMesh> suckedInObjects = new List<WormholeSuckableMesh>();

    /// <summary>
    /// Handles of the running suck-in coroutines; IsSuckingIn scans them and _close waits until
    /// none are running.
    /// </summary>
    private readonly List<CoroutineHandle> ch_suckInObjects = new List<CoroutineHandle>();

    public static Wormhole Instance
    {
        get
        {
            // Looked up lazily on first access and cached, so callers don't need to assign it.
            if (_instance == null) _instance = (Wormhole) FindObjectOfType(typeof(Wormhole));

            return _instance;
        }
    }

    public bool IsClosing => ch_close.IsRunning;
    public bool IsOpening => ch_open.IsRunning;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        // The suction curve's time axis is distance, so its Duration() serves as the reach of the
        // pull.
        var animatedRange = attractorForceVsDistance.Duration();
        // Awake doesn't run for gizmo drawing in the editor, so the collider is fetched here when
        // missing.
        if (suckInCollider == null)
        {
            suckInCollider = GetComponent<SphereCollider>();
        }
        Gizmos.DrawWireSphere(suckInCollider.bounds.center, animatedRange);
    }

    public bool IsSuckingIn
    {
        get
        {
            foreach (var ch in ch_suckInObjects)
                if (ch.IsRunning)
                    return true;
            return false;
        }
    }

    private void Awake()
    {
        suckInCollider = GetComponent<SphereCollider>();
        audioSource = GetComponent<AudioSource>();
        deformer_squashStretch = GetComponentInChildren<SquashAndStretchDeformer>();
        // Starts near zero so the deformer eases in from almost no squash.
        deformer_squashStretch.Factor = 0.01f;
    }

    private void OnEnable()
    {
        // Every enable replays the opening sequence.
        EntryAnim();
    }

    private void Update()
    {
        currentRotRate = Mathfx.MoveTowards(currentRotRate, targetRotRate, RotAccelRate * Time.deltaTime);

        // Per-second rate times frame time gives the degrees to add around local z this frame.
        rotationTransform.transform.localEulerAngles += new Vector3(0, 0, currentRotRate * Time.deltaTime);

        // The idle squash/stretch loop only runs when no coroutine is driving the target factor.
        if (!IsSuckingIn && !IsClosing && !IsOpening)
        {
            squashStretchIdleElapsed += Time.deltaTime;
            // Wraps the loop time; with a 2-second curve, an elapsed time of 2.1 becomes 0.1.
            if (squashStretchIdleElapsed > SquashStretchIdleAnim_TimeVsFactor.Duration())
                squashStretchIdleElapsed -= SquashStretchIdleAnim_TimeVsFactor.Duration();
            squashStretchTargetFactor = SquashStretchIdleAnim_TimeVsFactor.Evaluate(squashStretchIdleElapsed);
        }

        deformer_squashStretch.Factor = Mathfx.MoveTowards(deformer_squashStretch.Factor, squashStretchTargetFactor,
            squashStretchTargetRate * Time.deltaTime);


// Particle disturbing
        raycastElapsed += Time.deltaTime;
        var raycastTimeBetweenOps = 1f / raycastsPerSecond_Current;
        // Catches up on every ray owed since the last frame: at 20 per second (0.05 s apart) and
        // 0.12 s accumulated, 2 rays are cast and 0.02 s is carried over. When the rate is 0, the
        // spacing is infinite, so no rays are cast.
        var nbRaycasts = (int) (raycastElapsed / raycastTimeBetweenOps);
        if (raycastElapsed >= raycastTimeBetweenOps) raycastElapsed %= raycastTimeBetweenOps;

        for (var i = 0; i < nbRaycasts; i++)
        {
            // Rays start raycastStartOffset behind the wormhole along its forward axis.
            var ray = new Ray {origin = transform.position - raycastStartOffset * transform.forward};

            var theta = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
            var phi = UnityEngine.Random.Range(raycastSpreadMin, raycastSpreadMax);
            // A random point on the unit circle in local xy with -phi in z, once normalized, gives
            // a cone opening toward local -z; a larger phi narrows it, and phi = 1 is 45 degrees
            // off that axis.
            ray.direction = new Vector3(Mathf.Cos(theta), Mathf.Sin(theta), -phi);
            ray.direction = transform.TransformDirection(ray.direction.normalized);
            Debug.DrawRay(ray.origin, ray.direction * raycastDistance);

            var nbHits = Physics.RaycastNonAlloc(ray, raycastHits, raycastDistance, LayerHelper.DefaultMask,
                QueryTriggerInteraction.Ignore);
            for (var j = 0; j < nbHits; j++)
            {
                var spawn = raycastHits[j].collider.GetComponent<SpawnParticlesOnDisturbed>();
                // The hit object is told where it was struck and gets the reversed ray direction
                // as the disturbance direction.
                if (spawn != null) spawn.Disturb(raycastHits[j].point, -ray.direction);
            }
        }

        // While closed or opening, the coroutines own the light intensity.
        if (!wormholeClosed)
        {
            lightAnimElapsed += Time.deltaTime;
            light.intensity = LightIntensityAnim_Idle.EvaluateLooped(lightAnimElapsed);
        }
    }

    private void FixedUpdate()
    {
        if (applySuctionForce)
        {
// Apply suction force on rigidbodies near the sphere.
            var animatedRange = attractorForceVsDistance.Duration();
            var colliderCenter = suckInCollider.bounds.center;

            // Triggers are ignored, so only solid colliders on the default mask are pulled.
            var nbDetected = Physics.OverlapSphereNonAlloc(colliderCenter, animatedRange,
                attractedColliders, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
            for (var i = 0; i < nbDetected; i++)
            {
                var col = attractedColliders[i];
                var rb = col.attachedRigidbody;
                // A rigidbody with several colliders in range is pushed once per collider.
                if (rb != null)
                {
                    var otherColliderCenter = col.bounds.center;
                    var direction = (colliderCenter - otherColliderCenter).normalized;
                    var distance = Vector3.Distance(colliderCenter, otherColliderCenter);
                    // The force magnitude is read from the curve at the distance between collider
                    // centers, and it is applied toward the wormhole at the other collider's
                    // center.
                    var wantedForce = attractorForceVsDistance.Evaluate(distance);
                    rb.AddForceAtPosition(wantedForce * direction, otherColliderCenter);
                }
            }
        }
    }

    void IWorldResettable.OnWorldReset()
    {
        // Stops swallowing and closing mid-animation before the idle state is restored; the entry
        // coroutine is left alone.
        foreach (var ch in ch_suckInObjects) Timing.KillCoroutines(ch);
        ch_suckInObjects.Clear();
        Timing.KillCoroutines(ch_close);
        suckedInObjects.Clear();

        wormholeClosed = false;
        currentRotRate = IdleRotRate;
        targetRotRate = IdleRotRate;

        deformer_squashStretch.Factor = 0f;
        squashStretchTargetFactor = 0f;
        squashStretchIdleElapsed = 0f;
        var emission = ps_suckInParticles.emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(ps_emissionRate_Idle);
        psff_frontAttractor_Idle.gameObject.SetActive(true);
        psff_frontAttractor_Closing.gameObject.SetActive(false);
        ps_closing.gameObject.SetActive(false);
        ScaleTransform.localScale = Vector3.one;
        cameraTarget.TrackingEnabled = false;
        // Re-enabled because the end of the closing sequence disables it.
        particleKiller.enabled = true;

        raycastsPerSecond_Current = raycastsPerSecond_Idle;

        applySuctionForce = true;
        lightAnimElapsed = 0f;

        audioSource.Stop();
        audioSource.loop = true;
        audioSource.clip = se_wormholeIdle;
        audioSource.Play();
    }

    private void OnTriggerEnter(Collider col)
    {
        // No objects are taken while closed or while the entry animation runs.
        if (wormholeClosed || IsOpening) return;
        if (col.isTrigger) return;
        if (col.attachedRigidbody == null) return;

        var suckableMesh =
            col.attachedRigidbody.GetComponentInChildren<WormholeSuckableMesh>(true);
        if (suckableMesh != null)
        {
            SuckIn(suckableMesh);
        }
    }

    private void SuckIn(WormholeSuckableMesh suckableMesh)
    {
        if (suckedInObjects.Contains(suckableMesh)) return;
        suckedInObjects.AddDistinct(suckableMesh);

        // Finished handles are dropped before a new one is added, so the list doesn't keep
        // growing.
        ch_suckInObjects.RemoveAll(ch => !ch.IsRunning);
        // CancelWith ties the coroutine to this game object.
        var ch = Timing.RunCoroutine(_suckIn(suckableMesh).CancelWith(gameObject));
        ch_suckInObjects.Add(ch);
    }

    private IEnumerator<float> _suckIn(WormholeSuckableMesh suckableMesh)
    {
        // Waits a frame before taking over the object.
        yield return Timing.WaitForOneFrame;

        // The velocity is captured in wormhole space before OnSuckedIn listeners run, and it
        // becomes the drift the loop then damps.
        var suckableVelocity_Local = transform.InverseTransformVector(suckableMesh.OriginalRigidbody.velocity);

        suckableMesh.OnSuckedIn?.Invoke(this);

        Vector3 suckableLocalPos;
        // When every player is captured, the level is completed and this wormhole becomes the only
        // tracked camera target.
        if (Player.WormholeCapturedPlayerCount >= Player.PlayerCount)
        {
            if (GameManagerStory.Instance != null)
                GameManagerStory.Instance.CompleteLevel();

            foreach (var t in CameraTarget.All) t.TrackingEnabled = false;

            cameraTarget.TrackingEnabled = true;
        }

        targetRotRate = SuckInRotRate;
        raycastsPerSecond_Current = raycastsPerSecond_SuckIn;

        suckableLocalPos = transform.InverseTransformPoint(suckableMesh.transform.position);
        var initialDepth = suckableLocalPos.z;
        var elapsed = 0f;

        // The loop lasts as long as the longer of the depth and squash/stretch curves.
        var duration = Mathf.Max(suckInDepthAnim.Duration(), SquashStretchAnim_TimeVsFactor.Duration());
        do
        {
            elapsed += Time.deltaTime;
            suckableVelocity_Local.x = Mathfx.MoveTowards(
                suckableVelocity_Local.x, 0, suckInRbSlowdownRate * Time.deltaTime);
            suckableVelocity_Local.y = Mathfx.MoveTowards(
                suckableVelocity_Local.y, 0, suckInRbSlowdownRate * Time.deltaTime);
            // Depth is set directly from the curve below, so velocity only drifts the object in
            // local xy.
            suckableVelocity_Local.z = 0;

            suckableLocalPos = transform.InverseTransformPoint(suckableMesh.transform.position);
            var xyDistFromCenter = Mathf.Abs(new Vector2(suckableLocalPos.x, suckableLocalPos.y).magnitude);
            var xyAngle = Vector2.Angle(suckableLocalPos.normalized, suckableVelocity_Local);
            // Outside the collider's radius and moving outward (within 90 degrees of its position
            // direction), the xy velocity is mirrored off the inward normal. At local position
            // (1.2, 0) with radius 1 and velocity (3, 0), the reflection gives (-3, 0).
            if (xyDistFromCenter >= suckInCollider.radius && xyAngle <= 90)
            {
                suckableVelocity_Local = Vector2.Reflect(suckableVelocity_Local, -suckableLocalPos.normalized);
            }
            var suckableVelocity_World = transform.TransformVector(suckableVelocity_Local);
            suckableMesh.transform.position += suckableVelocity_World * Time.deltaTime;

            suckableLocalPos = transform.InverseTransformPoint(suckableMesh.transform.position);
            // Depth goes from the starting z to suckInFinalDepth as the curve goes from 0 to 1,
            // whatever xy drift happened this frame.
            suckableLocalPos.z = Mathf.Lerp(initialDepth, suckInFinalDepth, suckInDepthAnim.Evaluate(elapsed));
            suckableMesh.transform.position = transform.TransformPoint(suckableLocalPos);

            squashStretchTargetFactor = SquashStretchAnim_TimeVsFactor.Evaluate(elapsed);

            yield return Timing.WaitForOneFrame;
        } while (elapsed < duration);

        suckableMesh.Hide();
        // Restarts the idle squash loop from its start once this object is gone.
        squashStretchIdleElapsed = 0f;
        raycastsPerSecond_Current = raycastsPerSecond_Idle;

        // The last player's suck-in starts the close once its own animation ends.
        if (Player.WormholeCapturedPlayerCount >= Player.PlayerCount) Close();
    }

    public void Close()
    {
        // Ignored while already closing, once closed and during the entry animation, which also
        // sets wormholeClosed.
        if (ch_close.IsRunning || wormholeClosed) return;

        ch_close = Timing.RunCoroutine(_close().CancelWith(gameObject));
    }

    private IEnumerator<float> _close()
    {
        yield return Timing.WaitForOneFrame;

        // Set before waiting so new trigger contacts are refused while the current suck-ins
        // finish.
        wormholeClosed = true;

        // Closing visuals wait until every running suck-in has hidden its object.
        while (IsSuckingIn)
        {
            yield return Timing.WaitForOneFrame;
        }

        var emission = ps_suckInParticles.emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(ps_emissionRate_Closing);
        psff_frontAttractor_Idle.gameObject.SetActive(false);
        psff_frontAttractor_Closing.gameObject.SetActive(true);

        targetRotRate = CloseRotRate;
        raycastsPerSecond_Current = raycastsPerSecond_Closing;

        lightAnimElapsed = 0f;

        audioSource.Stop();
        audioSource.loop = false;
        audioSource.clip = se_wormholeClose;
        audioSource.Play();

        // The shrink lasts as long as the longer of the squash and scale curves.
        var duration = Mathf.Max(SquashStretchCloseAnim_TimeVsFactor.Duration(), ScaleCloseAnim_TimeVsScale.Duration());
        var elapsed = 0f;
        do
        {
            elapsed += Time.deltaTime;
            squashStretchTargetFactor = SquashStretchCloseAnim_TimeVsFactor.Evaluate(elapsed);
            ScaleTransform.localScale = Vector3.one * ScaleCloseAnim_TimeVsScale.Evaluate(elapsed);
            light.intensity = LightIntensityAnim_Close.Evaluate(elapsed);
            // A uniform scale s has magnitude s times the square root of 3, so suction stops once
            // s drops below about 0.173; for example, 0.17 gives about 0.294.
            if (ScaleTransform.localScale.magnitude < 0.3f) applySuctionForce = false;

            yield return Timing.WaitForOneFrame;
        } while (elapsed < duration);

        ps_closing.gameObject.SetActive(true);

        // With no ray rate and no emission, the wormhole goes quiet while the sparkle plays.
        raycastsPerSecond_Current = 0f;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(0);
        psff_frontAttractor_Closing.gameObject.SetActive(false);
        particleKiller.enabled = false;

        elapsed = 0f;
        duration = LightIntensityAnim_Sparkle.Duration();
        do
        {
            elapsed += Time.deltaTime;
            light.intensity = LightIntensityAnim_Sparkle.Evaluate(elapsed);

            yield return Timing.WaitForOneFrame;
        } while (elapsed < duration);

        // The extra wait keeps IsClosing true for 0.75 s after the sparkle.
        yield return Timing.WaitForSeconds(0.75f);
    }


    private void EntryAnim()
    {
        // Restarting stops any entry animation still running so that two can't fight over scale
        // and light.
        Timing.KillCoroutines(ch_open);
        ch_open = Timing.RunCoroutine(_entryAnim().CancelWith(gameObject));
    }

    private IEnumerator<float> _entryAnim()
    {
        ScaleTransform.localScale = Vector3.zero;
        model.enabled = false;
        applySuctionForce = false;
        suckInCollider.enabled = false;
        // The first part hides the wormhole and turns off suction and trigger contact before
        // anything is shown.
        audioSource.FadeVolume(0f, 1f, 0.5f);

        yield return Timing.WaitForOneFrame;

        // Marked closed during opening so that Close, OnTriggerEnter and Update's idle light all
        // stay out.
        wormholeClosed = true;
        var emission = ps_suckInParticles.emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(0);
        // Clears leftover particles so the opening starts empty.
        ps_suckInParticles.Clear();
        psff_frontAttractor_Idle.gameObject.SetActive(true);
        psff_frontAttractor_Closing.gameObject.SetActive(false);

        targetRotRate = OpenRotRate;
        raycastsPerSecond_Current = raycastsPerSecond_Opening;
        audioSource.Stop();
        audioSource.loop = true;
        audioSource.clip = se_wormholeIdle;
        audioSource.Play();

        var elapsed = 0f;
        var duration = Mathf.Max(OpenAnim_Scale.Duration(), OpenAnim_LightIntensity.Duration());
        do
        {
            elapsed += Time.deltaTime;
            ScaleTransform.localScale = Vector3.one * OpenAnim_Scale.Evaluate(elapsed);
            // The model appears once the scale magnitude reaches 0.1, which is a uniform scale of
            // about 0.058.
            if (ScaleTransform.localScale.magnitude >= 0.1f) model.enabled = true;
            light.intensity = OpenAnim_LightIntensity.Evaluate(elapsed);

            yield return Timing.WaitForOneFrame;
        } while (elapsed < duration);


        // The idle state is restored only after both opening curves have finished.
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(ps_emissionRate_Idle);
        raycastsPerSecond_Current = raycastsPerSecond_Idle;
        particleKiller.enabled = true;
        wormholeClosed = false;
        applySuctionForce = true;
        suckInCollider.enabled = true;
        targetRotRate = IdleRotRate;
        // The idle light loop restarts from its beginning.
        lightAnimElapsed = 0f;
    }
}
