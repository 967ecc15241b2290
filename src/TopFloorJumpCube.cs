/*
 * Runs a touch-driven cube puzzle: the cube is launched upward, falls under curve-scaled gravity,
 * and loses hit points on each table landing until it cracks, which completes the puzzle. The
 * touch callbacks sort each touch into lists and set tap or release timers. ActiveTick reads those
 * lists and timers once per frame and picks a single motion mode: hold, release, ground tap, air
 * tap, pinned or free fall. It then integrates position, resolves wall and table contact, and
 * drives audio, trail, crack shader, particles and the inside-ball animation. Setup must run
 * first, since it creates the lists and caches the pivots, material and pitch range that every
 * later call uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TopFloorJumpCube : TopFloorCubePuzzleBase
{
    /// <summary>
    /// A spot for cone crash particles. It emits only once the crack curve value at the current
    /// damage reaches its activation threshold.
    /// </summary>
    [System.Serializable]
    public struct ParticlePosition
    {
        public Transform transform;

        [Range(0.0f, 1.0f)]
        public float activation;
    }

    public AnimationCurve damageCurve;

    [Header("Refs")]
    public Transform topPivot;
    public Transform centerPivot;
    public Transform bottomPivot;

    [Header("Scale")]
    public Vector3AnimationCurve compressScale;

    [Header("HoldDown")]
    public AnimationCurve holdDownScale;
    public AnimationCurve holdDownToTaps;
    public AnimationCurve holdDownSpeed;
    public AnimationCurve holdDownReturnCurve;

    [Header("Tapps")]
    public AnimationCurve tappScale;
    public AnimationCurve tappReturnCurve;
    public AnimationCurve tappSpeedUp;

    [Header("Gravity")]
    public AnimationCurve gravityAcceleration;

    [Header("Bounce")]
    public AnimationCurve decceleration;
    public AnimationCurve acceleration;
    public AnimationCurve bounceSpeedUp;

    [Header("Audio")]
    public SALoop holDownLoop;
    public AnimationCurve holdDownPitch;
    public AnimationCurve holdDownVolume;

    [Space]
    public SAEffect jumpEffect;

    [Space]
    public SALoop jumpLoop;
    public AnimationCurve jumpPitch;

    [Space]
    public SALoop pinnedLoop;
    public AnimationCurve pinnedLoopPitch;

    [Space]
    public SAEffect pinnedRealeaseEffect;

    [Space]
    public SAEffect crashEffect;
    public AnimationCurve crachVolume;

    [Space]
    public AnimationCurve bouncePitch;

    [Space]
    public SAEffect tappEffect;
    public AnimationCurve tappPitch;

    [Header("ScreenShake")]
    public AnimationCurve crashScreenShakeRadius;
    public AnimationCurve crashScreenShakeDuration;

    [Header("Rendering")]
    public Renderer targetRenderer;
    /// <summary>
    /// Taken from targetRenderer.material, which gives this renderer its own material instance, so
    /// setting the crack value does not touch shared materials.
    /// </summary>
    Material _material;
    int _crackProgressID;
    /// <summary>
    /// Smoothed each frame toward GetCrackedPercent, so the crack shader value eases in rather than
    /// jumping.
    /// </summary>
    float _crackProgress;
    public AnimationCurve crackProgressCurve;

    [Header("Particles")]
    public ParticleSystem crashGlowParticleCube;
    public ParticleSystem crashGlowParticleCone;
    public ParticlePosition[] crashParticlePositions;

    [Header("Trail")]
    public TrailRenderer trail;
    /// <summary>
    /// Set once upward speed reaches START_SPEED. Cleared when vertical velocity drops to zero or
    /// below, so the trail follows only strong rises up to the apex.
    /// </summary>
    bool _makeTrail;
    Color _origTrailColor;

    [Header("Inside ball")]
    public Transform insideBall;
    public AnimationCurve insideBallOffset;
    public Vector3AnimationCurve insideBallLandingScaler;
    /// <summary>
    /// The longer of the two inside-ball curve durations. The animation stops once its timer passes
    /// this.
    /// </summary>
    float _insideBallAnimationDuration;

    [Header("Stats")]
    public float hitPoints = 200f;
    /// <summary>
    /// When true, _firstHit starts false, so the very first landing already deals damage and
    /// touches are accepted from the start.
    /// </summary>
    public bool crackOnFrirstLand = true;
    const float START_HEIGHT = 2.0f;
    const float START_SPEED = 20f;
    const float PAUSE_BEFORE_RELEASE = 0.0f;

    [Header("Debug")]
    public bool debugInvulnerable = false;

    /// <summary>
    /// Touches that began on the cube while it was grounded. Lifting the last one starts either a
    /// tap or a hold release.
    /// </summary>
    List<STTouch> _holdDownTouches;
    /// <summary>
    /// Touches that began on or below the airborne cube. The first one acts as a moving floor.
    /// </summary>
    List<STTouch> _pinnTouches;
    List<STTouch> _aboveTouches;
    List<STTouch> _onTouches;

    /// <summary>
    /// While true, both touch callbacks return early and the next landing deals no damage.
    /// </summary>
    bool _firstHit;

    float _currentHitPoint;

    Vector3 _origTopOffset;
    Vector3 _origCenterOffset;
    Vector3 _origBottomOffset;

    float _holdDownTime = 0f;
    const float TOUCH_DISTANCE = 1f;

    Vector3 _currentVelocity;

    /// <summary>
    /// Counts down in Tick. New touches are ignored until it reaches zero, and Jump reloads it.
    /// </summary>
    float _touchReset;

    const float TAPP_HOLD_DOWN_PERCENT = 0.8f;

    const float SPEED_BASE = 20f;
    const float PUSH_UP_SPEED = 30f;
    const float HIT_ANGLE = 30f;
    const float TAPP_JUMP_RESET_TIME = 0.4f;
    /// <summary>
    /// -1 means the inside-ball animation is not playing. Zero or more is its elapsed time.
    /// </summary>
    float _insideBallAnimationTime = -1f;

    bool _pinned;
    const float GRAVITY = 9.81f;
    const float TABLE_HEIGHT = 0.47f;
    const float TABLE_WIDTH = 4.6f;

    const float PUSH_PAUSE = 0.20f;
    const float PUSH_SLOW_DOWN_TIME = 0.1f;
    const float PUSH_FORCE = 32f;
    const float JUMP_TIME = 0.1f;
    const float JUMP_VELOCITY = 20f;

    /// <summary>
    /// Raised by each Jump and each upward bounce off a pinning finger, and reset to 0 on landing.
    /// It scales gravity, jump speed and pitch.
    /// </summary>
    int _bounceCount;
    /// <summary>
    /// Tap count equivalent of the current hold, from holdDownToTaps. Ground-tap compression uses
    /// the larger of this and _tappNumber.
    /// </summary>
    int _holdDownTappNumber;
    int _tappNumber;

    /// <summary>
    /// -1 while idle. Zero or more is the time since a hold was released, and the cube jumps when
    /// holdDownReturnCurve ends.
    /// </summary>
    float _holdownReleaseTime = -1f;
    /// <summary>
    /// -1 means no tap is pending. Tapp sets it to 0, and the tap branches count it up toward their
    /// jump.
    /// </summary>
    float _tappTime = -1f;

    SASource _jumpLoop;
    SASource _holdDownLoop;
    SASource _pinnedLoop;
    /// <summary>
    /// Lower and upper pitch that the jump, tap and pinned-release sounds interpolate between.
    /// </summary>
    Vector2 _pitches;

    public override bool IsCompleted()
    {
        return IsCrakced();
    }
    public override void Init()
    {
        base.Init();
    }

    /// <summary>
    /// Strictly greater than, so a cube snapped to exactly TABLE_HEIGHT on landing counts as
    /// grounded.
    /// </summary>
    bool IsInAir()
    {
        return transform.position.y > TABLE_HEIGHT;
    }

    bool IsPinned()
    {
        return _pinned && _pinnTouches.Count > 0;
    }

    bool IsTappedOnGround()
    {
        return !IsInAir() && _tappTime >= 0;
    }

    /// <summary>
    /// A single pending tap on the ground also counts as holding, so one tap compresses the cube
    /// like a short hold.
    /// </summary>
    bool IsHoldOnGround()
    {
        return !IsInAir() && (_holdDownTouches.Count > 0 || _tappNumber == 1) && _holdownReleaseTime < 0;
    }

    bool IsHoldOnGroundRelease()
    {
        return _holdownReleaseTime >= 0f;
    }

    bool IsTapedInAir()
    {
        return IsInAir() && _tappTime >= 0f;
    }

    bool IsTouchReady()
    {
        return _touchReset <= 0f;
    }

    /// <summary>
    /// 0 at full health, 1 at zero or below. For example, 50 of 200 hit points left gives 1 - 0.25
    /// = 0.75, and -10 clamps to 1.
    /// </summary>
    float GetCrackedPercent()
    {
        return 1f - Mathf.Max(0f, _currentHitPoint / hitPoints);
    }

    bool IsCrakced()
    {
        return _currentHitPoint <= 0f;
    }

    public override void Setup()
    {
        base.Setup();

        _holdDownTouches = new List<STTouch>();
        _pinnTouches = new List<STTouch>();
        _aboveTouches = new List<STTouch>();
        _onTouches = new List<STTouch>();

        _origTopOffset = topPivot.localPosition;
        _origBottomOffset = bottomPivot.localPosition;
        _origCenterOffset = centerPivot.localPosition;

        _currentVelocity = Vector3.zero;

        _currentHitPoint = hitPoints;
        _firstHit = !crackOnFrirstLand;

        _material = targetRenderer.material;
        _crackProgressID = Shader.PropertyToID("_CrackOffset");

        _origTrailColor = trail.startColor;

        _pitches = new Vector2(Utils.ComputeNotePitch(-8), Utils.ComputeNotePitch(8));

        // Hidden until OnActivated. The cube is also centred on x and z so each launch starts from
        // the middle of the table.
        gameObject.SetActive(false);

        var position = transform.position;
        position.x = position.z = 0f;
        transform.position = position;

        _insideBallAnimationDuration = Mathf.Max(insideBallOffset.Duration(), insideBallLandingScaler.Duration());
    }

    /// <summary>
    /// Launches from START_HEIGHT at START_SPEED upward. Touches stay blocked for
    /// TAPP_JUMP_RESET_TIME, and the inside-ball animation restarts from time 0.
    /// </summary>
    public override void OnActivated()
    {
        gameObject.SetActive(true);

        var position = transform.position;
        position.y = START_HEIGHT;
        transform.position = position;

        _currentVelocity = Vector3.up * START_SPEED;
        _touchReset = TAPP_JUMP_RESET_TIME;

        _currentHitPoint = hitPoints;
        _firstHit = !crackOnFrirstLand;

        _holdDownTime = 0f;
        _bounceCount = 0;

        _insideBallAnimationTime = 0f;
        var insideBallPosition = insideBall.position;
        insideBallPosition.y = insideBallOffset.Evaluate(0f);
        insideBall.position = insideBallPosition;
        insideBall.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears motion, damage and all four touch lists. Here _firstHit is forced true, while Setup
    /// and OnActivated derive it from crackOnFrirstLand.
    /// </summary>
    public override void OnReset()
    {
        base.OnReset();

        _currentVelocity = Vector3.zero;

        _currentHitPoint = hitPoints;
        _firstHit = true;

        _holdDownTime = 0f;
        _bounceCount = 0;

        _pinnTouches.Clear();
        _aboveTouches.Clear();
        _holdDownTouches.Clear();
        _onTouches.Clear();

        _crackProgress = 0f;

        _insideBallAnimationTime = -1f;
        _pinned = false;
    }

    public override void OnCompleted()
    {
        gameObject.SetActive(false);
    }

    public override void Tick()
    {
        // The touch cooldown counts down before base.Tick runs.
        _touchReset -= Time.deltaTime;

        base.Tick();
    }

    public override void ActiveTick()
    {
        // Each pivot targets unit scale unless the branch taken this frame overrides one of them.
        Vector3 topScale = Vector3.one;
        Vector3 centerScale = Vector3.one;
        Vector3 botScale = Vector3.one;

        // The previous velocity feeds the averaged position step and the pinned bounce check
        // further down.
        var prevVelocity = _currentVelocity;

        var pos = transform.position;

        bool needHit = false;

        var hitPointBefore = _currentHitPoint;

        // Branch order sets priority: holding beats release, which beats ground taps, then air
        // taps, then pinning, then free fall. Only one branch runs per frame.
        if (IsHoldOnGround())
        {
            _holdDownTime += Time.deltaTime;

            // A single tap auto-releases at 80% of the hold curve duration. For example, a 1 s
            // curve starts the release at 0.8 s.
            if (_tappNumber == 1 && _holdDownTime >= holdDownScale.Duration() * TAPP_HOLD_DOWN_PERCENT)
            {
                _holdownReleaseTime = 0f;
            }

            botScale = compressScale.Evaluate(holdDownScale.Evaluate(_holdDownTime), 1f);
            _holdDownTappNumber = Mathf.RoundToInt(holdDownToTaps.Evaluate(_holdDownTime));
            _tappTime = 0f;

            // Not clamped, so this exceeds 1 once the hold outlasts holdDownScale.
            var holdDownNormalized = _holdDownTime / holdDownScale.Duration();
            var pitch = holdDownPitch.Evaluate(holdDownNormalized);
            var volume = holdDownVolume.Evaluate(holdDownNormalized);
            // The returned source is stored and passed back on the next call.
            _holdDownLoop = AudioManager.PlayLoop(holDownLoop, _holdDownLoop, 0f, volume, pitch);
        }
        else if (IsHoldOnGroundRelease())
        {
            _holdownReleaseTime += Time.deltaTime;

            var t = holdDownReturnCurve.Evaluate(_holdownReleaseTime);
            // Springs the bottom pivot from the compression reached at release back to unit scale
            // along holdDownReturnCurve.
            botScale = Vector3.LerpUnclamped(compressScale.Evaluate(holdDownScale.Evaluate(_holdDownTime), 1f), Vector3.one, t);

            if (_holdownReleaseTime > holdDownReturnCurve.Duration())
            {
                // For example, holdDownSpeed giving 1.5 yields a jump of 30. Touches are then
                // blocked for PUSH_PAUSE.
                var jumpStrength = SPEED_BASE * holdDownSpeed.Evaluate(_holdDownTime);
                Jump(jumpStrength, PUSH_PAUSE);
            }
        }
        else if (IsTappedOnGround() && _tappNumber > 1)
        {
            _tappTime += Time.deltaTime;

            // A long hold followed by taps compresses at least as much as the hold implied.
            var maxTapps = Mathf.Max(_tappNumber, _holdDownTappNumber);
            var tappScale = compressScale.Evaluate(this.tappScale.Evaluate(maxTapps), 1f);
            botScale = Vector3.LerpUnclamped(tappScale, Vector3.one, tappReturnCurve.Evaluate(_tappTime));

            if (_tappTime > tappReturnCurve.Duration())
            {
                // For example, bounceSpeedUp(0) = 1 and tappSpeedUp(3) = 1.2 gives 20 * 1 * 1.2 =
                // 24 upward.
                var jumpStrength = SPEED_BASE * bounceSpeedUp.Evaluate(_bounceCount) * tappSpeedUp.Evaluate(_tappNumber);
                Jump(jumpStrength, TAPP_JUMP_RESET_TIME);
            }
        }
        else if (IsTapedInAir())
        {
            _tappTime += Time.deltaTime;

            // Velocity is held at zero, so the cube hangs at its height while the centre
            // compresses, then jumps from there.
            _currentVelocity = Vector3.zero;

            var tappScale = compressScale.Evaluate(this.tappScale.Evaluate(_tappNumber), 1f);
            centerScale = Vector3.LerpUnclamped(tappScale, Vector3.one, tappReturnCurve.Evaluate(_tappTime));

            if (_tappTime > tappReturnCurve.Duration())
            {
                var jumpStrength = SPEED_BASE * bounceSpeedUp.Evaluate(_bounceCount) * tappSpeedUp.Evaluate(_tappNumber);
                Jump(jumpStrength, TAPP_JUMP_RESET_TIME);
            }
        }
        else if (IsPinned())
        {
            // The finger's point at the cube's depth acts as a floor. Below it, downward motion is
            // braked and upward motion is boosted. Above it, normal gravity applies.
            var pinnedPosition = _pinnTouches[0].ScreenPositionAtZ(pos.z);
            var distance = Mathf.Abs(pinnedPosition.y - pos.y);

            if (pos.y <= pinnedPosition.y)
            {
                if (_currentVelocity.y < 0)
                {
                    var gravity = GRAVITY * decceleration.Evaluate(_currentVelocity.magnitude) * bounceSpeedUp.Evaluate(_bounceCount);
                    _currentVelocity = _currentVelocity + Vector3.up * gravity * Time.deltaTime;

                    _pinnedLoop = AudioManager.PlayLoop(pinnedLoop, _pinnedLoop, 0f, 1f, pinnedLoopPitch.Evaluate(distance));
                }
                else
                {
                    var gravity = GRAVITY * acceleration.Evaluate(_currentVelocity.magnitude) * bounceSpeedUp.Evaluate(_bounceCount);
                    _currentVelocity = _currentVelocity + Vector3.up * gravity * Time.deltaTime;
                    // Clamps the whole vector, x included, to PUSH_UP_SPEED.
                    _currentVelocity = Vector3.ClampMagnitude(_currentVelocity, PUSH_UP_SPEED);
                }
            }
            else
            {
                // Speed is normalised by START_SPEED before the curve lookup. For example, speed
                // 10 evaluates gravityAcceleration at 0.5.
                var gravity = GRAVITY * gravityAcceleration.Evaluate(_currentVelocity.magnitude / START_SPEED) * bounceSpeedUp.Evaluate(_bounceCount);
                _currentVelocity = _currentVelocity + Vector3.down * gravity * Time.deltaTime;
            }

        }
        else if (IsInAir())
        {
            var gravity = GRAVITY * gravityAcceleration.Evaluate(_currentVelocity.magnitude / START_SPEED) * bounceSpeedUp.Evaluate(_bounceCount);
            _currentVelocity = _currentVelocity + Vector3.down * gravity * Time.deltaTime;
        }

        // Moves at 20 units per second, so changing from 0.5 to 1 takes 0.025 s and shape changes
        // ease in.
        topPivot.localScale = Vector3.MoveTowards(topPivot.localScale, topScale, Time.deltaTime * 20f);
        centerPivot.localScale = Vector3.MoveTowards(centerPivot.localScale, centerScale, Time.deltaTime * 20f);
        bottomPivot.localScale = Vector3.MoveTowards(bottomPivot.localScale, botScale, Time.deltaTime * 20f);

        // Trapezoid step using the average of the old and new velocity. For example, 20 and 19.8
        // over dt 0.02 rises 0.398.
        var nextPos = pos + (_currentVelocity + prevVelocity) * (Time.deltaTime * 0.5f);

        // At the side walls the position is limited to TABLE_WIDTH and the x velocity is mirrored.
        if (Mathf.Abs(nextPos.x) > TABLE_WIDTH)
        {
            nextPos.x = Utils.ClampMagnitute(nextPos.x, TABLE_WIDTH);
            _currentVelocity.x = -_currentVelocity.x;
        }

        // On landing, the cube snaps to the table and stops. It drops the hold, above and pin
        // touches and resets the bounce count, but keeps _onTouches.
        if (nextPos.y < TABLE_HEIGHT)
        {
            // Captured before the velocity is zeroed. This speed drives the damage, shake and
            // crash volume.
            var impactVelocity = _currentVelocity.magnitude;
            nextPos.y = TABLE_HEIGHT;
            _bounceCount = 0;
            _pinned = false;
            _currentVelocity = Vector3.zero;
            _holdDownTouches.Clear();
            _aboveTouches.Clear();
            _pinnTouches.Clear();

            if (_firstHit)
            {
                _firstHit = false;
            }
            else
            {
                // _bounceCount was reset just above, so the multiplier here is bounceSpeedUp at 0.
                _currentHitPoint -= damageCurve.Evaluate(impactVelocity) * bounceSpeedUp.Evaluate(_bounceCount);
            }

            needHit = true;

            if (IsCrakced())
            {
                PlayConfettiAt(transform.position);
            }

            // The camera and the cube's own centre pivot shake with the same impact-based duration
            // and radius.
            RootBehaviour<Game>.Instance.topFloor.cameraController.ScreenShake(crashScreenShakeDuration.Evaluate(impactVelocity), 100f, crashScreenShakeRadius.Evaluate(impactVelocity));
            Shake(crashScreenShakeDuration.Evaluate(impactVelocity), 100f, crashScreenShakeRadius.Evaluate(impactVelocity));

            AudioManager.PlayEffect(crashEffect, 0f, crachVolume.Evaluate(impactVelocity), -1f);
        }

        transform.position = nextPos;

        if (IsInAir())
        {
            // Volume grows with speed and pitch with height. At y = 2 the pitch is 0.5 + 0.5 = 1.
            _jumpLoop = AudioManager.PlayLoop(jumpLoop, _jumpLoop, 0f, _currentVelocity.magnitude / START_SPEED * 0.5f, 0.5f + nextPos.y / 4f);
        }

        if (IsPinned())
        {
            // A downward-to-upward turn while pinned counts as a bounce and plays a release note
            // that rises with the count.
            if (prevVelocity.y <= 0 && _currentVelocity.y > 0f)
            {
                _bounceCount += 1;

                var pitch = Mathf.Lerp(_pitches.x, _pitches.y, bouncePitch.Evaluate(_bounceCount));
                AudioManager.PlayEffect(pinnedRealeaseEffect, 0f, -1f, pitch);
            }

            var pinnedPosition = _pinnTouches[0].ScreenPositionAtZ(pos.z);

            // Pinning ends once the cube passes upward through the finger height in this frame.
            if (pos.y <= pinnedPosition.y && nextPos.y > pinnedPosition.y)
            {
                _pinned = false;
                _pinnTouches.Clear();
            }
        }

        if (_makeTrail && _currentVelocity.y <= 0f)
        {
            _makeTrail = false;
        }
        else if (_currentVelocity.y >= START_SPEED || _makeTrail)
        {
            _makeTrail = true;
            trail.transform.position = nextPos;
        }

        // Mathf.Lerp clamps its factor, so any frame longer than 0.025 s snaps straight to the
        // target.
        _crackProgress = Mathf.Lerp(_crackProgress, GetCrackedPercent(), Time.deltaTime * 40f);

        _material.SetFloat(_crackProgressID, crackProgressCurve.Evaluate(_crackProgress));

        if (needHit)
        {
            PlayCrashParticles();
        }

        // Runs after the pivot easing and overwrites the bottom pivot scale while the animation
        // plays.
        if (_insideBallAnimationTime >= 0f)
        {
            _insideBallAnimationTime += Time.deltaTime;

            var ballPosition = insideBall.position;
            ballPosition.y = insideBallOffset.Evaluate(_insideBallAnimationTime);
            insideBall.position = ballPosition;

            var ballScaler = insideBallLandingScaler.Evaluate(_insideBallAnimationTime, 1f);
            bottomPivot.localScale = ballScaler;

            if (_insideBallAnimationTime > _insideBallAnimationDuration)
            {
                _insideBallAnimationTime = -1f;
                insideBall.gameObject.SetActive(false);
            }
        }
    }

    void PlayCrashParticles()
    {
        // The same curve value gates the particle spots and scales the cube burst.
        var activationTarget = crackProgressCurve.Evaluate(GetCrackedPercent());

        var param = new ParticleSystem.EmitParams()
        {
            applyShapeToPosition = true
        };

        for (var i = 0; i < crashParticlePositions.Length; ++i)
        {
            var pos = crashParticlePositions[i];

            if (pos.activation <= activationTarget && pos.transform.gameObject.activeSelf)
            {
                param.position = pos.transform.position;
                param.axisOfRotation = pos.transform.forward;

                // Each spot whose threshold is reached and whose object is active gets 10 cone
                // particles at its position, aimed along its forward axis.
                crashGlowParticleCone.Emit(param, 10);
            }
        }

        param.position = crashGlowParticleCube.transform.position;
        param.axisOfRotation = crashGlowParticleCube.transform.forward;
        // Burst size grows with damage. For example, an activation target of 0.5 emits 35
        // particles.
        crashGlowParticleCube.Emit(Mathf.RoundToInt(Mathf.Lerp(20f, 50f, activationTarget)));
    }

    /// <summary>
    /// Only the first matching test applies, and the on-object check runs first. A touch near the
    /// cube therefore counts as on it even if it is also above or below. Airborne, it pins;
    /// grounded, it holds.
    /// </summary>
    public override void OnTouchStart(STTouch touch)
    {
        if (_firstHit)
        {
            return;
        }

        if (IsTouchReady())
        {
            if (IsTouchingOnObject(touch))
            {
                _onTouches.Add(touch);

                if (IsInAir())
                {
                    _pinned = true;
                    _pinnTouches.Add(touch);
                }
                else
                {
                    _holdDownTouches.Add(touch);
                }
            }
            else if (IsTouchesBelowObject(touch) && IsInAir())
            {
                _pinned = true;

                _pinnTouches.Add(touch);
            }
            else if (IsTouchesAboveObject(touch) && IsInAir())
            {
                _aboveTouches.Add(touch);
            }
        }
    }

    /// <summary>
    /// Lifting the last ground hold touch either taps or starts a release. Taps on or above the
    /// airborne cube trigger an air tap, and removing the last pinning touch unpins.
    /// </summary>
    public override void OnTouchEnd(STTouch touch)
    {
        if (_firstHit)
        {
            return;
        }

        // The null checks cover calls made before Setup creates the lists.
        if (_holdDownTouches != null && _holdDownTouches.Contains(touch))
        {
            _holdDownTouches.Remove(touch);

            if (_holdDownTouches.Count == 0 && !IsInAir() && !_pinned)
            {
                if (touch.Tapped)
                {
                    Tapp();
                }
                else
                {
                    _holdownReleaseTime = 0f;
                }
            }
        }

        if (_onTouches != null && _onTouches.Contains(touch))
        {
            _onTouches.Remove(touch);

            if (touch.Tapped && IsInAir())
            {
                Tapp();
            }
        }

        if (_pinnTouches != null && _pinnTouches.Contains(touch))
        {
            _pinnTouches.Remove(touch);

            if (_pinnTouches.Count == 0)
            {
                _pinned = false;
            }
        }

        if (_aboveTouches != null && _aboveTouches.Contains(touch))
        {
            _aboveTouches.Remove(touch);

            if (touch.Tapped && IsInAir())
            {
                Tapp();
            }
        }
    }

    /// <summary>
    /// Sets only the vertical speed, keeping any x motion. It clears every tap and hold timer, so
    /// the next input starts fresh.
    /// </summary>
    void Jump(float speed, float touchResetTime = TAPP_JUMP_RESET_TIME)
    {
        _currentVelocity.y = speed;
        _bounceCount += 1;

        _tappTime = -1f;
        _tappNumber = 0;
        _holdDownTappNumber = 0;

        _holdDownTime = 0f;
        _holdownReleaseTime = -1f;

        _touchReset = touchResetTime;

        PlayJumpSound();
    }

    void PlayJumpSound()
    {
        var pitch = Mathf.Lerp(_pitches.x, _pitches.y, bouncePitch.Evaluate(_bounceCount));
        AudioManager.PlayEffect(jumpEffect, 0f, -1f, pitch);
    }

    /// <summary>
    /// Each tap raises the count and cancels a pending hold release. The tap sound rises with the
    /// count.
    /// </summary>
    void Tapp()
    {
        _tappTime = 0f;
        _tappNumber += 1;
        _holdownReleaseTime = -1f;

        var pitch = Mathf.Lerp(_pitches.x, _pitches.y, tappPitch.Evaluate(_tappNumber));
        AudioManager.PlayEffect(tappEffect, 0f, -1f, pitch);
    }

    bool IsTouchingOnObject(STTouch touch)
    {
        var centerPivotPosition = centerPivot.position;
        var touchPosition = touch.ScreenPositionAtZ(centerPivotPosition.z);

        // Distance is measured in world units at the centre pivot's depth, within a radius of
        // TOUCH_DISTANCE.
        if (Vector3.Distance(centerPivotPosition, touchPosition) < TOUCH_DISTANCE)
        {
            return true;
        }

        return false;
    }

    bool IsTouchesAboveObject(STTouch touch)
    {
        var centerPivotPosition = centerPivot.position;
        var position = touch.ScreenPositionAtZ(centerPivotPosition.z);

        var dif = position - centerPivotPosition;

        // Any touch within 30 degrees of straight up counts, with no distance limit.
        if (Vector3.Angle(dif, Vector3.up) < HIT_ANGLE)
        {
            return true;
        }

        return false;
    }

    bool IsTouchesBelowObject(STTouch touch)
    {
        var centerPivotPosition = centerPivot.position;
        var position = touch.ScreenPositionAtZ(centerPivotPosition.z);

        var dif = position - centerPivotPosition;

        // Mirrors the above test, using straight down.
        if (Vector3.Angle(dif, Vector3.down) < HIT_ANGLE)
        {
            return true;
        }

        return false;
    }

    Coroutine _shakeCoroutine = null;

    #region Shake

    /// <summary>
    /// Restarting stops any running shake first, so a new landing replaces the old shake instead of
    /// stacking.
    /// </summary>
    void Shake(float duration, float maxDeltaAnglePerFrame, float radius)
    {
        StopShake();
        _shakeCoroutine = StartCoroutine(DoShake(duration, maxDeltaAnglePerFrame, radius));
    }

    public virtual void StopShake()
    {
        if (_shakeCoroutine != null)
        {
            StopCoroutine(_shakeCoroutine);
            _shakeCoroutine = null;
        }
    }

    /// <summary>
    /// Circles the centre pivot in x and z around its original offset. The angle advances between 0
    /// and twice the intensity each frame, and the radius shrinks linearly to zero. The offset is
    /// restored at the end.
    /// </summary>
    protected virtual IEnumerator DoShake(float duration = 5f, float intensity = 120f, float radius = 0.5f)
    {
        float totalDuration = duration;
        float randomAngle = UnityEngine.Random.Range(0f, 360f);
        Vector3 offset = _origCenterOffset;

        while (true)
        {
            duration -= Time.deltaTime;
            randomAngle += intensity + UnityEngine.Random.Range(-intensity, intensity);
            // Mathf.Lerp clamps, so once duration goes negative the radius is 0.
            float appliedRadius = Mathf.Lerp(0, 1, duration / totalDuration) * radius;

            offset.x = _origCenterOffset.x + Mathf.Sin(randomAngle * Mathf.Deg2Rad) * appliedRadius;
            offset.z = _origCenterOffset.z + Mathf.Cos(randomAngle * Mathf.Deg2Rad) * appliedRadius;
            offset.y = _origCenterOffset.y;

            centerPivot.localPosition = offset;

            if (duration < 0f)
            {
                break;
            }
            yield return null;
        }

        centerPivot.localPosition = _origCenterOffset;
    }

    #endregion
}
