/*
 * Drives a camera target from player drags and the elevator shaft speed. Setup registers OnTouch
 * with the touch system at priority PLAYER - 1. OnTouch keeps _activeTouches as the list of unused
 * presses and drops each one on release, and every Tick reads that list. Tick turns vertical drag
 * into a clamped position offset, adds a curve offset driven by shaft speed, and turns horizontal
 * drag measured from each touch's start into a small yaw angle. It then writes position and
 * rotation to _activeCameraTarget, and with no touches the drag offset resets and the camera eases
 * back.
 */
using UnityEngine;
using System.Collections.Generic;

public class BasementCameraController : CameraController
{
    [Header("Config")]
    public Transform cameraPosition;
    public float velocity = 10f;
    public AnimationCurve velocityVerticleOffset;

    /// <summary>
    /// Offset actually applied, in world units below cameraPosition; it also pitches the camera by
    /// twice its value in degrees.
    /// </summary>
    private float _verticalPositionOffset;
    /// <summary>
    /// Goal built up from drags and clamped to VERTICAL_MIN..VERTICAL_MAX; the applied offset
    /// chases it.
    /// </summary>
    private float _verticalPositionOffsetTarget;
    private float _horizontalLookRotationAngle;

    private const float VERTICAL_MIN = -0.4f;
    private const float VERTICAL_MAX = 1.7f;
    private const float MAX_HORIZONTAL_ANGLE = 5f;

    private List<STTouch> _activeTouches = new List<STTouch>();

    public override void Setup()
    {
        base.Setup();

        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER - 1);
    }


    public override void Tick()
    {
        base.Tick();
        
        float horizontalOffsetTarget = 0f;

        if (_activeTouches.Count > 0)
        {
            for (int i = 0; i < _activeTouches.Count; i++)
            {
                STTouch touch = _activeTouches[i];
                
                // Marks the touch Used, the flag OnTouch checks before adopting a press.
                if (!touch.Tapped)
                   touch.Used = true;

                // Only this frame's vertical movement is added, at 2 units per screen height: a
                // 540 px upward move on a 1080 px screen adds 1.0 before the clamp.
                _verticalPositionOffsetTarget += (touch.Position.y - touch.PrevPosition.y) / Screen.height * 2;
                _verticalPositionOffsetTarget = Mathf.Clamp(_verticalPositionOffsetTarget, VERTICAL_MIN, VERTICAL_MAX);

                // Measured from the start position, so the yaw follows the whole drag at 50
                // degrees per screen width: a drag of 0.05 of the width gives 2.5, and anything
                // past 0.1 is clamped to 5. With several touches the last one in the list sets it.
                horizontalOffsetTarget = -(touch.StartPosition.x - touch.Position.x) / Screen.width * 50;
                horizontalOffsetTarget = Mathf.Clamp(horizontalOffsetTarget, -MAX_HORIZONTAL_ANGLE, MAX_HORIZONTAL_ANGLE);
            }
        }
        else
        {
            // Once every touch has ended the drag goal is dropped, and the applied offset moves
            // back over the following frames.
            _verticalPositionOffsetTarget = 0f;
        }

        var shaftVelocityNormalized = Game.Instance.basementElevator.shaft.GetCurrentVelocityNormalized();
        // The shaft speed curve adds on top of the drag goal, so the camera shifts with the
        // elevator even when nobody touches.
        float verticalTarget = _verticalPositionOffsetTarget + velocityVerticleOffset.Evaluate(shaftVelocityNormalized);

        if (_activeTouches.Count == 0)
        {
            // Returns at a constant rate of 4 units per second below zero and 5 above: an offset
            // of 1.0 reaches 0 in 0.2 s.
            float returnToNeutralSpeed = _verticalPositionOffset < 0f ? 4f : 5f;
            _verticalPositionOffset = Mathf.MoveTowards(_verticalPositionOffset, verticalTarget, returnToNeutralSpeed * Time.deltaTime);
        }

        else
        {
            // While dragging, a lerp at rate 14 per second follows the goal closely but without
            // jumps.
            _verticalPositionOffset = Mathf.Lerp(_verticalPositionOffset, verticalTarget, Time.deltaTime * 14f);
        }
        
        // Writes both the transform and targetPosition; the negation means a positive offset
        // lowers the camera.
        _activeCameraTarget.transform.position = _activeCameraTarget.targetPosition = cameraPosition.position + new Vector3(0f, -_verticalPositionOffset, 0f);

        _horizontalLookRotationAngle = Mathf.Lerp(_horizontalLookRotationAngle, horizontalOffsetTarget, 10 * Time.deltaTime);

        Quaternion horizontalRotation = Quaternion.AngleAxis(-_horizontalLookRotationAngle, Vector3.up);
        // An offset of 1.0 gives a tilt of -2 degrees about the right axis.
        Quaternion verticalRotation = Quaternion.AngleAxis(-_verticalPositionOffset * 2f, Vector3.right);
        // Multiplication order applies the yaw first, then the pitch about the yawed local right
        // axis.
        _activeCameraTarget.targetRotation =  cameraPosition.rotation * horizontalRotation * verticalRotation;
        // Rotation is smoothed at `velocity` per second, while position was set directly above.
        _activeCameraTarget.transform.rotation = Quaternion.Slerp(_activeCameraTarget.transform.rotation, _activeCameraTarget.targetRotation, Time.deltaTime * velocity);
    }

    #region touch 

    private void OnTouch(List<STTouch> touches)
    {
        // Only the press that FilterTouch returns is adopted, and only if no other handler has
        // marked it Used.
        STTouch newTouch = SimplyTouch.FilterTouch(touches, STTouchState.Press);
        if (newTouch != null && !newTouch.Used)
        {
            _activeTouches.Add(newTouch);
            OnTouchStart(newTouch);
        }

        // Iterates backwards so RemoveAt does not skip the next entry.
        for (int i = _activeTouches.Count - 1; i > -1; i--)
        {
            STTouch touch = _activeTouches[i];
            if (touch.State == STTouchState.Hold)
            {
                OnTouchUpdate(touch);
            }
            else if (touch.State == STTouchState.Release)
            {
                OnTouchEnd(touch);
                _activeTouches.RemoveAt(i);
            }
        }
    }



    private void OnTouchStart(STTouch touch)
    {

    }
    private void OnTouchUpdate(STTouch touch)
    {
    }

    private void OnTouchEnd(STTouch touch)
    {
    }
    #endregion

}
