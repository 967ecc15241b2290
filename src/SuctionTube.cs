/*
 * Animates a suction pivot between its rest pose and a target pivot as filling starts and stops,
 * plays a loop sound while filling, and turns collision detection off half a second after filling
 * ends. FillStart and FillEnd set the start pose, curve and duration; Tick evaluates the curve and
 * interpolates toward the pose that matches the filling state.
 */
using UnityEngine;

public class SuctionTube : LiquidFillable
{    
    [Header("Refs")]
    public Transform suctionPivot;
    public Transform suctionTargetPivot;

    private Rigidbody _rigidbody;

    private SASource _loop;

    [Header("Animation")]
    public AnimationCurve suctionStartCurve;
    public AnimationCurve suctionEndCurve;

    private Vector3 _originalPosition;
    private Quaternion _originalRotation;

    private bool _isFilling;

    private AnimationCurve _currentCurve;
    private float _animationTime;
    private float _animationDuration;
    private Vector3 _animationStartPos;
    private Quaternion _animationStartRot;

    private float _endFillTimer;

    public override void Setup()
    {
        _originalPosition = suctionPivot.position;
        _originalRotation = suctionPivot.rotation;

        _currentCurve = suctionEndCurve;
        // With _animationDuration still 0, the first Tick evaluates the end curve once past its
        // length and then stops.
        _animationTime = _currentCurve.Duration();

        _rigidbody = GetComponentInChildren<Rigidbody>();

        // Tube colliders are set to ignore the main flask's collider.
        Collider[] thisTubeCols = GetComponentsInChildren<Collider>();
        Collider mixCol = Game.Instance.laboratoryRoom.mainFlask.GetComponentInChildren<Collider>();
        for (int i = 0; i < thisTubeCols.Length; ++i)
        {
            Physics.IgnoreCollision(thisTubeCols[i], mixCol);
        }
    }

    public override void Tick()
    {
        if(_animationTime >= 0f)
        {
            _animationTime += Time.deltaTime;
            float time = _currentCurve.Evaluate(_animationTime);

            Vector3 targetPos = _originalPosition;
            if(_isFilling)
            {
                targetPos = suctionTargetPivot.position;
            }
            // Unclamped, so curve values above 1 overshoot; the target is read each tick, so the
            // pivot follows a moving target pivot.
            suctionPivot.position = Vector3.LerpUnclamped(_animationStartPos, targetPos, time);

            Quaternion targetRot = _originalRotation;
            if(_isFilling)
            {
                targetRot = suctionTargetPivot.rotation;
            }
            suctionPivot.rotation = Quaternion.LerpUnclamped(_animationStartRot, targetRot, time);

            if(_animationTime > _animationDuration)
            {
                _animationTime = -1f;
            }
        }

        if(_isFilling)
        {
            // Requested every tick while filling, with the previous source passed back in.
            _loop = AudioManager.PlayLoop(AudioHub.lab.mixDeletedLoop, _loop);
        }
        else if(_endFillTimer > 0f)
        {
            _endFillTimer -= Time.deltaTime;
            if(_endFillTimer <= 0f)
            {
                // Collisions drop only after the 0.5 second delay set in FillEnd; FillStart turns
                // them back on.
                _rigidbody.detectCollisions = false;
            }
        }
    }

    public override void Fill(Liquid liquid = null, LabMix mix = null)
    {

    }

    public override void FillEnd()
    {
        _isFilling = false;

        _animationStartPos = suctionPivot.position;
        _animationStartRot = suctionPivot.rotation;

        _endFillTimer = 0.5f;

        _animationTime = 0f;
        _currentCurve = suctionEndCurve;
        _animationDuration = _currentCurve.Duration();
    }

    public override void FillStart()
    {
        _isFilling = true;

        _rigidbody.detectCollisions = true;

        _animationStartPos = suctionPivot.position;
        _animationStartRot = suctionPivot.rotation;

        _animationTime = 0f;
        _currentCurve = suctionStartCurve;
        // An infinite duration keeps the animation running for the whole fill, so the pivot keeps
        // following the target pivot.
        _animationDuration = float.PositiveInfinity;
    }

    public bool IsSucking()
    {
        return _isFilling;
    }
}
