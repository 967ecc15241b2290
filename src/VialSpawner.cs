/*
 * Holds a vial on a jointed arm and replaces it each time it is taken. The scene vial for
 * vialToSpawn is hidden and used as the template for pooled copies. In Idle, losing the joint's
 * body starts GoingIn: the arm slides back 0.9 units in local z while the door closes. At the end
 * a new vial is attached with collisions off, and GoingOut slides the arm out and opens the door.
 * Collisions are turned on only when it returns to Idle. Tick drives the state and turns the
 * tube's end pivot to match the held vial.
 */
using System;
using UnityEngine;

public class VialSpawner : LabBaseIngredientContainer
{
    private enum State
    {
        Idle,
        GoingIn,
        GoingOut,
    }

    [Header("Refs")]
    public Joint joint;

    private Vial vial;
    public TubeSupport tubeSupport;
    public Transform door;

    [NonSerialized]
    public VialManager vialManager;

    private Transform _armTransform;

    [Header("Config")]
    public AnimationCurve inOutCurve;
    public Vector2AnimationCurve doorOpenCurve;
    public Vector2AnimationCurve doorCloseCurve;

    public LabFluidComponentType vialToSpawn;

    private State _state;
    private float _stateTime;
    private Vector3 _outPosition;
    private Vector3 _inPosition;
    private Quaternion _originalRotation;
    private float _inOutCurveDuration;
    private Vector3 _originalVialPosition;
    private Quaternion _originalVialRotation;
    private Vial _originalVial;

    private float _doorAnimationTime;
    private bool _isDoorOpening;
    private Vector3 _doorOriginalLocalPosition;

    public override void Setup()
    {
        vialManager = SingleBehaviour<VialManager>.Instance;
        _armTransform = tubeSupport.transform;
        _originalRotation = _armTransform.localRotation;
        vial = vialManager.GetVial(vialToSpawn);
        // The vial's position is stored in the arm's local space so copies appear at the same spot
        // on the arm.
        _originalVialPosition = _armTransform.InverseTransformPoint(vial.transform.position);
        _originalVialRotation = vial.transform.rotation;
        _outPosition = _armTransform.localPosition;
        _inPosition = _outPosition;
        _inPosition.z -= 0.9f;
        _inOutCurveDuration = inOutCurve.Duration();
        // An infinite break force keeps physics from breaking the joint; the vial is freed only
        // through DettachVial.
        joint.breakForce = Mathf.Infinity;
        _originalVial = vial;
        vial.gameObject.SetActive(false);
        InstantiateNewVial();
        // At startup the vial is spawned and made interactive at once, skipping the arm animation.
        SetInteractiveVial();

        _doorOriginalLocalPosition = door.transform.localPosition;
        Vector3 offset = doorOpenCurve.Evaluate(1f);
        // The door curves give the slide in x, which is moved into local z; here the door starts
        // fully open.
        offset.z = offset.x;
        offset.x = 0f;
        door.transform.localPosition = _doorOriginalLocalPosition + offset;
    }

    public override void Tick()
    {
        _stateTime += Time.deltaTime;

        switch (_state)
        {
            case State.Idle:
                IdleUpdate();
                break;
            case State.GoingIn:
                GoingInUpdate();
                break;
            case State.GoingOut:
                GoingOutUpdate();
                break;
        }

        if (joint.connectedBody != null)
            tubeSupport.endPivot.rotation = Quaternion.LookRotation(joint.connectedBody.transform.forward, joint.connectedBody.transform.up);
    }

    private void SetState(State state)
    {
        _state = state;
        _stateTime = 0f;
    }

    private void IdleUpdate()
    {
        if (joint.connectedBody == null)
        {
            SetState(State.GoingIn);
        }
    }

    public void Explode(float force)
    {
        if (_state == State.Idle)
        {
            // Only an idle spawner reacts: the kick is force times 1 to 3 with a random sign,
            // added as spin around the held vial's forward axis.
            ApplyForce(Utils.RandomSign() * UnityEngine.Random.Range(1f, 3f) * force);
        }
    }

    public void ApplyForce(float force)
    {
        if (joint.connectedBody != null)
            joint.connectedBody.angularVelocity += joint.connectedBody.transform.forward * force;
    }

    private void GoingInUpdate()
    {
        // The arm curve is read at the raw state time, while the door curves get time divided by
        // the arm curve's duration, so both finish together.
        float diffPos = inOutCurve.Evaluate(_stateTime);
        _armTransform.localPosition = Vector3.LerpUnclamped(_outPosition, _inPosition, diffPos);
        // The arm tilts from 0 to 2 degrees about z as it goes in, and back as it comes out.
        _armTransform.localRotation = _originalRotation * Quaternion.AngleAxis(Mathf.Lerp(0f, 2f, diffPos), Vector3.forward);

        Vector3 offset = doorCloseCurve.Evaluate(_stateTime / _inOutCurveDuration);
        offset.z = offset.x;
        offset.x = 0f;

        door.localPosition = _doorOriginalLocalPosition + offset;

        if (_stateTime > _inOutCurveDuration)
        {
            // The replacement is made while the arm is fully in and the door closed.
            InstantiateNewVial();
            SetState(State.GoingOut);
        }
    }

    private void GoingOutUpdate()
    {
        float diffPos = inOutCurve.Evaluate(_stateTime);
        _armTransform.localPosition = Vector3.LerpUnclamped(_inPosition, _outPosition, diffPos);
        _armTransform.localRotation = _originalRotation * Quaternion.AngleAxis(Mathf.Lerp(2f, 0f, diffPos), Vector3.forward);

        Vector3 offset = doorOpenCurve.Evaluate(_stateTime / _inOutCurveDuration);
        offset.z = offset.x;
        offset.x = 0f;

        door.localPosition = _doorOriginalLocalPosition + offset;

        if (_stateTime > _inOutCurveDuration)
        {
            SetState(State.Idle);
            SetInteractiveVial();
        }
    }

    public void DettachVial(Vial vial)
    {
        if (joint.connectedBody != null)
        {
            joint.connectedBody = null;
            // Dropping the connected body here starts the return; IdleUpdate also starts it if the
            // joint loses its body.
            SetState(State.GoingIn);
        }
    }

    private void InstantiateNewVial()
    {
        vial = vialManager.Get(_originalVial);
        vial.transform.SetPositionAndRotation(_armTransform.transform.TransformPoint(_originalVialPosition), _originalVialRotation);
        vial.gameObject.SetActive(true);
        vial.Restart();
        vial.vialSpawner = this;
        tubeSupport.objectToFollow = vial.transform;
        joint.connectedBody = vial.GetComponent<Rigidbody>();
        // Collisions stay off while the arm moves, so the new vial does not hit the door or the
        // arm.
        joint.connectedBody.detectCollisions = false;
    }

    private void SetInteractiveVial()
    {
        joint.connectedBody.detectCollisions = true;
    }
}
