using UnityEngine;

// The bubbles a player breathes out of the mouth while under water
public class BubbleParticles : MonoBehaviour
{
	private ParticleSystem ps;

	private void Awake()
	{
		// Passing true also finds a particle system on an inactive child.
		ps = GetComponentInChildren<ParticleSystem>(true);
		if (ps != null)
			SetEmissionEnabled(false);
	}

	public void SetEmissionEnabled(bool emissionEnabled)
	{
		if (ps == null)
			return;

		var emission = ps.emission;
		emission.enabled = emissionEnabled;
		// Play(true) also starts child systems when emission is turned on while nothing is being
		// emitted.
		if (emissionEnabled && !ps.isEmitting)
			ps.Play(true);
	}

	// Stops the bubbles and clears those already out (on respawn)
	public void ResetEmission()
	{
		if (ps == null)
			return;

		ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		var emission = ps.emission;
		emission.enabled = false;
	}
}
