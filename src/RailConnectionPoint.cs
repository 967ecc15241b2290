/*
 * Joins rails at given times along each one. On Start it registers itself with every referenced
 * rail and builds a movement multiplier from the first rail's direction divided by half the path
 * length through the connection positions. GetFollowingRailInDirection then hands out the next
 * rail that is not the current one.
 */
using UnityEngine;
using System;

public class RailConnectionPoint : MonoBehaviour 
{
	[SerializeField]
	public AnimationCurve transitionCurve;

	[HideInInspector]
	public Vector2 movementMultiplier = new Vector2(1f, 0f);

	[Serializable]
	public class RailConnectionInfo
	{
		public Rail rail;
		public float time;
		[HideInInspector]
		public float distance;

		public Vector3 GetGizmoPosition()
		{
			// With no rail set, gizmos use a fixed point straight above the origin instead of
			// failing.
			if(rail == null)
				return Vector3.up * 666f;

			return rail.GetGizmoPosition(time);
		}
		
		public Vector3 GetGizmoPositionAtTime(float t)
		{
			return rail.GetGizmoPosition(t);
		}

		public Vector3 GetPosition()
		{
			return rail.GetPosition(time);
		}
	}

	[SerializeField]
	public RailConnectionInfo[] connections;

	// Called after all the Rails' Awake().
	public void Start () 
	{
		for(int i = 0; i < connections.Length; i++)
		{
			RailConnectionInfo connection = connections[i];
			if(connection.rail != null)
				connection.rail.RegisterConnectionPoint(this);
		}

		if(connections.Length == 0)
			return;

		Rail firstRail = connections[0].rail;
		// Horizontal rails map movement onto x; every other direction maps onto negative y.
		movementMultiplier = firstRail.railDirection == RailDirection.Horizontal ? Vector2.right : Vector2.down;

		float totalDistance = 0f;
		Vector3 lastConnectionPosition = Vector3.zero;
		
		for(int i = 0; i < connections.Length; i++)
		{
			var pos = connections[i].GetPosition();
			
			if(i > 0)
				totalDistance += Vector3.Distance(pos, lastConnectionPosition);
			
			lastConnectionPosition = pos;
		}

		// Points 2 and 3 apart give a total of 5, so the multiplier is divided by 2.5, turning
		// Vector2.right into (0.4, 0).
		movementMultiplier /= (totalDistance * 0.5f);
	}

	public RailConnectionInfo GetFollowingRailInDirection(Rail currentRail, Vector2 movement)
	{
		// Returns the first listed connection whose rail is set and differs from currentRail, or
		// null if none does.
		for(int i = 0; i < connections.Length; i++)
		{
			var next = connections[i];
			if(next.rail == currentRail || next.rail == null)
				continue;

			return next;
		}

		return null;
	}
}
