/*
 * Holds a direction tied to a time along a spline and recomputes it from that spline on demand.
 * Update either aims from the spline point at time toward lookAtTransform, or takes one of six
 * axes from the spline's tangent and normal. It stores the unit vector without the offset in
 * cachedDirection, then adds directionOffset and renormalizes into direction.
 */
using System;
using UnityEngine;

[Serializable]
public class DirectionVector
{
    public float time;
    public Transform lookAtTransform;

    public PredefinedDirectionModes    predefinedDirectionMode;
    public DirectionMode               directionMode;

    public Vector3 direction = Vector3.forward;
    public Vector3 directionOffset = Vector3.zero;

    /// <summary>
    /// Unit direction before directionOffset is added; direction holds the offset result.
    /// </summary>
    public Vector3 cachedDirection = Vector3.forward;

    public DirectionVector() { }
    public DirectionVector(float time, Vector3 direction) { this.time = time; this.direction = direction; }
    /// <summary>
    /// Copies every field; lookAtTransform is a reference, so the copy aims at the same Transform.
    /// </summary>
    public DirectionVector(DirectionVector directionVector)
    {
        this.time                   = directionVector.time;
        this.direction              = directionVector.direction;
        this.cachedDirection        = directionVector.cachedDirection;
        this.directionOffset        = directionVector.directionOffset;
        this.lookAtTransform        = directionVector.lookAtTransform;
        this.directionMode          = directionVector.directionMode;
        this.predefinedDirectionMode = directionVector.predefinedDirectionMode;
    }

    /// <summary>
    /// Returns true when direction was recomputed. Transform mode without a lookAtTransform, or a
    /// mode other than Transform or Predefined, leaves every field unchanged and returns false.
    /// Example of the offset step: cached (0,0,1) plus offset (1,0,0) sums to (1,0,1), which
    /// normalizes to about (0.707,0,0.707).
    /// </summary>
    public bool Update(PlaygroundSplines.PlaygroundSpline spline)
    {
        if (directionMode == DirectionMode.Transform && lookAtTransform != null)
        {
            Vector3 pos = spline.GetPoint(time);

            direction = (lookAtTransform.position - pos).normalized;
            cachedDirection = direction;

            direction.x += directionOffset.x;
            direction.y += directionOffset.y;
            direction.z += directionOffset.z;

            direction.Normalize();
            return true;
        }
        else if(directionMode == DirectionMode.Predefined)
        {
            switch (predefinedDirectionMode)
            {
                case PredefinedDirectionModes.Forward:
                    direction = spline.GetDirection(time);
                    break;
                case PredefinedDirectionModes.Back:
                    direction = -spline.GetDirection(time);
                    break;
                case PredefinedDirectionModes.Left:
                    direction = spline.GetNormal(time);
                    break;
                case PredefinedDirectionModes.Right:
                    direction = -spline.GetNormal(time);
                    break;
                case PredefinedDirectionModes.Up:
                    // Up and Down are the two cross products of tangent and normal: Vector3.Cross
                    // of tangent (0,0,1) and normal (-1,0,0) is (0,-1,0), which is Down, and Up is
                    // its negation.
                    direction = -Vector3.Cross(spline.GetDirection(time), spline.GetNormal(time));
                    break;
                case PredefinedDirectionModes.Down:
                    direction = Vector3.Cross(spline.GetDirection(time), spline.GetNormal(time));
                    break;
                // Any other value keeps the previous direction, which is still cached, offset and
                // renormalized below.
                default:
                    break;
            }

            cachedDirection = direction.normalized;

            direction.x += directionOffset.x;
            direction.y += directionOffset.y;
            direction.z += directionOffset.z;

            direction.Normalize();
            return true;
        }
        return false;
    }
}
