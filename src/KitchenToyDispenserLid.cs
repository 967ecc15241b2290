/*
 * Drives the dispenser lid's hinge angle through a small state machine. Touch follows a damped
 * spring toward an angle set by the drag. Tap plays a scripted opening, then releases. Closing
 * scales the release angle by a curve. RecievingToy plays its own curve, and None eases to zero.
 * Each Tick applies the angle to the pivot's Z rotation, sets the loop volume from the change this
 * frame and clicks when the lid drops past 10 degrees. Callers use RegisterTouch on press,
 * ClearTouch on release and PlayRecieveToy when idle.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using PSpline = PlaygroundSplines.PlaygroundSpline;

[Serializable]
public class KitchenToyDispenserLid : SubComponent {
    // ===================================================================== ENUMS
    public enum LidStatus {
        None,
        Touch,
        Tap,
        Closing,
        Empty,
        RecievingToy
    }

    // ===================================================================== VARIABLES
    public     Transform           kitchenLidPivot;

    [Header("Animation")]
    public AnimationCurve openAnimation;
    public AnimationCurve openCloseAnimation;
    public AnimationCurve closeAnimation;
    public AnimationCurve tapAnimation;
    public AnimationCurve recievedToyAnimation;

    [Header("Sound")]
    public AnimationCurve rotationToVolume;
    
    // ===================================================================== VARIABLES PRIVATE
    private STTouch         _activeTouch;
    private Vector3         _touchStartPos;
    private float           _touchRampTime;
    private float           _springVelocity;

    // ===================================================================== VARIABLES NON-SERIALIZED
    [NonSerialized]
    public LidStatus        lidStatus = LidStatus.Closing;

    private float           _currentRotation;
    private bool            _haveBeenOpened;
    
    private float           _closeTimestamp;
    private float           _closeRotation;
    private float           _closeDuration;
    
    private float           _tapTimestamp;
    private float           _tapRotation;
    private float           _tapDuration;

    private float           _recieveTimestamp;
    private float           _recieveDuration;

    // ===================================================================== SOUND
    private SASource        _loop;

    // ===================================================================== CONSTANTS
    private const float     MAX_TARGET_ROTATION  = 140;
    /// <summary>
    /// The spring is clamped to 160, so it can overshoot the 140-degree target by up to 20.
    /// </summary>
    private const float     MAX_CURRENT_ROTATION = 160;
    private const float     SHOOT_ROTATION       = 55;
    /// <summary>
    /// This is the seconds a drag must last before its full distance counts.
    /// </summary>
    private const float     MIN_OPEN_TIME        = 0.8f;

    [Header("Spring")]
    public float            springSpeed          = 10;
    public float            springDamping        = 10;

    // ===================================================================== INIT / SETUP
    public bool IsOpen() {
        // Open means the lid is past 55 degrees.
        return _currentRotation > SHOOT_ROTATION;
    }

    public bool IsTouch() {
        return lidStatus == LidStatus.Touch;
    }

    public override void Init() {
        base.Init();
        
        // Durations are cached once, so Init must run before Tick.
        _tapDuration     = tapAnimation.Duration();
        _closeDuration   = closeAnimation.Duration();
        _recieveDuration = recievedToyAnimation.Duration();
    }

    public override void Setup() {
        base.Setup();
    }

    // ===================================================================== UPDATE
    public override void Tick() {
        CalculateAndSetRotation();
    }

    // ===================================================================== ROTATION CALC
    float currentTime = 0;
    private void CalculateAndSetRotation() {
        float oldRotation = _currentRotation;

        // The spring runs only during a touch that has not been flagged as a tap; every other
        // state zeroes its velocity.
        if (lidStatus == LidStatus.Touch && !_activeTouch.Tapped) {
            float targetRotation = GetOpenAnimationTargetAngle();
            float deltaRotation = targetRotation - _currentRotation;

            // This is a damped spring. With the default 10/10 and dt 0.02, velocity loses 20% per
            // frame, and a gap of 100 degrees adds 20 degrees per second.
            _springVelocity -= _springVelocity * springDamping * Time.deltaTime;
            _springVelocity += deltaRotation * springSpeed * Time.deltaTime;

            _currentRotation = Mathf.Clamp(_currentRotation + _springVelocity * Time.deltaTime, 0, MAX_CURRENT_ROTATION);
        }
        else {
            _springVelocity = 0;
        }

        // =============================================================== LID CLOSING SEQUENCE 
        if (lidStatus == LidStatus.Closing) {
            float closeTime = Time.time - _closeTimestamp;
            // The lid's angle at release is scaled by the curve value over time.
            _currentRotation = _closeRotation * closeAnimation.Evaluate(closeTime);

            // After the curve finishes, None takes over and eases the lid to zero.
            if (closeTime > _closeDuration) {
                lidStatus = LidStatus.None;
            }
        }

        // =============================================================== LID TAP SEQUENCE
        if (lidStatus == LidStatus.Tap && Time.time - _tapTimestamp < _tapDuration) {
            // This goes from the angle at the moment of the tap toward 140 by the tap curve; when
            // the curve ends, ReleaseLid starts the close from wherever the lid is.
            _currentRotation = Mathf.Lerp(_tapRotation, MAX_TARGET_ROTATION, tapAnimation.Evaluate(Time.time - _tapTimestamp));
        }
        else if (lidStatus == LidStatus.Tap) {
            ReleaseLid();
        }

        // =============================================================== TOY RECIEVING SEQUENCE
        if (lidStatus == LidStatus.RecievingToy) {
            float recieveTime = Time.time - _recieveTimestamp;
            _currentRotation = Mathf.Lerp(0, MAX_TARGET_ROTATION, recievedToyAnimation.Evaluate(recieveTime));
            
            if (recieveTime > _recieveDuration) {
                lidStatus = LidStatus.None;
            }
        }

        if (lidStatus == LidStatus.None) {
            // This is an exponential ease: each frame removes the fraction 5*dt of the angle, 10%
            // at 50 fps.
            _currentRotation = Mathf.Lerp(_currentRotation, 0, Time.deltaTime * 5);
        }

        kitchenLidPivot.localRotation = Quaternion.Euler(0, 0, _currentRotation);

        // ==================================== sound 
        float speed = Mathf.Abs(oldRotation - _currentRotation);
        float vol = AudioHub.kitchen.toyDispenserOpenLoop.GetVolume() * rotationToVolume.Evaluate(speed);
        _loop = AudioManager.PlayLoop(AudioHub.kitchen.toyDispenserOpenLoop, _loop, 0, rotationToVolume.Evaluate(speed));

        currentTime += Time.deltaTime;
        // The click plays only when the lid crosses down through 10 degrees and at least 0.5 s of
        // ticks have passed since the last one.
        if (oldRotation > 10 && _currentRotation <= 10 && currentTime > 0.5f) {
            AudioManager.PlayEffect(AudioHub.kitchen.toyTapAndShotingDown, 0, vol);
            currentTime = 0;
        }

        // Hysteresis: the flag sets above 70 and clears below 8.4, choosing openCloseAnimation for
        // drags made while the lid is still up.
        if (!_haveBeenOpened && _currentRotation > 70) {
            _haveBeenOpened = true;
        }
        else if (_haveBeenOpened && _currentRotation < 8.4f) {
            _haveBeenOpened = false;
        }
    }

    // ===================================================================== UPDATE ANIMATION CALC
    private float GetOpenAnimationTargetAngle() {
        if (_activeTouch == null) {
            return 0;
        }
        
        Vector2 currentTouchPos = _activeTouch.ScreenPositionAtZ(0);
        // Drag distances are scaled (x by 0.25, y by 0.375), clamped to 0..1, and the larger one
        // is kept. Dragging 2 right gives 0.5, 4 up gives 1, and drags left or down give 0.
        float deltaX = currentTouchPos.x - _touchStartPos.x;
        float deltaY = currentTouchPos.y - _touchStartPos.y;
        float angle = Vector2.Angle(Vector2.down, new Vector2(deltaX, deltaY));

        float x = Mathf.Clamp01(deltaX * 0.25f);
        float y = Mathf.Clamp01(deltaY * 0.375f);

        float deltaLength = Mathf.Max(x, y);
        _touchRampTime += Time.deltaTime;

        // Lerp clamps its t, so the drag's effect ramps in: at 0.4 s only half of deltaLength
        // counts, and after 0.8 s all of it.
        float progress = Mathf.Lerp(0, deltaLength, _touchRampTime / MIN_OPEN_TIME);
        AnimationCurve curve = _haveBeenOpened ? openCloseAnimation : openAnimation;
        // Curve output maps to 0..140 degrees.
        float targetAngle = Mathf.Lerp(0, MAX_TARGET_ROTATION, curve.Evaluate(progress));
        
        return targetAngle;
    }

    // ===================================================================== TOUCH
    private void ReleaseLid() {
        _closeTimestamp  = Time.time;
        _closeRotation   = _currentRotation;

        lidStatus = LidStatus.Closing;

        Tracking.CatchTouches(Tracking.FeatureTouches.ToyDispenser);
    }

    /// <summary>
    /// A new touch restarts the ramp and measures drag from this point.
    /// </summary>
    public void RegisterTouch(STTouch touch) {
        _activeTouch        = touch;
        _touchStartPos      = _activeTouch.ScreenPositionAtZ(0);
        _touchRampTime      = 0;
        lidStatus           = LidStatus.Touch;
    }

    public void ClearTouch() {
        // This needs a registered touch. A tap during Touch starts the Tap sequence from the
        // current angle; anything else closes from the current angle.
        if (_activeTouch.Tapped && lidStatus == LidStatus.Touch) {
            _tapTimestamp   = Time.time;
            _tapRotation    = _currentRotation;

            lidStatus       = LidStatus.Tap;
        }
        else {
            ReleaseLid();
        }

        _activeTouch = null;
    }

    public void PlayRecieveToy() {
        // Only an idle lid plays the receive animation, so touches and closes are not interrupted.
        if (lidStatus == LidStatus.None) {
            _recieveTimestamp   = Time.time;
            lidStatus           = LidStatus.RecievingToy;
        }
    }
}
