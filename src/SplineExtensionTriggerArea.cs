/*
 * Defines a stretch of a spline between startTime and endTime, optionally limited to radius around
 * the closest spline point, and reports how far a point has progressed through it, from 0 to 1.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Event arguments are the area's GameObject and the progress value.
/// </summary>
[Serializable] public class SplineExtensionEventAreaEvent : UnityEvent<GameObject, float>
{
}

public class SplineExtensionTriggerArea : SplineExtension
{
    public float startTime;
    public float endTime = 1;
    public float radius = 1;
    public bool useRadius = true;

    public override void RefreshFromSpline()
    {
        base.RefreshFromSpline();
    }

    /// <summary>
    /// Both bounds are inclusive.
    /// </summary>
    public bool IsWithinArea(float splineTime)
    {
        return splineTime >= startTime && splineTime <= endTime;
    }

    public bool IsWithinArea(Vector3 worldPosition)
    {
        var closestPosition = spline.ClosestSplinePositionAndTime(worldPosition);
        var d = Vector3.Distance(worldPosition, closestPosition.position);
        // With useRadius off, distance is ignored and only the closest spline time is tested.
        return useRadius == false || d <= radius ? IsWithinArea(closestPosition.time) : false;
    }

    public float Evaluate(float splineTime)
    {
        var range = endTime - startTime;
        // Example: start 0.2, end 0.6 and time 0.4 give 0.2 / 0.4 = 0.5; times beyond either bound
        // clamp to 0 or 1.
        return Mathf.Clamp01((splineTime - startTime) / range);
    }

    public float Evaluate(Vector3 worldPosition)
    {
        var closestPosition = spline.ClosestSplinePositionAndTime(worldPosition);
        // Outside the radius this returns 0, the same value as the start of the area; the time
        // used here comes from ClosestTimeFromPoint.
        return useRadius == false || Vector3.Distance(worldPosition, closestPosition.position) <= radius ? Evaluate(spline.ClosestTimeFromPoint(worldPosition)) : 0;
    }
}
