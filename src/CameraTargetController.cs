/*
 * Swipe-driven camera that slides along one screen axis between an ordered array of CameraTarget
 * stops. A held touch at room-sidescroll priority drags the camera by an offset. On release, a
 * fast flick or a long enough drag steps the index with Next or Previous, and Tick then blends
 * position, rotation and field of view from the previous stop to the current one over moveTime,
 * shaped by the curves. An optional start pan animates in from another stop at launch, and impacts
 * add a decaying shake offset. Touch input is deactivated while a move runs and reactivated as the
 * blend nears 1.
 */
using UnityEngine;

public class CameraTargetController : CameraController
{
    [Header("Refs")]
    public CameraTarget[]         targets;
    [Header("Camera Settings")]
    public int                    targetStartIndex;
    public CameraDirection        cameraDirection;
    /// <summary>
    /// Vector3 component index for the drag and the camera offset, taken from cameraDirection.
    /// Value 0 uses x and the screen width; any other value uses the screen height.
    /// </summary>
    private int                   _cameraDirectionIndex;
    [Space]
    public bool                   hasInvertedControlls;
    public bool                   hasInvertedNextPrevious;
    public AnimationCurve         moveTimeCurve;
    public AnimationCurve         cameraDragCurve;
    public AnimationCurve         cameraFovCurve;
    private STTouch               _touch;
    private float                 _touchInitPosX;
    /// <summary>
    /// The last frame's finger movement as a fraction of the screen, computed as previous minus
    /// current.
    /// </summary>
    private float                 _touchMagnitudeX;
    /// <summary>
    /// The drag offset added to the camera along the axis; it eases back to 0 while no touch is
    /// held.
    /// </summary>
    private float                 _cameraOffsetX;
    private int                   _currentTargetIndex;
    private int                   _previousTargetIndex;
    [Header("Animations")]
    public float                  moveTime = 0.5f;
    [Header("Starting configuration")]
    public   bool                 doStartPanning;
    public   int                  startPanningIndex;
    public   bool                 useStartPanningWaitTimer;
    public float                  startPanningWaitTimer = 1.0f;
    public AnimationCurve         startPanningTimeCurve;
    private float                 _startPanningAnimationTime;
    private float                 _startPanningAnimationDuration;
    public float                  previousStartingFOV = -1;
    [Header("Tutorial pan")]
    public AnimationCurve tutorialPanCurve;
    public float tutorialPanTimeDuration;
    private bool _isDoingTutorialPan;
    private Vector3 _screenShakeOffset;
    /// <summary>
    /// Maximum length of the impact offset, applied before each frame's decay.
    /// </summary>
    private const float MAX_SCREEN_SHAKE_OFFSET = 3.0f;
    [Space]
    public float offsetToSwitch = 0.2f;
    public float magnitudeToSwitch = 0.05f;
    [System.NonSerialized]
    private TouchController draggerTouchController;

    public int GetCurrentTargetIndex()
    {
        return _currentTargetIndex;
    }

    public override void Init()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        base.Init();
        draggerTouchController = RootBehaviour<Game>.Instance.currentRoom.touchController;
        _cameraDirectionIndex = (int)cameraDirection;
        _currentTargetIndex = targetStartIndex;
        _previousTargetIndex = targetStartIndex;
        _activeCameraTarget.currentFov = targets[targetStartIndex].fieldOfView;
        _activeCameraTarget.previousFov = _activeCameraTarget.currentFov;
        foreach (CameraTarget cameraTarget in targets)
        {
            // Target poses are cached once here, so later movement of a target's transform is not
            // picked up.
            cameraTarget.targetPosition = cameraTarget.transform.position;
            cameraTarget.targetRotation = cameraTarget.transform.rotation;
        }
        if (doStartPanning)
        {
            _startPanningAnimationDuration = startPanningTimeCurve.Duration();
            if (useStartPanningWaitTimer)
            {
                // The start pan clock begins at minus the wait time, so it needs that many seconds
                // to reach 0. At that moment InterpolateToTarget releases all touches.
                _startPanningAnimationTime = -startPanningWaitTimer;
            }
            // The start pan comes from the other of the first two stops: start index 0 pans from 1
            // and start index 1 pans from 0. It yields a valid index only when the start index is
            // 0 or 1.
            _previousTargetIndex = 1 - _currentTargetIndex;
            _activeCameraTarget.time = startPanningTimeCurve.Evaluate(0f);
            Vector3 currentTargetPosition = targets[this._currentTargetIndex].targetPosition;
            Vector3 previousTargetPosition = targets[this._previousTargetIndex].targetPosition;
            _activeCameraTarget.transform.position = (Vector3.Lerp(previousTargetPosition, currentTargetPosition, _activeCameraTarget.time));
        }
    }

    private void OnEnable()
    {
        if (SingleBehaviour<SimplyTouch>.Instance != null)
        {
            // The handler is registered on enable and removed on disable, so no touch callbacks
            // arrive while the object is inactive.
            SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.ROOM_SIDESCROLL);
        }
    }

    private void OnDisable()
    {
        if (SingleBehaviour<SimplyTouch>.Instance != null)
        {
            SingleBehaviour<SimplyTouch>.Instance.RemoveTouchDelegate(OnTouch);
        }
    }

    private void OnTouch(System.Collections.Generic.List<STTouch> touches)
    {
        // While the player drags an object in the room, no new camera drag starts and any current
        // one is ended below.
        bool iAmBeingDragged = draggerTouchController != null ? draggerTouchController.IsPlayerDraggingObject() : false;
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];
            if (!iAmBeingDragged)
            {
                if (touch.State == STTouchState.Press)
                {
                    // Only a press that no other handler has claimed starts a camera drag, and it
                    // is claimed here by setting Used.
                    if (!touch.Used)
                    {
                        _touch = touch;
                        _touch.Used = true;
                        this.TouchStart(_touch);
                    }
                }
            }
        }
        if (_touch != null && _touch.State == STTouchState.Hold)
        {
            this.TouchUpdate(_touch);
        }
        if (_touch != null)
        {
            if (_touch.State == STTouchState.Release || iAmBeingDragged)
            {
                // A drag ends on release, or as soon as object dragging begins.
                this.TouchEnd(_touch);
            }
        }
    }

    private void TouchStart(STTouch touch)
    {
        _touchInitPosX = touch.Position[_cameraDirectionIndex];
        _touchMagnitudeX = 0f;
    }

    private void TouchUpdate(STTouch touch)
    {
        // Drag is measured relative to the screen size along the axis; inverted controls flip the
        // sign.
        float limit = ((int)cameraDirection == 0) ? (float)Screen.width : (float)Screen.height;
        if (hasInvertedControlls)
        {
            limit *= -1f;
        }
        // Example: on a screen 1000 wide, a press at x 400 with the finger now at 600 gives 0.2,
        // and the offset becomes 0.2 × cameraDragCurve(0.2).
        float dragFraction = (touch.Position[_cameraDirectionIndex] - _touchInitPosX) / limit;
        float dragOffset = dragFraction * cameraDragCurve.Evaluate(Mathf.Clamp01(Mathf.Abs(dragFraction)));
        // A finger moving 30 px toward larger x in one frame on a screen 1000 wide gives -0.03.
        _touchMagnitudeX = (touch.PrevPosition[_cameraDirectionIndex] - touch.Position[_cameraDirectionIndex]) / limit;
        _cameraOffsetX = dragOffset;
    }

    private void TouchEnd(STTouch touch)
    {
        // With the defaults, a release at offset -0.25 goes to Previous (Next when inverted).
        // Offset 0.1 with a last-frame movement of 0.01 reaches neither threshold and switches
        // nothing.
        if (_touchMagnitudeX >= magnitudeToSwitch || _cameraOffsetX <= -offsetToSwitch)
        {
            if (hasInvertedNextPrevious)
            {
                Next();
            }
            else
            {
                Previous();
            }
        }
        else if (_touchMagnitudeX <= -magnitudeToSwitch || _cameraOffsetX >= offsetToSwitch)
        {
            if (hasInvertedNextPrevious)
            {
                Previous();
            }
            else
            {
                Next();
            }
        }
        else
        {
            // A drag that switched nothing gives its touch back by clearing Used.
            _touch.Used = false;
        }
        _touch = null;
    }

    public void DoTutorialPan()
    {
        // Steps forward and flags tutorial mode, so InterpolateToTarget uses tutorialPanCurve and
        // tutorialPanTimeDuration until the blend reaches 1.
        Next();
        _isDoingTutorialPan = true;
    }

    public override void Next()
    {
        // No step is taken past the last stop or while the start pan runs. Previous, by contrast,
        // cancels the start pan before its own check.
        if (_currentTargetIndex >= targets.Length - 1 || doStartPanning)
        {
            return;
        }
        doStartPanning = false;
        _previousTargetIndex = _currentTargetIndex;
        _currentTargetIndex = Mathf.Min(_currentTargetIndex + 1, targets.Length - 1);
        _activeCameraTarget.timeDiffOnChange = 1f - _activeCameraTarget.time;
        // Time is mirrored. A finished move (time 1) restarts the blend at 0. Reversing a move at
        // 0.3 restarts at 0.7, which with a linear curve keeps the camera where it was.
        _activeCameraTarget.time = 1f - _activeCameraTarget.time;
        _touch = null;
        // Input stays off until Tick sees the blend come within 0.01 of 1.
        SingleBehaviour<SimplyTouch>.Instance.Deactivate();

        //tracking
        SendTrack();
    }

    private void SendTrack()
    {
        // Reports the stop just reached and the one left.
        Tracking.CurrentScreen = _currentTargetIndex;
        Tracking.OnUserChangesScreens(_previousTargetIndex);
    }

    public override void Previous()
    {
        doStartPanning = false;
        if (_currentTargetIndex <= 0)
        {
            return;
        }
        _previousTargetIndex = _currentTargetIndex;
        _currentTargetIndex = Mathf.Max(_currentTargetIndex - 1, 0);
        _activeCameraTarget.timeDiffOnChange = 1f - _activeCameraTarget.time;
        _activeCameraTarget.time = 1f - _activeCameraTarget.time;
        _touch = null;
        SingleBehaviour<SimplyTouch>.Instance.Deactivate();

        //tracking
        SendTrack();
    }

    public override void Tick()
    {
        if (_touch == null)
        {
            // With no touch held, the drag offset eases to zero, at rate 8 once a move has
            // finished and at rate 4 while it is still moving.
            _cameraOffsetX = Mathf.Lerp(_cameraOffsetX, 0f, ((_activeCameraTarget.time >= 1f) ? 8f : 4f) * Time.deltaTime);
        }
        float time = _activeCameraTarget.time;
        this.InterpolateToTarget();
        // Reactivates input on frames where the blend started below 1 and ended within 0.01 of it.
        if (time < 1f && Mathf.Abs(_activeCameraTarget.time - 1f) < 0.01f)
        {
            SingleBehaviour<SimplyTouch>.Instance.Reactivate();
        }
    }

    public override void AnimateImpact(Vector3 direction)
    {
        if (!doStartPanning)
        {
            // Impact directions accumulate here; InterpolateToTarget caps and decays them. They
            // are ignored during the start pan.
            _screenShakeOffset += direction;
        }
    }

    private void InterpolateToTarget()
    {
        float moveTime = (_isDoingTutorialPan)? tutorialPanTimeDuration: this.moveTime;
        // Time advances by deltaTime / moveTime, clamped to 0..1, so with moveTime 0.5 a move
        // takes half a second.
        _activeCameraTarget.time += Time.deltaTime / moveTime;
        _activeCameraTarget.time = Mathf.Clamp01(_activeCameraTarget.time);
        if (doStartPanning)
        {
            // The start pan clock only runs from the third frame on; when it crosses 0, every
            // touch is released.
            if (Time.frameCount > 2)
            {
                float previousAnimationTime = _startPanningAnimationTime;
                _startPanningAnimationTime += Time.deltaTime;
                if (previousAnimationTime < 0f && _startPanningAnimationTime >= 0f)
                {
                    SingleBehaviour<SimplyTouch>.Instance.ReleaseAll();
                }
            }
            // During the start pan, the curve's value replaces the normal time.
            _activeCameraTarget.time = (startPanningTimeCurve.Evaluate(_startPanningAnimationTime));
            Vector3 targetPosition = targets[this._currentTargetIndex].targetPosition;
            Vector3 targetPosition2 = targets[this._previousTargetIndex].targetPosition;
            if (_startPanningAnimationTime > _startPanningAnimationDuration)
            {
                doStartPanning = false;
            }
        }

        int currentTargetIndex = _currentTargetIndex;
        int previousTargetIndex = _previousTargetIndex;
        Vector3 toPosition = targets[currentTargetIndex].targetPosition;
        Vector3 fromPosition = targets[previousTargetIndex].targetPosition;
        Quaternion toRotation = targets[currentTargetIndex].targetRotation;
        Quaternion fromRotation = targets[previousTargetIndex].targetRotation;
        float toFieldOfView = targets[currentTargetIndex].fieldOfView;
        float fromFieldOfView = targets[previousTargetIndex].fieldOfView;
        // A positive previousStartingFOV replaces the starting field of view during the start pan;
        // the default -1 disables it.
        if (doStartPanning && previousStartingFOV > 0) {
            fromFieldOfView = previousStartingFOV;
        }

        float time = _activeCameraTarget.time;
        float t = (_isDoingTutorialPan ? tutorialPanCurve : moveTimeCurve).Evaluate(time);
        float t2 = cameraFovCurve.Evaluate(time);

        // The lerp is unclamped, so a curve that overshoots 0..1 carries the camera past a stop.
        Vector3 lerpedPosition = Vector3.LerpUnclamped(fromPosition, toPosition, t);
        lerpedPosition[(int)cameraDirection] += _cameraOffsetX;

        // Each frame the camera covers 10 × deltaTime of the remaining distance, about 17% at 60
        // fps. The shake offset is added on top of this but is kept out of targetPosition.
        Vector3 smoothedPosition = Vector3.Lerp(_activeCameraTarget.transform.position, lerpedPosition, 10f * Time.deltaTime);
        _activeCameraTarget.transform.position = smoothedPosition + _screenShakeOffset * Time.deltaTime;
        _activeCameraTarget.targetPosition = smoothedPosition;

        // Screen shake
        const float recoverSpeed = 1f;
        const float strength = 20f;
        // The step is capped at 1/15 s. Example: an offset of 1 with deltaTime 0.02 loses 20 ×
        // 0.02 = 0.4, leaving 0.6, then loses a further 0.6 × 0.02, leaving 0.588.
        float timeStep = Mathf.Min(0.06666667f, Time.deltaTime);
        _screenShakeOffset = Vector3.ClampMagnitude(_screenShakeOffset, MAX_SCREEN_SHAKE_OFFSET);
        Vector3 target = Vector3.zero - _screenShakeOffset;
        _screenShakeOffset += target * (strength * timeStep);
        _screenShakeOffset -= _screenShakeOffset * Mathf.Min(1, Time.deltaTime * recoverSpeed);

        Quaternion rotation = Quaternion.LerpUnclamped(fromRotation, toRotation, t);
        // Rotation uses the same 10 × deltaTime smoothing as position.
        _activeCameraTarget.transform.rotation = Quaternion.SlerpUnclamped(_activeCameraTarget.transform.rotation, rotation, 10f * Time.deltaTime);
            
        float targetFieldOfView = Mathf.Lerp(fromFieldOfView, toFieldOfView, t2);
        if (mainCamera != null)
        {
            // Field of view is smoothed the same way, and the step is skipped when there is no
            // camera.
            mainCamera.fieldOfView = (mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, targetFieldOfView, 10f * Time.deltaTime));
        }
        if (_isDoingTutorialPan)
        {
            // Tutorial mode ends once the blend reaches 1.
            _isDoingTutorialPan = !Mathf.Approximately(_activeCameraTarget.time, 1f);
        }
    }

    public override int GetCameraStartTargetID() {
        return this.targetStartIndex;
    }

    public override int GetCameraTargetID() {
        if (doStartPanning) {
            return this.startPanningIndex;
        }
        return this._currentTargetIndex;
    }

    public override int GetCameraCurrentID() {
        if (this.doStartPanning) {
            return this.startPanningIndex;
        }
        // Until the blend passes 0.99, this reports the stop the camera is still leaving. During
        // the start pan, both ID methods return startPanningIndex.
        if (this._activeCameraTarget.time > 0.99f) {
            return this._currentTargetIndex;
        }
        return this._previousTargetIndex;
    }
}
