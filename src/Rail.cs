/*
 * Models one walkable rail over a child spline and turns screen-space drags into movement along
 * spline time from 0 to 1. Awake finds the spline and camera points. Start must run before
 * ResolveRailMovement, because it sorts the cameras and builds the per-segment speed table and
 * length scaling that drag conversion relies on. Each ResolveRailMovement call either advances
 * time on this rail or, near a registered connection point, blends position and rotation toward a
 * connected rail. That blend runs until the switch completes or is undone. GetRotation supplies
 * the view by blending camera points placed along the rail.
 */
using PlaygroundSplines;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class Rail : MonoBehaviour
{
    [Header("Config")]
    public RailDirection railDirection;
    
    private PlaygroundSpline _spline;
    private RailCameraPoint[] _cameras;
    /// <summary>
    /// Connection points touching this rail; they register themselves and are kept free of
    /// duplicates.
    /// </summary>
    private List<RailConnectionPoint> _connections = new List<RailConnectionPoint>();

    [HideInInspector]
    public Vector2 movementMultiplier = new Vector2(1, 0);
    [Tooltip("Set how much movement should be dampened")]
    public float movementFactor = 1f;

    /// <summary>
    /// One world unit, converted to spline time in Start; connection points within it count as
    /// reached.
    /// </summary>
    private float _transitionMargin = 1f;
    /// <summary>
    /// After Start, this holds total length divided by each segment's length, giving a speed factor
    /// per segment.
    /// </summary>
    private float[] _segmentDistances;
    /// <summary>
    /// Start time of each segment, i divided by the node count.
    /// </summary>
    private float[] _segmentNodeTimes;

    private void Awake()
    {
        _spline = GetComponentInChildren<PlaygroundSpline>();
        _cameras = GetComponentsInChildren<RailCameraPoint>();
    }

    private void Start()
    {
        // Sorted by railTime so that GetRotation can find the pair around a time in one scan.
        System.Array.Sort(_cameras, (a, b) => a.railTime.CompareTo(b.railTime));

        // Horizontal rails read drag x and vertical rails read drag y, scaled by movementFactor.
        movementMultiplier = railDirection == RailDirection.Horizontal ? new Vector2(movementFactor, 0) : new Vector2(0, movementFactor);

        int numberOfLookups = 20;
        int numberOfNodes = _spline.NodeCount;

        _segmentDistances = new float[numberOfNodes];
        _segmentNodeTimes = new float[numberOfNodes];

        float totalLength = 0;
        Vector3 lastPosition = Vector3.zero;
        for (int i = 0; i < numberOfNodes; i++)
        {
            // Segments split spline time evenly by node count. Each is measured with 20 samples
            // (19 chords), stopping at 0.999.
            float startTime = (float)i / (float)numberOfNodes;
            float endTime = (float)(i + 1) / (float)numberOfNodes;

            float distance = 0;
            for (int j = 0; j < numberOfLookups; j++)
            {
                float lerpEndTime = Mathf.Min(endTime, 0.999f);
                float lerpTime = Mathf.Lerp(startTime, lerpEndTime, (float)j / (float)(numberOfLookups - 1));
                Vector3 position = _spline.GetPoint(lerpTime);

                if (j > 0)
                {
                    distance += Vector3.Distance(lastPosition, position);
                }
                lastPosition = position;
            }
            _segmentDistances[i] = distance;
            _segmentNodeTimes[i] = startTime;

            totalLength += distance;
        }

        for (int i = 0; i < _segmentDistances.Length; i++)
        {
            // Example: a total of 50 with a 10-unit segment gives factor 5, so shorter segments
            // advance time faster per pixel.
            _segmentDistances[i] = 1f / (_segmentDistances[i] / totalLength);
        }

        // Example: length 50 and factor 1 give (0.02, 0).
        movementMultiplier /= totalLength;
        _transitionMargin /= totalLength;
    }

    public float DistanceToPosition(Vector3 position)
    {
        return Vector3.Distance(position, _spline.ClosestPointFromPosition(position));
    }

    public RailMovementInfo ResolveRailMovement(RailMovementInfo railMovementInfo, Vector2 movement, Vector3 forward)
    {
        float t = railMovementInfo.time;
        // Negative infinity means no known time yet. Time is recovered from the stored position,
        // and the normal non-transition path is forced.
        if (t == float.NegativeInfinity)
        {
            t = _spline.ClosestTimeFromPoint(railMovementInfo.position);
            railMovementInfo.transitionTime = -1f;
        }

        // A transitionTime of -1 means the player is not between rails.
        if (railMovementInfo.transitionTime == -1f)
        {
            // Uses the factor of the segment containing t: the first node time above t ends it. No
            // match means the last segment, and an empty table means 1.
            float segmentSpeedFactor = _segmentDistances.Length == 0 ? 1f : -1f;
            for (int i = 0; i < _segmentNodeTimes.Length; i++)
            {
                float nodeTime = _segmentNodeTimes[i];
                // At i = 0 the node time is 0, so with t >= 0 this never matches there and i - 1
                // stays in range.
                if (t < nodeTime && t >= 0)
                {
                    segmentSpeedFactor = _segmentDistances[i - 1];
                    break;
                }
            }
            if (segmentSpeedFactor == -1f)
            {
                segmentSpeedFactor = _segmentDistances[_segmentDistances.Length - 1];
            }

            t += Time.deltaTime * Vector2.Dot(movement, movementMultiplier) * segmentSpeedFactor;

            // Open rails stop just short of 1. Loops wrap: 1 is added below zero, and the
            // remainder is taken above.
            if (!_spline.Loop)
            {
                t = Mathf.Clamp(t, 0, 0.999f);
            }
            else if (t < 0)
            {
                t += 1;
            }
            else
            {
                t %= 1;
            }

            railMovementInfo.time = t;
        }

        RailConnectionPoint connectionPoint = GetConnectionPointAt(t, _transitionMargin, movement);
        RailConnectionPoint.RailConnectionInfo nextRail = null;

        if (connectionPoint != null)
        {
            nextRail = connectionPoint.GetFollowingRailInDirection(this, movement);

            if (railMovementInfo.transitionTime == -1f)
            {
                // Drops the switch if the drag across the connection's axis is more than twice the
                // drag along it. Example: axis (1,0) and drag (3,10) give 3 along and 10 across; 5
                // > 3, so there is no switch.
                float connectionMultiplier = Vector2.Dot(connectionPoint.movementMultiplier, movement);
                float connectionInvMultiplier = Vector2.Dot(connectionPoint.movementMultiplier, new Vector2(movement.y, movement.x));

                if (Mathf.Abs(connectionInvMultiplier) * 0.5f > Mathf.Abs(connectionMultiplier))
                {
                    nextRail = null;
                }
            }
        }

        if (nextRail != null)
        {
            /*
             * transitioning between rails
             */

            if (railMovementInfo.transitionTime == -1f)
            {
                // Starts a transition and records where it began. The connection axis is then
                // flipped by the side the next rail lies on in this rail's frame, so dragging
                // toward it raises transitionTime.
                railMovementInfo.transitionStartTime = railMovementInfo.time;
                railMovementInfo.transitionTime = 0f;
                railMovementInfo.transitionMovementMultiplier = connectionPoint.movementMultiplier;

                Quaternion rotation = railMovementInfo.rail.GetRotation(railMovementInfo.time);
                Matrix4x4 railFrame = Matrix4x4.TRS(railMovementInfo.rail.GetPosition(railMovementInfo.time), rotation, Vector3.one);

                Vector3 nextRailPosition = nextRail.rail.GetPosition(nextRail.time);

                Vector3 nextRailLocalPosition = railFrame.inverse.MultiplyPoint3x4(nextRailPosition);

                Vector2 flipMultiplier = new Vector2(-Mathf.Sign(nextRailLocalPosition.x), Mathf.Sign(nextRailLocalPosition.z));

                railMovementInfo.transitionMovementMultiplier = Vector2.Scale(connectionPoint.movementMultiplier, flipMultiplier);
            }

            railMovementInfo.transitionTime += Time.deltaTime * Vector2.Dot(movement, railMovementInfo.transitionMovementMultiplier);
            float invTransitionDir = Vector2.Dot(movement, new Vector2(railMovementInfo.transitionMovementMultiplier.y, railMovementInfo.transitionMovementMultiplier.x));

            // Between 0.2 and 0.8 the transition follows the drag. Outside that range it drifts to
            // 0 or 1 at the speed of the cross-axis drag.
            float snap = railMovementInfo.transitionTime < 0.2f ? 0 : (railMovementInfo.transitionTime > 0.8f ? 1 : -1);
            if (snap != -1)
            {
                railMovementInfo.transitionTime = Mathf.MoveTowards(railMovementInfo.transitionTime, snap, Time.deltaTime * Mathf.Abs(invTransitionDir));
            }

            // Blends from the start point on this rail to the connection point on the next rail.
            railMovementInfo.position = Vector3.Slerp(railMovementInfo.rail.GetPosition(railMovementInfo.transitionStartTime), nextRail.rail.GetPosition(nextRail.time), railMovementInfo.transitionTime);
            railMovementInfo.rotation = Quaternion.Slerp(railMovementInfo.rail.GetRotation(railMovementInfo.transitionStartTime), nextRail.rail.GetRotation(nextRail.time), railMovementInfo.transitionTime);

            Debug.DrawRay(railMovementInfo.position, railMovementInfo.rail.GetRotation(railMovementInfo.transitionStartTime) * Vector3.forward, Color.magenta);

            // Past 1, the next rail takes over at its connection time. Back at 0 or below, the
            // transition is cancelled and this rail resumes.
            if (railMovementInfo.transitionTime > 1f)
            {
                railMovementInfo.rail = nextRail.rail;
                railMovementInfo.time = nextRail.time;
                railMovementInfo.transitionTime = -1f;
            }
            else if (railMovementInfo.transitionTime <= 0f)
            {
                railMovementInfo.transitionTime = -1f;
            }

        }
        else
        {
            // Normal path: the view comes from the camera points at t, and position and time from
            // the spline point nearest the drag offset.
            railMovementInfo.transitionTime = -1f;

            Quaternion rotation = GetRotation(t);
            SplinePositionTime closestSplinePosition = GetClosestPositionAndTimeFromMovement(railMovementInfo, movement, forward);

            railMovementInfo.position = closestSplinePosition.position;
            railMovementInfo.time = closestSplinePosition.time;
            railMovementInfo.rotation = rotation;
        }

        return railMovementInfo;
    }

    public Vector3 GetPosition(float t)
    {
        return _spline.GetPoint(t);
    }

    private SplinePositionTime GetClosestPositionAndTimeFromMovement(RailMovementInfo railMovementInfo, Vector2 movement, Vector3 forward)
    {
        Quaternion lookRotation = Quaternion.LookRotation(forward, Vector3.up);

        // Places the drag in the view frame: x sideways, y up, and x again along forward with the
        // sign set by progression. The nearest spline point to that offset wins.
        float xMovement = (railMovementInfo.railProgressionIsHorizontalPositive ? movement.x : -movement.x);

        Vector3 movementOffset = new Vector3(movement.x, movement.y, xMovement);
        Vector3 worldOffset = lookRotation * movementOffset;

        SplinePositionTime result = _spline.ClosestSplinePositionAndTime(railMovementInfo.position + worldOffset);

        return result;
    }

    public Quaternion GetRotation(float t)
    {
        // Blends between the last camera point at or before t and the first point after it.
        if (_cameras.Length > 0)
        {
            Transform a;
            Transform b;
            for (int i = 0; i < _cameras.Length; i++)
            {
                if (_cameras[i].railTime > t)
                {
                    // Before the first point on an open rail, its rotation is held.
                    if (i == 0 && _spline.Loop == false)
                    {
                        return _cameras[0].transform.rotation;
                    }

                    RailCameraPoint cameraB = _cameras[i];
                    // For i = 0 on a loop, the previous point wraps to the last one.
                    RailCameraPoint cameraA = _cameras[i - 1 + (i == 0 ? _cameras.Length : 0)];

                    Debug.DrawRay(cameraA.transform.position, Vector3.forward, Color.green);
                    Debug.DrawRay(cameraB.transform.position, Vector3.forward, Color.red);

                    float cameraTimeDiff;
                    float cameraTimeRange;
                    if (i == 0)
                    {
                        // Across the loop seam: A at 0.9, B at 0.1 and t at 0.05 give diff 0.15
                        // over range 0.2, so the blend is 0.75.
                        cameraTimeDiff = Mathf.Abs(cameraA.railTime - 1) + t;
                        cameraTimeRange = Mathf.Abs(cameraA.railTime - 1) + cameraB.railTime;

                        a = cameraA.transform;
                        b = cameraB.transform;

                    }
                    else
                    {
                        cameraTimeDiff = t - cameraA.railTime;
                        cameraTimeRange = cameraB.railTime - cameraA.railTime;

                        a = cameraA.transform;
                        b = cameraB.transform;
                    }

                    float blendTime = cameraTimeDiff / cameraTimeRange;
                    return Quaternion.Lerp(a.rotation, b.rotation, blendTime);
                }
            }

            // No point lies after t: a loop blends last to first over the seam, and an open rail
            // holds the last point.
            if (_spline.Loop)
            {
                RailCameraPoint cameraB = _cameras[0];
                RailCameraPoint cameraA = _cameras[_cameras.Length - 1];

                Debug.DrawRay(cameraA.transform.position, Vector3.forward, Color.green);
                Debug.DrawRay(cameraB.transform.position, Vector3.forward, Color.red);

                float cameraTimeDiff = t - cameraA.railTime;
                float cameraTimeRange = Mathf.Abs(cameraA.railTime - 1) + cameraB.railTime;

                a = cameraA.transform;
                b = cameraB.transform;

                float blendTime = cameraTimeDiff / cameraTimeRange;
                return Quaternion.Lerp(a.rotation, b.rotation, blendTime);
            } else
            {
                return _cameras[_cameras.Length - 1].transform.rotation;
            }
        }
        
        // Without camera points the view faces along the spline; a zero direction gives identity.
        Vector3 direction = _spline.GetDirection(t);
        if (direction.magnitude > 0)
        {
            return Quaternion.LookRotation(direction);
        }

        return Quaternion.identity;
    }

    public RailConnectionPoint GetConnectionPointAt(float t, float margin, Vector2 movement)
    {
        //clamps time at the loop point - although it might get clamped correctly anyway, it's probably good to have this control
        t = Mathf.Clamp(t, 0, 0.999f);
        // Returns the first registered point, in registration order, with any connection on this
        // rail within margin of t.
        for (int i = 0; i < _connections.Count; i++)
        {
            RailConnectionPoint connectionPoint = _connections[i];
            for (int j = 0; j < connectionPoint.connections.Length; j++)
            {
                RailConnectionPoint.RailConnectionInfo connection = connectionPoint.connections[j];
                if (connection.rail == this && Mathf.Abs(connection.time - t) < margin)
                {
                    return connectionPoint;
                }
            }
        }

        return null;
    }

    public PlaygroundSpline GetSpline()
    {
        return _spline;
    }

    public bool IsRailLooping()
    {
        return _spline.Loop;
    }

    public Vector3 GetGizmoPosition(float time)
    {
        // Gizmo helpers look up the spline on each call rather than using _spline, which is only
        // set in Awake.
        PlaygroundSpline playerSpline = GetComponentInChildren<PlaygroundSpline>();
        return playerSpline.GetPoint(time);
    }

    public Vector3 GetGizmoClosestPosition(Vector3 position)
    {
        PlaygroundSpline playerSpline = GetComponentInChildren<PlaygroundSpline>();
        return playerSpline.ClosestPointFromPosition(position);
    }

    public float GetGizmoClosestTime(Vector3 position)
    {
        PlaygroundSpline playerSpline = GetComponentInChildren<PlaygroundSpline>();
        return playerSpline.ClosestTimeFromPoint(position);
    }

    public void RegisterConnectionPoint(RailConnectionPoint connectionPoint)
    {
        // A point that is already registered is ignored.
        if (!_connections.Contains(connectionPoint))
        {
            _connections.Add(connectionPoint);
        }
    }
    public void DeregisterConnectionPoint(RailConnectionPoint connectionPoint)
    {
        _connections.Remove(connectionPoint);
    }

    public void OnDrawGizmosSelected()
    {
        RailCameraPoint[] cameraPoints = GetComponentsInChildren<RailCameraPoint>();
        PlaygroundSpline playerSpline = GetComponentInChildren<PlaygroundSpline>();

        if (playerSpline == null) return;

        // Icons at one and two thirds of the rail show its drag axis; a non-zero y marks a
        // vertical rail.
        Gizmos.DrawIcon(playerSpline.GetPoint(0.33f), movementMultiplier.y != 0 ? "verticalMotion.png" : "horizontalMotion.png");
        Gizmos.DrawIcon(playerSpline.GetPoint(0.66f), movementMultiplier.y != 0 ? "verticalMotion.png" : "horizontalMotion.png");

        for (int i = 0; i < cameraPoints.Length; i++)
        {
            RailCameraPoint cameraPoint = cameraPoints[i];
            Vector3 position = cameraPoint.transform.position;
            Vector3 direction = cameraPoint.transform.forward;
        }
    }
}
