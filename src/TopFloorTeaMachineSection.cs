/*
 * Drives one turnable section of the tea machine: touch input spins it around its vertical axis,
 * and each frame the spin and the machine's sequence state are turned into body and head scale,
 * position, and eye and lid motion. Setup must run first, once index is set, to cache bounds, rest
 * transforms and curve durations. Tick turns the owned touch into rotation on _localRotation and
 * passes each step to the unlock-by-drag sequence. LateTick then applies that rotation through a
 * curve, plays a crack every 360 degrees, builds the scales, runs the hide/stuck/pop-up state
 * machine, writes the transforms once, and calls AnimatePupil. Hide, Stuck, PopUp, Show and
 * ForceInHiding are called from outside to switch _state.
 */
using UnityEngine;

[System.Serializable]
public class TopFloorTeaMachineSection : TopFloorMagicObjectSubComponent<TopFloorTeaMachine>
{
    [Header("Refs")]
    public Transform mainPivot;

    [System.NonSerialized] private TopFloorTeaMachineInsideSections _insides;
    [System.NonSerialized] private TopFloorTeaMachineUnlockByDrag _unlockByDrag;
    
    /// <summary>
    /// Set from outside before Setup. It sets the start yaw (index × 120°), the crack-sound phase,
    /// the sound pitches and the animation offsets, and index 0, index 1 and the last index each
    /// get special handling below.
    /// </summary>
    [System.NonSerialized] public int index;
    /// <summary>
    /// Set from outside; AnimatePupil opens the eye only when this is true and alignedTime is over
    /// 0.1.
    /// </summary>
    [System.NonSerialized] public bool isPupilOpen;
    [System.NonSerialized] public float alignedTime;
    [System.NonSerialized] public Vector3 originalLocalScale;
    [System.NonSerialized] public Vector3 originalLocalPosition;

    [System.NonSerialized, Header("Configuration")] 
    public float relativePosition;

    private float _originalRelativePosition;

    [Header("Components")]
    public Head head;

    [System.Serializable]
    public class Head
    {
        [Header("References")]
        public Transform transform;

        /// <summary>
        /// Eyes are treated as mirrored pairs: the sign of the pupil offset and the lid angle flips
        /// from one eye to the next.
        /// </summary>
        public Eye[] eyes;

        /// <summary>
        /// Eases toward 1 while the eye is open and toward 0 while closed; the sleeping breath
        /// animation is scaled by one minus this value.
        /// </summary>
        [System.NonSerialized]
        public float eyeOpenWeight;
        [System.NonSerialized]
        public float animationTime;
        [System.NonSerialized]
        public bool isPupilOpen;
        [System.NonSerialized]
        public Vector3 originalLocalPosition;
        [System.NonSerialized]
        public Vector3 originalLocalScale;

        [Header("Eye rotation configuration")]
        public float appearLidRotationAngle = 5f;
        public float openLidRotationAngle = 40f;
        [System.NonSerialized]
        public float eyeAppearAnimationTime = -1f;
        [System.NonSerialized]
        public float eyeAlignedAnimationTime = -1f;
        [System.NonSerialized]
        public float eyeUnalignedAnimationTime = -1f;
        /// <summary>
        /// A value of -1 means no blink is running; 0 or more is the time into the current blink.
        /// </summary>
        [System.NonSerialized]
        public float eyeLidBlinkAnimationTime = -1f;
        [System.NonSerialized]
        public float eyeLidBlinkSpeed = 1f;
        
        [System.Serializable]
        public class Eye
        {
            public Transform pupilTransform;
            public Transform lidTopTransform;
            public Transform lidBottomTransform;
            
            [System.NonSerialized]
            public Vector3 originalPupilLocalScale;
            [System.NonSerialized]
            public Vector3 originalPupilLocalPosition;
            [System.NonSerialized]
            public Vector3 pupilIdleMovementTarget;
            [System.NonSerialized]
            public Vector3 pupilIdleMovement;
            [System.NonSerialized]
            public float pupilIdleMovementSpeed;
            [System.NonSerialized]
            public float pupilIdleMovementDuration;
            
            [System.NonSerialized]
            public Quaternion originalLidTopRotation;
            [System.NonSerialized]
            public Quaternion originalLidBottomRotation;
            [System.NonSerialized]
            public Quaternion originalPupilRotation;
            
            /// <summary>
            /// Captured every frame the eye is open, so the closing curve is multiplied by the last
            /// open size and closes from there.
            /// </summary>
            [System.NonSerialized]
            public Vector3 closeEyePupilLocalScale;
        }
    }
    public Body body;

    [System.Serializable]
    public class Body
    {
        public Transform transform;
        /// <summary>
        /// Compared against the bottom semisphere's height to detect that the body is passing
        /// through the hole.
        /// </summary>
        public Transform bottomPivot;
        
        [System.NonSerialized]
        public Vector3 originalLocalPosition;
        [System.NonSerialized]
        public Vector3 originalLocalScale;
    }

    /// <summary>
    /// The touch this section currently owns, or null. Only one section can own a touch, because
    /// OnTouchStart marks it Used.
    /// </summary>
    private STTouch _touch;
    private Vector3 _startTouchPosition;
    private Vector3 _prevTouchPosition;
    /// <summary>
    /// Angular speed in the same units as _localRotation.y per second; it is multiplied by
    /// deltaTime to give each frame's turn.
    /// </summary>
    private float _rotationSpeed;
    /// <summary>
    /// Smoothed speed measured from the actual change in rotation each LateTick; at 1000 it
    /// saturates speedFactor.
    /// </summary>
    private float _lerpedRotationSpeed;
    private float _previousRotationSpeed;
    private Bounds _bounds;
    private float _centerHeightOffset;
    private Vector3 _localRotation;

    private float _prevRotation;

    private float _touchTime;
    private float _releaseTouchTime;
    /// <summary>
    /// One crack sound per this many degrees of travel, in either direction.
    /// </summary>
    private float _rotationToTriggerSound = 360;
    /// <summary>
    /// Holds the touch squash negated at release, so the release curve bounces the body the
    /// opposite way.
    /// </summary>
    private Vector3 _releaseSliceScale;
    private float _triggerSoundTimer;

    /// <summary>
    /// Counts taps in a row; each tap gives a bigger impulse, and a release that is neither a tap
    /// nor a slide resets it.
    /// </summary>
    private int _tapCount;
    
    private float _snappingAngle = 30f;
    private float _snapTargetAngle = float.MinValue;

    private float _hideTime;

    /// <summary>
    /// These animation clocks use -1 for "not running" and count up in seconds from 0 when started.
    /// </summary>
    private float _appearAnimationTime = -1f;
    private float _disappearAnimationTime = -1f;
    private float _unalignedAnimationTime = -1f;
    private float _alignedAnimationTime = -1f;
    
    public enum TopFloorTeaMachineSectionState
    {
        None,
        InHiding,
        Stuck,
        PopUp,
        Showing,
        HidingFromShowing,
        HidingFromStuck
    }
    
    /// <summary>
    /// Sections start hidden and take no touches until they leave InHiding.
    /// </summary>
    private TopFloorTeaMachineSectionState _state = TopFloorTeaMachineSectionState.InHiding;

    /// <summary>
    /// Progress from 0 to 1 of the stuck animation; Stuck raises it and HidingFromStuck lowers it.
    /// </summary>
    private float _stuckAnimation;

    private float _popUpTime;

    private Vector3 _headStartPos;
    private Vector3 _bodyStartPos;

    private float _hideDuration;
    private float _popUpDuration;
    
    /// <summary>
    /// Bottom of the head's renderer bounds, in body space, so the head can be set on top of the
    /// scaled body while pumping.
    /// </summary>
    private Vector3 _headBasePositionLocalToBody;
    /// <summary>
    /// Half the head's height per unit of its y scale. Extents 0.2 at scale 0.5 gives 0.4, so at
    /// scale 0.6 the half-height is 0.24.
    /// </summary>
    private float _originalHeadSizeScaleFactor;

    /// <summary>
    /// Blend from 0 to 1 toward the narrowed width (52% of rest) used while the body goes through
    /// the hole.
    /// </summary>
    private float _goingThroughHoleWeight;
    private float _goingThroughHoleAnimationTime;
    private float _goignThroughHoleStartWeight;
    private bool _isGoingThroughHole;
    private Vector2 _goingThroughScaleStartScale;

    private float _sleepingTime;

    /// <summary>
    /// Rises toward 1 once pumping is complete, fading the animated pupil scale out in favour of
    /// the rest scale.
    /// </summary>
    float _normalPupilWeight = 0f;
    /// <summary>
    /// Last aligned body scale, kept so it can be faded out by the unaligned curve after the eye
    /// closes.
    /// </summary>
    Vector2 _alignedBodyScale;
    /// <summary>
    /// Counts up from 0 while aligned and down from 0 while not, so its sign tells which curve is
    /// playing.
    /// </summary>
    float _alignedBodyScaleAnimationTime;

    /// <summary>
    /// Caches everything later frames measure against, so it must run before any Tick, LateTick or
    /// touch, with index already set.
    /// </summary>
    public override void Setup()
    {
        base.Setup();
        
        _insides = magicObject.insides;
        _unlockByDrag = magicObject.unlockByDragSequence;
        var renderers = mainPivot.gameObject.GetComponentsInChildren<Renderer>();
        // The first renderer seeds the bounds; encapsulating into a default Bounds would stretch
        // the box to the world origin. With no renderers the bounds stay at their default.
        bool initialize = false;
        for (int i = 0; i < renderers.Length; ++i)
        {
            if (!initialize)
            {
                initialize = true;
                _bounds = renderers[i].bounds;
            }
            else
            {
                _bounds.Encapsulate(renderers[i].bounds);
            }
        }
        // Vertical offset from pivot to bounds centre, used both by the hit test and by the gizmo.
        _centerHeightOffset = _bounds.center.y - mainPivot.position.y;
        
        // Three sections are spaced 120 degrees apart: index 1 starts at 120, index 2 at 240.
        _localRotation = new Vector3(0f, index * 360f / 3f, 0f);

        body.originalLocalPosition = body.transform.localPosition;
        body.originalLocalScale = body.transform.localScale;
        
        head.originalLocalPosition = head.transform.localPosition;
        head.originalLocalScale = head.transform.localScale;

        for (int i = 0; i < head.eyes.Length; ++i)
        {
            var eye = head.eyes[i];
            eye.originalPupilLocalScale = eye.pupilTransform.localScale;
            eye.originalPupilLocalPosition = eye.pupilTransform.localPosition;
            eye.originalPupilRotation = eye.pupilTransform.localRotation;
            eye.originalLidTopRotation = eye.lidTopTransform.localRotation;
            eye.originalLidBottomRotation = eye.lidBottomTransform.localRotation;
        }

        // Staggers the crack timers by thirds of a turn so sections do not crack together: index 2
        // starts at 240.
        _triggerSoundTimer = _rotationToTriggerSound * (index / 3f);

        originalLocalScale = mainPivot.localScale;
        originalLocalPosition = mainPivot.localPosition;
        
        // Curve durations cached so the hide and pop-up animations know when they end.
        _hideDuration = magicObject.open.headHidePosition.Duration();
        _popUpDuration = magicObject.open.headPopUpPosition.Duration();

        // Takes the head's centre but the bottom of its bounds, then stores that point in body
        // space so it follows the body's later scale.
        Bounds headBounds = head.transform.GetComponentInChildren<Renderer>().bounds;
        Vector3 headBasePositionWorld = head.transform.position;
        headBasePositionWorld.y = headBounds.min.y;
        _headBasePositionLocalToBody = body.transform.InverseTransformPoint(headBasePositionWorld);
        _originalHeadSizeScaleFactor = headBounds.extents.y / head.transform.localScale.y;

        float bottomHeight = magicObject.bottomSemisphereTransform.position.y;
        float topHeight = magicObject.topSemisphereTransform.position.y;
        // Normalized height between the two semispheres, saved so Reset can restore it.
        relativePosition = (mainPivot.position.y - bottomHeight) / (topHeight - bottomHeight);
        _originalRelativePosition = relativePosition;
    }

    /// <summary>
    /// Claiming a touch marks it Used, so later sections skip it; _touchTime restarts the squash
    /// curve.
    /// </summary>
    public override void OnTouchStart(STTouch touch)
    {
        if (IsInterestedInTouch(touch))
        {
            _touchTime = 0;
            _touch = touch;
            _touch.Used = true;
        }
    }

    public override void Tick()
    {
        // Nothing turns until the open sequence has left its None state.
        if (magicObject.open.state != TopFloorSequenceState.None)
        {
            // Once the drag unlock is complete, spins run at a tenth of the speed.
            float mult = _unlockByDrag.IsCompleted() ? 0.1f : 1f;
            float rotationTick = 0f;
            if (_touch != null)
            {
                // Clears any earlier release squash while held, so the release curve only plays
                // the values from the newest release.
                _releaseSliceScale *= 0;
                if (_touch.State == STTouchState.Release)
                {
                    // Captures the squash reached by now and negates it; the curve's x drives both
                    // horizontal axes.
                    var sliceScale = _insides.onTouchSliceScaleCurve.Evaluate(_touchTime);
                    _releaseSliceScale.x = -sliceScale.x;
                    _releaseSliceScale.z = -sliceScale.x;
                    _releaseSliceScale.y = -sliceScale.y;
                    _releaseTouchTime = 0;
                    
                    if (_touch.HorizontallySlided)
                    {
                        // A slide that ends with the speed at zero reuses twice the speed from the
                        // previous release.
                        if (_rotationSpeed == 0)
                        {
                            _rotationSpeed = _previousRotationSpeed * 2f;
                        }
                    }
                    else if (_touch.Tapped)
                    {
                        // A tap pushes the section away from the side tapped: right of the pivot
                        // is positive. The impulse grows from 400 at the first tap to 1200 at the
                        // seventh and stays at 2000 from the thirteenth on, since Lerp clamps.
                        _rotationSpeed += Mathf.Sign(TouchToPosition(_touch).x - mainPivot.position.x) * Mathf.Lerp(400, 2000, _tapCount / 12f);
                        ++_tapCount;
                    }
                    else
                    {
                        _tapCount = 0;
                    }
                    _previousRotationSpeed = _rotationSpeed;
                    _touch = null;
                }
                else
                {
                    // While dragging, the horizontal move since last frame times the sensitivity
                    // gives this frame's raw turn.
                    var currentPosition = TouchToPosition(_touch);
                    rotationTick += (currentPosition.x - _prevTouchPosition.x) * _unlockByDrag.draggingSensibility;
                    
                    // The raw turn divided by half of deltaTime is twice the instant speed; the
                    // speed eases toward it with factor deltaTime × 10, about 0.17 at 60 frames
                    // per second.
                    _rotationSpeed = Mathf.Lerp(_rotationSpeed, rotationTick / (Time.deltaTime * .5f), Time.deltaTime * 10);
                    
                    // The raw turn only steers the speed; the turn applied is the smoothed speed
                    // times deltaTime and mult.
                    rotationTick = _rotationSpeed * Time.deltaTime * mult;
                    _prevTouchPosition = currentPosition;
                    _touchTime += Time.deltaTime;
                }
            }
            else
            {
                // Free spin slows with factor deltaTime × 2, and the turn applied is shaped over
                // time by speedApplyCurve evaluated at Time.time.
                _rotationSpeed = Mathf.Lerp(_rotationSpeed, 0f, Time.deltaTime * 2);
                rotationTick += _rotationSpeed * _insides.speedApplyCurve.Evaluate(Time.time) * Time.deltaTime * mult;
                _releaseTouchTime += Time.deltaTime;
            }
        
            if (rotationTick != 0f)
            {
                // The turn is added to the raw angle here and passed on so the drag sequence can
                // react; the value passed carries mult a second time.
                _localRotation.y += rotationTick;
                _unlockByDrag.ApplyRotation(rotationTick * mult, this);
            }
        }
    }

    /// <summary>
    /// Runs after Tick and builds every visual for this frame from the angle and state that Tick
    /// and the outside calls left.
    /// </summary>
    public override void LateTick()
    {
        if (magicObject.open.state != TopFloorSequenceState.None)
        {
            // DeltaAngle gives the shortest signed change, so the unwrapped angle never makes a
            // jump: 350 to 370 gives 20.
            float diff = Mathf.DeltaAngle(_prevRotation, _localRotation.y);
            _lerpedRotationSpeed = Mathf.Lerp(_lerpedRotationSpeed, diff / Time.deltaTime, Time.deltaTime * 10f);

            // Turning forward counts the timer down and turning back counts it up; crossing either
            // end plays a crack and wraps by 360. From 10, a turn of 15 gives -5, a crack, and
            // 355.
            _triggerSoundTimer -= diff;
            bool triggerSound = false;
            if (_triggerSoundTimer < 0)
            {
                triggerSound = true;
                _triggerSoundTimer += _rotationToTriggerSound;
            }
            else if (_triggerSoundTimer > _rotationToTriggerSound)
            {
                _triggerSoundTimer -= _rotationToTriggerSound;
                triggerSound = true;
            }
            if (triggerSound)
            {
                // Pitch from index × 2 gives each section its own note.
                SingleBehaviour<SimplyAudio>.Instance.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.crackEffect, 1, Utils.ComputeNotePitch(index * 2));
            }

            if (!(Mathf.Abs(_lerpedRotationSpeed) < 20 && _touch == null))
            {
                _snapTargetAngle = float.MinValue;
            }
        
            var applyRot = _localRotation;
            // The displayed yaw is rotationCurve applied to the raw angle; _prevRotation keeps the
            // raw value so the next diff measures raw travel.
            applyRot.y = _insides.rotationCurve.Evaluate(_localRotation.y);
            mainPivot.localEulerAngles = applyRot;
            _prevRotation = _localRotation.y;
        
            // Speed 250 gives 0.25; from 1000 up it is 1.
            float speedFactor = Mathf.Clamp01(Mathf.Abs(_lerpedRotationSpeed) / 1000);
        
            // Half-speed clock for the sleeping breath, shifted by a sixth of the curve per index
            // so sections breathe out of step.
            _sleepingTime = (Time.time + (index / 6f * _insides.eyeIdleLoopScaleCurve.Duration())) * .5f;
            // Open eyes do not breathe: the idle scale goes to zero as eyeOpenWeight reaches 1.
            Vector3 eyeSleepingIdleAnimation = _insides.eyeIdleLoopScaleCurve.Evaluate(_sleepingTime) * (1 - head.eyeOpenWeight);
            eyeSleepingIdleAnimation.z = eyeSleepingIdleAnimation.x;
            
            Vector3 bodyLocalScale = body.originalLocalScale;
        
            // Every scale curve here uses x for both horizontal axes and y for height.
            var extraBodyScaleDueToSpeed = _insides.dueToSliceSpeedScaleCurve.Evaluate(speedFactor);
            bodyLocalScale.x += extraBodyScaleDueToSpeed.x;
            bodyLocalScale.z += extraBodyScaleDueToSpeed.x;
            bodyLocalScale.y += extraBodyScaleDueToSpeed.y;

            // The press squash fades as the section spins faster.
            var extraScaleOnTouch = _insides.onTouchSliceScaleCurve.Evaluate(_touchTime) * (1 - speedFactor);
            bodyLocalScale.x += extraScaleOnTouch.x;
            bodyLocalScale.z += extraScaleOnTouch.x;
            bodyLocalScale.y += extraScaleOnTouch.y;
        
            Vector2 releaseSpin = _insides.onReleaseSliceScaleCurve.Evaluate(_releaseTouchTime) * (1 - speedFactor);
            bodyLocalScale.x += _releaseSliceScale.x * releaseSpin.x;
            bodyLocalScale.z += _releaseSliceScale.z * releaseSpin.x;
            bodyLocalScale.y += _releaseSliceScale.y * releaseSpin.y;

            // The body gets half the breath the head gets.
            bodyLocalScale += eyeSleepingIdleAnimation * 0.5f;

            // While the eye is open and pumping is not done, the aligned clock counts up from 0
            // and an aligned scale is added to the body.
            if (head.isPupilOpen && !magicObject.pumpingSequence.IsCompleted())
            {
                if (_alignedBodyScaleAnimationTime < 0)
                {
                    _alignedBodyScaleAnimationTime = 0;
                }

                _alignedBodyScaleAnimationTime += Time.deltaTime;
                _alignedBodyScale = _insides.alignedEyeBodyScaleCurve.Evaluate(_alignedBodyScaleAnimationTime);
                Vector2 alignedBodyScaleTemp = GetFullyAlignedScale(0f);
                // Height term from the index: 1 for index 0, 0.5 × 0.1 = 0.05 for index 1, and 0
                // for index 2; Lerp clamps larger indices to 0.
                alignedBodyScaleTemp.y = Mathf.Lerp(0f, 1f, 1f - (index / 2f));
                if (index == 1)
                {
                    alignedBodyScaleTemp.y *= 0.1f;
                }

                _alignedBodyScale += alignedBodyScaleTemp;
                Utils.Add2D(ref bodyLocalScale, _alignedBodyScale);
            }
            else
            {
                // Once the eye closes, the clock restarts at 0 and counts down, and the last
                // aligned scale fades out along the unaligned curve evaluated at the time passed.
                if (_alignedBodyScaleAnimationTime > 0)
                {
                    _alignedBodyScaleAnimationTime = 0;
                }

                _alignedBodyScaleAnimationTime -= Time.deltaTime;
                Utils.Add2D(ref bodyLocalScale, _alignedBodyScale * _insides.unalignedEyeBodyScaleCurve.Evaluate(-_alignedBodyScaleAnimationTime));
            }
        
            // Counts as going through the hole only when popping is enabled and the body's bottom
            // is more than 0.02 below the bottom semisphere.
            bool isGoingThroughHole =
                (magicObject.open.IsPopingEnabled()
                     ? body.bottomPivot.position.y < magicObject.bottomSemisphereTransform.position.y - 0.02f
                     : false);
            // On each change the animation restarts from the current weight, and the current
            // horizontal scale is kept (z is stored in the y slot) to blend from.
            if (isGoingThroughHole != _isGoingThroughHole)
            {
                _goingThroughHoleAnimationTime = 0;
                _isGoingThroughHole = isGoingThroughHole;
                _goignThroughHoleStartWeight = _goingThroughHoleWeight;
                _goingThroughScaleStartScale.x = bodyLocalScale.x;
                _goingThroughScaleStartScale.y = bodyLocalScale.z;

                // No sounds while moving into pumping or at compression 0.99 and above; going in
                // uses pitch index × 2 and coming out uses -index.
                if (!_unlockByDrag.IsTransitioningIntoPumping() && magicObject.open.normalizedCompression < 0.99f)
                {
                    if (_isGoingThroughHole)
                    {
                        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.segment_bodyShowEffect, 0, -1, Utils.ComputeNotePitch(index * 2));
                    }
                    else
                    {
                        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.segment_bodyShowEffect, 0, -1, Utils.ComputeNotePitch(-index));
                    }
                }
            }
            AnimationCurve scaleCurve =
                isGoingThroughHole
                    ? _insides.bodyHideThroughHoleScale
                    : _insides.bodyShowThroughHoleScale;
            _goingThroughHoleAnimationTime += Time.deltaTime;
            // LerpUnclamped lets the curve overshoot past 0 or 1.
            _goingThroughHoleWeight = 
                Mathf.LerpUnclamped(
                    _goignThroughHoleStartWeight,
                    isGoingThroughHole ? 1.0f : 0.0f,
                    scaleCurve.Evaluate(_goingThroughHoleAnimationTime));
            
            // Stays below 0 for the first 90% of the curve, so Lerp holds the kept scale, then
            // reaches 1 at the end: 95% done gives 0.5.
            float factor = (Mathf.Min(1, _goingThroughHoleAnimationTime / scaleCurve.Duration()) - .9f) / (1 - .9f);
            
            // The horizontal scale then blends toward 52% of the rest width by the hole weight;
            // height is left alone.
            bodyLocalScale.x = Mathf.Lerp(Mathf.Lerp(_goingThroughScaleStartScale.x, bodyLocalScale.x, factor), body.originalLocalScale.x * .52f, _goingThroughHoleWeight);
            bodyLocalScale.z = Mathf.Lerp(Mathf.Lerp(_goingThroughScaleStartScale.y, bodyLocalScale.z, factor), body.originalLocalScale.z * .52f, _goingThroughHoleWeight);
        
            Vector3 headLocalScale = head.originalLocalScale;
        
            // The head gets twice the body's speed scale and the full breath.
            headLocalScale.x += extraBodyScaleDueToSpeed.x * 2;
            headLocalScale.z += extraBodyScaleDueToSpeed.x * 2;
            headLocalScale.y += extraBodyScaleDueToSpeed.y * 2;
        
            headLocalScale += eyeSleepingIdleAnimation;

            // Uses half a time unit of offset from the body and doubles the height part.
            Vector2 fullyAlignedAnimationScaleOffset = GetFullyAlignedScale(.5f);
            fullyAlignedAnimationScaleOffset.y *= 2;
            Utils.Add2D(ref headLocalScale, fullyAlignedAnimationScaleOffset);

            // Pumping weight decides how much of the compactness scale and of the seating on the
            // body is used; at 0 neither has any effect.
            float normalizedPumpingWeight = _unlockByDrag.teaMachine.pumpingSequence.pumpingWeight;
            
            // Index normalized over all sections (0, 0.5, 1 for three) picks how far along
            // compression this section's eyes start to squeeze.
            float compactnessSectionOffset = _unlockByDrag.eyeCompactnessSectionOffsetScaleCurve.Evaluate((float)index / (_insides.insideSections.Length - 1));
            float eyeCompactness = _unlockByDrag.teaMachine.open.normalizedCompression;
            // Remaps compression past the section's offset: offset 0.2 and compression 0.6 give
            // 0.5.
            eyeCompactness = (eyeCompactness - compactnessSectionOffset) / (1.0f - compactnessSectionOffset);
            
            Vector2 eyeCompactnessScale = _unlockByDrag.eyeCompactnessScaleCurve.Evaluate(eyeCompactness);
            eyeCompactnessScale = Vector2.Scale(eyeCompactnessScale, _unlockByDrag.eyeCompactnessExtraScaleCurve.Evaluate(eyeCompactness * _unlockByDrag.extraScaleWeight));
            eyeCompactnessScale = Vector2.Lerp(Vector2.one, eyeCompactnessScale, normalizedPumpingWeight);
            // Above 0.9 a pulse over Time.time is added with weight from 0 to 1: compactness 0.95
            // gives 0.5.
            eyeCompactnessScale += _unlockByDrag.eyeCompactnessSectionHeadScaleAtMaxCompactnessCurve.Evaluate(Time.time) * (Mathf.Clamp01((eyeCompactness - .9f) / .1f));

            headLocalScale.x *= eyeCompactnessScale.x;
            headLocalScale.y *= eyeCompactnessScale.y;
            headLocalScale.z *= eyeCompactnessScale.x;
        
            Vector3 headLocalPosition = head.originalLocalPosition;
            // The head rises with the body's stretch above rest through eyeOffsetCurve, plus the
            // speed scale and the breath.
            headLocalPosition.y += _insides.eyeOffsetCurve.Evaluate(bodyLocalScale.y - body.originalLocalScale.y) * .5f + extraBodyScaleDueToSpeed.y * 2 + eyeSleepingIdleAnimation.y;

            // The head's base is taken from the body's transform as written last frame, since this
            // frame's body values are only written at the end.
            Vector3 headBasePositionWorld = body.transform.TransformPoint(_headBasePositionLocalToBody);
            Vector3 headBasePositionLocalToInsideSection = head.transform.parent.InverseTransformPoint(headBasePositionWorld);
            float headYScaleLength = _originalHeadSizeScaleFactor * headLocalScale.y;
            float visualSeparation = 0.05f;
            if (index == 0)
            {
                // For index 0 the gap shrinks from 0.05 to -0.05 as compactness goes from 0 to 1.
                visualSeparation += Mathf.Lerp(0, -0.1f, eyeCompactness);
            }
            // While pumping, the head sits on the body top: base height plus half its scaled
            // height plus the gap, blended in by pumping weight.
            headLocalPosition.y =
                Mathf.Lerp(headLocalPosition.y, headBasePositionLocalToInsideSection.y + headYScaleLength + visualSeparation,
                    normalizedPumpingWeight);
            
            Vector3 bodyLocalPosition = body.originalLocalPosition;
        
            // Hiding and stuck targets put in the pivot's local space for the state blends below.
            var hidingPosition = mainPivot.transform.InverseTransformPoint(magicObject.open.hidingPosition.position);
            var stuckPosition = mainPivot.transform.InverseTransformPoint(magicObject.open.stuckPosition.position);
            // These state checks are separate ifs, so a state that ends this frame and becomes
            // InHiding is snapped to the hidden pose in this same frame.
            if (_state == TopFloorTeaMachineSectionState.HidingFromShowing)
            {
                _hideTime += Time.deltaTime;
                if (_hideTime < _hideDuration)
                {
                    // Head and body move from where Hide found them toward the hiding point on
                    // their own curves, with scales multiplied by the hide curves.
                    headLocalPosition = Vector3.LerpUnclamped(_headStartPos, hidingPosition, magicObject.open.headHidePosition.Evaluate(_hideTime));

                    Vector3 hideScalingHead = (Vector3)magicObject.open.headHideScale.Evaluate(_hideTime);
                    hideScalingHead.z = hideScalingHead.x;
                    headLocalScale.Scale(hideScalingHead);
                    
                    bodyLocalPosition = Vector3.LerpUnclamped(_bodyStartPos, hidingPosition, magicObject.open.bodyHidePosition.Evaluate(_hideTime));

                    Vector3 hideScalingBody = (Vector3)magicObject.open.bodyHideScale.Evaluate(_hideTime);
                    hideScalingBody.z = hideScalingBody.x;
                    bodyLocalScale.Scale(hideScalingBody);
                }
                else
                {
                    _state = TopFloorTeaMachineSectionState.InHiding;
                    _hideTime = -1;
                }
            }
            if (_state == TopFloorTeaMachineSectionState.HidingFromStuck)
            {
                // Plays the stuck animation backward at 1/stuckTime per second: with stuckTime 0.5
                // a full stuck pose takes 0.5 seconds to retract.
                _stuckAnimation = Mathf.Clamp01(_stuckAnimation - Time.deltaTime / magicObject.open.stuckTime);
                
                if (_stuckAnimation > 0f)
                {
                    headLocalPosition = Vector3.LerpUnclamped(hidingPosition, stuckPosition, magicObject.open.headStuckPosition.Evaluate(_stuckAnimation));

                    Vector3 hideScalingHead = (Vector3)magicObject.open.headStuckScale.Evaluate(_stuckAnimation);
                    hideScalingHead.z = hideScalingHead.x;
                    headLocalScale.Scale(hideScalingHead);

                    // The body stays at the hiding point while only the head peeks out.
                    bodyLocalPosition = hidingPosition;
                }
                else
                {
                    _state = TopFloorTeaMachineSectionState.InHiding;
                }
            }
            if (_state == TopFloorTeaMachineSectionState.InHiding)
            {
                headLocalPosition = hidingPosition;
                bodyLocalPosition = hidingPosition;
            }
            if (_state == TopFloorTeaMachineSectionState.Stuck)
            {
                // Climbs to 1 and stays there while stuck, holding the head at the stuck pose.
                _stuckAnimation = Mathf.Clamp01(_stuckAnimation + Time.deltaTime / magicObject.open.stuckTime);
                
                headLocalPosition = Vector3.LerpUnclamped(hidingPosition, stuckPosition, magicObject.open.headStuckPosition.Evaluate(_stuckAnimation));

                Vector3 hideScalingHead = (Vector3)magicObject.open.headStuckScale.Evaluate(_stuckAnimation);
                hideScalingHead.z = hideScalingHead.x;
                headLocalScale.Scale(hideScalingHead);
                
                bodyLocalPosition = hidingPosition;
            }
            if (_state == TopFloorTeaMachineSectionState.PopUp)
            {
                _popUpTime += Time.deltaTime;
                if (_popUpTime < _popUpDuration)
                {
                    // Pop-up blends from the pose PopUp saw toward the live pose worked out above,
                    // so the section lands in its normal animated state.
                    headLocalPosition = Vector3.LerpUnclamped(_headStartPos, headLocalPosition, magicObject.open.headPopUpPosition.Evaluate(_popUpTime));
                
                    Vector3 popUpScalingHead = (Vector3)magicObject.open.headPopUpScale.Evaluate(_popUpTime);
                    popUpScalingHead.z = popUpScalingHead.x;
                    headLocalScale.Scale(popUpScalingHead);
                    
                    bodyLocalPosition = Vector3.LerpUnclamped(_bodyStartPos, bodyLocalPosition, magicObject.open.bodyPopUpPosition.Evaluate(_popUpTime));
                
                    Vector3 popUpScalingBody = (Vector3)magicObject.open.bodyPopUpScale.Evaluate(_popUpTime);
                    popUpScalingBody.z = popUpScalingBody.x;
                    bodyLocalScale.Scale(popUpScalingBody);
                }
                else
                {
                    // When the curve ends the section is Showing; only then does IsVisible return
                    // true.
                    _state = TopFloorTeaMachineSectionState.Showing;
                    _popUpTime = -1;
                }
            }

            float stretchAmount = magicObject.open.GetStretchAmmount();
            // Stretch only affects the last section.
            if (stretchAmount > 0f && index == magicObject.insides.insideSections.Length - 1)
            {
                bodyLocalScale.y *= _insides.stretchScaleAnimation.Evaluate(stretchAmount);
                bodyLocalPosition.y += _insides.stretchOffset.Evaluate(stretchAmount);
            }

            // All transform writes for head and body happen here, once per frame.
            body.transform.localScale = bodyLocalScale;
            body.transform.localPosition = bodyLocalPosition;
        
            head.transform.localScale = headLocalScale;
            head.transform.localPosition = headLocalPosition;
            
            // Runs last, so the eye reads this frame's open and alignment state.
            AnimatePupil();
        }
    }

    /// <summary>
    /// Returns zero only when both the drag unlock and pumping are complete; otherwise a looping
    /// scale from fullyAlignedBodyScaleCurve.
    /// </summary>
    public Vector2 GetFullyAlignedScale(float timeOffset = 0f)
    {
        if (magicObject.unlockByDragSequence.IsCompleted() && !magicObject.pumpingSequence.IsCompleted() ||
            !magicObject.unlockByDragSequence.IsCompleted())
        {
            var progress = magicObject.unlockByDragSequence.GetNormalizedSolvingTime();
            // The weight reaches 1 at a tenth of the solving progress, and is 1 between unlock and
            // pumping.
            float instantAlignmentWeight = Mathf.Min(1f, progress / 0.1f);
            if (magicObject.unlockByDragSequence.IsCompleted() && !magicObject.pumpingSequence.IsCompleted())
            {
                instantAlignmentWeight = 1.0f;
            }

            // Sections are a sixth of the curve apart: with a duration of 3, index 2 and
            // timeOffset 0.5 give an offset of 1.5.
            float offset = index * (_insides.fullyAlignedBodyScaleCurve.Duration() / 6f) + timeOffset;

            // As progress goes from 0 to 1, the curve's clock runs from 0.5 to 0.65 times
            // Time.time and the offset scale goes from 0.75 to 0.9.
            var t = Time.time * (.5f + Mathf.Lerp(0, .15f, progress)) + offset * (.75f + Mathf.Lerp(0, .15f, progress));
            return _insides.fullyAlignedBodyScaleCurve.Evaluate(t) * instantAlignmentWeight;
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Drives pupil scale, pupil look direction and lid angles from the head's open state and the
    /// animation clocks, once per LateTick.
    /// </summary>
    void AnimatePupil()
    {
        // The eye opens only when alignment has held for more than 0.1.
        bool openEye = isPupilOpen && alignedTime > .1f;
        
        // On each change: restart the eye curve, play a sound if not fully compressed, and when
        // opening, emit 2 particles at the head and force a blink on this section and on the
        // aligned partner from the drag sequence.
        if (head.isPupilOpen != openEye)
        {
            head.animationTime = 0f;
            head.isPupilOpen = openEye;

            if (magicObject.open.normalizedCompression < 0.99f)
            {
                if (head.isPupilOpen)
                {
                    AudioManager.PlayEffect(
                        SceneAudioHub.topFloorAudioHub.teaMachine.segment_openEyeDueToAlignmentEffect,
                        0, -1,
                        Utils.ComputeNotePitch(index));
                }
                else
                {
                    AudioManager.PlayEffect(
                        SceneAudioHub.topFloorAudioHub.teaMachine.segment_openEyeFromSleepingEffect,
                        0, -1,
                        Utils.ComputeNotePitch(-(index + 1)));
                }
            }

            if (head.isPupilOpen)
            {
                var particles = RootBehaviour<Game>.Instance.topFloor.particlesHub.teaMachineParticles.teaMachineLockedEyeIntoPlaceParticles;
                particles.transform.position = head.transform.position;
                particles.Emit(2);
            }

            if (head.isPupilOpen)
            {
                var otherSection = _unlockByDrag.GetAlignedSection(this);

                Blink(true);
                otherSection.Blink(true);
            }
        }
        
        // Eases toward open or closed with factor deltaTime × 10.
        head.eyeOpenWeight = Mathf.Lerp(head.eyeOpenWeight, head.isPupilOpen ? 1f : 0f, Time.deltaTime * 10f);

        head.animationTime += Time.deltaTime;

        if (head.eyeLidBlinkAnimationTime >= 0)
        {
            // The blink runs at eyeLidBlinkSpeed and stops at -1 once past the blink duration.
            head.eyeLidBlinkAnimationTime += Time.deltaTime * head.eyeLidBlinkSpeed;
            if (head.eyeLidBlinkAnimationTime > _insides.eyeLidBlinkAnimationDuration)
            {
                head.eyeLidBlinkAnimationTime = -1;
            }
        }
        
        // Opening stops any unaligned clock and starts the aligned one; closing starts the
        // unaligned clock if it isn't running.
        if (head.isPupilOpen)
        {
            if (_unalignedAnimationTime >= 0)
            {
                _unalignedAnimationTime = -1;
                _alignedAnimationTime = 0;
            }
        }
        else
        {
            if (_unalignedAnimationTime < 0)
            {
                _unalignedAnimationTime = 0;
            }
        }
        
        // Only one clock of each pair advances: unaligned wins over aligned, and disappear wins
        // over appear. PopUp and Hide start and stop these.
        if (_unalignedAnimationTime >= 0)
        {
            _unalignedAnimationTime += Time.deltaTime;
        }
        else if (_alignedAnimationTime >= 0)
        {
            _alignedAnimationTime += Time.deltaTime;
        }

        if (_disappearAnimationTime >= 0)
        {
            _disappearAnimationTime += Time.deltaTime;
        }
        else if (_appearAnimationTime >= 0)
        {
            _appearAnimationTime += Time.deltaTime;
        }

        // Flips between 1 and -1 per eye, mirroring pupil offset and lid angle.
        int mult = 1;
        for (int i = 0; i < head.eyes.Length; ++i)
        {
            var eye = head.eyes[i];

            // The close curve is scaled by the size kept from the last open frame, so closing
            // starts from the open size.
            var scaleCurve = _insides.openEyeCurve;
            if (!head.isPupilOpen)
            {
                scaleCurve = _insides.closeEyeCurve;
            }

            var eyeScale = scaleCurve.Evaluate(head.animationTime);
            Vector3 targetPupilLocalScale = new Vector3(eyeScale.x, eyeScale.y, 0);
            Utils.Add2D(ref targetPupilLocalScale, GetFullyAlignedScale(0f) * .5f);
            
            if (!head.isPupilOpen)
            {
                targetPupilLocalScale = Vector3.Scale(targetPupilLocalScale, eye.closeEyePupilLocalScale);
            }
            else
            {
                eye.closeEyePupilLocalScale = targetPupilLocalScale;
            }

            // After pumping, the weight rises at deltaTime per second toward 1.
            if (magicObject.pumpingSequence.IsCompleted())
            {
                _normalPupilWeight = Mathf.Lerp(_normalPupilWeight, 1, Time.deltaTime);
            }

            var originalEyeLocalScale = eye.originalPupilLocalScale;
            // At weight 0 the pupil is half its rest width plus the animated scale; at weight 1 it
            // is the rest scale only.
            originalEyeLocalScale.x *= Mathf.Lerp(.5f, 1f, _normalPupilWeight);
            
            eye.pupilTransform.localScale = originalEyeLocalScale + targetPupilLocalScale * (1 - _normalPupilWeight);

            eye.pupilIdleMovementDuration -= Time.deltaTime;

            var threshold = 0.3f;
            // A ramp that starts at 0.3 seconds into the eye animation and reaches 1 at 0.35; Lerp
            // clamps it, so before 0.3 the target is the rest position.
            var timeSinceClosing = (head.animationTime - threshold) / .05f;

            var closeEyePupilTarget = Vector3.Lerp(eye.originalPupilLocalPosition, eye.pupilIdleMovementTarget, timeSinceClosing);
            eye.pupilIdleMovement = Vector3.Lerp(
                eye.pupilIdleMovement,
                closeEyePupilTarget,
                Time.deltaTime * eye.pupilIdleMovementSpeed);

            if (head.isPupilOpen)
            {
                bool puzzleCompleted = magicObject.unlockByDragSequence.IsCompleted();
                
                // After the puzzle, when the last idle look has run out, choose a new look roughly
                // opposite the last: ±60° around the reverse direction, length 0.08 to 0.18, speed
                // 15 to 30, held 1 to 2 seconds, with a blink. A last target along +x and a random
                // 0 give -x.
                if (puzzleCompleted && eye.pupilIdleMovementDuration <= 0 && timeSinceClosing >= 1)
                {
                    float angle = Mathf.Atan2(eye.pupilIdleMovementTarget.y, eye.pupilIdleMovementTarget.x) + (Mathf.Deg2Rad * (180f + 60f * Random.Range(-1f,1f)));
                    float length = Random.Range(0.08f, 0.18f);
                    eye.pupilIdleMovementTarget = new Vector3(Mathf.Cos(angle) * length, Mathf.Sin(angle) * length, 0);
                    eye.pupilIdleMovementSpeed = Random.Range(15f, 30f);
                    eye.pupilIdleMovementDuration = Random.Range(1f, 2f);

                    Blink();
                }

                // While solving, blinks repeat every eighth of normalized solving time, and each
                // section blinks in its own third of that window. Index 0 at 0.26 gives 0.26 %
                // 0.125 = 0.01, below 0.0417, so it blinks.
                if (!puzzleCompleted)
                {
                    float solvingTime = magicObject.unlockByDragSequence.GetNormalizedSolvingTime();

                    if (solvingTime > 0)
                    {
                        float patternDuration = 8;
                        float patternSingleBlinkDuration = 1f / patternDuration;
                        float eyeRadiusBlink = patternSingleBlinkDuration / 3;
                        float accumulatedBlink = (solvingTime + eyeRadiusBlink * index) % patternSingleBlinkDuration;
                        
                        
                        if (accumulatedBlink < eyeRadiusBlink)
                        {
                            Blink();
                        }
                    }
                }
            }
            else
            {
                // A closed eye's gaze drifts back toward centre.
                eye.pupilIdleMovement = Vector3.Lerp(eye.pupilIdleMovement, Vector3.zero, Time.deltaTime);
            }

            // The pupil looks along forward plus the idle offset, mirrored per eye by mult.
            eye.pupilTransform.localRotation = eye.originalPupilRotation * Quaternion.LookRotation(Vector3.forward + eye.pupilIdleMovement * mult);

            var openLidWeight = _insides.eyeDisappearLerpCurve.Evaluate(_disappearAnimationTime);
            
            float rot = 0;
            // Lid angle sums the appear opening (faded by the disappear curve), the sleeping
            // breath (faded as the eye opens) and the aligned opening (faded by the unaligned
            // curve), then is mirrored and multiplied by the blink curve.
            rot += head.appearLidRotationAngle * _insides.eyeAppearOpenLidRotationCurve.Evaluate(_appearAnimationTime) * openLidWeight;
            rot += _insides.eyeLidSleepingIdleCurve.Evaluate(_sleepingTime) * (1f - head.eyeOpenWeight);
            var eyeAlignedRotationWeight = _insides.eyeUnalignedLerpCurve.Evaluate(_unalignedAnimationTime);
            rot += head.openLidRotationAngle * _insides.eyeAlignedLidRotationCurve.Evaluate(_alignedAnimationTime) * eyeAlignedRotationWeight;
            rot *= mult;

            rot *= _insides.eyeLidBlinkRotationCurve.Evaluate(head.eyeLidBlinkAnimationTime);

            // The top and bottom lids turn in opposite directions about their local x axis.
            eye.lidBottomTransform.localRotation = eye.originalLidBottomRotation * Quaternion.AngleAxis(rot, Vector3.right);
            eye.lidTopTransform.localRotation = eye.originalLidTopRotation * Quaternion.AngleAxis(-rot, Vector3.right);

            mult *= -1;
        }
    }

    /// <summary>
    /// A new blink starts only when none is running, unless forced, so calling it every frame
    /// inside a blink window does not restart it.
    /// </summary>
    void Blink(bool forceBlink = false)
    {
        if (head.eyeLidBlinkAnimationTime < 0 || forceBlink)
        {
            head.eyeLidBlinkAnimationTime = 0;
        }
    }

    /// <summary>
    /// From Stuck it retracts the stuck pose, from any other visible state it plays the full hide,
    /// and if already hidden the state stays. Positions are kept for the blend, and the lid
    /// disappear animation starts in every case.
    /// </summary>
    public void Hide()
    {
        if (_state == TopFloorTeaMachineSectionState.Stuck)
        {
            _state = TopFloorTeaMachineSectionState.HidingFromStuck;
        }
        else if (_state != TopFloorTeaMachineSectionState.InHiding)
        {
            _state = TopFloorTeaMachineSectionState.HidingFromShowing;
        }

        _headStartPos = head.transform.localPosition;
        _bodyStartPos = body.transform.localPosition;
        
        _hideTime = 0;
        _disappearAnimationTime = 0;
    }

    /// <summary>
    /// Jumps straight to hidden with no animation; the timers are left as they are.
    /// </summary>
    public void ForceInHiding()
    {
        _state = TopFloorTeaMachineSectionState.InHiding;
    }

    /// <summary>
    /// Restarts the peek from 0 whatever the current state.
    /// </summary>
    public void Stuck()
    {
        _state = TopFloorTeaMachineSectionState.Stuck;
        _stuckAnimation = 0;
    }
    
    /// <summary>
    /// Keeps the current pose as the blend start, plays the plop, and swaps the lid clocks from
    /// disappear to appear.
    /// </summary>
    public void PopUp()
    {
        _state = TopFloorTeaMachineSectionState.PopUp;
        
        _headStartPos = head.transform.localPosition;
        _bodyStartPos = body.transform.localPosition;
        _popUpTime = 0;
        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.segment_plopEffect, 0, -1, Utils.ComputeNotePitch(index));

        _appearAnimationTime = 0;
        _disappearAnimationTime = -1;
    }

    /// <summary>
    /// Jumps to Showing with no pop-up animation.
    /// </summary>
    public void Show()
    {
        _state = TopFloorTeaMachineSectionState.Showing;
    }

    /// <summary>
    /// Adds to the raw angle without going through the drag sequence; LateTick still counts it for
    /// speed and crack sounds.
    /// </summary>
    public void ApplyExtraRotation(float rotation)
    {
        _localRotation.y += rotation;
    }

    /// <summary>
    /// Only Showing counts; a section mid pop-up is not visible yet.
    /// </summary>
    public bool IsVisible()
    {
        return _state == TopFloorTeaMachineSectionState.Showing;
    }

    /// <summary>
    /// Takes a touch only if this section owns none, the touch is unused and just pressed, and the
    /// section is not hidden.
    /// </summary>
    bool IsInterestedInTouch(STTouch touch)
    {
        if (_touch == null &&
            !touch.Used &&
            touch.State == STTouchState.Press
            && _state != TopFloorTeaMachineSectionState.InHiding)
        {
            var pos = TouchToPosition(touch);
            var centeredToMainPivotPos = pos - mainPivot.position;
            centeredToMainPivotPos.y -= _centerHeightOffset;

            // While the drag unlock is Active the hit box is twice as wide.
            float widthFactor = _unlockByDrag.state == TopFloorSequenceState.Active ? 2f : 1;
            
            // The test uses the world bounds measured in Setup around the pivot, with no rotation
            // applied.
            if (Mathf.Abs(centeredToMainPivotPos.x) < _bounds.extents.x * widthFactor)
            {
                if (Mathf.Abs(centeredToMainPivotPos.y) < _bounds.extents.y)
                {
                    // Seeds both positions so the first drag frame has no move.
                    _startTouchPosition = pos;
                    _prevTouchPosition = _startTouchPosition;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Hit-testing and drag moves both use this position, taken at the pivot's z.
    /// </summary>
    Vector3 TouchToPosition(STTouch touch)
    {
        return touch.ScreenPositionAtZ(mainPivot.position.z);
    }

    /// <summary>
    /// Restores the start yaw, position, relative height and pupil weight; state and the other
    /// timers are left unchanged.
    /// </summary>
    public void Reset()
    {
        _normalPupilWeight = 0;
        mainPivot.localPosition = originalLocalPosition;
        _localRotation = new Vector3(0f, index * 360f / 3f, 0f);
        relativePosition = _originalRelativePosition;
    }

    /// <summary>
    /// Draws the cached bounds size at the same centre offset the hit test uses.
    /// </summary>
    public override void OnDrawGizmos()
    {
        if (mainPivot != null)
        {
            Gizmos.DrawWireCube(mainPivot.position + Vector3.up * _centerHeightOffset, mainPivot.rotation * _bounds.size);
        }
    }
}
