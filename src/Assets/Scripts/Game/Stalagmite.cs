/*
 * Hangs a rigidbody frozen under its parent until a moving body passes beneath it, then wobbles it
 * and lets it fall. Each physics step casts a ray downward, and a hit on a rigidbody moving fast
 * enough starts a timer. While the timer runs, PrefallTimeVsZRot sets the local Z rotation; when
 * it ends, DropStalagmite unfreezes and unparents the object. A collision with any rigidbody skips
 * the rest of the wobble and drops it at once. Impalement plays a sound, and a world reset
 * restores the frozen, parented state.
 */
using UnityEngine;


public class Stalagmite : MonoBehaviour, IWorldResettable
{
	[Header("Fall Parameters")]
	[SerializeField] private bool FallTriggeringEnabled = true;
	[SerializeField] private float FallTriggerRange     = 10f;
	[SerializeField] private float TriggeringBodyVelocityMagThreshold = 0.5f;

	[Header("Prefall Animation")]
	[SerializeField] private AnimationCurve PrefallTimeVsZRot;
	
	[Header("Audio")]
	[SerializeField] private float ImpaleSpeedVsVolume = 0.25f;
	
	[Header("Debug")]
	[SerializeField] private bool ForceFall;
	
	private Transform stalagmiteBase;
	private Rigidbody rb;
	private NetworkRigidbody nwr;
	private RaycastHit hit;
	private float timeSinceWobbleTriggered;
	private bool wobbleTriggered;
	private Impaler impaler;
	private AudioSource audioSource;
	private Rigidbody detectedRB;


	private void OnDrawGizmos()
	{
		// Gizmos only draw if game running.
		if (impaler != null && FallTriggeringEnabled && timeSinceWobbleTriggered <= 0)
		{
			Gizmos.color = Color.yellow;
			
			Vector3 tipPos = impaler.TipPosition + impaler.TipDirection * 0.5f;
			Vector3 bottomPos = tipPos - transform.up * FallTriggerRange;
			
			Gizmos.DrawLine(tipPos, bottomPos);
		}
	}

	private void Awake()
	{
		stalagmiteBase = transform.parent;
		rb = GetComponent<Rigidbody>();
		nwr = rb.GetComponent<NetworkRigidbody>();
		audioSource = GetComponent<AudioSource>();
		
		impaler = GetComponent<Impaler>();

		impaler.OnImpalement += OnStalagmiteImpale;
	}

	private void Start()
	{
		nwr = rb.GetComponent<NetworkRigidbody>();
	}

	private void FixedUpdate()
	{
		if (transform.parent != null && FallTriggeringEnabled)
		{
			// The ray starts one unit below the pivot and ignores triggers; unparenting in
			// DropStalagmite stops these checks after the fall.
			if (Physics.Raycast(transform.position - transform.up, -transform.up, out hit, FallTriggerRange, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore))
			{
				detectedRB = hit.collider.attachedRigidbody;

				if (detectedRB != null)
				{
					// With the default threshold of 0.5, a body moving at 0.3 passes underneath
					// without starting the wobble.
					if (detectedRB.velocity.magnitude > TriggeringBodyVelocityMagThreshold)
					{
						wobbleTriggered = true;
					}
				}
			}
		}
		
		if (ForceFall)
		{
			ForceFall = false;
			wobbleTriggered = true;
		}
		
		if (wobbleTriggered)
		{
			timeSinceWobbleTriggered += Time.fixedDeltaTime;
			
			// If Duration() is 1 and the fixed step is 0.02, the curve drives about 50 steps
			// before the drop.
			if (timeSinceWobbleTriggered <= PrefallTimeVsZRot.Duration())
				transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, PrefallTimeVsZRot.Evaluate(timeSinceWobbleTriggered));
			else if (wobbleTriggered)
			{
				wobbleTriggered = false;
				
				DropStalagmite();
			}
		}
	}

	private void OnCollisionEnter(Collision other)
	{
		// If hit something, drop stalagmite now rather than waiting for the prefall animation to finish.
		if (other.rigidbody != null)
		{
			// Setting the timer past zero hides the gizmo, and clearing the flag stops FixedUpdate
			// from dropping it a second time.
			timeSinceWobbleTriggered = PrefallTimeVsZRot.Duration();
			wobbleTriggered = false;
			
			DropStalagmite();
		}
	}

	private void DropStalagmite()
	{
		rb.constraints = RigidbodyConstraints.None;
		transform.parent = null;
		
		if (NetworkManager.Instance.IsPlayingOnline && detectedRB != null)
		{
			var otherNWR = detectedRB.GetComponent<NetworkRigidbody>();
			
			// This body's network rigidbody joins the authority list only when the detected body
			// is already in that list.
			if (otherNWR != null && AuthorityHandler.Instance.Authorities.Contains(otherNWR))
				AuthorityHandler.Instance.Authorities.AddDistinct(nwr);
		}
	}
	
	private void OnStalagmiteImpale()
	{
		// At a speed of 2 with the default factor of 0.25, volume is 0.5; any speed of 4 or more
		// clamps to 1.
		audioSource.volume = Mathf.Clamp01(impaler.Velocity.magnitude * ImpaleSpeedVsVolume);
		audioSource.pitch = Random.Range(0.95f, 1.05f);
		audioSource.Play();
	}
	
	void IWorldResettable.OnWorldReset()
	{
		impaler.ResetImpaler();
		// Reparenting turns the downward ray check in FixedUpdate back on.
		transform.parent = stalagmiteBase.transform;
		rb.constraints = RigidbodyConstraints.FreezeAll;
		detectedRB = null;
		timeSinceWobbleTriggered = 0;
		wobbleTriggered = false;
	}
}
