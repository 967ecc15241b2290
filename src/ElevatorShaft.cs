/*
 * Moves an elevator car between a top and a bottom height from the signed control box input. Each
 * Tick turns that input into an accelerating velocity and integrates it into a target height
 * clamped to the bounds. A damped spring then pulls the actual height toward that target plus an
 * overshoot earned by pushing against a bound, and the pivot also gets a small sine vibration.
 * Arriving at a bound from transit triggers crash particles, camera shake and sounds, and edges in
 * the input drive the engine start and stop sounds. The current and previous heights it keeps are
 * what the events subcomponent and the floor indicator read.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class ElevatorShaft : MasterBehaviour, IElevatorIndicatorSource {
    public enum ElevatorStatus {
        atTop = 0,
        atBottom = 1,
        inTransit = 2,
    };

    [Header("Pivots")]
    public Transform shaftPivot;
    public Transform topPositionPivot;
    public Transform bottomPositionPivot;

    /// <summary>
    /// Speed scale for the file: velocity is clamped to the input's fraction of this value and
    /// normalized by it.
    /// </summary>
    private const float MAX_SPEED = 75.0f;
    [Header("Speed")]
    public float maxSpeed = 10.0f;
    private float _currentVelocity;
    [Header("Spring")]
    public float springSpeed = 100.0f;
    public float springDamping = 20.0f;

    [Header("Animation")]
    public AnimationCurve boxToSpeed;
    const float ACCELERATION = 100.0f;
    const float DECELERATION = 250.0f;

    public AnimationCurve extraHeightCurve;
    private float _springVelocity;
    private float _targetHeight;
    private float _currentHeight;
    /// <summary>
    /// Height before the latest spring step. The events subcomponent compares it with the current
    /// height to detect range crossings.
    /// </summary>
    private float _previusHeight = 0.0f;
    private float _topHeight;
    private float _bottomHeight;

    private ElevatorStatus _status = ElevatorStatus.inTransit;

    const float VIBRATION_FREQUENCY = 5.0f;
    const float VIBRATION_MAGNITUDE = 0.1f;
    /// <summary>
    /// How far the spring target is pushed past a bound at an extraHeightCurve value of 1 while the
    /// lever is held against it.
    /// </summary>
    const float ELEVATOR_LEEWAY = 8.0f;
    const float BOOST_PERCENTAGE = 0.9f;
    private float _vibrationMagnitude;
    private float _pushTime;

    [Header("Camera shake")]
    public AnimationCurve crashCameraShakeMagnitude;

    [Header("Audio")]
    public AnimationCurve crashEffectVolume;
    [FormerlySerializedAs("normalEngineFromSpeed")]
    public AnimationCurve normalEngineVolumeFromSpeed;
    public AnimationCurve normalEnginePitchFromSpeed;
    [FormerlySerializedAs("boostEngineFromSpeed")]
    public AnimationCurve boostEngineVolumeFromSpeed;
    public AnimationCurve boostEnginePitchFromSpeed;

    [Space]
    public AnimationCurve limitVolumeCurve;
    public AnimationCurve limitPitchCurve;

    private SASource _normalMoveLoop;
    private SASource _boostMoveLoop;
    private SASource _limitsLoop;

    private float _prevEngineSpeed;

    //Particles
    [Header("Particles")]
    public Transform debrisParticlesGroup;
    public ParticleSystem[] debrisDustParticles;
    public float pushParticleSpawnInterval;
    private float pushParticleTime;

    public Transform[] pushParticlesSpawnTransforms;

    [Header("Subcomponents")]
    public ElevatorShaftEvents events;

    public float GetCurrentVelocity() {
        return _currentVelocity;
    }

    public float GetCurrentVelocityNormalized() {
        return _currentVelocity / MAX_SPEED;
    }

    public float GetMaxHeight() {
        return _topHeight - _bottomHeight;
    }

    public float GetCurrentHeight() {
        return _currentHeight;
    }

    /// <summary>
    /// The code treats _topHeight as the smaller value and _bottomHeight as the larger, so
    /// GetMaxHeight is negative. The ratio still gives 1 at the top and 0 at the bottom.
    /// </summary>
    public float GetCurrentNormalizedHeight() {
        return (_currentHeight - _bottomHeight) / GetMaxHeight();
    }

    public float GetPreviusHeight() {
        return _previusHeight;
    }

    public float GetPreviusNormalizedHeight() {
        return (_previusHeight - _bottomHeight) / GetMaxHeight();
    }

    private bool _init = false;

    private const float DOOR_BELL_COOLDOWN = 2.0f;
    private float _dorrbellTimeStamp = -10.0f;

    public override void Init() {
        base.Init();

        InitSubComponent(ref events);
    }

    public override void Setup() {
        base.Setup();

        // Heights are the negated pivot y values, and Tick clamps between them with the top as the
        // lower limit.
        _topHeight = -topPositionPivot.localPosition.y;
        _bottomHeight = -bottomPositionPivot.localPosition.y;

        _currentHeight = shaftPivot.localPosition.y;
        _targetHeight = _previusHeight = _currentHeight;

        _init = true;

        // Applies any status set by SetStartPos before Setup. With the default inTransit, the car
        // stays where the pivot already is.
        SetPositionHelp(_status);
    }

    public override void Tick() {
        float controllBoxPos = RootBehaviour<Game>.Instance.basementElevator.controllBox.GetBoxDir();
        // Only the magnitude goes through boxToSpeed and the input's sign is kept, so the curve
        // only needs to cover 0 to 1.
        float animElevaterSpeed = boxToSpeed.Evaluate(Mathf.Abs(controllBoxPos)) * Mathf.Sign(controllBoxPos);
        float abAnimElevatorSpeed = Mathf.Abs(animElevaterSpeed);
        float floatMaxSpeed = abAnimElevatorSpeed * MAX_SPEED;

        if (Mathf.Abs(animElevaterSpeed) > 0.0f) {
            // Example: full input with a curve value of 1 gains 100 per second and caps at 75,
            // which it reaches after 0.75 seconds. A curve value of 0.5 caps at 37.5.
            _currentVelocity += Time.deltaTime * animElevaterSpeed * ACCELERATION;
            _currentVelocity = Mathf.Clamp(
                _currentVelocity,
                -floatMaxSpeed,
                floatMaxSpeed);
        } else if (Mathf.Abs(_currentVelocity) > 0.0f) {
            // With no input, speed falls by 250 per second and stops at zero without reversing.
            _currentVelocity = Mathf.Sign(_currentVelocity) * Mathf.Max(0.0f, Mathf.Abs(_currentVelocity) - DECELERATION * Time.deltaTime);
        }

        //Calculate target height
        _targetHeight = _targetHeight + _currentVelocity * Time.deltaTime;

        bool didHitBounds = false;

        // Reaching or passing either bound clamps the target and zeroes velocity on every such
        // frame.
        if (_targetHeight <= _topHeight || _targetHeight >= _bottomHeight) {
            _targetHeight = Mathf.Clamp(_targetHeight, _topHeight, _bottomHeight);

            // Crash effects run only on the frame the car arrives from transit, because the status
            // then stays atTop or atBottom.
            if (_status != ElevatorStatus.atTop && _status != ElevatorStatus.atBottom) {
                _status = _targetHeight <= _topHeight ? ElevatorStatus.atTop : ElevatorStatus.atBottom;

                PlayDebrisParticles();

                float speedNormalized = Mathf.Abs(_currentVelocity) / MAX_SPEED;

                float cameraShakeMagnitude = crashCameraShakeMagnitude.Evaluate(speedNormalized);

                Game.Instance.basementElevator.cameraController.ScreenShake(0.5f, ACCELERATION, cameraShakeMagnitude * 0.15f);

                float volume = crashEffectVolume.Evaluate(speedNormalized);

                AudioManager.PlayEffect(AudioHub.basementElevator.elevatorCrashOnFloor, 0, volume);

                // The bell is skipped if it rang within the last 2 seconds.
                if (Time.time - _dorrbellTimeStamp > DOOR_BELL_COOLDOWN) {
                    AudioManager.PlayEffect(AudioHub.generalHub.elevatorDoorBellInElevator);
                    _dorrbellTimeStamp = Time.time;
                }

                didHitBounds = true;
            }

            _currentVelocity = 0.0f;

            _vibrationMagnitude = Mathf.MoveTowards(_vibrationMagnitude, VIBRATION_MAGNITUDE, Time.deltaTime * 10.0f);
        } else if ((_targetHeight - _topHeight > 0.01f) && ((_bottomHeight - _targetHeight > 0.01f))) {
            _status = ElevatorStatus.inTransit;
            _vibrationMagnitude = Mathf.MoveTowards(_vibrationMagnitude, VIBRATION_MAGNITUDE, Time.deltaTime * 10.0f);
        }

        //Audio
        float absoluteControlAmount = Mathf.Abs(controllBoxPos);

        // Because && binds tighter than ||, this runs whenever there is input or a push is in
        // progress. Each PlayLoop result is stored and passed back on the next frame.
        if (absoluteControlAmount > 0 && _pushTime <= 0 || _pushTime > 0) {
            float volume = normalEngineVolumeFromSpeed.Evaluate(absoluteControlAmount);
            float pitch = normalEnginePitchFromSpeed.Evaluate(absoluteControlAmount);

            _normalMoveLoop = AudioManager.PlayLoop(AudioHub.basementElevator.elevatorMoving, _normalMoveLoop, 0, volume, pitch: pitch);

            volume = boostEngineVolumeFromSpeed.Evaluate(absoluteControlAmount);
            pitch = boostEnginePitchFromSpeed.Evaluate(absoluteControlAmount);

            _boostMoveLoop = AudioManager.PlayLoop(AudioHub.basementElevator.elevatorBoosting, _boostMoveLoop, 0, volume, pitch: pitch);
        }

        // Push time grows only while resting at a bound with input above 0.9 of full speed, and
        // resets to zero on any other frame.
        if ((_status == ElevatorStatus.atTop || _status == ElevatorStatus.atBottom)
            && Mathf.Abs(animElevaterSpeed) > BOOST_PERCENTAGE) {
            _pushTime += Time.deltaTime;
        } else {
            _pushTime = 0;
        }

        float peakAmount = extraHeightCurve.Evaluate(_pushTime);

        // The overshoot follows the input's sign and scales up to ELEVATOR_LEEWAY as
        // extraHeightCurve rises with push time.
        float additionalMotion = Mathf.Sign(animElevaterSpeed) * peakAmount * ELEVATOR_LEEWAY;

        // Vibration scales with input and is added only to the pivot, never to _currentHeight, so
        // it does not feed into the spring.
        float vibrationMotion = Mathf.Sin(Time.time * Mathf.PI * 2.0f * VIBRATION_FREQUENCY) * _vibrationMagnitude * Mathf.Abs(animElevaterSpeed);

        if (_pushTime > 0) {
            float pitch = limitPitchCurve.Evaluate(peakAmount);
            float volume = limitVolumeCurve.Evaluate(peakAmount);

            _limitsLoop = AudioManager.PlayLoop(AudioHub.basementElevator.elevatorPushingLimits, _limitsLoop, 0, volume, pitch: pitch);


            pushParticleTime += Time.deltaTime;

            // While pushing, debris replays every pushParticleSpawnInterval seconds.
            if (pushParticleTime >= pushParticleSpawnInterval) {
                pushParticleTime = 0.0f;

                PlayDebrisParticles();
            }
        } else {
            if (pushParticleTime != 0) {
                pushParticleTime = 0f;
            }
        }

        //Start start sounds
        if (_prevEngineSpeed < 0.25f && absoluteControlAmount > 0.25f) {
            float volumeFromSpeed = Mathf.Max(0.25f, normalEngineVolumeFromSpeed.Evaluate(absoluteControlAmount));
            AudioManager.PlayEffect(AudioHub.basementElevator.elevatorEngineStarting, 0, volumeFromSpeed);
        } else if (_prevEngineSpeed > VIBRATION_MAGNITUDE && absoluteControlAmount < VIBRATION_MAGNITUDE) {
            // The boost stop plays when the last input was above 0.9, no crash happened this
            // frame, and the car is in transit or the spring is still more than 1.6 from its
            // target.
            if (_prevEngineSpeed > BOOST_PERCENTAGE && !didHitBounds
                && (_status == ElevatorStatus.inTransit || Mathf.Abs(_targetHeight - _currentHeight) > 1.6f)) {
                float volumeFromSpeed = Mathf.Max(0.25f, normalEngineVolumeFromSpeed.Evaluate(_currentVelocity)) * 0.8f;
                AudioManager.PlayEffect(AudioHub.basementElevator.elevatorEngineStopingFromBoost, 0, volumeFromSpeed);
            } else { //This is a regular stop
                float volumeFromSpeed = Mathf.Max(0.25f, normalEngineVolumeFromSpeed.Evaluate(_prevEngineSpeed));
                AudioManager.PlayEffect(AudioHub.basementElevator.elevatorEngineStoping, 0, volumeFromSpeed);
            }
        }

        float targetHeightWithMotion = _targetHeight + additionalMotion;

        float springForceVector = targetHeightWithMotion - _currentHeight;

        // Damping first removes a fraction dt·springDamping of the spring velocity, capped at all
        // of it, then the displacement adds springSpeed·dt per unit. At 60 fps with the default
        // damping of 20, a third is removed each frame.
        _springVelocity -= _springVelocity * Mathf.Min(1.0f, Time.deltaTime * springDamping);
        _springVelocity += springForceVector * (springSpeed * Time.deltaTime);

        _previusHeight = _currentHeight;
        // Each frame's step is capped at 10 units either way.
        _currentHeight = _currentHeight + Mathf.Clamp(_springVelocity * Time.deltaTime, -10.0f, 10.0f);

        Vector3 calcPos = shaftPivot.localPosition;
        calcPos.y = _currentHeight + vibrationMotion;
        shaftPivot.localPosition = calcPos;


        _prevEngineSpeed = absoluteControlAmount;
    }

    private void PlayDebrisParticles() {
        //Spawn and play debris
        int randomIndex = UnityEngine.Random.Range(0, pushParticlesSpawnTransforms.Length);

        debrisParticlesGroup.position = pushParticlesSpawnTransforms[randomIndex].position;
        debrisParticlesGroup.rotation = pushParticlesSpawnTransforms[randomIndex].rotation;

        foreach (ParticleSystem particle in debrisDustParticles) {
            particle.Play();
        }
    }

    public void SetStartPos(ElevatorStatus status) {
        _status = status;

        // Before Setup the bounds are not yet read, so the status is only stored here and Setup
        // applies it.
        if (_init) {
            SetPositionHelp(_status);
        }
    }

    private void SetPositionHelp(ElevatorStatus status) {
        float useY;
        Vector3 shaftPivotPos = shaftPivot.localPosition;

        if (status == ElevatorStatus.atTop) {
            useY = _topHeight;
        } else if (status == ElevatorStatus.atBottom) {
            useY = _bottomHeight;
        } else {
            // inTransit keeps the pivot's current y.
            useY = shaftPivotPos.y;
        }

        _status = status;
        // Velocities are zeroed so the spring does not carry the car away from the snapped
        // position.
        _currentVelocity = 0.0f;
        _springVelocity = 0.0f;
        _currentHeight = _targetHeight = useY;
        shaftPivotPos.y = useY;
        shaftPivot.localPosition = shaftPivotPos;
    }

    public void CloseElevatorDoors() {
        Game.Instance.basementElevator.topElevatorDoor.Close();
        Game.Instance.basementElevator.bottomElevatorDoor.Close();
    }

    public float GetFloorIndicatorValue() {
        return GetCurrentNormalizedHeight();
    }


    void OnDrawGizmos() {
        Gizmos.color = Color.green;
        foreach (Transform t in pushParticlesSpawnTransforms) {
            Gizmos.DrawWireSphere(t.position, 0.5f);
        }
    }
}
