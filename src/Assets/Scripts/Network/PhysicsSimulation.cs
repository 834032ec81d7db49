using UnityEngine;

// Physics stepped by hand while playing online: one network tick is one fixed step (NetworkManager turns autoSimulation off)
public static class PhysicsSimulation
{
	// Fixed steps simulated since the last reset
	public static uint SimulatedTicks { get; private set; }

	public static void ResetPhysics()
	{
		Physics.autoSimulation = false;
		// moves made between ticks (respawns, applied network states) must be seen by queries before the next step
		Physics.autoSyncTransforms = true;
		SimulatedTicks = 0;
	}

	public static void Simulate()
	{
		Physics.Simulate(Time.fixedDeltaTime);
		SimulatedTicks++;
	}
}
