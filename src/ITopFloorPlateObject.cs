using UnityEngine;

/// <summary>
/// Food or drink that can sit on a plate and be consumed.
/// </summary>
public interface ITopFloorPlateObject
{
	GameObject GetGameObject();

	float GetEatingParticlesScale();

	Transform GetAnimatedTransform();

	Transform GetEyesPivotTransform();

	bool IsItemReady();

	void StartConsuming(Transform eatingPivot, bool autoConsume);

	void StopConsuming();

	TopFloorPlateObjectType GetPlateObjectType();

	bool IsTouched();
}
