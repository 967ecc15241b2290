/*
 * Drives one beat cube of a rhythm puzzle. The cube appears, is held and then released by a touch,
 * and launches an inner ball toward the next beat. After that it either hands off to that beat or
 * drops the ball back and closes. Set links the beat to its parent TopFloorRythmCube and to
 * nextBeat and must run before OnActivated; Setup records the rest transform used by OnReset,
 * OnCompleted and the animations. Each Tick advances several timers (-1 means inactive), turns the
 * parent's curves into ball height, trail alpha and scales, then runs end shakes, the State
 * machine and hang tones. When Appear reaches a beat already out of State.None, it starts the
 * side-face ending: non-last beats fly into their successor and the last one performs the
 * transition to the next puzzle.
 */
using UnityEngine;
using System;

public class TopFloorRythmCubeBeat : MasterBehaviour
{
    [Header("References")]
    public Transform graphicsPivot;
    public Transform particlesPivot;
    public Transform insideBallPivot;
    public Transform appearAnimationPivot;
    public Transform shadowPivot;

    /// <summary>
    /// Position in the parent's cubeBeats array. It picks the material and note pitch, and index 0,
    /// 1 and the last index get special roles at the end of the puzzle.
    /// </summary>
    [NonSerialized]
    public int beatIndex;
    [NonSerialized]
    public TopFloorRythmCube rythmCube;
    [NonSerialized]
    public TopFloorRythmCubeBeat nextBeat;

    [Header("Top faces")]
    public Transform[] topFacesTransforms;
    public Transform[] sideFacesTransforms;
    private TopFace[] _topFaces;
    private TopFace[] _sideFaces;

    private Vector3 _originalPosition;
    private Vector3 _toCenterPivotOffset;
    private Quaternion _originalRotation;
    private Vector3 _originalScale;
    private float _openAnimationDuration;
    private float _closeAnimationDuration;
    private Vector3 _insideBallOriginalLocalPosition;
    private float _openingRot;
    private float _boxEndScaleFactor;
    private float _appearAnimationDuration;
    private float _disappearAnimationDuration;
    private float _openSideFacesAnimationDuration;
    private float _endJumpAnimationDuration;
    /// <summary>
    /// The timers below hold elapsed seconds while running and -1 while inactive; Tick checks &gt;=
    /// 0 before advancing or applying each one.
    /// </summary>
    private float _openAnimationTime = -1f;
    /// <summary>
    /// 1 while the cube opens, -1 once BallGoingDown has turned it to closing.
    /// </summary>
    private int _openDirection = 1;
    private float _closeAnimationTime = -1f;
    private float _goignDownAnimationTime = -1f;
    /// <summary>
    /// Multiplier on the drop speed: 1 for a normal drop, 2 when a touch cuts the rise short, and
    /// multiplied by the next beat's factor when that beat stops being visible.
    /// </summary>
    private float _goingDownSpeedFactor = 1f;
    private float _appearAnimationTime = -1f;
    private float _disappearAnimationTime = -1f;
    /// <summary>
    /// False when Appear was called without animation. Such a beat skips Disappearing, and its
    /// appear/disappear timers are neither advanced nor cleared.
    /// </summary>
    private bool _hasAppearAnimation = true;
    private float _nextHangToneTimer = -1f;
    private float _appearFromPrevPuzzleAnimationTime = -1f;
    private float _openSideFacesAnimationTime = -1f;
    private float _openSideFacesPrevAnimationTime = -1f;
    private float _preEndingShakeAnimationTime = -1f;
    private float _shakeAnimationTime = -1f;
    private float _hangAnimationTime = -1f;
    private STTouch _touch;
    private Vector3 _insideBallTargetPosition;
    /// <summary>
    /// Hang tones still to play after beat 0 drops its ball; ToneTick spaces them 0.5 s apart.
    /// </summary>
    private int _pendingHangTones;
    private bool _hasCancelledTone;
    private State _state;
    private bool _isCompleted;
    private bool _isDoingTransitionToNextPuzzle;
    private ShadowManager.Shadow _shadow;
    private ShadowManager.Shadow _insideBallShadow;
    private TrailRenderer _insideBallTrail;
    private Color _insideBallTrailOriginalColor;
    /// <summary>
    /// Stereo pan for all of this beat's sounds, fixed once in Setup from the rest position.
    /// </summary>
    private float _soundPan;
    /// <summary>
    /// Set when a non-last beat has handed off to its successor at the end; it blocks further scale
    /// writes so the hidden graphics stay hidden.
    /// </summary>
    private bool _finishedCubeAnimation;

    /// <summary>
    /// Links the beat into the chain and caches the parent's curve durations. nextBeat must already
    /// be placed, because the ball's jump target is taken from its current graphics pivot position.
    /// </summary>
    public void Set(TopFloorRythmCube rythmCube, TopFloorRythmCubeBeat nextBeat, int beatIndex)
    {
        this.beatIndex = beatIndex;
        this.nextBeat = nextBeat;
        this.rythmCube = rythmCube;

        _openAnimationDuration = rythmCube.jumpOffCurve.Duration();
        _closeAnimationDuration = rythmCube.closeScaleCurve.Duration();
        _appearAnimationDuration = rythmCube.appearScaleCurve.Duration();
        _disappearAnimationDuration = rythmCube.disappearScaleCurve.Duration();
        _openSideFacesAnimationDuration = rythmCube.sideFaceOpenRotationCurve.Duration();
        _endJumpAnimationDuration = rythmCube.endJumpOffCurve.Duration();
        // Only the y of this target is used: Tick blends the ball's local height from its rest
        // value toward this one.
        _insideBallTargetPosition = insideBallPivot.parent.InverseTransformPoint(nextBeat.graphicsPivot.position);

        foreach (Renderer renderer in transform.GetComponentsInChildren<Renderer>())
        {
            // Only renderers using the parent's shared template material are recoloured, and the
            // material cycles with the index; e.g. three materials give beat 4 entry 1.
            if (renderer.sharedMaterial == rythmCube.cubeMaterial)
            {
                renderer.sharedMaterial = rythmCube.materialInfos[beatIndex % rythmCube.materialInfos.Length].material;
            }
        }

        // The trail is created once and kept across repeated Set calls; it starts far below the
        // scene and inactive until OnActivated.
        if (_insideBallTrail == null)
        {
            _insideBallTrail = Instantiate(Game.Instance.topFloor.particlesHub.cubeParticles.rythmCubeTrailParticles, Vector3.down * 666, Quaternion.identity);
            _insideBallTrail.gameObject.SetActive(false);
            // This starting alpha is the target Tick fades back to while the ball moves.
            _insideBallTrailOriginalColor = _insideBallTrail.startColor;
        }

    }

    /// <summary>
    /// Captures the rest transform and the offset from the graphics pivot to the root, later used
    /// to place the root so the pivot lands on a target. Must run before Tick and OnReset.
    /// </summary>
    public override void Setup()
    {
        _originalPosition = trans.position;
        _originalRotation = trans.rotation;
        _originalScale = trans.localScale;
        _toCenterPivotOffset = _originalPosition - graphicsPivot.position;
        _insideBallOriginalLocalPosition = insideBallPivot.localPosition;

        _topFaces = new TopFace[topFacesTransforms.Length];
        for (int i = 0; i < _topFaces.Length; i++)
        {
            _topFaces[i] = new TopFace(topFacesTransforms[i]);
        }
        _sideFaces = new TopFace[sideFacesTransforms.Length];
        for (int i = 0; i < _sideFaces.Length; i++)
        {
            _sideFaces[i] = new TopFace(sideFacesTransforms[i]);
        }
        // The camera pan is doubled and clamped, e.g. 0.3 becomes 0.6 and 0.7 becomes 1.
        _soundPan = Mathf.Clamp(AudioManager.GetPan(_originalPosition, Game.Instance.mainCamera) * 2f, -1f, 1f);
    }

    /// <summary>
    /// Shows the beat and attaches its shadows and ball trail; Set must have run so the trail and
    /// parent exist.
    /// </summary>
    public void OnActivated()
    {
        gameObject.SetActive(true);

        _shadow = rythmCube.DoShadowFor(shadowPivot);

        _insideBallShadow = ShadowManager.DoShadowFor(insideBallPivot.gameObject, new Vector3(1f, 0.01f, 1f), 0.01f, ShadowShapeEnum.None);
        _insideBallShadow.FollowRendererBounds(insideBallPivot.GetComponentsInChildren<Renderer>());
        _insideBallShadow.LockShadowPlane(Game.Instance.topFloor.tableTransform.position.y, true);
        _insideBallTrail.gameObject.SetActive(true);
        _insideBallTrail.transform.position = insideBallPivot.position;
        // Clear removes trail points left over from the trail's previous position.
        _insideBallTrail.Clear();

        // Only the first beat animates in when the puzzle activates; the immediate Tick applies
        // the first frame of that scale in the same frame.
        if (beatIndex == 0)
        {
            _appearFromPrevPuzzleAnimationTime = 0f;
            Tick();
        }
    }

    /// <summary>
    /// Returns the beat to its pre-appear state: all timers inactive, state None, ball at its rest
    /// height and graphics shown. Only the side faces get their rotation restored.
    /// </summary>
    public void OnReset()
    {
        for (int i = 0; i < _sideFaces.Length; i++)
        {
            _sideFaces[i].OnReset();
        }
        _openAnimationTime = -1;
        _openDirection = 1;
        _closeAnimationTime = -1;
        _goignDownAnimationTime = -1;
        _goingDownSpeedFactor = 1;
        _appearAnimationTime = -1;
        _disappearAnimationTime = -1;
        _hasAppearAnimation = true;
        _finishedCubeAnimation = false;
        insideBallPivot.localPosition = _insideBallOriginalLocalPosition;
        insideBallPivot.gameObject.SetActive(true);
        graphicsPivot.gameObject.SetActive(true);
        _pendingHangTones = 0;
        _nextHangToneTimer = -1f;
        _hasCancelledTone = false;
        _state = State.None;
        _isCompleted = false;
        _isDoingTransitionToNextPuzzle = false;
        _boxEndScaleFactor = 0;
        _openSideFacesAnimationTime = -1f;
        _openSideFacesPrevAnimationTime = -1f;
        _preEndingShakeAnimationTime = -1f;
        _shakeAnimationTime = -1f;
        _hangAnimationTime = -1f;
    }

    /// <summary>
    /// Restores the rest transform, removes both shadows and hides the beat. The null checks let it
    /// run when the shadows were already destroyed or never made.
    /// </summary>
    public void OnCompleted()
    {
        trans.position = _originalPosition;
        trans.rotation = _originalRotation;
        trans.localScale = _originalScale;
        if (_shadow != null)
        {
            _shadow.Destroy();
            _shadow = null;
        }
        if (_insideBallShadow != null)
        {
            _insideBallShadow.Destroy();
            _insideBallShadow = null;
        }
        gameObject.SetActive(false);
    }

    public override void Tick()
    {
        if (_openAnimationTime >= 0f)
        {
            float targetOpenAnimationTime = float.MaxValue;
            // While the finger stays down, the time is capped at touchDownLimit, so the particle
            // burst and release sound, both set just past that limit, fire only after release.
            if (_touch != null && _state == State.Tapped)
            {
                targetOpenAnimationTime = rythmCube.touchDownLimit;
            }
            float prevOpenAnimationTime = _openAnimationTime;
            _openAnimationTime = Mathf.Min(_openAnimationTime + Time.deltaTime, targetOpenAnimationTime);

            // Each event here fires once, on the frame the time crosses its threshold from below.
            float timeToOpen = (rythmCube.touchDownLimit + 0.01f);
            if (prevOpenAnimationTime < timeToOpen && _openAnimationTime >= timeToOpen)
            {
                var main = Game.Instance.topFloor.particlesHub.cubeParticles.rythmCubeParticles.main;
                main.startColor = rythmCube.materialInfos[beatIndex % rythmCube.materialInfos.Length].cubeColor;

                Vector3 toNextBeat = nextBeat.graphicsPivot.transform.position - graphicsPivot.transform.position;
                toNextBeat.Normalize();
                // The shared burst is placed one unit from this cube toward the next beat and
                // aimed along that direction.
                Game.Instance.topFloor.particlesHub.cubeParticles.rythmCubeParticles.transform.SetPositionAndRotation(graphicsPivot.transform.position + toNextBeat * 1, Quaternion.LookRotation(toNextBeat, Vector3.forward));

                Game.Instance.topFloor.particlesHub.cubeParticles.rythmCubeParticles.Play();
            }

            float timeToEnd = (rythmCube.touchDownLimit + 0.1f);
            if (prevOpenAnimationTime < timeToEnd && _openAnimationTime >= timeToEnd)
            {
                this.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_touchPressReleaseEffect);
                this.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_beepEffect, Utils.ComputeNotePitch(beatIndex * 2));
            }

            // The last beat uses its own appear moment for its successor.
            float nextCubeAppearTime = beatIndex == rythmCube.cubeBeats.Length - 1 ? rythmCube.endNextBeatAppearTimeEvent : rythmCube.nextBeatAppearTimeEvent;
            if (_state == State.BallGoingUp && prevOpenAnimationTime < nextCubeAppearTime && _openAnimationTime >= nextCubeAppearTime)
            {
                // Appear returns true when the next beat was already out of State.None. That call
                // then started the ending, and this ball is hidden.
                if (nextBeat.Appear())
                {
                    insideBallPivot.gameObject.SetActive(false);
                }
                // Snaps back to the event time, dropping this frame's overshoot; the crossing test
                // cannot fire again from here.
                _openAnimationTime = nextCubeAppearTime;
            }
        }

        // By default the ball and end jump follow the open time; the side-face ending overrides
        // them below.
        float prevEndJumpTime = _openAnimationTime;
        float endJumpTime = _openAnimationTime;
        float offsetDelay = 0f;
        // Ending: the side-face clock is shifted back by the side-face opening duration, plus 3 s
        // for beat 0, so the jump starts only after that delay. E.g. a 1 s duration on beat 0
        // keeps endJumpTime negative for the first 4 s.
        if (_openSideFacesAnimationTime >= 0f)
        {
            if (beatIndex == 0)
            {
                offsetDelay += 3f;
            }
            float finalTime = _openSideFacesAnimationDuration + offsetDelay;
            prevEndJumpTime = _openSideFacesPrevAnimationTime - finalTime;

            
            endJumpTime = _openSideFacesAnimationTime - finalTime;

            float endAnimationTime = rythmCube.endNextBeatAppearTimeEvent;
            float indexPerc = (float)beatIndex / (rythmCube.cubeBeats.Length - 1);

            // Both the previous and current shifted times go through endJumpOffCurve, so the
            // hand-off is detected when the curve value crosses endNextBeatAppearTimeEvent.
            prevEndJumpTime = rythmCube.endJumpOffCurve.Evaluate(prevEndJumpTime);
            endJumpTime = rythmCube.endJumpOffCurve.Evaluate(endJumpTime * Mathf.Lerp(1f, 3f, 0f * indexPerc));

            if (prevEndJumpTime < endAnimationTime && endJumpTime >= endAnimationTime)
            {
                nextBeat.Appear(true);

                // The last beat keeps its graphics; any other beat hides them, fades its shadow
                // out and freezes its scale writes.
                _finishedCubeAnimation = beatIndex != rythmCube.cubeBeats.Length - 1;
                if (_finishedCubeAnimation)
                {
                    graphicsPivot.gameObject.SetActive(false);
                    if (_shadow != null)
                    {
                        _shadow.DestroyWithAnimation();
                        _shadow = null;
                    }
                }
            }
        }

        Vector3 targetInsidePosition = _insideBallOriginalLocalPosition;
        // The ball's height uses jumpOffCurve as the blend factor between its rest height and the
        // next beat's pivot height.
        targetInsidePosition.y += rythmCube.jumpOffCurve.Evaluate(endJumpTime) * (_insideBallTargetPosition.y - _insideBallOriginalLocalPosition.y);

        // During a non-last beat's ending, the whole cube moves so its graphics pivot travels from
        // rest to the next beat's pivot, carrying the ball at its rest height.
        if (_openSideFacesAnimationTime >= 0f && beatIndex != rythmCube.cubeBeats.Length - 1)
        {
            // The ending move sound is triggered from the side-face clock with the same delay
            // removed.
            if (_openSideFacesPrevAnimationTime - offsetDelay < rythmCube.endMoveSoundFxTrigger &&
                _openSideFacesAnimationTime - offsetDelay >= rythmCube.endMoveSoundFxTrigger)
            {
                PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_endingMoveEffect, Utils.ComputeNotePitch(beatIndex * 2));
            }

            trans.position = Vector3.Lerp(_originalPosition, nextBeat.graphicsPivot.position + (trans.position - graphicsPivot.position), rythmCube.jumpOffCurve.Evaluate(endJumpTime));
            targetInsidePosition = _insideBallOriginalLocalPosition;
        }

        // Dropping: jumpDownCurve offsets the height, clamped so the ball never sinks below its
        // rest height.
        if (_goignDownAnimationTime >= 0f)
        {
            _goignDownAnimationTime += Time.deltaTime * _goingDownSpeedFactor;
            targetInsidePosition.y += rythmCube.jumpDownCurve.Evaluate(_goignDownAnimationTime);
            if (targetInsidePosition.y <= _insideBallOriginalLocalPosition.y)
            {
                targetInsidePosition.y = _insideBallOriginalLocalPosition.y;
            }
        }
        insideBallPivot.localPosition = targetInsidePosition;

        if (_insideBallTrail.startColor.a > 0.05f)
        {
            _insideBallTrail.transform.position = insideBallPivot.position;
        }
        Color trailColor = _insideBallTrail.startColor;
        // Outside the up and down states, the trail alpha eases toward 0 by Time.deltaTime*10 per
        // frame, and the trail is cleared on the frame it reaches 0.01 or less. While the ball
        // moves, the alpha eases back to the original value.
        if (_state != State.BallGoingUp && _state != State.BallGoingDown)
        {
            float originalAlpha = trailColor.a;
            trailColor.a = Mathf.Lerp(originalAlpha, 0f, Time.deltaTime * 10f);
            if (originalAlpha > 0.01f)
            {
                if (trailColor.a <= 0.01f)
                {
                    _insideBallTrail.Clear();
                }
            }
        }
        else
        {
            trailColor.a = Mathf.Lerp(trailColor.a, _insideBallTrailOriginalColor.a, Time.deltaTime * 10f);
        }
        _insideBallTrail.startColor = trailColor;

        Vector3 localScale = Vector3.one;
        // The appear and disappear clocks run only for beats that appear with animation, and the
        // disappear clock only after Disappearing has started it.
        if (_hasAppearAnimation && _appearAnimationTime >= 0f)
        {
            _appearAnimationTime += Time.deltaTime;
            if (_disappearAnimationTime >= 0f)
            {
                _disappearAnimationTime += Time.deltaTime;
            }
        }
        // The pivot's scale is the product of the appear and disappear curves, further multiplied
        // by the pre-ending curve once the side faces open.
        localScale = Vector3.Scale(localScale, Vector3.Scale(rythmCube.appearScaleCurve.EvaluateXYX(_appearAnimationTime), rythmCube.disappearScaleCurve.EvaluateXYX(_disappearAnimationTime)));
        if (_openSideFacesAnimationTime >= 0f)
        {
            localScale = Vector3.Scale(localScale, rythmCube.preEndingStartScaleCurve.EvaluateXYX(_openSideFacesAnimationTime));
        }
        SetClampedScale(appearAnimationPivot, localScale);

        // Root scale is the rest scale plus the open, close and hang curve contributions, added
        // through Utils.Add2D.
        Vector3 scale = _originalScale;
        if (_openAnimationTime >= 0f)
        {
            Utils.Add2D(ref scale, rythmCube.openScaleCurve.Evaluate(_openAnimationTime));
        }
        if (_closeAnimationTime >= 0f)
        {
            _closeAnimationTime += Time.deltaTime;
            Utils.Add2D(ref scale, rythmCube.closeScaleCurve.Evaluate(_closeAnimationTime));
        }
        if (_hangAnimationTime >= 0f)
        {
            _hangAnimationTime += Time.deltaTime;
            Utils.Add2D(ref scale, rythmCube.hangScaleCurve.Evaluate(_hangAnimationTime));
        }
        if (_openSideFacesAnimationTime >= 0f && beatIndex != rythmCube.cubeBeats.Length - 1)
        {
            // Box shrink offset read by EndShakesTick: 0 at endJumpTime 0, falling to -0.5 at 0.5
            // (e.g. -0.25 at 0.25) and held there beyond.
            _boxEndScaleFactor = Mathf.Lerp(0f, -0.5f, endJumpTime / 0.5f);
        }
        if (_appearFromPrevPuzzleAnimationTime >= 0f)
        {
            _appearFromPrevPuzzleAnimationTime += Time.deltaTime;
            scale = Vector3.Scale(scale, rythmCube.firstBeatAppearScaleCurve.EvaluateXYX(_appearFromPrevPuzzleAnimationTime));
        }
        // EndShakesTick may overwrite this scale later in the same Tick.
        trans.localScale = scale;

        // For later beats, the face-opening curve follows the open time rather than the ending.
        if (beatIndex > 0)
        {
            endJumpTime = _openAnimationTime;
        }
        if (endJumpTime > 0)
        {
            _openingRot = rythmCube.openTopSides.Evaluate(endJumpTime);
        }

        // The side-face clock advances only after all its uses, keeping the previous value for
        // next frame's crossing tests.
        if (_openSideFacesAnimationTime >= 0f)
        {
            _openSideFacesPrevAnimationTime = _openSideFacesAnimationTime;
            _openSideFacesAnimationTime += Time.deltaTime;
        }

        // Order matters: shakes override the root position and scale set above, then the state
        // machine reacts to this frame's timers, then tones play.
        EndShakesTick();

        CheckStateChange();

        ToneTick();
    }

    /// <summary>
    /// Writes a scale with negative axes clamped to 0 and deactivates the target while the result
    /// is zero. It toggles activity only when the squared size changes, and does nothing after the
    /// hand-off.
    /// </summary>
    private void SetClampedScale(Transform target, Vector3 scale)
    {
        if (_finishedCubeAnimation)
            return;

        Vector3 clampedScale = ClampScale(scale);
        float newSqrMagnitude = clampedScale.sqrMagnitude;
        if (target.localScale.sqrMagnitude != newSqrMagnitude)
        {
            target.gameObject.SetActive(newSqrMagnitude > 0f);
        }
        target.localScale = clampedScale;
    }

    private Vector3 ClampScale(Vector3 scale)
    {
        if (scale.x < 0f) scale.x = 0f;
        if (scale.y < 0f) scale.y = 0f;
        if (scale.z < 0f) scale.z = 0f;
        return scale;
    }

    /// <summary>
    /// Same clamp for the root scale, toggling the graphics pivot's activity; it is also frozen
    /// after the hand-off.
    /// </summary>
    private void SetClampedMainScale(Vector3 scale)
    {
        if (_finishedCubeAnimation)
            return;

        trans.localScale = ClampScale(scale);
        graphicsPivot.gameObject.SetActive(scale.sqrMagnitude > 0f);
    }

    /// <summary>
    /// Applies the end-of-puzzle shakes to the root; each one replaces, rather than adds to, the
    /// scale computed in Tick.
    /// </summary>
    private void EndShakesTick()
    {
        Vector3 boxScaleOffset = (Vector3.one * _boxEndScaleFactor);

        // Beat 0's pre-ending shake, started in Appear: one curve sets the speed through the shake
        // curve and another its weight, on top of the rest scale and box offset.
        if (_preEndingShakeAnimationTime >= 0f)
        {
            _preEndingShakeAnimationTime += Time.deltaTime;

            float timeFactor = rythmCube.preEndShakeTimeSpeedCurve.Evaluate(_preEndingShakeAnimationTime);
            float weightFactor = rythmCube.preEndShakeScaleWeightCurve.Evaluate(_preEndingShakeAnimationTime);
            SetClampedMainScale(_originalScale + weightFactor * rythmCube.preEndingShakeScaleCurve.EvaluateXYX(timeFactor) + boxScaleOffset);
        }
        // Non-last beats shake during their ending, and the last beat during the transition to the
        // next puzzle, all driven by the parent's shared shakeAnimationTime.
        if (_openSideFacesAnimationTime >= 0f && beatIndex != rythmCube.cubeBeats.Length - 1 ||
            _isDoingTransitionToNextPuzzle)
        {
            if (beatIndex != rythmCube.cubeBeats.Length - 1 || _isDoingTransitionToNextPuzzle)
            {
                _shakeAnimationTime = rythmCube.shakeAnimationTime;
                if (_shakeAnimationTime >= 0f)
                {
                    float timeFactor = rythmCube.endShakeTimeSpeedCurve.Evaluate(_shakeAnimationTime);

                    // Transition path: the root moves from rest toward the parent's center pivot
                    // plus the pivot offset, so the graphics pivot lands there. After
                    // endTransitionGoToCenterDuration, its height is blended unclamped between
                    // endPositionPivot's height (curve 0) and that path (curve 1).
                    if (_isDoingTransitionToNextPuzzle)
                    {
                        Vector3 pos = Vector3.Lerp(_originalPosition, rythmCube.centerPositionPivot.position + _toCenterPivotOffset, rythmCube.endTransitionGoToCenterOffsetCurve.Evaluate(rythmCube.endTransitionAnimationTime));
                        if (rythmCube.endTransitionAnimationTime > rythmCube.endTransitionGoToCenterDuration)
                        {
                            float secondAnimationTime = rythmCube.endTransitionAnimationTime - rythmCube.endTransitionGoToCenterDuration;
                            pos.y = Mathf.LerpUnclamped(rythmCube.endPositionPivot.position.y, pos.y, rythmCube.endTransitionGoDownOffsetCurve.Evaluate(secondAnimationTime));
                        }
                        trans.position = pos + rythmCube.endShakeOffsetCurve.Evaluate(timeFactor);
                    }

                    trans.position += rythmCube.endShakeOffsetCurve.Evaluate(timeFactor);
                    Vector3 scaleShake = rythmCube.endShakeScaleCurve.EvaluateXYX(timeFactor) * rythmCube.endShakeTimeScaleCurve.Evaluate(_shakeAnimationTime);
                    SetClampedMainScale(_originalScale + scaleShake + boxScaleOffset);
                }
            }
        }
    }

    /// <summary>
    /// Plays pending hang tones. Each expiry plays one, restarts the hang scale pulse and, if more
    /// remain, rearms 0.5 s; e.g. 3 pending play at the next Tick, then about 0.5 s and 1 s later.
    /// </summary>
    private void ToneTick()
    {
        if (_nextHangToneTimer >= 0f)
        {
            _nextHangToneTimer -= Time.deltaTime;
            if (_nextHangToneTimer < 0f)
            {
                _pendingHangTones--;
                _hangAnimationTime = 0f;
                this.PlayEffect(_hasCancelledTone ?  SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_cancelledCallBeepEffect :
                   SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_callNotAnsweredBeepEffect);
                if (_pendingHangTones > 0)
                {
                    _nextHangToneTimer = 0.5f;
                }
            }
        }
    }

    /// <summary>
    /// Takes at most one transition per Tick; timers set here start counting on the next Tick.
    /// </summary>
    private void CheckStateChange()
    {
        switch (_state)
        {
            case State.None:
                // Appear sets the appear clock, which moves the beat out of None.
                if (_appearAnimationTime >= 0f)
                {
                    _state = State.Appearing;
                }
                break;
            // A touch during the appear animation taps at once; otherwise the beat idles when the
            // animation ends. Beat 0 plays the pick-up sound, the others the press sound.
            case State.Appearing:
                if (_touch != null)
                {
                    _state = State.Tapped;
                    _openAnimationTime = 0f;
                    _openDirection = 1;
                    _goingDownSpeedFactor = 1f;

                    this.PlayEffect(beatIndex == 0 ? SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_pickUpPhoneToneEffect :
                        SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_touchPressEffect);
                }
                else if (_appearAnimationTime >= _appearAnimationDuration)
                {
                    _state = State.Idle;
                }
                break;
            // An animated beat left untouched here disappears straight away; one that appeared
            // without animation waits in Idle for a touch.
            case State.Idle:
                if (_touch != null)
                {
                    _state = State.Tapped;
                    _openAnimationTime = 0f;
                    _openDirection = 1;
                    _goingDownSpeedFactor = 1f;

                    this.PlayEffect(beatIndex == 0 ? SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_pickUpPhoneToneEffect :
                        SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_touchPressEffect);
                }
                else if (_hasAppearAnimation)
                {
                    _state = State.Disappearing;
                }
                break;
            // Releasing the touch launches the ball; the open animation then continues past
            // touchDownLimit in Tick.
            case State.Tapped:
                if (_touch == null)
                {
                    _state = State.BallGoingUp;
                }
                break;
            // Once the next beat is visible, the ball waits there; a new touch before that drops
            // it at double speed.
            case State.BallGoingUp:
                if (nextBeat.IsVisible())
                {
                    _state = State.WaitingForNextCube;
                }
                else if (_touch != null)
                {
                    _goingDownSpeedFactor = 2f;
                    GoDown();
                    _state = State.BallGoingDown;
                }
                break;
            // When the next beat stops being visible, this ball drops too, with its speed
            // multiplied by the next beat's factor.
            case State.WaitingForNextCube:
                if (!nextBeat.IsVisible())
                {
                    _state = State.BallGoingDown;
                    _goingDownSpeedFactor *= nextBeat.GoingDownSpeedFactor();
                    _openDirection = -1;
                    _goignDownAnimationTime = 0f;
                    GoDown();
                }
                break;
            // If the cube is still opening, it keeps opening until 0.2 s of open time, then closes
            // and the drop clock starts. The drop ends once the ball is within 0.2 units of its
            // rest height.
            case State.BallGoingDown:
                if (_openDirection == 1)
                {
                    if (_openAnimationTime > 0.2f)
                    {
                        _openDirection = -1;
                        _goignDownAnimationTime = 0f;
                    }
                }
                else if (insideBallPivot.localPosition.y < _insideBallOriginalLocalPosition.y + 0.2f)
                {
                    // Beat 0 resets the parent's beats and queues one more hang tone than
                    // ResetBeats reports, starting next Tick. They are the cancelled kind when the
                    // drop was sped up.
                    if (beatIndex == 0)
                    {
                        _pendingHangTones = rythmCube.ResetBeats() + 1;
                        _nextHangToneTimer = 0f;

                        _hasCancelledTone = _goingDownSpeedFactor != 1f;
                    }
                    else
                    {
                        // Other beats play the beep with the negated note offset used on release.
                        this.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_beepEffect, Utils.ComputeNotePitch(-2 * beatIndex));
                    }

                    _closeAnimationTime = 0f;
                    _state = State.Closing;
                }
                break;
            case State.Closing:
                // After the close curve, animated beats disappear; the others reset straight to
                // None and can appear again.
                if (_closeAnimationTime > _closeAnimationDuration)
                {
                    if (_hasAppearAnimation)
                    {
                        _state = State.Disappearing;
                    }
                    else
                    {
                        ResetAllVars();
                    }
                }
                break;
            case State.Disappearing:
                // The disappear clock and sound start once, on entry; the reset follows when the
                // clock passes the curve's duration.
                if (_disappearAnimationTime < 0f)
                {
                    _disappearAnimationTime = 0;

                    this.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_cubeAppearEffect, Utils.ComputeNotePitch(-beatIndex * 2));
                }
                if (_disappearAnimationTime > _disappearAnimationDuration)
                {
                    ResetAllVars();
                }
                break;
        }
    }

    /// <summary>
    /// Every sound of this beat goes through here so it carries the beat's fixed pan; the default
    /// pitch of -1 is passed on unchanged.
    /// </summary>
    private void PlayEffect(SAEffect effect, float pitch = -1)
    {
        AudioManager.PlayEffect(effect, pan: _soundPan, pitch: pitch);
    }

    /// <summary>
    /// Returns to None after an attempt and clears the held touch. Unlike OnReset, it keeps the
    /// ball position, side faces and completion flag, and keeps the appear timers of beats without
    /// appear animation.
    /// </summary>
    private void ResetAllVars()
    {
        _state = State.None;
        _openAnimationTime = -1;
        _closeAnimationTime = -1;
        _goignDownAnimationTime = -1;
        _openDirection = 1;
        _goingDownSpeedFactor = 1;
        _openingRot = 0;
        _preEndingShakeAnimationTime = -1;
        _shakeAnimationTime = -1;
        _touch = null;
        graphicsPivot.gameObject.SetActive(true);
        if (_hasAppearAnimation)
        {
            _disappearAnimationTime = -1;
            _appearAnimationTime = -1;
        }
    }

    /// <summary>
    /// From None, starts this beat's appearance and returns false: animated (counting a beat on the
    /// parent and playing a note) or instantly at the end of the appear curve. From any other
    /// state, hides the ball, runs the one-time completion role, starts the side-face ending and
    /// returns true.
    /// </summary>
    public bool Appear(bool animate = true)
    {
        if (_state == State.None)
        {
            if (animate)
            {
                _appearAnimationTime = 0f;
                rythmCube.IncreaseBeat();
                this.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_cubeAppearEffect, Utils.ComputeNotePitch(beatIndex * 2));
            }
            else
            {
                _appearAnimationTime = _appearAnimationDuration;
            }
            _hasAppearAnimation = animate;
            return false;
        }

        insideBallPivot.gameObject.SetActive(false);

        // Completion roles by index: beat 0 starts the pre-ending shake, beat 1 triggers the
        // parent's completed effect, and the last beat starts the transition to the next puzzle.
        if (!_isCompleted)
        {
            _isCompleted = true;

            if (beatIndex == 0)
            {
                this.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_prepareEndingEffect);
                _preEndingShakeAnimationTime = 0f;
            }
            else if (beatIndex == 1)
            {
                rythmCube.PlayCompleted();
            }
            else if (beatIndex == rythmCube.cubeBeats.Length - 1)
            {
                _isDoingTransitionToNextPuzzle = true;
                rythmCube.PlayFinalTransition();
            }
        }
        // Repeated calls leave a running side-face clock alone.
        if (_openSideFacesAnimationTime < 0f)
        {
            _openSideFacesAnimationTime = 0f;
            _openSideFacesPrevAnimationTime = _openSideFacesAnimationTime;
        }

        return true;
    }

    /// <summary>
    /// Beat 0 counts as visible only once its ending has started; any other beat whenever it is out
    /// of None.
    /// </summary>
    public bool IsVisible()
    {
        if (beatIndex == 0)
        {
            return _openSideFacesAnimationTime >= 0f;
        }
        return _state != State.None;
    }

    /// <summary>
    /// Plays the ball-jump sound only for sped-up drops; its note offset is (maxBeatCount -
    /// beatIndex) * 2, so it rises as beatIndex falls.
    /// </summary>
    private void GoDown()
    {
        if (_goingDownSpeedFactor != 1f)
        {
            this.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_insideBallJumpEffect, Utils.ComputeNotePitch((rythmCube.maxBeatCount - beatIndex) * 2));
        }
    }

    /// <summary>
    /// Reported to the previous beat: a factor of 1 stays 1, and any other factor is doubled, e.g.
    /// 2 becomes 4.
    /// </summary>
    public float GoingDownSpeedFactor()
    {
        return _goingDownSpeedFactor != 1f ? _goingDownSpeedFactor * 2f: _goingDownSpeedFactor;
    }

    private Vector3 TouchToPosition(STTouch touch)
    {
        return touch.ScreenPositionAtZ(graphicsPivot.position.z);
    }

    /// <summary>
    /// True when the touch, projected to the graphics pivot's depth, lies within 5 units of that
    /// pivot.
    /// </summary>
    private bool IsInterestedInTouch(STTouch touch)
    {
        var pos = graphicsPivot.position;
        return Vector3.Distance(touch.ScreenPositionAtZ(pos.z), pos) < 5f;
    }

    /// <summary>
    /// Holds only one touch at a time and marks it Used. While waiting for the next cube, the touch
    /// goes to the next beat instead, except on beat index 3.
    /// </summary>
    public void OnTouchStart(STTouch touch)
    {
        if (_touch == null)
        {
            if (_state == State.WaitingForNextCube)
            {
                if (beatIndex != 3)
                {
                    nextBeat.OnTouchStart(touch);
                }
            } 
            else
            {
                _touch = touch;
                _touch.Used = true;
            }
        }
    }

    /// <summary>
    /// Mirrors OnTouchStart's forwarding; otherwise only the held touch releases the beat, and
    /// other touches are ignored.
    /// </summary>
    public void OnTouchEnd(STTouch touch)
    {
        if (_state == State.WaitingForNextCube)
        {
            if (beatIndex != 3)
            {
                nextBeat.OnTouchEnd(touch);
            }
        } 
        else if (touch == _touch)
        {
            _touch = null;
        }
    }

    /// <summary>
    /// Remembers a face's local rotation at Setup so OnReset can restore it.
    /// </summary>
    private class TopFace
    {
        public Transform transform;
        public Quaternion originalRotation;

        public TopFace(Transform transform)
        {
            this.transform = transform;
            this.originalRotation = this.transform.localRotation;
        }

        public void OnReset()
        {
            transform.localRotation = originalRotation;
        }
    }

    /// <summary>
    /// A round runs None, Appearing, then Idle or straight to Tapped, BallGoingUp, then
    /// WaitingForNextCube or BallGoingDown, then Closing and Disappearing back to None.
    /// </summary>
    private enum State
    {
        None,
        Appearing,
        Idle,
        Tapped,
        BallGoingUp,
        WaitingForNextCube,
        BallGoingDown,
        Closing,
        Disappearing,
    }
}
