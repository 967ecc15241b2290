/*
 * Singleton that collects every Rail in the scene on Start and resolves movement along rails.
 * Movement info without a rail is first attached to the rail closest to its position and marked as
 * looping or not before the rail resolves it.
 */
using UnityEngine;

public class RailManager : SingleBehaviour<RailManager> 
{
	private Rail[] _rails;

	// Use this for initialization
	void Start () 
	{
		_rails = GameObject.FindObjectsOfType<Rail>();
	}

	public RailMovementInfo ResolveRailMovement(RailMovementInfo railMovementInfo, Vector2 movementDirection, Vector3 forward)
	{
		if(railMovementInfo.rail == null)
		{
			railMovementInfo.rail = ClosestRailToPosition(railMovementInfo.position);
			railMovementInfo.time = Mathf.NegativeInfinity;
			railMovementInfo.railIsLoop = railMovementInfo.rail.IsRailLooping();
		}

		var result = railMovementInfo.rail.ResolveRailMovement(railMovementInfo, movementDirection, forward);

		return result;
	}

	/// <summary>
	/// Linear scan over all rails; on a tie the earlier rail wins, and it returns null when there
	/// are no rails.
	/// </summary>
	private Rail ClosestRailToPosition(Vector3 position)
	{
		Rail closestRail = null;
		float closestRailDist = Mathf.Infinity;

		for(int i = 0; i < _rails.Length; i++)
		{
			var rail = _rails[i];
			float dist = rail.DistanceToPosition(position);
			if(dist < closestRailDist)
			{
				closestRailDist = dist;
				closestRail = rail;
			}
		}

		return closestRail;
	}
}
