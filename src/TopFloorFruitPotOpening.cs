/*
 * Runs the lid-opening step of the fruit pot. The player touches the pot's collider and drags
 * upward, and the drag height squashes and stretches the top body through animation curves. A fast
 * vertical release, or holding the drag more than one unit up for over 0.2 seconds, pops the lid.
 * Popping marks the step Completed, spawns objects, starts the pot's offset animation and launches
 * the lid on a simple gravity path. OnResetMagicObject puts the lid back and returns to the
 * pulling state.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

[Serializable]
public class TopFloorFruitPotOpening : TopFloorFruitPotSequenciableSubComponent {
    private enum State {
        None,

        PullingLid,
        LidPopped
    }

    [Header("Animations")]

    public Vector2AnimationCurve onTouchLidScaleCurve;
    public Vector2AnimationCurve onTouchReleaseLidScaleCurve;
    public Vector2AnimationCurve onTouchOutsideScaleCurve;
    public Vector2AnimationCurve onPullLidScaleCurve;
    public AnimationCurve        lidPullToScaleCurve;
    public AnimationCurve        lidPullNoiseCurve;
    public AnimationCurve        lidPullNoiseWeightCurve;
    public Vector2AnimationCurve potScaleCurve;
    public Vector2AnimationCurve potBottomScaleCurve;

    //runtime
    private float _potOffsetAnimationDuration;
    /// <summary>
    /// -1 means the pop has not happened yet. While -1, the curves are sampled at -1 and the time
    /// does not advance. PopLid sets this to 0 to start the animation.
    /// </summary>
    private float _potOffsetAnimationTime = -1;

    private Vector3 _originalTopLocalScale;
    private Vector3 _originalBottomLocalScale;
    private Transform _bodyTopTransform;
    private Transform _bodyBottomTransform;

    private STTouch _touch;
    private Vector3 _touchStartPosition;
    /// <summary>
    /// The last extra scale held during the touch. After release, the release curve scales it down.
    /// It stays zero until the first touch.
    /// </summary>
    private Vector2 _releaseExtraScale;
    private float _releaseTime;
    /// <summary>
    /// -1 means the outside-touch hint animation is idle.
    /// </summary>
    private float _touchOutsideAnimationTime = -1;
    private float _touchOutsideAnimationDuration;
    private Collider _touchCollider;

    [NonSerialized] public Vector2 potPlantingExtraScale;
    [NonSerialized] public Vector2 potPlantingBottomExtraScale;

    private Vector3 _originalPotLocalScale;
    private Vector3 _originalPotLocalPosition;

    /// <summary>
    /// Time spent dragged past the limit. It resets to 0 as soon as the drag drops back under the
    /// limit.
    /// </summary>
    private float _maxPullTime;

    private Transform _lidTransform;
    private Transform _lidPivotTransform;
    private Vector3 _lidPosition;
    private Vector3 _lidPopVelocity;

    private State _state;
    private float _stateTime;

    private SASource _pulledReachLimitLoopSource = default;

    private TopFloor _topFloor;

    public override void Setup() {
        _bodyTopTransform = fruitPot.pot.bodyTop.bodyTopTransform;
        _originalTopLocalScale = _bodyTopTransform.localScale;
        _bodyBottomTransform = fruitPot.pot.bodyBottom.bodyBottomTransform;
        _originalBottomLocalScale = _bodyBottomTransform.localScale;
        _originalPotLocalScale = fruitPot.transform.localScale;
        _originalPotLocalPosition = fruitPot.transform.localPosition;
        _potOffsetAnimationDuration = Mathf.Max(potBottomScaleCurve.Duration(), potScaleCurve.Duration());
        _touchOutsideAnimationDuration = onTouchOutsideScaleCurve.Duration();
        _touchCollider = magicObject.GetComponent<Collider>();
        // Setup begins in the pulling state, so a touch can grab the lid right away.
        _state = State.PullingLid;
        _stateTime = 0;

        _lidTransform = fruitPot.pot.lid.lidTransform;
        _lidPivotTransform = fruitPot.pot.lid.lidOnPotPivot;

        _topFloor = Game.Instance.topFloor;
    }

    public override void Tick() {
        _stateTime += Time.deltaTime;


        Vector3 localScale = _originalTopLocalScale;
        Vector3 bottomLocalScale = _originalBottomLocalScale;

        if (_touch != null) {
            _releaseExtraScale = onTouchLidScaleCurve.Evaluate(Time.time - _touch.StartTime);

            Vector3 touchPos = TouchToPosition(_touch);
            float pullAmount = (touchPos.y - _touchStartPosition.y);

            // One world unit of upward drag equals a pull factor of 1, which is the pop limit.
            float pullFactor = pullAmount / 1;
            float pullNoiseFactor = lidPullToScaleCurve.Evaluate(pullFactor);
            if (pullFactor > 1) {
                _maxPullTime += Time.deltaTime;

                
                // keep playing, stop if stop
                _pulledReachLimitLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.fruitPot.opening_touchPullReachedLimitLoop, _pulledReachLimitLoopSource);
                // adjust pitch
                // use multiplier range 0.5, 1
                float pitch = Mathf.Lerp(0.5f, 1f, ((pullFactor - 0.5f) / 0.5f) * 0.5f + 0.5f * (_maxPullTime / 0.2f));
                float fadeOutTime = -1;
                _pulledReachLimitLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.fruitPot.opening_touchPullReachedLimitLoop, _pulledReachLimitLoopSource, 0, 1, pitch);

                // force pop lid after 0.2s, if trying to pull to much
                if (_maxPullTime > 0.2f) {
                    PopLid();
                }
            } else {
                _maxPullTime = 0;
            }

            float noiseWeight = lidPullNoiseWeightCurve.Evaluate(pullNoiseFactor);
            // The noise follows Time.time, so the wobble keeps moving even when the finger holds
            // still. Its strength depends on how strong the pull scale already is.
            float noiseAdd = noiseWeight * (lidPullNoiseCurve.Evaluate(Time.time));
            pullNoiseFactor += noiseAdd;
            // Uses the absolute value and then restores the sign, so a downward drag mirrors the
            // curve into squashing.
            Vector2 pullExtraScale = onPullLidScaleCurve.Evaluate(Mathf.Abs(pullNoiseFactor)) * Mathf.Sign(pullNoiseFactor);
            _releaseExtraScale += pullExtraScale;

            localScale.x += _releaseExtraScale.x;
            localScale.y += _releaseExtraScale.y;
            // The x extra is applied to both x and z, keeping the horizontal footprint uniform.
            localScale.z += _releaseExtraScale.x;
        } else {
            Vector2 releaseOffset = onTouchReleaseLidScaleCurve.Evaluate(Time.time - _releaseTime);
            // Multiplies each component by the release curve, so the body eases back from the pose
            // the touch left behind.
            releaseOffset = Vector2.Scale(_releaseExtraScale, releaseOffset);

            localScale.x += releaseOffset.x;
            localScale.y += releaseOffset.y;
            localScale.z += releaseOffset.x;
        }

        if (_touchOutsideAnimationTime >= 0) {
            _touchOutsideAnimationTime += Time.deltaTime;

            localScale.Add2D(onTouchOutsideScaleCurve.Evaluate(_touchOutsideAnimationTime));

            // touch tooltip has ended animation
            if (_touchOutsideAnimationTime > _touchOutsideAnimationDuration) {
                _touchOutsideAnimationTime = -1;
            }
        }

        // Runs until the offset animation ends. While unstarted at -1, it still applies the
        // curves' value at -1.
        if (_potOffsetAnimationTime < _potOffsetAnimationDuration) {
            if (_potOffsetAnimationTime >= 0) {
                _potOffsetAnimationTime += Time.deltaTime;
            }

            Vector3 pScale = _originalPotLocalScale;
            pScale.Add2D(potScaleCurve.Evaluate(_potOffsetAnimationTime));
            fruitPot.transform.localScale = pScale;

            bottomLocalScale.Add2D(potBottomScaleCurve.Evaluate(_potOffsetAnimationTime));
            // propel lid with split of second before pot ends
            if (_potOffsetAnimationTime > 0) {
                Vector3 propel = (Vector3)potBottomScaleCurve.Evaluate(_potOffsetAnimationTime);
                Vector3 propelAtStart = (Vector3)potBottomScaleCurve.Evaluate(0);
                propel += propelAtStart * 0.2f;
                // The weight is 0.2 until 90 percent of the duration, then fades to 0 by 95
                // percent. For example, with a duration of 1 and a time of 0.925, the weight is
                // 0.1.
                localScale.Add2D(propel * Mathf.Lerp(0.2f, 0, ((_potOffsetAnimationTime / _potOffsetAnimationDuration) - 0.9f) / 0.05f));
            }
        }

        // Extra scales set by other steps, such as planting, are added on top every tick.
        localScale.Add2D(potPlantingExtraScale);
        bottomLocalScale.Add2D(potPlantingBottomExtraScale);

        _bodyTopTransform.localScale = localScale;
        _bodyBottomTransform.localScale = bottomLocalScale;
        // reconnect bodies
        _bodyTopTransform.position = _bodyBottomTransform.TransformPoint(fruitPot.pot.bodyTop.localToBottomPosition);

        if (_state == State.PullingLid) {
            _lidPosition = _lidPivotTransform.position;
        } else {
            // propel lid
            _lidPosition += _lidPopVelocity * Time.deltaTime;
            // Simple ballistic motion. It starts at (0, 25, -10), loses 100 units per second of
            // upward speed, and eases its z speed toward 0. The spin follows the velocity, so it
            // tumbles faster as it falls.
            _lidPopVelocity.y -= 100 * Time.deltaTime;
            _lidPopVelocity.z = Mathf.Lerp(_lidPopVelocity.z, 0, Time.deltaTime * 1);
            Vector3 rotationAngle = new Vector3(_lidPopVelocity.z, _lidPopVelocity.y, -_lidPopVelocity.x);
            _lidTransform.Rotate(rotationAngle * (Time.deltaTime * 200));
        }
        // do not rotate, touch weirdness!
        _lidTransform.position = _lidPosition;

        // The lid takes the pivot's world scale, so it matches the pot's squash while seated.
        _lidTransform.localScale = _lidPivotTransform.lossyScale;
    }

    public bool IsDoingOpening() {
        return _potOffsetAnimationTime < _potOffsetAnimationDuration;
    }

    /// <summary>
    /// Guarded so the lid pops, completes and spawns objects only once per reset. Clearing the
    /// touch ends any drag that is in progress.
    /// </summary>
    private void PopLid() {
        if (_state != State.LidPopped) {
            // play sound effect
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_openLidEffect);

            _state = State.LidPopped;
            _stateTime = 0;
            _potOffsetAnimationTime = 0;
            _touch = null;

            _lidPopVelocity = new Vector3(0, 25, -10);

            SetState(TopFloorSequenceState.Completed);
            _topFloor.fruitPotObjectManager.SpawnObjects(true);
        }
    }

    public override void OnActivated() {
    }

    /// <summary>
    /// Covers the case where completion comes from elsewhere, so the lid still pops.
    /// </summary>
    public override void OnCompleted() {
        if (_state != State.LidPopped) {
            PopLid();
        }
    }

    public override void OnResetMagicObject() {
        _state = State.PullingLid;
        _stateTime = 0;
        _potOffsetAnimationTime = -1;
        _touch = null;
        _lidTransform.SetPositionAndRotation( _lidPivotTransform.position, _lidPivotTransform.rotation);
        // Runs one Tick so the scales and lid position update at once. It then clears the state
        // time again, because Tick added a frame's delta to it.
        Tick();
        _stateTime = 0;
    }


    /// <summary>
    /// Accepts one touch at a time, and only while the step is active and the lid is still seated.
    /// </summary>
    public override void OnTouchStart(STTouch touch) {
        // detect if pressed this magic object
        if (_touch == null && state == TopFloorSequenceState.Active && _state == State.PullingLid) {
            var ray = touch.ToRay();
            // Raycasts up to 100 units. A touch already used by something else does not start a
            // drag, and a drag that starts marks the touch as used.
            if (_touchCollider.Raycast(ray, out _, 100)) {
                if (!touch.Used) {
                    // play sound effect
                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.opening_touchPressEffect);

                    _touchStartPosition = TouchToPosition(touch);
                    _touch = touch;
                    touch.Used = true;
                }
            } else {
                // A miss plays the outside hint, but only if that animation is not already
                // running.
                if (_touchOutsideAnimationTime < 0) {
                    _touchOutsideAnimationTime = 0;
                    // play sound effect
                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.opening_touchOutsideIndicationEffect);
                }
            }
        }
    }

    public override void OnTouchEnd(STTouch touch) {
        // Checks the state of the held touch rather than the touch passed to the method.
        if (_touch != null && _touch.State == STTouchState.Release) {
            if (_touch.VerticallySlided) {
                PopLid();
            } else {
                // play touch release sound effect, but only if started touch pressed long enough
                if (Time.time - _touch.StartTime > 0.1f) {
                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.opening_touchReleaseEffect);
                }
            }
            _touch = null;
            // Records the release time, which starts the release curve in Tick.
            _releaseTime = Time.time;
        }
    }


    /// <summary>
    /// Projects the touch onto the z depth of trans, so the pull is measured in world units along
    /// y.
    /// </summary>
    private Vector3 TouchToPosition(STTouch touch) {
        return touch.ScreenPositionAtZ(trans.position.z);
    }
}
