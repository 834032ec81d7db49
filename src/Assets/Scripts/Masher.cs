using UnityEngine;

/// <summary>
/// Piston driven by a ConfigurableJoint spring whose target follows a normalized curve that loops
/// over its duration.
/// </summary>
public class Masher : MonoBehaviour, IWorldResettable
{
	[Header ("Masher Parts")]
	[SerializeField] GameObject Box;
	[SerializeField] GameObject MasherEnd;
	[SerializeField] GameObject MasherShaft;
	[SerializeField] ConfigurableJoint MasherJoint;

	[SerializeField] bool HasSpikes = false;

	[Header("Properties")]
	[SerializeField] float MashingLength = 2; // How far it goes down when fully extended
	[SerializeField] float MasherSpring = 5000; // Spring constant
	[SerializeField] float MasherDamper = 10; // Damper constant
	private const float MasherVerticalOffset = 0.47f;

	[SerializeField] bool RaycastCalculateMashingLength;
	[SerializeField] AnimationCurve NormalizedLengthVsTime;
	[SerializeField] float NormalizedStartTime;
	private float elapsed;
	private const float RaycastCalculationOffset = 0.135f; // The distance whereby when a masher is colliding with anything, it calculates is slightly longer than it should be.

	[Header("Audio")]
    [SerializeField] private AudioSource masherAudioSource;
    [SerializeField] private float masherLaunchSoundStartTime;
    private bool masherLaunchSoundPlayed = false;

    private void OnDrawGizmosSelected()
	{
		if (!Application.isPlaying)
		{
			// Editor preview of full extension while selected and not playing.
			MasherShaft.transform.localScale = new Vector3(1, MashingLength + 0.5f, 1);
			MasherEnd.transform.localPosition = new Vector3(0, -0.14f, 0);
			Box.transform.localPosition = Vector3.zero;
		}
	}

	private void OnValidate()
	{
		// Turn on and off spikes
		bool spikesActive = HasSpikes;
		Spikes spikes = GetComponentInChildren<Spikes>(true); // Child must be active before this happens or will break
		spikes.gameObject.SetActive(spikesActive);

		// Calculate the max length of the piston with raycasting
		if (RaycastCalculateMashingLength)
		{
			// Acts as a one-shot inspector button: it clears itself so the raycast runs once per
			// tick.
			RaycastCalculateMashingLength = false;

			RaycastHit hitInfo;
			if (Physics.Raycast(transform.position, -transform.up, out hitInfo, 100f, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore) && hitInfo.distance < 100f)
			{
				// A hit at distance 3 gives a length of 2.865.
				MashingLength = hitInfo.distance - RaycastCalculationOffset;
			}
		}
	}

	private void Awake()
	{
		bool spikesActive = HasSpikes;
		Spikes spikes = GetComponentInChildren<Spikes>(true); // Child must be active before this happens or will break
		spikes.gameObject.SetActive(spikesActive);
	}

	private void FixedUpdate()
	{
		// Inside FixedUpdate, Time.deltaTime returns the fixed step. Past the curve's duration the
		// cycle restarts and the launch sound is re-armed.
		elapsed += Time.deltaTime;
		if (elapsed > NormalizedLengthVsTime.Duration())
		{
			elapsed = 0f;
			masherLaunchSoundPlayed = false;
		}
        SetMasherNormalizedLength(NormalizedLengthVsTime.Evaluate(elapsed));
        // Plays the launch sound at most once per cycle.
        if(elapsed > masherLaunchSoundStartTime && !masherLaunchSoundPlayed)
        {
            masherAudioSource.Play();
            masherLaunchSoundPlayed = true;
        }
	}

    // Sets the position of the masher and updates joint properties
    private void SetMasherNormalizedLength(float normalizedLength)
	{
		// Update joint
		MasherJoint.linearLimit = new SoftJointLimit() { limit = MashingLength / 2 };
		// The limit is ±L/2 and the target (n - 0.5)·L spans -L/2..+L/2 for n in 0..1. With L = 2,
		// n = 0 gives -1 and n = 1 gives +1.
		MasherJoint.anchor = new Vector3(0, (MashingLength / 2) - MasherVerticalOffset, 0);
		// maximumForce is float.MaxValue, so the drive is never force-capped.
		MasherJoint.yDrive = new JointDrive() { positionSpring = MasherSpring, positionDamper = MasherDamper, maximumForce = float.MaxValue };
		MasherJoint.targetPosition = new Vector3(0, ((
			normalizedLength
			- 0.5f
			) * MashingLength), 0);
	}

	void IWorldResettable.OnWorldReset()
	{
		// The start phase wraps into one cycle, e.g. start 5 with duration 2 gives 1.
		elapsed = NormalizedStartTime % this.NormalizedLengthVsTime.Duration();

		var normalizedLength = this.NormalizedLengthVsTime.Evaluate(elapsed);

		// Update visuals
		MasherEnd.transform.localPosition = new Vector3(0, -normalizedLength, 0);

		// Set start of masher mash at Level play beginning 
		SetMasherNormalizedLength(normalizedLength);

		// Reset masher sound
		masherAudioSource.Stop();
		masherLaunchSoundPlayed = false;
    }
}
