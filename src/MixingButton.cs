/*
 * Drives a pressable lab button that pours the flask into a LiquidFillable target, with a press
 * animation, sounds, a shaking mixer joint and, for buttons that have one, a hinged case. OnTouch
 * claims one touch that hits the collider, unless the partner button is pressed, and a closed case
 * turns the first tap into opening it. Tick compares the held touch with _isPressed to switch
 * state, then animates the button, arrow, mixer joint and case each frame. While pressed it drains
 * the flask and calls the target's Fill every frame. A release is held back until the flask is
 * empty and 0.7 s have passed since the last change.
 */
using System.Collections.Generic;
using UnityEngine;

public class MixingButton : MasterBehaviour
{
    #region inspector variables

    [Header("Refs")]
    public Transform buttonTransform;
    public Transform arrowTransform;
    public Transform caseTransform;
    public Collider buttonCollider;
    public LiquidFillable targetToFill;
    public Flask flask;
    public Joint mixerJoint;

    private MixingButton _otherbutton; // ref to the other button to check touch is not occupied

    public LiquidContainer.DisappearDirectionEnum liquidDisappearDirection;

    public enum ButtonType
    {
        DEFAULT,
        LABMIXER,
        LABCLEARMIX
    }

    public ButtonType buttonType;

    [Header("Animations")]
    public AnimationCurve pressCurve;
    public AnimationCurve releaseCurve;
    public AnimationCurve arrowPressedRotationCurve;
    public AnimationCurve emptyFlaskCurve;
    public AnimationCurve caseOpenCurve;
    public AnimationCurve caseCloseCurve;
    public AnimationCurve pulsateOffsetCurve;

    [Header("Config")]
    public bool doMixingFeedback = true;
    public FlaskEffectReaction flaskEffectReaction;
    #endregion

    #region private variables

    private STTouch _touch; // our own active touch, so we don't accidenly listen to other touches

    private float _animationTime; // controls button animations
    private Vector3 _originalPosition; // original position of button

    private Quaternion _arrowOriginalRotation; // original rotation of arrow (for button animation)
    private Quaternion _arrowAnimationRotation; // animates arrow rotation (for button animation)

    private AnimationCurve _animationCurve; // current used animation curve

    /// <summary>
    /// World-space anchor point on the flask and the mixer's own position, both captured in Setup;
    /// the mixer returns to the latter when released.
    /// </summary>
    private Vector3 _originalMixerTarget;
    private Vector3 _originalMixerPosition;

    private Vector3 _mixerTargetPosition;
    private bool _isInMixingPosition;

    private bool _isPressed = true; // are we in pressing animation or releasing animation

    /// <summary>
    /// Starting at -42 keeps the 0.7 s release guard from blocking the very first release.
    /// </summary>
    private float _lastStateChangeTime = -42f;

    private bool _init = true; // this is just to prevent the sound from playing initially

    #endregion

    #region Case

    private Quaternion _originalCaseRotation;

    private Quaternion _caseTargetRotation;
    private Quaternion _caseStartRotation;

    private float _caseAnimationTime;
    
    private bool _isCaseOpen;

    /// <summary>
    /// Seconds until an open case closes itself: 5 on opening, -1 when disabled.
    /// </summary>
    private float _autoCloseTimer;

    private bool _animateCase;

    private float _caseCloseDuration;
    private float _caseOpenDuration;

    #endregion

    #region Pulsiration

    private float _pulsateAnimationTime;

    /// <summary>
    /// A 0..1 blend of the mixer button's idle pulsing, ramped at 1 per second.
    /// </summary>
    private float _pulsateWeight;
    #endregion

    public override void Setup()
    {
        var labRoom = RootBehaviour<Game>.Instance.laboratoryRoom;
        
        // initialze original arrow rotation
        if (arrowTransform != null)
        {
            _arrowOriginalRotation = arrowTransform.localRotation;
        }

        // intialize orginalcase rotation
        if (caseTransform != null)
        {
            _originalCaseRotation = caseTransform.localRotation;
            // Closed with no animation so the lid starts at its closed rotation.
            SetCaseIsOpen(false, animate:false);
        }

        // listen to the simply touch
        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.GUI);
        
        _originalPosition = buttonTransform.localPosition;

        // Stores where the joint's anchor sits on the resting flask, in world space; a press
        // measures the flask's displacement against this point.
        _originalMixerTarget = flask.transform.TransformPoint(mixerJoint.connectedAnchor);
        _originalMixerPosition = mixerJoint.transform.position;

        // With auto-configuration on, connecting a body later recomputes the anchor from the
        // current positions.
        mixerJoint.autoConfigureConnectedAnchor = true;

        // A button with a case pairs with the mix button and one without pairs with the delete
        // button; OnTouch ignores new presses while the partner is pressed.
        _otherbutton = caseTransform != null ? labRoom.mixLiquidButton : labRoom.deleteLiquidButton;

        _caseCloseDuration = caseCloseCurve.Duration();
        _caseOpenDuration = caseOpenCurve.Duration();
    }

    public override void Tick()
    {
        bool isPressedCurrently = _touch != null;

        // States changing

        // we either started touching down
        // or we stopped touching
        if (isPressedCurrently != _isPressed)
        {
            bool isBlockedByReleaseSpam = false;
            //prevent user from spamming the frustration way of releasing and spamming the touch fast and releasing
            if (isPressedCurrently == false)
            {
                // Releasing is refused within 0.7 s of the last change or while the flask still
                // holds liquid, so the button stays pressed and keeps pouring until the flask has
                // drained.
                if (Time.time - _lastStateChangeTime < 0.7f || !flask.IsEmpty())
                {
                    isBlockedByReleaseSpam = true;
                }
            }
            
            if (!isBlockedByReleaseSpam)
            {
                
                // Resetting the clock replays the chosen press or release curve from its start.
                _animationTime = 0.0f;

                _isPressed = isPressedCurrently;
                _animationCurve = _isPressed ? pressCurve : releaseCurve;
                
                _lastStateChangeTime = Time.time;

                if (_isPressed)
                {
                    // sound
                    switch (buttonType)
                    {
                        case ButtonType.LABMIXER:
                            AudioManager.PlayEffect(AudioHub.lab.buttonMixerPress);
                            break;
                        case ButtonType.LABCLEARMIX:
                            AudioManager.PlayEffect(AudioHub.lab.buttonEmptyMixerPress);
                            break;
                        default:
                            AudioManager.PlayEffect(AudioHub.lab.buttonStart);
                            break;
                    }

                    RootBehaviour<Game>.Instance.laboratoryRoom.labFlaskReactionController.DoEffectReaction(flaskEffectReaction);

                    // mixer
                    if (doMixingFeedback)
                    {
                        // The flask is tied to the mixer joint so that moving the joint shakes it.
                        mixerJoint.connectedBody = flask.GetComponent<Rigidbody>();
                    }

                    _isInMixingPosition = false;

                    // FillStart runs once per accepted press, before the per-frame Fill calls.
                    targetToFill.FillStart();
                }
                else
                {
                    // _init is true only for the release pass of the first Tick, which skips the
                    // sounds, the case close and the reaction stop.
                    if (_init == false)
                    {
                        // sound
                        switch (buttonType)
                        {
                            case ButtonType.LABMIXER:
                                AudioManager.PlayEffect(AudioHub.lab.buttonMixerRelease, volume: 1f);
                                break;
                            case ButtonType.LABCLEARMIX:
                                AudioManager.PlayEffect(AudioHub.lab.buttonMixerRelease, volume: 1f);
                                break;
                            default:
                                AudioManager.PlayEffect(AudioHub.lab.buttonStop);
                                break;
                        }
                        
                        SetCaseIsOpen(false);
                        RootBehaviour<Game>.Instance.laboratoryRoom.labFlaskReactionController.StopEffectReaction(flaskEffectReaction);
                        
                    }
                    else
                    {
                        _init = false;
                    }

                    // The flask's mix is emptied on every accepted release, including that first
                    // one.
                    flask.labMix.Empty(liquidDisappearDirection);

                    targetToFill.FillEnd();
                }

                // When pressed with feedback, the target offsets the joint by the gap between the
                // anchor's rest point and its current point; an anchor now 0.03 below rest puts
                // the target 0.03 above the joint. Otherwise the joint goes back to its start.
                _mixerTargetPosition = _isPressed && doMixingFeedback
                    ? mixerJoint.transform.position + (_originalMixerTarget - mixerJoint.connectedBody.transform.TransformPoint(mixerJoint.connectedAnchor))
                    : _originalMixerPosition;
            }
        }

        _animationTime += Time.deltaTime;

        // animation stuff
        Vector3 newPosition = _originalPosition;
        // The curve value scales a 0.02 drop: 1 lowers the button by 0.02 and 0 leaves it at rest;
        // LerpUnclamped lets curve overshoot through to the limit below.
        newPosition.y = Mathf.LerpUnclamped(newPosition.y, newPosition.y - 0.02f, _animationCurve.Evaluate(_animationTime));

        if (buttonType == ButtonType.LABMIXER)
        {
            // check so we dont pulsate after mixing while we are still mixing.
            bool timeElapsenReachedLagThreshold = Time.time - RootBehaviour<Game>.Instance.laboratoryRoom.touchController.lastTouchTime > 1.0f;

            // Pulsing fades in over 1 s only while the flask holds combined liquid and the lab has
            // had no touch for over a second, and fades out otherwise.
            _pulsateWeight = Mathf.MoveTowards(_pulsateWeight,
                flask.HasCombinedLiquid() && timeElapsenReachedLagThreshold ? 1.0f : 0.0f, Time.deltaTime);
            
            
            
            newPosition.y += pulsateOffsetCurve.Evaluate(_pulsateAnimationTime) * _pulsateWeight;
            // Pulse time advances in proportion to the weight and restarts at 0 once fully faded,
            // so each fade-in starts the curve from its beginning.
            _pulsateAnimationTime += Time.deltaTime * _pulsateWeight;
            if (_pulsateWeight == 0.0f)
            {
                _pulsateAnimationTime = 0.0f;
            }

            

        }

        newPosition.y = Mathf.Max(newPosition.y, (_originalPosition.y - 0.025f)); // soft limit to stop it
        buttonTransform.localPosition = newPosition;

        // mixing stuff
        Vector3 mixerTargetPosition = _mixerTargetPosition;
        if (_isPressed)
        {
            _arrowAnimationRotation = Quaternion.AngleAxis(arrowPressedRotationCurve.Evaluate(_animationTime), Vector3.forward);

            // The drain rate follows emptyFlaskCurve over the seconds since the press, scaled by
            // frame time.
            flask.Empty(Time.deltaTime * emptyFlaskCurve.Evaluate(Time.time - _lastStateChangeTime), liquidDisappearDirection);
            // Once the flask is empty a null liquid is passed, still with the flask's mix.
            targetToFill.Fill(flask.IsEmpty() ? null : flask.liquid, flask.labMix);

            if (!_isInMixingPosition)
            {
                // The joint must first settle within 0.01 of its target; after that the target
                // gets a random offset of 0.05 to 0.1 each frame, which shakes the flask.
                _isInMixingPosition = Vector3.Distance(mixerJoint.transform.position, mixerTargetPosition) < 0.01f;
            }
            else
            {
                mixerTargetPosition += Utils.RandomDonut(0.05f, 0.1f);
            }
        }
        else
        {
            // release the case
            if (_autoCloseTimer > 0.0f)
            {
                _autoCloseTimer -= Time.deltaTime;
                // Crossing zero toggles the case, which closes it, because the timer is only set
                // positive when the case opens.
                if (_autoCloseTimer < 0.0f)
                {
                    SetCaseIsOpen(!_isCaseOpen);
                }
            }

            // The flask is let go only once the joint is back within 0.01 of its resting position.
            if (Vector3.Distance(mixerJoint.transform.position, mixerTargetPosition) < 0.01f)
            {
                mixerJoint.connectedBody = null;
            }

            // A factor of 50 times frame time, about 0.83 at 60 fps, snaps the arrow back almost
            // at once.
            _arrowAnimationRotation = Quaternion.Lerp(_arrowAnimationRotation, Quaternion.identity, Time.deltaTime * 50.0f);
        }
        
        // Each frame covers 10 times frame time of the remaining distance, so the easing speed
        // depends on frame rate.
        mixerJoint.transform.position = Vector3.Lerp(mixerJoint.transform.position, mixerTargetPosition, Time.deltaTime * 10.0f);

        if (arrowTransform != null)
        {
            arrowTransform.localRotation = _arrowOriginalRotation * _arrowAnimationRotation;
        }

        if (caseTransform != null)
        {
            float lastAnimTime = _caseAnimationTime;
            _caseAnimationTime += Time.deltaTime;
            float caseTime = 0.0f;
            if (_isCaseOpen)
            {
                caseTime = caseOpenCurve.Evaluate(_caseAnimationTime);
            }
            else
            {
                caseTime = caseCloseCurve.Evaluate(_caseAnimationTime);
                // The lid-close sound plays on the frame the close curve's duration is crossed,
                // and only for animated closes.
                if (lastAnimTime < _caseCloseDuration && _caseAnimationTime >= _caseCloseDuration && _animateCase)
                {
                    AudioManager.PlayEffect(AudioHub.lab.buttonEmptyFlaskLidClose);
                }
            }

            // Rotation is written only until the current curve's duration has passed, leaving the
            // lid where the curve ended; a non-animated change starts its clock at 42 s, so the
            // rotation set directly is not overwritten.
            if((_isCaseOpen && lastAnimTime < _caseOpenDuration) || (!_isCaseOpen && lastAnimTime < _caseCloseDuration))
            {
                caseTransform.localRotation = Quaternion.LerpUnclamped(_caseStartRotation, _caseTargetRotation, caseTime);
            }
        }
    }

    private bool IsCaseOpen()
    {
        // A button without a case counts as open, so its taps start a press at once.
        return caseTransform != null ? _isCaseOpen : true;
    }

    private void SetCaseIsOpen(bool isOpen, bool animate = true)
    {
        if (caseTransform != null)
        {
            // The open sound plays only when the case changes from closed to open.
            if(_isCaseOpen != isOpen && isOpen)
                AudioManager.PlayEffect(AudioHub.lab.buttonEmptyFlaskLidOpen);
            

            _isCaseOpen = isOpen;
            _animateCase = animate;
            _caseAnimationTime = animate ? 0.0f : 42.0f;

            if (_isCaseOpen)
            {
                _autoCloseTimer = 5.0f;
            }
            else
            {
                _autoCloseTimer = -1.0f;
            }

            _caseStartRotation = caseTransform.localRotation;
            // Both targets are relative to the rest rotation: 78 degrees about X when closed, -100
            // degrees when open.
            _caseTargetRotation = _originalCaseRotation;
            if (!_isCaseOpen)
            {
                _caseTargetRotation *= Quaternion.AngleAxis(78.0f, Vector3.right);
            }
            else
            {
                _caseTargetRotation *= Quaternion.AngleAxis(-100.0f, Vector3.right);
            }

            if (!animate)
            {
                caseTransform.localRotation = _caseTargetRotation;
            }
        }
    }

    #region touch stuff
    private void OnTouch(List<STTouch> touches)
    {
        if (_touch == null)
        {
            // No new touch is taken while the partner button is pressed, so this button cannot
            // start pouring then.
            if(_otherbutton._isPressed == false)
            for (int i = 0; i < touches.Count; i++)
            {
                STTouch touch = touches[i];
                if (!touch.Used && touch.State == STTouchState.Press && IsInterestedInTouch(touch))
                {
                    // The touch is marked used whether it opens the case or starts a press; on a
                    // closed case the tap only opens it.
                    touch.Used = true;
                    if (!IsCaseOpen())
                    {
                        SetCaseIsOpen(!_isCaseOpen);
                    }
                    else
                    {
                        OnTouchStart(touch);
                    }
                }
            }
        }
        else
        {
            // A held touch ends only when its state reaches Release; clearing _touch lets the next
            // Tick switch to released.
            if (_touch.State == STTouchState.Release)
            {
                OnTouchEnd(_touch);
            }
            else
            {
                OnTouchUpdate(_touch);
            }
        }
    }

    public void OnTouchStart(STTouch touch)
    {
        _touch = touch;
    }

    public void OnTouchUpdate(STTouch touch)
    {

    }

    public void OnTouchEnd(STTouch touch)
    {
        _touch = null;
    }

    public bool IsInterestedInTouch(STTouch touch)
    {
        // Hit-tests the touch ray against the button collider, up to 100 units away.
        return buttonCollider.Raycast(touch.ToRay(), out _, 100.0f);
    }
    #endregion

    public bool IsPressed()
    {
        return _isPressed;
    }
}
