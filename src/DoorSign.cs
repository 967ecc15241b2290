/*
 * Swings a sign hanging on a door like a damped pendulum driven by the door's motion. Setup
 * records the starting local rotations and whether the door is closed. Each Tick reads the door's
 * velocity, adds swing energy whenever that velocity changes, and turns the energy into a decaying
 * sine angle around rotationAxis. The result is applied to this transform and copied onto an
 * optional shadow transform.
 */
using UnityEngine;

public class DoorSign : MasterBehaviour
{
    [Header("References")]
    public Door doorRef;
    public Transform shadowRef;

    private Quaternion _initLocalRot;
    private Quaternion _initShadowLocalRot;
    
    private float _timeOnDoorOpenDiff;
    private float _vel;
    private float _currentRotationAngle;
    private float _prevDoorVelocity;

    private bool _doorIsClosed;

    [Header("Pendulum Settings")]
    public Vector3 rotationAxis = Vector3.forward;
    public float pendulumSpeed = 10;
    public float directionMultiplier = 1;

    public float dampening = 1;
    public float maxVelocity = 4;
    
    public override void Setup()
    {
        _initLocalRot = trans.localRotation;
        
        if(shadowRef != null)
            _initShadowLocalRot = shadowRef.localRotation;

        _doorIsClosed = doorRef.IsClosed();
    }
    
    public override void Tick()
    {
        float doorVelocity = doorRef.GetVelocity();

        // A flip counts only between strictly positive and strictly negative values, so 0.5 then 0
        // then -0.5 over three frames never restarts the phase.
        bool doorChangedDirection = (doorVelocity > 0 && _prevDoorVelocity < 0) || (doorVelocity < 0 && _prevDoorVelocity > 0);

        if (doorChangedDirection || !Mathf.Approximately(_prevDoorVelocity, doorVelocity))
        {
            if (doorChangedDirection)
            { _timeOnDoorOpenDiff = Time.time;}

            // Energy grows by speed whatever the direction, e.g. _vel 1 with door velocity -0.5
            // gives 1.5.
            _vel += Mathf.Abs(doorVelocity);

            if(_doorIsClosed != doorRef.IsClosed())
                _vel *= 2;

            _vel = Mathf.Clamp(_vel, -maxVelocity, maxVelocity);

            _doorIsClosed = doorRef.IsClosed();
        }

        _prevDoorVelocity = doorVelocity;

        float currentAngle = Mathf.Sin((_timeOnDoorOpenDiff - Time.time) * pendulumSpeed) * _vel * directionMultiplier;

        // Eases the shown angle toward the target at a rate of 10 per second, which hides the jump
        // when the phase restarts.
        _currentRotationAngle = Mathf.Lerp(_currentRotationAngle, currentAngle, 10 * Time.deltaTime);

        // Energy fades every frame; with dampening 1 at 60 fps, each frame removes about one
        // sixtieth of what remains.
        _vel = Mathf.Lerp(_vel, 0, Time.deltaTime * dampening);

        Quaternion pendulumRot = Quaternion.AngleAxis(_currentRotationAngle, rotationAxis);
        
        Quaternion localRot = _initLocalRot;
        localRot.z = pendulumRot.z;
        
        trans.localRotation = localRot;

        if (shadowRef != null)
        {
            Quaternion localRotRef = trans.localRotation;
            
            // The shadow keeps its own starting rotation, combined with the sign's current
            // rotation.
            shadowRef.localRotation = _initShadowLocalRot * localRot;
        }
    }
}
