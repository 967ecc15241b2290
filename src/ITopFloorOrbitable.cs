using UnityEngine;

/// <summary>
/// Something objects can orbit: where and how wide the orbit is, and notice when an object starts or
/// stops orbiting it.
/// </summary>
public interface ITopFloorOrbitable
{
	Vector3 GetOrbitLocation();

	Vector3 GetOrbitNormal();

	float GetOrbitRadius();

	Transform GetOrbitable();

	void OnOrbitStart(TopFloorOrbitObject orbit);

	void OnOrbitEnd(TopFloorOrbitObject orbit);
}
