using UnityEngine;

/// <summary>
/// A particle burst that grows with a strength, such as an impact speed. Assets reference the
/// prefab; CreateInstance makes the scene copy that emits.
/// </summary>
public class StrengthBasedParticleSystem : MonoBehaviour
{
	public ParticleSystem particles;
	/// <summary>
	/// Number of particles emitted for a strength.
	/// </summary>
	public AnimationCurve countByStrength;

	public StrengthBasedParticleSystem CreateInstance(Transform parent)
	{
		return Instantiate(this, parent);
	}

	public void Emit(Vector3 position, Quaternion rotation, float strength)
	{
		transform.SetPositionAndRotation(position, rotation);
		int count = Mathf.RoundToInt(countByStrength.Evaluate(strength));
		if (count > 0)
		{
			particles.Emit(count);
		}
	}
}
