/*
 * In Awake, creates one child RailCameraPoint per direction vector in directionVectors. Each point
 * is placed on the spline at that vector's time and faces along its direction, with world up as
 * the up hint.
 */
using UnityEngine;
using PlaygroundSplines;

public class CreateRailPointsFromSplineDirectionVectors : MonoBehaviour
{
	public PlaygroundSpline spline;
	public SplineExtensionDirectionVector directionVectors;

	void Awake()
	{
		if( spline != null )
		{
			var count = directionVectors.DirectionVectorsCount;
			for( var i = 0; i < count; i++ )
			{
				var directionVector = directionVectors.GetDirectionVector( i );

				var railPoint = CreateRailCameraPoint();
				railPoint.transform.rotation = Quaternion.LookRotation( directionVector.direction, Vector3.up );
				railPoint.transform.position = spline.GetPoint( directionVector.time );
				// railTime keeps the same spline parameter that set the position, so the point
				// knows where it sits along the spline.
				railPoint.railTime = directionVector.time;
			}
		}
	}

	RailCameraPoint CreateRailCameraPoint()
	{
		var pointObject = new GameObject();
		pointObject.transform.parent = transform;

		return( pointObject.AddComponent<RailCameraPoint>() );
	}
}
