/*
 * Animates a fruit piece that sits on the pot plant and later jumps off it. While the state is
 * OnFruit, LateTick pins the fruit to the plant's piece pivot each frame through SetOnPlant. That
 * pose is shifted and tilted by the pulling sequence's solved progress, and the scale is squashed
 * by touch start and release curves plus pull-strength and pull-limit curves read from the plant.
 * JumpOffToPlate switches to Free and starts a curve-driven arc from the current pose back to the
 * pose cached in Setup, telling the fruit manager once when the ground-hit time is crossed. Setup
 * has to run before the ticks, because it caches the plant, the manager and the original pose.
 */
using UnityEngine;

public class TopFloorFruit : TopFloorFoodBase{


    private TopFloorFruitManager _fruitManager;
    private TopFloorFruitPotPlant _plant;


    public Transform graphicsPivot;
    public JiggleBone jiggleBone;


    [Header("JumpOff plant")]
    public AnimationCurve jumpOffPlantOffsetCurve;
    public AnimationCurve jumpOffPlantHeightCurve;
    public AnimationCurve jumpOffPlantRotationLerpCurve;
    public AnimationCurve jumpOffPlantRotationCurve;
    /// <summary>
    /// Seconds into the jump-off animation at which the fruit manager's HitGround is called; it
    /// only fires if this lies before the height curve's duration.
    /// </summary>
    public float jumpOffHitGroundTime = .30520388f;

    private float _jumpOffPlantAnimationDuration;
    /// <summary>
    /// Negative means no jump-off is playing; otherwise it holds the seconds elapsed since the jump
    /// started.
    /// </summary>
    private float _jumpOffPlantAnimationTime = -1;
    
    private Transform _onPlantPivot;

    private Vector3 _jumpOffStartPosition;
    private Vector3 _jumpOffEndPosition;

    private Quaternion _jumpOffStartRotation;
    private Quaternion _jumpOffEndRotation;

    private Vector3 _originalPosition;
    private Quaternion _originalRotation;
    private Vector3 _originalScale;

    private Quaternion _jumpOffAccumRotation;
    /// <summary>
    /// Horizontal axis perpendicular to the travel direction, about which the jump spin is applied.
    /// </summary>
    private Vector3 _jumpOffAxisRotation;

    [Header("Touch")]
    public Vector2AnimationCurve onTouchStartScaleCurve;
    public AnimationCurve onTouchEndScaleCurve;

    [Header("Pulling Fruit Pieces")]
    public Vector2AnimationCurve pullingScaleCurve;
    public Vector2AnimationCurve pullingReachedLimitScaleCurve;

    [Header("Pulling Reached Limit")]
    public Vector3AnimationCurve newPullingScaleCurve;
    public Vector3AnimationCurve newPullingReachedLimitScaleCurve;

    [Header("Pulling Solved indication")]
    public AnimationCurve pullingOffsetSolvedTimeCurve;
    public AnimationCurve pullingRotationSolvedTimeCurve;

    /// <summary>
    /// Both touch timers use -1 for idle and count up in seconds while their curve is playing.
    /// </summary>
    private float _touchAnimationTime = -1;
    private float _touchReleaseAnimationTime = -1;
    private float _touchReleaseAnimationDuration;

    private State _state;

    private float _pullStrength;

    /// <summary>
    /// Last value of the touch-start curve, kept so the release can shrink it from wherever the
    /// touch left off.
    /// </summary>
    private Vector2 _touchScale;

    /// <summary>
    /// Plant touch state from the previous frame, compared each tick to detect press and release
    /// edges.
    /// </summary>
    private bool _hasTouch;

    


    #region UnityAPI

    public override void Init()
    {
        InitSubComponent(ref eatingSequence);
    }

    private enum State{
        None,
        OnFruit,
        Free,
    }

    

    public override void Setup()
    {
        _originalPosition = trans.position;
        _originalRotation = trans.rotation;
        _originalScale = trans.localScale;


        // The height curve's length sets the duration of the whole jump, including the end check
        // and the scale blend; the other jump curves are sampled over the same time.
        _jumpOffPlantAnimationDuration = jumpOffPlantHeightCurve.Duration();
        _touchReleaseAnimationDuration = onTouchEndScaleCurve.Duration();

        TopFloor topFloor = Game.Instance.topFloor;
        _fruitManager = topFloor.fruitManager;
        _plant = topFloor.fruitPot.plant;

        _state = State.OnFruit;

        jiggleBone.enabled = false;
    }


    public override void LateSetup()
    {
        // May stay null; SetOnPlant and the on-plant scaling both skip their work when it is.
        _onPlantPivot = Game.Instance.topFloor.fruitPot.plant.GetPieceTransformPivot(foodTarget);
    }

    public override void LateTick(){
        if(_jumpOffPlantAnimationTime >= 0){

            float prevJumpOffAnimationTime = _jumpOffPlantAnimationTime;
            _jumpOffPlantAnimationTime += Time.deltaTime;



            // Lerp runs from end to start, so a curve value of 1 means the start pose and 0 means
            // the original pose; at 0.25 the fruit is three quarters of the way home.
            Vector3 position = Vector3.LerpUnclamped(_jumpOffEndPosition, _jumpOffStartPosition, jumpOffPlantOffsetCurve.Evaluate(_jumpOffPlantAnimationTime));
            // Height is overwritten from its own curve so the arc can rise above both end points.
            position.y = Mathf.LerpUnclamped(_jumpOffEndPosition.y, _jumpOffStartPosition.y, jumpOffPlantHeightCurve.Evaluate(_jumpOffPlantAnimationTime));

            trans.position = position;

            // Despite the name, the spin is recomputed from the curve every frame and not added up
            // across frames.
            _jumpOffAccumRotation = Quaternion.AngleAxis(jumpOffPlantRotationCurve.Evaluate(_jumpOffPlantAnimationTime), _jumpOffAxisRotation);

            Quaternion rot = Quaternion.LerpUnclamped(_jumpOffStartRotation, _jumpOffEndRotation, jumpOffPlantRotationLerpCurve.Evaluate(_jumpOffPlantAnimationTime));

            // The spin is applied on top of the blended orientation.
            trans.rotation = _jumpOffAccumRotation * rot;
            // Blends from the current scale with t = elapsed / duration, and Vector3.Lerp clamps
            // t, so the original scale is reached once t reaches 1.
            trans.localScale = Vector3.Lerp(trans.localScale, _originalScale, _jumpOffPlantAnimationTime / _jumpOffPlantAnimationDuration);

            // Edge test, so HitGround fires exactly once even when a single long frame jumps past
            // the threshold.
            if(prevJumpOffAnimationTime < jumpOffHitGroundTime && _jumpOffPlantAnimationTime >= jumpOffHitGroundTime){
                _fruitManager.HitGround(this, position);
            }

            if(_jumpOffPlantAnimationTime > _jumpOffPlantAnimationDuration){
                _jumpOffPlantAnimationTime = -1;
            }
        }

        if(_state == State.OnFruit){
            // Resets position, rotation and scale to the pivot first; the scale is then replaced
            // below.
            SetOnPlant();

            bool hasTouch = _plant._touch != null;
            // A new press restarts the start curve from 0, and a release starts the release curve;
            // only one of them runs at a time.
            if(_hasTouch != hasTouch){
                if(hasTouch){
                    _touchAnimationTime = 0;
                    _touchReleaseAnimationTime = -1;
                }else{
                    _touchReleaseAnimationTime = 0;
                    _touchAnimationTime = -1;
                }

                _hasTouch = hasTouch;
            }

            if(_onPlantPivot != null){
                // Stays zero when neither touch animation is running.
                Vector2 touchScale = new Vector2(0, 0);
                Vector3 scale = _onPlantPivot.lossyScale;

                if(_touchAnimationTime >= 0){
                    _touchAnimationTime += Time.deltaTime;

                    _touchScale = onTouchStartScaleCurve.Evaluate(_touchAnimationTime);
                    touchScale = _touchScale;

                    // Eases toward the plant's pull strength at rate 10 per second; at 60 fps each
                    // frame moves it about 17% of the remaining gap.
                    _pullStrength = Mathf.Lerp(_pullStrength, _plant.GetNormalizedBulbPulledStrength(), Time.deltaTime * 10);
                }else if(_touchReleaseAnimationTime >= 0){
                    _touchReleaseAnimationTime += Time.deltaTime;
                    // The release scales the last touch value by the release curve, so that curve
                    // is expected to fall toward 0.
                    touchScale = _touchScale * onTouchEndScaleCurve.Evaluate(_touchReleaseAnimationTime);

                    if(_touchReleaseAnimationTime >= _touchReleaseAnimationDuration){
                        _touchReleaseAnimationTime = -1;
                        _touchAnimationTime = -1;

                        // Pull strength is cleared only once the release animation has finished.
                        _pullStrength = 0;
                    }
                }

                scale.x += touchScale.x;
                // The curve's y widens the z axis; height is never changed by touch.
                scale.z += touchScale.y;

                // This weight samples the release curve; while the touch is held the release time
                // is -1, so the curve is read before its start, and the result is clamped at 0.
                Vector3 additionalScale = newPullingScaleCurve.Evaluate(_pullStrength) * Mathf.Max(0, onTouchEndScaleCurve.Evaluate(_touchReleaseAnimationTime) * _plant._touchPullBasedOnDistanceFactor);
                additionalScale += newPullingReachedLimitScaleCurve.Evaluate(_plant._touchPullReachedLimitTime) * _plant._touchPullReachedLimitWeight;

                scale += additionalScale;
                // Clamped so that negative curve additions can never flip or invert the mesh.
                scale.x = Mathf.Max(0, scale.x);
                scale.y = Mathf.Max(0, scale.y);
                scale.z = Mathf.Max(0, scale.z);

                trans.localScale = scale;
            }
        }
    }

    public override void JumpOffToPlate(TopFloorPlate plate, bool animate = true){

        _state = State.Free;
        _hasJumped = true;
        // Called after the state becomes Free, so it snaps to the bare pivot pose without the
        // solved offset, and that pose becomes the jump's start.
        SetOnPlant();






        _jumpOffPlantAnimationTime = 0;
        _jumpOffEndPosition = _originalPosition;
        _jumpOffEndRotation = _originalRotation;

        _jumpOffAccumRotation = Quaternion.identity;

        _jumpOffStartPosition = trans.position;
        _jumpOffStartRotation = trans.rotation;

        // Travel (dx, dy, dz) becomes axis (dz, 0, -dx); for example, travel (2, 0, 1) gives axis
        // (1, 0, -2).
        _jumpOffAxisRotation = _jumpOffEndPosition - _jumpOffStartPosition;
        _jumpOffAxisRotation = new Vector3(_jumpOffAxisRotation.z, 0, -_jumpOffAxisRotation.x);

        // Jiggle runs only while the fruit is free; Setup and Reset turn it off.
        jiggleBone.enabled = true;
        jiggleBone.ResetJiggleValues();

    }

    private void SetOnPlant(){
        if(_onPlantPivot != null){
            Vector3 position = _onPlantPivot.position;
            Quaternion rotation = _onPlantPivot.rotation;
            if(_state == State.OnFruit){
                float normalizedTime = _plant.magicObject.pullingFruitSequence.GetNormalizedSolvedTime();

                if(_hasTouch){
                    // While a finger is down, the solved indication cannot advance past halfway.
                    normalizedTime = Mathf.Min(.5f, normalizedTime);
                }
                
                position += _onPlantPivot.forward * pullingOffsetSolvedTimeCurve.Evaluate(normalizedTime);
                rotation *= Quaternion.AngleAxis(pullingRotationSolvedTimeCurve.Evaluate(normalizedTime), Vector3.right);
            }

            trans.SetPositionAndRotation(position, rotation);
            // Pivot scale is the base; in OnFruit state LateTick overwrites it with the
            // touch-adjusted scale.
            trans.localScale = _onPlantPivot.lossyScale;  
        }
    }

    #endregion



    public void Show(){
        // Only shows the graphics; Reset hides them again.
        graphicsPivot.gameObject.SetActive(true);
    }

    public override void Reset()
    {
        base.Reset();

        _state = State.OnFruit;

        _jumpOffPlantAnimationTime = -1;
        jiggleBone.enabled = false;

        // With the state set back to OnFruit, this snaps the fruit onto the plant, including the
        // solved offset.
        SetOnPlant();

        graphicsPivot.gameObject.SetActive(false);

    }
}
