using System;
using UnityEngine;

/// <summary>
/// Air particles at the nozzle: the suction system runs while the vacuum sucks and the blow system
/// while it blows, each emitting in proportion to the vacuum's spin-up.
/// </summary>
[Serializable]
public class KitchenVacuumParticles : SubComponent
{
	public ParticleSystem suctionParticles;
	public ParticleSystem blowParticles;
	public float maxEmissionRate = 30f;

	/// <summary>
	/// Below this spin-up a system is stopped.
	/// </summary>
	private const float MIN_STRENGTH = 0.01f;

	private KitchenVacuum _vacuum;

	public override void Init()
	{
		_vacuum = master as KitchenVacuum;
	}

	public override void Tick()
	{
		// The vacuum speed is signed: positive while sucking, negative while blowing.
		float speed = _vacuum.GetVacuumSpeed();
		float strength = _vacuum.GetVacuumSpeedModifier();
		UpdateParticles(suctionParticles, speed > 0f ? strength : 0f);
		UpdateParticles(blowParticles, speed < 0f ? strength : 0f);
	}

	private void UpdateParticles(ParticleSystem particles, float strength)
	{
		// A vacuum may have only one of the two systems.
		if (particles == null)
		{
			return;
		}

		ParticleSystem.EmissionModule emission = particles.emission;
		emission.rateOverTimeMultiplier = maxEmissionRate * strength;

		if (strength > MIN_STRENGTH)
		{
			if (!particles.isPlaying)
			{
				particles.Play();
			}
		}
		else if (particles.isPlaying)
		{
			particles.Stop();
		}
	}
}
