using UnityEngine;

/// <summary>
/// A body clogged in the vacuum nozzle; Suction is called every frame it stays there, with the
/// nozzle tip position and direction.
/// </summary>
public interface ISuctionable
{
	void Suction(Vector3 position, Vector3 direction);
}
