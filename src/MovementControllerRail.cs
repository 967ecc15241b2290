/*
 * Drives a first-person camera along rails from touch drags. Touches collected by OnTouch feed
 * Tick, which turns each frame's drag into rail movement through the RailManager. Tick then adds
 * look offsets, head bob, stair height and a coasting release velocity on top. Setup must run
 * after Init, because it registers the touch delegate and reads the current Corridor and main
 * camera. Tick then reads the rail state in _railMovementInfo, which both the setters and
 * ResolveRailMovement update. Drags are in screen pixels and are scaled to world units by the base
 * speed that Setup computes.
 */
using PlaygroundSplines;
using System.Collections.Generic;
using UnityEngine;

public class MovementControllerRail : MovementController
{
    public AnimationCurve movementMagnitudeCurve;
    public LayerMask stairsLayer;
    /// <summary>
    /// When set, drags past rail time 0.2 have their vertical part folded into horizontal movement,
    /// as done in Tick.
    /// </summary>
    public bool topFloorCorridorTest;

    [Header("First Step Movement")]
    public AnimationCurve firstStepMovementCurve;

    [Header("Config")]
    public float movementSensibility = 1f;
    /// <summary>
    /// Follow rate: each frame the transform position and rotation close Time.deltaTime * velocity
    /// of the gap to their targets.
    /// </summary>
    public float velocity = 1f;
    /// <summary>
    /// Decay rate of the coasting velocity left by a released touch.
    /// </summary>
    public float runDampening = 4f;
    public bool canMove = true;
    /// <summary>
    /// Seconds the first-step curve takes to run from 0 to 1.
    /// </summary>
    public float firstStepMovementTime = 1f;
    [Tooltip("Interval distance for step squeaks")]
    public float sfxCurveSplitDistance = 1f;

    private RailManager _railManager;
    private LevelManager _levelManager;
    /// <summary>
    /// Current rail, rail time, position and rotation; passed to ResolveRailMovement and replaced
    /// by its result every frame.
    /// </summary>
    private RailMovementInfo _railMovementInfo;
    private float _baseMovementSpeed;
    private float _movementMagnitude;
    private Vector2 _previousMovement;
    /// <summary>
    /// Camera offsets in world units, eased toward their Target fields; the vertical one also
    /// pitches the view and drives look-up head bob.
    /// </summary>
    private float _verticalPositionOffset;
    private float _horizontalPositionOffset;
    private float _horizontalLookRotationAngle;
    /// <summary>
    /// Coasting delta in pixels from the last released touch, decayed each frame.
    /// </summary>
    private Vector2 _lastTouchDelta;
    private float _headBobAngle;
    /// <summary>
    /// Position when the camera was last not looking up; head bob phase comes from the distance
    /// moved since then.
    /// </summary>
    private Vector3 _posOnNotHeadbob;
    private float _walkingStairsValue;
    private float _verticalOffsetOnStairs;
    private float _headBounceAngleOnStairs;
    private float _headBounceAngleOnStairsSmoothed;
    /// <summary>
    /// Seconds since the last floor squeak.
    /// </summary>
    private float timeInterval;
    /// <summary>
    /// Horizontal distance walked on stairs since the last creak.
    /// </summary>
    private float deltaStairsLength;
    private Vector3 previousPosition;
    private FirstStepMoveDirection _firstStepMoveDirection;
    private float _firstStepCurrentTime;
    private float _horizontalPositionOffsetTarget;
    private float _verticalPositionOffsetTarget;
    private float sfxSplitCurrentPosition;
    /// <summary>
    /// Touches owned by this controller; OnTouch and StartTouchFromElsewhere add them, OnTouch
    /// removes them, Tick reads them.
    /// </summary>
    private List<STTouch> _activeTouches = new List<STTouch>();
    private float _splineMovementSpeedValue = 1f;

    public override void Init()
    {
        _railManager = SingleBehaviour<RailManager>.Instance;
        _levelManager = SingleBehaviour<LevelManager>.Instance;
    }

    public override void Setup()
    {
        base.Setup();
        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER);

        // Seeds the rail position from the current transform.
        _railMovementInfo.position = trans.position;
        // Tells which screen direction counts as forward progress;
        // Rail.GetClosestPositionAndTimeFromMovement flips x with it.
        _railMovementInfo.railProgressionIsHorizontalPositive = (RootBehaviour<Game>.Instance.currentRoom as Corridor).railProgressionIsHorizontalPositive;

        Camera mainCamera = RootBehaviour<Game>.Instance.mainCamera;
        // Finds where the screen-centre ray meets a vertical plane facing the camera 5 units in
        // front of it.
        Ray centerRay = mainCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));

        Vector3 planeNormal = -mainCamera.transform.forward;
        planeNormal.y = 0f;
        Vector3 planePoint = mainCamera.transform.position + mainCamera.transform.forward * 5f;
        Plane plane = new Plane(planeNormal, planePoint);

        float hitDistance;
        plane.Raycast(centerRay, out hitDistance);
        planePoint = centerRay.GetPoint(hitDistance);

        // Projects that point and a point one unit up and one unit sideways, so the x gap is how
        // many pixels one world unit spans at that depth.
        Vector2 screenPoint = mainCamera.WorldToScreenPoint(planePoint);
        Vector2 screenPointOffset = mainCamera.WorldToScreenPoint(planePoint + Vector3.up + Vector3.Cross(planeNormal, Vector3.up));

        _baseMovementSpeed = movementSensibility;
        // Example: one unit spanning 200 px with sensibility 1 gives 0.005, so a 200 px drag maps
        // to one unit.
        _baseMovementSpeed *= 1f / Mathf.Abs(screenPoint.x - screenPointOffset.x);

        _posOnNotHeadbob = trans.position;
    }

    public override void Tick()
    {
        if (!canMove)
        {
            // Also drops any coasting, so it does not resume when movement is enabled again.
            _lastTouchDelta = Vector2.zero;
            return;
        }

        Vector2 movement = Vector2.zero;
        Vector2 firstStepMovement = Vector2.zero;

        // First-step nudge: plays firstStepMovementCurve once over firstStepMovementTime seconds
        // while no scene is loading; the direction picks the sign.
        if (_firstStepMoveDirection != FirstStepMoveDirection.None && !SingleBehaviour<LevelManager>.Instance.IsLoadingScene() && _firstStepCurrentTime < 1f)
        {
            _firstStepCurrentTime += Time.deltaTime / firstStepMovementTime;
            // Past the end the nudge stops, but this frame still evaluates the curve at exactly 1.
            if (_firstStepCurrentTime > 1f)
            {
                _firstStepMoveDirection = FirstStepMoveDirection.None;
                _firstStepCurrentTime = 1f;
            }

            float firstStepValue = firstStepMovementCurve.Evaluate(_firstStepCurrentTime);
            firstStepMovement.x = _firstStepMoveDirection == FirstStepMoveDirection.Right ? firstStepValue : -firstStepValue;
        }

        // Within 1% of either end of a non-looping rail. At the ends, drags move the camera
        // sideways and do not reset momentum.
        bool isAtRailEnd = _railMovementInfo.time < 0.01f || _railMovementInfo.time > 0.99f;
        if (_railMovementInfo.railIsLoop)
        {
            isAtRailEnd = false;
        }

        if (_activeTouches.Count > 0)
        {
            for (int i = 0; i < _activeTouches.Count; i++)
            {
                STTouch touch = _activeTouches[i];
                // Previous minus current, so a leftward drag gives positive x. With several
                // touches each pass overwrites movement, and the last touch's delta is carried on.
                movement = touch.PrevPosition - touch.Position;

                // A drag more than 10% of the screen width from its start cancels the first-step
                // nudge.
                if (_firstStepMoveDirection != FirstStepMoveDirection.None && Mathf.Abs(touch.StartPosition.x - touch.Position.x) / Screen.width > 0.1f)
                {
                    _firstStepMoveDirection = FirstStepMoveDirection.None;
                }

                if (topFloorCorridorTest && _railMovementInfo.time > 0.2f)
                {
                    // Ratio of vertical to horizontal drag; 0/0 gives NaN, which is treated as 1.
                    // The blend is 0 at ratio 0.5 and 1 at ratio 1 or more, since Lerp clamps.
                    float verticalRatio = Mathf.Abs(movement.y / movement.x);
                    if (float.IsNaN(verticalRatio))
                    {
                        verticalRatio = 1f;
                    }

                    float verticalBlend = (verticalRatio - 0.5f) / 0.5f;
                    float verticalToHorizontal = Mathf.Lerp(0f, -1f, verticalBlend);
                    // Example: y = -10 and x = 2 give blend 1 and 30 = -10*2*-1*1.5. So x becomes
                    // 32 and y becomes 0: upward drags push along the rail with up to 1.5x gain.
                    float horizontalFromVertical = movement.y * 2f * verticalToHorizontal * Mathf.Lerp(1f, 1.5f, -movement.y);

                    movement.x += horizontalFromVertical;
                    movement.y *= Mathf.Lerp(1f, 0f, verticalBlend);
                }

                // Dragging up (negative y) raises the target; a full-screen-height drag changes it
                // by 2, within -0.4 to 1.7.
                _verticalPositionOffsetTarget -= movement.y / Screen.height * 2f;
                _verticalPositionOffsetTarget = Mathf.Clamp(_verticalPositionOffsetTarget, -0.4f, 1.7f);

                // Mid-rail the sideways target is only fed while it is within 0.01 of zero. Once
                // it leaves that band it holds until all touches end and it is reset to 0.
                if (isAtRailEnd || Mathf.Abs(_horizontalPositionOffsetTarget) < 0.01f)
                {
                    _horizontalPositionOffsetTarget -= movement.x / Screen.width;
                    _horizontalPositionOffsetTarget = Mathf.Clamp(_horizontalPositionOffsetTarget, -1f, 1f);
                }

                // Drags above 1 px per frame build magnitude at half their pixel size per second,
                // capped at 5.
                if (Mathf.Abs(movement.x) > 1f)
                {
                    _movementMagnitude += Mathf.Abs(movement.x) * Time.deltaTime * 0.5f;
                    if (_movementMagnitude > 5f)
                    {
                        _movementMagnitude = 5f;
                    }
                }

                // A still or reversing drag clears magnitude and coasting, except at a rail end.
                if (Mathf.Approximately(movement.x, 0f) || (movement.x > 0f && _previousMovement.x < 0f || movement.x < 0f && _previousMovement.x > 0f))
                {
                    if (!isAtRailEnd)
                    {
                        _movementMagnitude = 0f;
                        _lastTouchDelta = Vector2.zero;
                    }
                }
            }

            _previousMovement = movement;
        }
        else
        {
            // With no touches both targets go back to zero, and the eased offsets below follow
            // them.
            _verticalPositionOffsetTarget = 0f;
            _horizontalPositionOffsetTarget = 0f;
        }

        float transitionAmount = 0f;
        Vector3 targetPosition = trans.position;
        bool isTransitioning = _levelManager.IsTransitioning();
        bool isPreparingToLoadLevel = _levelManager.IsPreparingToLoadLevel();
        if (isTransitioning)
        {
            // While a level is preparing to load, drag and nudge are dropped, so only the
            // transition pull below moves the camera.
            if (isPreparingToLoadLevel)
            {
                movement.x = 0f;
                firstStepMovement.x = 0f;
            }

            transitionAmount = _levelManager.GetTransitionAmount();
            if (_levelManager.ShouldUseTargetPosition())
            {
                targetPosition = _levelManager.GetTargetPosition();
            }
        }

        // An offset of 1.7 (maximum look-up) gives lookUp 0.85; an offset of -0.4 gives lookDown
        // 0.8.
        float lookUpAmount = _verticalPositionOffset / 2f;
        float lookDownAmount = -_verticalPositionOffset / 0.5f;

        bool isLookingUp = lookUpAmount > 0.01f;
        if (isLookingUp)
        {
            // The bob is a triangle wave over distance travelled, centred on zero. For example,
            // lookUp 0.5 gives range 1.5 and an angle between -0.75 and 0.75 degrees around the
            // view axis.
            float distanceSinceHeadbob = Vector3.Distance(trans.position, _posOnNotHeadbob);
            float headBobRange = 3f * lookUpAmount;
            _headBobAngle = Mathf.Lerp(_headBobAngle, Mathf.PingPong(distanceSinceHeadbob * headBobRange, headBobRange) - headBobRange / 2f, 4f * Time.deltaTime);
        }
        else
        {
            // Not looking up: keeps resetting the reference point so the bob restarts at phase
            // zero, and eases the angle back.
            _posOnNotHeadbob = trans.position;
            _headBobAngle = Mathf.Lerp(_headBobAngle, 0f, 8f * Time.deltaTime);
        }

        Quaternion headBobRotation = Quaternion.AngleAxis(_headBobAngle, Vector3.forward);

        // Adds coasting and then the nudge, and caps the combined drag at 100 px.
        movement += _lastTouchDelta;
        movement = Vector2.ClampMagnitude(movement + firstStepMovement, 100f);
        _lastTouchDelta = Vector2.Lerp(_lastTouchDelta, Vector2.zero, runDampening * Time.deltaTime);

        float lookAngleTarget = 0f;
        if (!isAtRailEnd)
        {
            // Turns slightly toward the drag. For example, 20 px on a 1000 px screen gives -1
            // degree, capped at 5 either way; there is no turn at rail ends.
            lookAngleTarget = -movement.x / Screen.width * 50f;
            lookAngleTarget = Mathf.Clamp(lookAngleTarget, -5f, 5f);
        }

        _movementMagnitude = Mathf.Lerp(_movementMagnitude, 0f, 2f * Time.deltaTime);

        // Magnitude 0 to 2 maps across the whole curve, scaled by its Duration; anything above 2
        // samples its end.
        float magnitudeFactor = movementMagnitudeCurve.Evaluate(Mathf.Clamp01(_movementMagnitude / 2f) * AnimationCurveExtensions.Duration(movementMagnitudeCurve));
        // Looking up can cut speed to 20% and looking down to 60%. For example, lookUp 0.85 gives
        // 0.15, which is clamped to 0.2.
        float lookUpDampening = Mathf.Clamp(1f - lookUpAmount, 0.2f, 1f);
        float lookDownDampening = Mathf.Clamp(1f - lookDownAmount, 0.6f, 1f);

        if (Room.movePlayerAutomatically)
        {
            // Automatic mode adds 1000 px per second times the room speed and sets every dampening
            // factor to 1.
            movement.x += 1000f * Time.deltaTime * Room.movePlayerAutomaticallySpeed;
            _movementMagnitude = 1f;
            magnitudeFactor = 1f;
            _horizontalPositionOffsetTarget = 0f;
            lookDownDampening = 1f;
            lookUpDampening = 1f;
        }

        // Pixels become world units through _baseMovementSpeed; the returned rail state replaces
        // the stored one.
        _railMovementInfo = _railManager.ResolveRailMovement(_railMovementInfo, movement * magnitudeFactor * lookUpDampening * lookDownDampening * _splineMovementSpeedValue * _baseMovementSpeed, trans.forward);

        timeInterval = timeInterval + Time.deltaTime;
        // A squeak plays once magnitude has grown by the split distance since the last squeak and
        // a random 2.5 to 6 second threshold, redrawn each frame, has passed.
        if (Mathf.Abs(_movementMagnitude) >= Mathf.Abs(sfxCurveSplitDistance + sfxSplitCurrentPosition) && timeInterval > Random.Range(2.5f, 6f))
        {
            AudioManager.PlayEffect(AudioHub.generalHub.floorSqueakGroup, 0f, -1f, -1f);
            sfxSplitCurrentPosition = Mathf.Abs(_movementMagnitude);
            timeInterval = 0f;
        }

        float stairsOffsetTarget = 0f;
        if (_walkingStairsValue > 0f)
        {
            RaycastHit hit;
            Vector3 railPosition = _railMovementInfo.position;
            // Casts down from one unit above the rail point. The offset is the rail's height above
            // the stair surface minus 0.3.
            if (Physics.Raycast(railPosition + new Vector3(0f, 1f), Vector3.down, out hit, 10f, stairsLayer))
            {
                stairsOffsetTarget = railPosition.y - hit.point.y - 0.3f;
            }

            if (railPosition != previousPosition)
            {
                // A creak plays after 7 to 10 units of horizontal x travel; the threshold is
                // redrawn each frame.
                deltaStairsLength = deltaStairsLength + Mathf.Abs(railPosition.x - previousPosition.x);
            }

            if (deltaStairsLength > Random.Range(7f, 10f))
            {
                AudioManager.PlayEffect(AudioHub.generalHub.stairsCreakingGroup, 0f, -1f, -1f);
                deltaStairsLength = 0f;
            }

            previousPosition.x = railPosition.x;
        }

        // Height follows the stair target faster while moving: 5 units per second plus 2 per unit
        // of magnitude.
        _verticalOffsetOnStairs = Mathf.MoveTowards(_verticalOffsetOnStairs, stairsOffsetTarget, (5f + _movementMagnitude * 2f) * Time.deltaTime);

        float stairsOffsetDelta = _verticalOffsetOnStairs - stairsOffsetTarget;
        // A lag of more than 0.1 units kicks a 1.6 degree pitch bounce, which is smoothed in and
        // decays faster while moving.
        if (Mathf.Abs(stairsOffsetDelta) > 0.1f)
        {
            _headBounceAngleOnStairs = stairsOffsetDelta < 0f ? -1.6f : 1.6f;
        }

        _headBounceAngleOnStairsSmoothed = Mathf.Lerp(_headBounceAngleOnStairsSmoothed, _headBounceAngleOnStairs, 12f * Time.deltaTime);
        _headBounceAngleOnStairs = Mathf.Lerp(_headBounceAngleOnStairs, 0f, 10f * (1f + _movementMagnitude) * Time.deltaTime);

        Quaternion stairsBounceRotation = Quaternion.AngleAxis(_headBounceAngleOnStairsSmoothed, Vector3.right);

        if (_activeTouches.Count == 0)
        {
            // Released: returns linearly, at 4 per second from below zero and 5 from above. Held:
            // eases quickly with Lerp.
            float offsetSpeed = _verticalPositionOffset < 0f ? 4f : 5f;
            _verticalPositionOffset = Mathf.MoveTowards(_verticalPositionOffset, _verticalPositionOffsetTarget, offsetSpeed * Time.deltaTime);
        }
        else
        {
            _verticalPositionOffset = Mathf.Lerp(_verticalPositionOffset, _verticalPositionOffsetTarget, Time.deltaTime * 14f);
        }

        _horizontalPositionOffset = Mathf.Lerp(_horizontalPositionOffset, _horizontalPositionOffsetTarget, Time.deltaTime * 14f);

        Quaternion lookRotation = Quaternion.LookRotation(trans.forward, trans.up);
        // Offsets are in the camera's own frame. A positive horizontal offset moves it left, and a
        // positive vertical offset lowers it; the stair offset lowers it further.
        Vector3 positionOffset = lookRotation * new Vector3(-_horizontalPositionOffset, -_verticalPositionOffset - _verticalOffsetOnStairs);
        Vector3 newPosition = Vector3.Lerp(trans.position, _railMovementInfo.position + positionOffset, Time.deltaTime * velocity);

        if (isTransitioning && isPreparingToLoadLevel)
        {
            // Pulls toward the level manager's target, more strongly as the transition advances.
            newPosition = Vector3.Lerp(newPosition, targetPosition, transitionAmount * 0.05f);
        }

        trans.position = newPosition;

        _horizontalLookRotationAngle = Mathf.Lerp(_horizontalLookRotationAngle, lookAngleTarget, 10f * Time.deltaTime);

        Quaternion horizontalLookRotation = Quaternion.AngleAxis(-_horizontalLookRotationAngle, Vector3.up);
        // Pitches 2 degrees per unit of vertical offset; the negative angle tilts the view up for
        // a positive offset.
        Quaternion verticalLookRotation = Quaternion.AngleAxis(-_verticalPositionOffset * 2f, Vector3.right);
        // Applies the rail rotation first, then turn, pitch, head bob roll and stair bounce, each
        // in the previous one's local frame.
        Quaternion targetRotation = _railMovementInfo.rotation * horizontalLookRotation * verticalLookRotation * headBobRotation * stairsBounceRotation;

        trans.rotation = Quaternion.Slerp(trans.rotation, targetRotation, Time.deltaTime * velocity);
    }

    private void OnTouch(List<STTouch> touches)
    {
        // No touches are taken while the room moves the player automatically.
        if (Room.movePlayerAutomatically)
        {
            return;
        }

        STTouch pressedTouch = SimplyTouch.FilterTouch(touches, STTouchState.Press, false);
        if (pressedTouch != null)
        {
            // Marks the new press as Used and starts tracking it.
            pressedTouch.Used = true;
            _activeTouches.Add(pressedTouch);
            OnTouchStart(pressedTouch);
        }

        // Runs backwards so that RemoveAt does not skip the next touch.
        for (int i = _activeTouches.Count - 1; i > -1; i--)
        {
            STTouch touch = _activeTouches[i];
            if (touch.State == STTouchState.Hold)
            {
                OnTouchUpdate(touch);
            }
            else if (touch.State == STTouchState.Release)
            {
                // A release hands its last frame delta to the coasting velocity.
                OnTouchEnd(touch);
                _activeTouches.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Takes over a touch begun by another handler; unlike OnTouch, it does not set Used.
    /// </summary>
    public override void StartTouchFromElsewhere(STTouch touch)
    {
        if (Room.movePlayerAutomatically)
        {
            return;
        }

        _activeTouches.Add(touch);
        OnTouchStart(touch);
    }

    private void OnTouchStart(STTouch touch)
    {
        // Each new touch restarts the squeak threshold from zero magnitude.
        sfxSplitCurrentPosition = 0f;
    }

    private void OnTouchUpdate(STTouch touch)
    {
    }

    private void OnTouchEnd(STTouch touch)
    {
        // Capped at 30 px, then decayed by runDampening in Tick.
        _lastTouchDelta = Vector2.ClampMagnitude(touch.PrevPosition - touch.Position, 30f);
    }

    public float GetPlayerSplineTime()
    {
        return _railMovementInfo.time;
    }

    public PlaygroundSpline GetPlayerSpline()
    {
        return _railMovementInfo.rail.GetSpline();
    }

    public float GetMovementMagnitude()
    {
        return _movementMagnitude;
    }

    /// <summary>
    /// Overrides time, position and rotation, but not the rail or transition state.
    /// </summary>
    public void SetRailMovementInfo(float time, Vector3 position, Quaternion rotation)
    {
        _railMovementInfo.time = time;
        _railMovementInfo.position = position;
        _railMovementInfo.rotation = rotation;
    }

    public void SetFirstStepMovement(FirstStepMoveDirection firstStepMoveDir)
    {
        // Restarts the nudge curve from time 0; None disables it.
        _firstStepMoveDirection = firstStepMoveDir;
        _firstStepCurrentTime = 0f;
    }

    public void SetWalkingStairsValue(float stairsValue)
    {
        // Any value above zero turns on the stairs raycast and creak sounds in Tick.
        _walkingStairsValue = stairsValue;
    }

    public void SetMovementSpeedValue(float movementSpeedValue)
    {
        // Extra multiplier on the drag passed to ResolveRailMovement; starts at 1.
        _splineMovementSpeedValue = movementSpeedValue;
    }
}
