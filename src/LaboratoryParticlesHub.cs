/*
 * ScriptableObject asset holding laboratory particle systems, where the hit effect for a fluid
 * component type is looked up in ingredientHitParticles.
 */
using UnityEngine;

[CreateAssetMenu]
public class LaboratoryParticlesHub : ParticlesHub
{
	public BreakVialParticles vialBreakParticleSystem;
	public StrengthBasedParticleSystem vialBreakParticles;
	
	[System.Serializable]
	public class HitParticlesInfo
	{
		public LabFluidComponentType componentType;
		public StrengthBasedParticleSystem particles;
	}

	public HitParticlesInfo[] ingredientHitParticles;

	public StrengthBasedParticleSystem GetHitParticlesForComponent(LabFluidComponentType componentType)
	{
		for (int i = 0; i < ingredientHitParticles.Length; i++)
		{
			HitParticlesInfo hitParticlesInfo = ingredientHitParticles[i];
			if (hitParticlesInfo.componentType == componentType)
			{
				return hitParticlesInfo.particles;
			}
		}

		// The first entry with a matching type wins; when none matches, or the array is empty, the
		// vial-break particles are used instead.
		return vialBreakParticles;
	}
}
