/*
 * Moves a ball inside a spherical region around an origin pivot and shapes, rotates and scales it
 * each frame. Each Tick picks at most one motion mode in a fixed priority order (touch drag,
 * downward release, stretched spin, upward drop, bounce, spin, jump), eases the current offset
 * toward that mode's target, then applies stiffness, the hide animation, blend-shape transitions
 * and the grab scale. AddTouch and RemoveTouch feed the touch list, and RemoveTouch also records
 * the release data that drives the release modes. Setup must run before Tick, because it creates
 * the touch list and the starting offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TopFloorTeaMachineBouncryBall : TopFloorMagicObjectSubComponent<TopFloorTeaMachine>
{
    [Header("Pivots")]
    public Transform bouncyBallPivot;
    public Transform bouncyBallOriginPivot;
    public Transform bouncyBallLookAtPivot;


    [Header("Movement and Elasticness")]
    public AnimationCurve MoveCurve;
    /// <summary>
    /// Hit radius used by IsInterestedInTouch, compared in the plane at the origin's depth.
    /// </summary>
    const float BALL_RADIUS = 0.5f;
    const float BALL_MOVE_SPEED = 10;
    /// <summary>
    /// Base radius of the region; Tick scales it into _movementRadius, while LimitPosition and
    /// CalculateBallBaseHeight use the unscaled value.
    /// </summary>
    const float MOVEMENT_RADIUS = 1.1f;
    public AnimationCurve UpwardsElasticity;
    public AnimationCurve DownwardsElasticity;
    const float UPWARDS_ELASTICITY_AMOUNT = 0.25f;
    const float DOWNWARDS_ELASTICITY_AMOUNT = 0.25f;

    [Header("Release Animations")]
    public AnimationCurve DownwardsRelease;
    public AnimationCurve UpwardsDrop;


    [Header("Spinn Animations")]
    public AnimationCurve spinningRotationSpeed;
    public AnimationCurve spinningHeight;
    public AnimationCurve streachEffect;
    const float ROTATION_MAX_SPEED = 30;

    ShadowManager.Shadow _shadow;

    [Header("Hide Animation")]
    public AnimationCurve hideAnimationCurve;

    [Header("Spinn Animation")]
    public AnimationCurve spinnRotationSpeed;

    [Header("Bounce Animation")]
    public AnimationCurve bounceAnimation;

    [Header("Grab Animation")]
    public AnimationCurve grabScaleAnimation;
    public float grabScaleTime = 0.2f;

    [Header("Jump Animation")]
    public AnimationCurve jumpHeight;
    public float interestTime = 0.4f;
    public AnimationCurve jumpRadian;
    public bool jumpSpinnOnDone = true;

    [Header("Shape configurations")]
    public SkinnedMeshRenderer shapeSkinnedMesh;
    public ShapeInfo[] shapes;
    /// <summary>
    /// -1 means no shape transition is running; SetShapeType restarts it at 0.
    /// </summary>
    float _shapeTransitionAnimationTime = -1f;
    public AnimationCurve shapeTransitionCurve;
    float _shapeTransitionDuration;
    int _currentShape;
    /// <summary>
    /// Added to the drag offset relative to the origin, which raises the dragged target 0.8 units.
    /// </summary>
    readonly Vector3 DRAG_OFFSET = new Vector3(0, 0.8f, 0);

    [Header("Streatch")]
    public AnimationCurve extraStretchLenght;
    public enum ShapeType
    {
        None,
        Sphere,
        Handle,
        Arrow
    }

    [Serializable]
    public class ShapeInfo
    {
        public ShapeType shapeType;
        public int blendShapeIndex;
    }

    List<STTouch> _touches;
    /// <summary>
    /// Recomputed every Tick from stiffness and the open amount, so other methods see the previous
    /// frame's value.
    /// </summary>
    float _movementRadius = MOVEMENT_RADIUS;


    Vector3 _targetLocalPos;
    Vector3 _currentLocalPos;

    /// <summary>
    /// Release data written by RemoveTouch, and again when a jump ends with jumpSpinnOnDone set.
    /// </summary>
    float _releaseTimestamp;

    Vector3 _releasePos;
    bool _stretched;
    float _stretchedAmmount;

    float _radians;
    float _spinningDir;
    float _baseHeight;
    float _baseHeightFromFloorPivot /* if bouncy is at basheight and the bouncy is at z0 point, where is the height of the floor pivot? */;

    /// <summary>
    /// Eases between 0 and 1 toward _isStiff and weights both _stiffOffset and the shrinking
    /// radius.
    /// </summary>
    float _stiffWeight;
    float _stiffRadiusFactor = 1f;
    bool _isStiff = false;
    Vector3 _stiffOffset;

    /// <summary>
    /// -1 means the ball is shown; 0 or more counts seconds since HideBall.
    /// </summary>
    float _hideAnimationTime = -1;
    Vector3 _hideStartPosition;

    /// <summary>
    /// -1 marks bounce, spin and jump as idle; each resets to -1 when its curve ends.
    /// </summary>
    float _bounceTime = -1f;
    float _bounceSpeed = 1f;
    Vector3 _bouncePosition;
    float _bounceMagniture = 0.2f;

    float _spinnTime = -1f;

    float _grabTime;
    float _jumpTime = -1f;
    float _jumpStartRadian;

    public float GetBaseHeightFromFloorPivot()
    {
        return _baseHeightFromFloorPivot;
    }

    public override void Init()
    {
        base.Init();
    }

    public override void Setup()
    {
        base.Setup();

        _touches = new List<STTouch>();

        // Keeps the ball as an offset from the origin pivot; Tick adds the origin position back
        // when placing the ball.
        _currentLocalPos = bouncyBallOriginPivot.InverseTransformPoint(bouncyBallPivot.position);
        _targetLocalPos = _currentLocalPos;

        // Cached so ShapeAnimationTick can measure progress and know when the transition ends.
        _shapeTransitionDuration = shapeTransitionCurve.Duration();

        // Runs once here; the method is public, so the base height can be recomputed later.
        CalculateBallBaseHeight();

        // Lifts the ball 0.4 up while stiff, scaled by _stiffWeight.
        _stiffOffset = Vector3.up * 0.4f;
    }

    public override void Tick()
    {
        // Once hiding has started and the object is inactive, Tick stops, leaving the ball where
        // the hide animation left it.
        if (!magicObject.IsActive() && _hideAnimationTime > -1f)
        {
            return;
        }

        base.Tick();

        bool tippedishCompleted = magicObject.pouringTeaSequence.IsCompleted();
        bool tipped = magicObject.pouringTeaSequence.IsActive() || tippedishCompleted;

        bool touchDragged = false;

        // When tipped, the rest height is half the fully elastic radius; with _movementRadius 1.1,
        // GetMaxRadius(1) is 1.375, so the height is 0.6875.
        _baseHeight = tipped ? (GetMaxRadius(1f) * 0.5f) : 0f;

        // Safe to call every frame at the low point, because Bounce does nothing while a bounce is
        // running.
        if (magicObject.legs.IsAtLowPoint())
        {
            Bounce();
        }

        if (tipped)
        {
            //ball at high-shelf
            _radians = -magicObject.head.eyeGroupPivot.rotation.eulerAngles.y * Mathf.Deg2Rad + Mathf.PI * 1.5f;
            float height = _baseHeight;
            // The drag and bounce branches below can still override this target; the release
            // branches are kept out by !tipped.
            _targetLocalPos = BallDepthPosition(_radians, height, 1);
        }

        // Only the first branch whose condition holds runs each tick, so a touch overrides every
        // animation.
        if (_touches.Count > 0)
        {
            STTouch touch = _touches[0];
            // Projects the touch to the origin's depth, makes it relative to the origin, and the
            // cast drops z.
            Vector2 pos = (Vector2)(PositionAtBouncyBall(touch) - bouncyBallOriginPivot.position + DRAG_OFFSET);

            // LimitPosition reshapes the radius, then LimitOnFrontSphere rebuilds z on the front
            // of the sphere.
            _targetLocalPos = LimitOnFrontSphere((Vector2)(LimitPosition(pos)));

            touchDragged = true;
        }
        else if (_releasePos.y < _baseHeight && spinningRotationSpeed.Duration() > (Time.time - _releaseTimestamp))
        {
            // For example, released at y -0.3 with base 0 and a curve value of 0.5, the target y
            // is -0.15.
            _targetLocalPos.y = (DownwardsRelease.Evaluate(Time.time - _releaseTimestamp) * _releasePos.y) + _baseHeight;
            _targetLocalPos = LimitOnFrontSphere((Vector2)(_targetLocalPos));
        }
        else if (_stretched && _releasePos.y >= 0 && spinningRotationSpeed.Duration() > (Time.time - _releaseTimestamp) / streachEffect.Evaluate(_stretchedAmmount) && !tipped)
        {
            float evalTime = (Time.time - _releaseTimestamp) / streachEffect.Evaluate(_stretchedAmmount);
            // Angular step; with amount 1, curve value 1 and dt 0.02, that is 1·1·30·0.02 = 0.6
            // radians this frame.
            _radians += _spinningDir * _stretchedAmmount * spinningRotationSpeed.Evaluate(evalTime) * ROTATION_MAX_SPEED * Time.deltaTime;
            float height = spinningHeight.Evaluate(evalTime);
            float desiredHeight = height * _releasePos.y;
            // The height curve value also serves as the elasticity amount, widening the ring as
            // the ball rises.
            _targetLocalPos = BallDepthPosition(_radians, desiredHeight, height);
        }
        else if (_releasePos.y >= 0 && UpwardsDrop.Duration() > (Time.time - _releaseTimestamp) && !tipped)
        {
            // Released at or above zero without enough stretch, y follows UpwardsDrop scaled by
            // the release height.
            _targetLocalPos.y = UpwardsDrop.Evaluate(Time.time - _releaseTimestamp) * _releasePos.y;
            _targetLocalPos = LimitOnFrontSphere((Vector2)(_targetLocalPos));
        }
        else if (_bounceTime >= 0 && _bounceTime < bounceAnimation.Duration())
        {
            _bounceTime += Time.deltaTime;

            // Height is base plus curve times magnitude, 0.2 unless Bounce was given another
            // value.
            _targetLocalPos.y = _baseHeight + bounceAnimation.Evaluate(_bounceTime) * _bounceMagniture;
            _targetLocalPos = LimitOnFrontSphere((Vector2)(_targetLocalPos));

            if (_bounceTime >= bounceAnimation.Duration())
            {
                // Resetting to -1 ends the bounce and lets Bounce start a new one.
                _bounceTime = -1f;
            }

        }
        else if (_spinnTime >= 0 && _spinnTime < spinnRotationSpeed.Duration())
        {
            _spinnTime += Time.deltaTime;
            // Picks a random direction only when none is set yet.
            if (Math.Abs(_spinningDir) < 0.01f)
            {
                _spinningDir = UnityEngine.Random.value > 0.5f ? 1 : -1;
            }

            _radians += _spinningDir * spinnRotationSpeed.Evaluate(_spinnTime) * ROTATION_MAX_SPEED * Time.deltaTime;

            float height = _currentLocalPos.y;
            // Spins on the equator ring, where the radius is _movementRadius times the stiff
            // factor.
            _targetLocalPos = BallDepthPosition(_radians, 0, 0);

            // Marks circular motion so the Slerp path is used below.
            touchDragged = true;

            if (_spinnTime >= spinnRotationSpeed.Duration())
            {
                _spinnTime = -1f;
            }
        }
        else if (_jumpTime >= 0 && _jumpTime < jumpHeight.Duration())
        {
            // Advances time in units of interestTime; with 0.4, a curve lasting 1 plays in 0.4
            // seconds.
            _jumpTime += Time.deltaTime / interestTime;
            // jumpRadian gives the fraction of a full turn added to the starting angle.
            _radians = _jumpStartRadian + jumpRadian.Evaluate(_jumpTime) * Mathf.PI * 2 * _spinningDir;
            float height = jumpHeight.Evaluate(_jumpTime);
            _targetLocalPos = BallDepthPosition(_radians, height, 0);
            touchDragged = true;

            if (_jumpTime >= jumpHeight.Duration())
            {
                _jumpTime = -1f;

                if (jumpSpinnOnDone)
                {
                    // Chains into a full-strength stretched spin from the landing spot by faking a
                    // release there.
                    _releasePos = _currentLocalPos;
                    _releaseTimestamp = Time.time;
                    _stretched = true;
                    _stretchedAmmount = 1f;
                    _radians = GetRadian(_releasePos);
                }
            }
        }

        if (touchDragged)
        {
            // Slerp suits the circular paths, and Lerp serves the rest; when tipped, t is 100·dt,
            // which both clamp to 1 at normal frame rates, so the ball snaps to its target.
            _currentLocalPos = Vector3.Slerp(_currentLocalPos, _targetLocalPos, Time.deltaTime * BALL_MOVE_SPEED * (tipped ? BALL_MOVE_SPEED : 1f));
        }
        else
        {
            _currentLocalPos = Vector3.Lerp(_currentLocalPos, _targetLocalPos, Time.deltaTime * BALL_MOVE_SPEED * (tipped ? BALL_MOVE_SPEED : 1f));
        }

        // World position is origin plus offset plus the weighted stiff lift.
        bouncyBallPivot.position = bouncyBallOriginPivot.position + _currentLocalPos + _stiffOffset * _stiffWeight;

        if (_hideAnimationTime >= 0f)
        {
            _hideAnimationTime += Time.deltaTime;
            // Hiding overrides the position, moving from where HideBall was called to 0.5 below
            // the origin along the curve.
            bouncyBallPivot.position = Vector3.Lerp(_hideStartPosition, bouncyBallOriginPivot.position + Vector3.down * 0.5f, hideAnimationCurve.Evaluate(_hideAnimationTime));
        }


        // Moves at 10 per second, so a full stiff change takes 0.1 seconds.
        _stiffWeight = Mathf.MoveTowards(_stiffWeight, _isStiff ? 1 : 0f, Time.deltaTime * BALL_MOVE_SPEED);
        _stiffRadiusFactor = Mathf.Lerp(1, 0.1f, _stiffWeight);



        // For example, with no stiffness and the object fully open, the radius is 1.1·1·0.4 =
        // 0.44.
        _movementRadius = MOVEMENT_RADIUS * _stiffRadiusFactor * Mathf.Lerp(1f, 0.4f, magicObject.open.GetOpenAmmount());





        ShapeAnimationTick();

        // Uses the shape picked by SetShapeType; index 0 until it is first called.
        var shapeInfo = shapes[_currentShape];

        if (shapeInfo.shapeType == ShapeType.Arrow)
        {
            // Arrow shapes point at the look-at pivot; the others keep world-aligned rotation.
            bouncyBallPivot.transform.LookAt(bouncyBallLookAtPivot);
        }
        else
        {
            bouncyBallPivot.transform.rotation = Quaternion.identity;
        }


        // Ramps 0 to 1 over grabScaleTime while touched and back down afterwards, driving the
        // scale curve.
        _grabTime = Mathf.Clamp01(_grabTime + (_touches.Count > 0 ? 1 : -1) * Time.deltaTime / grabScaleTime);
        bouncyBallPivot.transform.localScale = Vector3.one * grabScaleAnimation.Evaluate(_grabTime);
    }

    public void OnShowMagicObject()
    {
        ShowBall();

        // Creates the shadow only once; OnResetMagicObject destroys it so the next show makes a
        // new one.
        if (_shadow == null)
        {
            _shadow = ShadowManager.DoShadowFor(bouncyBallPivot.gameObject, Vector3.one * 0.75f, 0.01f, ShadowShapeEnum.None);
            _shadow.AnimateShadowAppear();
        }
    }

    /// <summary>
    /// Cross-fades blend shapes: the chosen shape follows the transition curve and all others fade
    /// to zero.
    /// </summary>
    void ShapeAnimationTick()
    {
        if (_shapeTransitionAnimationTime >= 0)
        {
            _shapeTransitionAnimationTime += Time.deltaTime;
            float shapeValue = shapeTransitionCurve.Evaluate(_shapeTransitionAnimationTime);
            for (int shapeIndex = 0; shapeIndex < shapes.Length; shapeIndex++)
            {
                var s = shapes[shapeIndex];
                if (s.blendShapeIndex >= 0)
                {
                    if (shapeIndex != _currentShape)
                    {
                        // Lerps from each frame's weight toward 0, with t reaching 1 at a quarter
                        // of the duration, so other shapes are gone by then.
                        float currentWeight = Mathf.Lerp(shapeSkinnedMesh.GetBlendShapeWeight(s.blendShapeIndex), 0, _shapeTransitionAnimationTime / (_shapeTransitionDuration * 0.25f));
                        shapeSkinnedMesh.SetBlendShapeWeight(s.blendShapeIndex, currentWeight);
                    }
                    else
                    {
                        // The curve value is scaled by 100, the blend-shape weight range.
                        shapeSkinnedMesh.SetBlendShapeWeight(s.blendShapeIndex, shapeValue * 100f);
                    }
                }
            }

            if (_shapeTransitionAnimationTime > _shapeTransitionDuration)
            {
                _shapeTransitionAnimationTime = -1f;
            }
        }

        var shapeInfo = shapes[_currentShape];

        if (shapeInfo.shapeType == ShapeType.Arrow)
        {
            // Turns the arrow mesh so it lines up with the LookAt direction set in Tick.
            shapeSkinnedMesh.transform.localRotation = Quaternion.Euler(0, 90, -90);
        }
        else
        {
            shapeSkinnedMesh.transform.localRotation = Quaternion.identity;
        }
    }

    public void SetBallStifness(bool isStiff)
    {
        _isStiff = isStiff;
    }

    /// <summary>
    /// Remaps a drag offset: negative y is compressed by the downward elasticity curve, the radius
    /// follows MoveCurve, and overshoot past the radius adds upward elasticity.
    /// </summary>
    Vector3 LimitPosition(Vector3 pos)
    {
        Vector3 p = pos;

        if (p.y < 0)
        {
            // Depth below zero is capped at _movementRadius·0.25 times the curve value, so the
            // ball resists being pulled down.
            p.y = -(_movementRadius * DOWNWARDS_ELASTICITY_AMOUNT * DownwardsElasticity.Evaluate(Mathf.Abs(p.y) / _movementRadius));
        }

        float currentRadiusFactor = p.magnitude / _movementRadius;


        float extraStreatch = Mathf.Lerp(0, 0.275f, magicObject.open.GetStretchAmmount());

        // For example, at 1.2 times the radius, the length is (MoveCurve(1) +
        // UpwardsElasticity(0.2)·0.25)·_movementRadius.
        p = p.normalized * ((MoveCurve.Evaluate(Mathf.Clamp01(currentRadiusFactor)) + UpwardsElasticity.Evaluate(currentRadiusFactor - 1f) * 0.25f) * _movementRadius);



        p += p.normalized * extraStretchLenght.Evaluate(magicObject.open.GetStretchAmmount());

        // Clamps to the constant 1.1, not the scaled radius, so stretch can exceed a shrunken
        // region.
        p = Vector3.ClampMagnitude(p, MOVEMENT_RADIUS);

        return p;
    }

    /// <summary>
    /// Returns a point on the horizontal circle at the given height, with x from cosine and z from
    /// sine.
    /// </summary>
    Vector3 BallDepthPosition(float radians, float height, float elestacityAmmount)
    {
        float currentWidthAtHeight = GetRadiusAtHeight(height, elestacityAmmount);
        currentWidthAtHeight *= _stiffRadiusFactor;
        float posX = (Mathf.Cos(radians)) * currentWidthAtHeight;
        float posZ = (Mathf.Sin(radians)) * currentWidthAtHeight;
        return new Vector3(posX, height, posZ);
    }

    float GetRadian(Vector3 pos)
    {
        // Angle in the XZ plane, matching how BallDepthPosition uses x and z.
        return Mathf.Atan2(pos.z, pos.x);
    }

    float GetMaxRadius(float elestacityAmmount)
    {
        // For example, 1.1·(1 + 1·0.25) = 1.375.
        return _movementRadius * (1f + elestacityAmmount * UPWARDS_ELASTICITY_AMOUNT);
    }

    float GetRadiusAtHeight(float d, float elestacityAmmount)
    {
        //width/height/d the magnitude is the radius of a sphere 
        float r = GetMaxRadius(elestacityAmmount);
        if (r > d)
        {
            // For example, r 1.375 at height 0.6875 gives sqrt(1.8906 − 0.4727) ≈ 1.19.
            return Mathf.Sqrt(r * r - d * d);
        }
        // At or above the sphere's top, returns a small ring instead of the square root of a
        // negative number.
        return 0.02f;
    }

    Vector3 LimitOnFrontSphere(Vector2 pos)
    {
        float currentRadiusFactor = Mathf.Clamp01(pos.magnitude / _movementRadius);
        // z is the full radius at the center and 0 at the edge; at half the radius it is cos(π/4)
        // ≈ 0.707 of it.
        float z = _movementRadius * Mathf.Cos(currentRadiusFactor * Mathf.PI / 2);

        return new Vector3(pos.x, pos.y, z);
    }

    public bool isBehindSphere()
    {
        return _currentLocalPos.z < 0;
    }

    public void CalculateBallBaseHeight()
    {
        Vector3 originAtHighestShelf = bouncyBallOriginPivot.TransformPoint(Vector3.up * MOVEMENT_RADIUS);
        // Takes the origin's top point in world space, shifts it by the top hemisphere's local
        // position and keeps its height in the floor pivot's space.
        _baseHeightFromFloorPivot = magicObject.floorPivotTransform.InverseTransformPoint(originAtHighestShelf - magicObject.topSemisphereTransform.localPosition).y;
    }

    public void AddTouch(STTouch touch)
    {
        // Touches are ignored while hiding or when the object is inactive.
        if (_hideAnimationTime < 0f && magicObject.IsActive())
        {
            _touches.Add(touch);
        }
    }

    public void RemoveTouch(STTouch touch)
    {
        if (_touches.Contains(touch))
        {
            _touches.Remove(touch);
        }

        //calculate release data
        _releasePos = _currentLocalPos;
        // Release data is recorded even if the touch was never tracked.
        _releaseTimestamp = Time.time;
        _stretched = _releasePos.magnitude / _movementRadius > 1f;
        // Overshoot mapped so 25% past the radius gives 1; 1.375 against 1.1 is factor 1.25, so
        // amount 1.
        _stretchedAmmount = (_releasePos.magnitude / _movementRadius - 1f) / 0.25f;

        _radians = GetRadian(_releasePos);
        _spinningDir = UnityEngine.Random.Range(0f, 1f) < 0.5f ? -1 : 1;
    }

    Vector3 PositionAtBouncyBall(STTouch touch)
    {
        return (touch.ScreenPositionAtZ(bouncyBallOriginPivot.position.z));
    }

    /// <summary>
    /// Hit test in the plane at the origin's depth, with the ball projected to the same depth.
    /// </summary>
    public bool IsInterestedInTouch(STTouch touch)
    {
        if (_hideAnimationTime < 0f)
        {
            float desiredZdepth = bouncyBallOriginPivot.position.z;
            Vector3 scrPos = touch.ScreenPositionAtZ(desiredZdepth);
            Vector3 ballPos = bouncyBallPivot.position;
            ballPos.z = desiredZdepth;
            Vector3 diff = ballPos - scrPos;

            if (_isStiff)
            {
                // When stiff, x ends up quartered and y halved, widening the hit area.
                diff.x *= 0.5f;

                diff *= 0.5f;
            }

            if (diff.magnitude < BALL_RADIUS)
            {

                return true;
            }
        }
        return false;
    }

    public void HideBall()
    {
        // Clearing touches stops any drag, and AddTouch refuses new ones until ShowBall.
        _hideAnimationTime = 0;
        _hideStartPosition = bouncyBallPivot.position;

        SetShapeType(ShapeType.Sphere);
        _touches.Clear();
    }

    public void ShowBall()
    {
        // -1 ends the hide override, so the next Tick places the ball normally.
        _hideAnimationTime = -1f;
        SetShapeType(ShapeType.Sphere);
    }

    public void SetShapeType(ShapeType shape)
    {
        // Restarts the blend-shape transition toward the new shape.
        _currentShape = ShapeTypeToIndex(shape);
        _shapeTransitionAnimationTime = 0f;
    }

    /// <summary>
    /// Returns the first matching entry, or -1 when no entry matches.
    /// </summary>
    int ShapeTypeToIndex(ShapeType shape)
    {
        for (int shapeIndex = 0; shapeIndex < shapes.Length; shapeIndex++)
        {
            var s = shapes[shapeIndex];
            if (s.shapeType == shape)
            {
                return shapeIndex;
            }
        }
        return -1;
    }

    public void Bounce(float magnitute = 0.2f, float speed = 1)
    {
        // Ignored while a bounce is running, so a bounce is never restarted midway.
        if (_bounceTime < 0)
        {
            _bounceTime = 0f;
            _bounceSpeed = speed;
            _bounceMagniture = magnitute;

            _bouncePosition = bouncyBallPivot.position - bouncyBallOriginPivot.position;
        }
    }

    public void Spinn()
    {
        // Restarts the spin even if one is already running.
        _spinnTime = 0;
    }

    public void Jump()
    {
        // Jumps only when idle, untouched and within 0.1 of the rest height.
        if (_jumpTime < 0 && Mathf.Abs(_targetLocalPos.y - _baseHeight) < 0.1f && _touches.Count == 0)
        {
            _spinningDir = UnityEngine.Random.value > 0.5f ? 1 : -1;
            _jumpTime = 0;
            _jumpStartRadian = _radians;
        }
    }

    public override void OnResetMagicObject()
    {
        base.OnResetMagicObject();

        // Clears touches so no drag carries over after a reset.
        _touches.Clear();

        if (_shadow != null)
        {
            _shadow.Destroy();
            _shadow = null;
        }
    }
}
