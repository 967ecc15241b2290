/*
 * Moves an object around an orbit centre, either a plain Transform or one carrying
 * ITopFloorOrbitable, and lets touches drag it out, fling it into a new orbit, push it along by
 * swiping or tap it faster. Setup resolves the manager, collider and body and enters the first
 * orbit. Tick then moves the object each frame, springing toward a held touch or rotating around
 * the centre. OnTouchStart captures a touch, and OnTouchUpdate handles its release and any swipes,
 * setting the timestamps, direction and speed that the next Tick reads. TopFloorOrbitManager
 * supplies the curves and clamps every candidate position.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorOrbitObject : SubComponent {
    public Transform inOrbitOf;
    [NonSerialized]
    public Collider orbitObjectCollider;
    /// <summary>
    /// Set only when the orbit transform has ITopFloorOrbitable; while null, the centre, radius and
    /// normal fall back to inOrbitOf's position, DEFAULT_RADIUS and inOrbitOf.up.
    /// </summary>
    private ITopFloorOrbitable _orbitable;

    /// <summary>
    /// _inOrbitPos is where the object sits on its orbit, without drag or waggle offsets; _unModPos
    /// is the last position before the waggle, used as the start point for clamping.
    /// </summary>
    private Vector3 _inOrbitPos;
    private Vector3 _unModPos;
    private bool _inOrbit;
    
	[Header("Sound")]
	public AnimationCurve inOrbitVolumeFromSpeed;
	public AnimationCurve inOrbitPitchFromSpeed;

	[Space]
	public AnimationCurve swoshVolumeFromSpeed;
	public AnimationCurve swoshPitchFromSpeed;

    private const float DEFAULT_RADIUS = 2;
    private const float DEFAULT_LINEAR_SPEED = 1.2f;
    private const float DEFAULT_ACCELERATION = 0.5f;
    private const float DEFAULT_DAMPING = 5;
    private const float SWIPE_ACCERLEATION = 10;
    private const float SWIPE_MAX_SPEED = 12;
    /// <summary>
    /// While a drag stays within DRAG_AWAY_DISTANCE of the orbit position, or is younger than
    /// DRAG_AWAY_TIME, the object only follows DRAG_AWAY_PART of the way to the finger.
    /// </summary>
    private const float DRAG_AWAY_DISTANCE = 1.6f;
    private const float DRAG_AWAY_TIME = 0.4f;
    private const float DRAG_AWAY_PART = 0.8f;
    private const float RELEASE_JUMP_PART = 0.2f;
    private const float RELEASE_WIGGLE_FACTOR = 1;
    private const float RELEASE_ANGLE = 45;
    private const float EPSILON = 0.001f;
    private const float SHOOT_OUT_IGNORE_TIME = 0.5f;
    private readonly Vector3 DEFAULT_NORMAL = Vector3.up;
    private readonly Vector3 TOUCH_OFFSET = new Vector3(0, -0.75f, 0);

    private Transform _startInOrbitOf;

    private TopFloorOrbitManager _manager;
    private TopFloorFruitPotAstronomicalBody _body;

    private bool _active;
    private float _linearVelocity;
    /// <summary>
    /// Orbit direction, +1 or -1; zero means undecided and makes GetCurrentDir choose.
    /// </summary>
    private float _dir;

    private Vector3 _velocity;
    private Vector3 _springVelocity;

    private STTouch _touch;
    private float _touchTimestamp;
    private float _tapTimeStamp;
    private float _tapAnimationDuration;
    private float _newOrbitTimestamp;

    private Vector3 _realeaseToOrbit;
    private float _releaseMagnitute;
    private float _releaseTimeStamp;
    private float _releaseSpeedTimestamp;
    private float _releaseSpeedDuration;
    private float _releaseWiggleDuration;
    /// <summary>
    /// Elapsed waggle time; -1 means no waggle is running.
    /// </summary>
    private float _releaseWaggleTime = -1;
    private float _shootOutTimestamp;
    private float _swoshTimestamp;
    private SASource _inOrbitLoop;

    public float objectRadius = 0.5f;

    [Header("Dragging")]
    public float toTarget = 100;
    public float damping = 10;

    public bool IgnoreFruitPot() {
        // True for SHOOT_OUT_IGNORE_TIME seconds after ShootUpIntoOrbit, or while the body is
        // planted.
        return Time.time - _shootOutTimestamp < SHOOT_OUT_IGNORE_TIME || _body.IsPlantedInPlot();
    }

    public bool IsDragged() {
        return _touch != null;
    }

    public Vector3 GetNormal() {
        return _orbitable != null ? _orbitable.GetOrbitNormal() : inOrbitOf.up;
    }

    public float GetOrbitRadius() {
        return _orbitable != null ? _orbitable.GetOrbitRadius() : DEFAULT_RADIUS;
    }

    public Vector3 GetOrbitLocation() {
        if(_orbitable != null) {
            return _orbitable.GetOrbitLocation();
        } else if(inOrbitOf != null) {
            return inOrbitOf.position;
        }
        return Vector3.zero;
    }

    public float GetCurrentRadius() {
        return Vector3.Distance(trans.position, GetOrbitLocation());
    }

    public float GetCurrentAngularVelocity() {
        // Uses the larger of actual and target radius, so an object still close in does not spin
        // too fast; linear 1.2 at radius 2 gives 0.6 rad/s, about 34.4°/s.
        return _linearVelocity / Mathf.Max(GetCurrentRadius(), GetOrbitRadius()) * Mathf.Rad2Deg;
    }

    public float GetCurrentDir() {
        // Chosen lazily: the cross product of normal and centre offset is the +1 tangent, and the
        // in-plane velocity picks the sign by lying within 90° of it or not; a near-zero velocity
        // gets a random sign.
        if(Mathf.Abs(_dir) < EPSILON) {
            Vector3 inOrbitOffset = _inOrbitPos - GetOrbitLocation();
            Vector3 normal = Vector3.Cross(GetNormal(), inOrbitOffset).normalized;
            Vector3 velocity = Vector3.ProjectOnPlane(_velocity, GetNormal());
            float angle = Vector3.Angle(velocity, normal);
            if(velocity.magnitude > EPSILON) {
                _dir = angle > 90 ? -1 : 1;
            } else {
                _dir = UnityEngine.Random.value >= 0.5f ? 1 : -1;
            }
        }
        return _dir;
    }

    public override void Init() {
        base.Init();
        _startInOrbitOf = inOrbitOf;
    }

    public override void Setup() {
        base.Setup();
        orbitObjectCollider = master.GetComponent<Collider>();
        _manager = Game.Instance.topFloor.orbitManager;
        _body = master.GetComponent<TopFloorFruitPotAstronomicalBody>();
        if(inOrbitOf != null) SetNewOrbit(inOrbitOf);
        _releaseSpeedDuration = _manager.releaseSpeed.Duration();
        // Start times one duration in the past keep the elapsed-time checks in Tick false until a
        // real tap or release.
        _releaseSpeedTimestamp = -_releaseSpeedDuration;
        _releaseWiggleDuration = _manager.releaseWaggle.Duration();
        _tapAnimationDuration = _manager.tapSpeed.Duration();
        _tapTimeStamp = -_tapAnimationDuration;
    }

    public override void Tick() {
        base.Tick();
         if(!_active) {
            return;
        }
        Vector3 curPos = _unModPos;
        Vector3 targetPos = trans.position;
        // A tapped touch is not a drag, so the object keeps orbiting and the release starts the
        // tap speed-up.
        if(_touch != null && !_touch.Tapped) {
            Vector3 touchPos = _manager.GetTouchPosition(_touch) + TOUCH_OFFSET;

			Vector3 touchCollision = _touch.ScreenPositionAtZ(trans.position.z) + TOUCH_OFFSET;
            // Close to the orbit position or early in the touch, the target stays between orbit
            // and finger; a longer pull leaves the orbit and tells the orbitable.
            if((_inOrbit && Vector3.Distance(touchCollision, _inOrbitPos) < DRAG_AWAY_DISTANCE) || Time.time - _touchTimestamp < DRAG_AWAY_TIME) {
                touchPos = Vector3.Lerp(_inOrbitPos, touchCollision, DRAG_AWAY_PART);
            } else {
                if(_inOrbit && _orbitable != null) {
                    _orbitable.OnOrbitEnd(this);
                }
                _inOrbit = false;
            }
            bool clamped;
            touchPos = _manager.ClampTargetPosition(touchPos, curPos, this, out clamped);
            Vector3 delta = touchPos - curPos;
            // Damped spring: velocity loses damping*dt of itself, at most all of it, gains the gap
            // times toTarget*dt, and each step is capped at 50 units before clamping; _velocity
            // keeps the resulting speed for the fling.
            _springVelocity -= _springVelocity * Mathf.Min(1, Time.deltaTime * damping);
            _springVelocity += delta * (toTarget * Time.deltaTime);
            targetPos = curPos + Vector3.ClampMagnitude(_springVelocity * Time.deltaTime, 50);
            targetPos = _manager.ClampTargetPosition(targetPos, curPos, this, out clamped);
            _velocity = (targetPos - curPos) / Time.deltaTime;
        } else if(inOrbitOf != null) { 
            Vector3 normal = GetNormal();
            Vector3 orbitLocation = GetOrbitLocation();
            Vector3 inOrbitOffset = _inOrbitPos - orbitLocation;
            float dir = GetCurrentDir();
            // Speed comes from, in order, the tap curve, the release curve scaled by fling
            // strength, acceleration toward ±DEFAULT_LINEAR_SPEED (2.4 s from rest), or the
            // manager's deceleration curve when faster.
            if(Time.time - _tapTimeStamp < _tapAnimationDuration) {
                _linearVelocity = dir * _manager.tapSpeed.Evaluate(Time.time - _tapTimeStamp) * DEFAULT_LINEAR_SPEED;
            } else if(Time.time - _releaseSpeedTimestamp < _releaseSpeedDuration) {
                _linearVelocity = dir * _manager.releaseSpeed.Evaluate(Time.time - _releaseSpeedTimestamp) * _releaseMagnitute * DEFAULT_LINEAR_SPEED;
            } else if(Mathf.Abs(_linearVelocity) <= DEFAULT_LINEAR_SPEED) {
                _linearVelocity = Mathf.Clamp(_linearVelocity + dir * DEFAULT_ACCELERATION * Time.deltaTime, -DEFAULT_LINEAR_SPEED, DEFAULT_LINEAR_SPEED);
            } else if(Mathf.Abs(_linearVelocity) > DEFAULT_LINEAR_SPEED) {
                float deceleration = _manager.deceleration.Evaluate(Mathf.Abs(_linearVelocity));
                _linearVelocity = _dir * (Mathf.Abs(_linearVelocity) - deceleration * Time.deltaTime);
            }
            _inOrbitPos = orbitLocation + Quaternion.AngleAxis(Time.deltaTime * GetCurrentAngularVelocity(), normal) * inOrbitOffset;
            
            // Eases the position toward the target radius by dt*speed of the gap; the speed
            // follows intoRotationSpeed since entering the orbit and is fixed at 2 during a tap.
            Vector3 orbitRadiusOffset = Vector3.ProjectOnPlane(_inOrbitPos - orbitLocation, normal).normalized * GetOrbitRadius() + orbitLocation;
            Vector3 offsetDelta = orbitRadiusOffset - _inOrbitPos;
            float rotationInfluenceSpeed = _manager.intoRotationSpeed.Evaluate(Time.time - _newOrbitTimestamp);
            rotationInfluenceSpeed = Time.time - _tapTimeStamp < _tapAnimationDuration ? 2 : rotationInfluenceSpeed;
            _inOrbitPos += Vector3.Lerp(Vector3.zero, offsetDelta, Time.deltaTime * rotationInfluenceSpeed);

            // Leftover velocity from a fling or ShootUpIntoOrbit decays at DEFAULT_DAMPING per
            // second while still moving the orbit position.
            _velocity -= _velocity * Mathf.Min(1, Time.deltaTime * DEFAULT_DAMPING);
            _inOrbitPos += _velocity * Time.deltaTime;
            bool clamped;
            targetPos = _manager.ClampTargetPosition(_inOrbitPos, curPos, this, out clamped);
            // A clamped position becomes the new orbit position so the object stops pushing into
            // the obstacle.
            _inOrbitPos = clamped ? targetPos : _inOrbitPos;
        }

        _unModPos = targetPos;

        // The waggle shifts the drawn position along the release vector by the curve value; if
        // clipped it stops, its current rate of change is added to _velocity, and orbiting resumes
        // from the clipped spot.
        if(_releaseWaggleTime < _releaseWiggleDuration && _releaseWaggleTime >= 0) {
            float cachedTime = _releaseWaggleTime;
            _releaseWaggleTime += Time.deltaTime;
            Vector3 animationValue = _manager.releaseWaggle.Evaluate(_releaseWaggleTime) * RELEASE_WIGGLE_FACTOR * _realeaseToOrbit;
            bool clipped;
            targetPos = _manager.ClampTargetPosition(targetPos - animationValue, curPos, this, out clipped);
            if(clipped) {
                _releaseWaggleTime = -1;
                Vector3 prevAnimationValue = _manager.releaseWaggle.Evaluate(cachedTime) * RELEASE_WIGGLE_FACTOR * _realeaseToOrbit;
                Vector3 animationVelocityDelta = (animationValue - prevAnimationValue) / Time.deltaTime;
                _velocity += animationVelocityDelta;
                _inOrbitPos = targetPos;
            }
            if(_releaseWaggleTime >= _releaseWiggleDuration) {
                _releaseWaggleTime = -1;
            }
        }

        trans.position = targetPos;

        float linearSpeed = _velocity.magnitude;
        float volume = inOrbitVolumeFromSpeed.Evaluate(linearSpeed);
        float pitch = inOrbitPitchFromSpeed.Evaluate(linearSpeed);
		// At zero volume the loop is neither started nor updated.
		if (volume > 0f) {
			_inOrbitLoop = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.fruitPot.planting_genericPlanet_orbitLoop, _inOrbitLoop, trans.position, volume, pitch);
		}
    }

    public void SetNewOrbit(Transform newOrbitAround) {
        inOrbitOf = newOrbitAround;
        // Current speed carries over, and the cleared direction is chosen again from the velocity;
        // the orbit restarts at the current position and Tick eases it to the radius.
        _linearVelocity = _velocity.magnitude;
        _dir = 0;
        _unModPos = _inOrbitPos = trans.position;
        _inOrbit = true;
        _newOrbitTimestamp = Time.time;
        var newOrbitable = inOrbitOf.GetComponent<ITopFloorOrbitable>();
        if(newOrbitable != null) {
            _orbitable = newOrbitable;
            _orbitable.OnOrbitStart(this);
        }
    }

    public void ShootUpIntoOrbit() {
        SetNewOrbit(inOrbitOf);
        _velocity = Vector3.up * 25;
        _shootOutTimestamp = Time.time;
    }

    public void OnTouchStart(STTouch touch, Vector3 touchCollision = new Vector3()) {
        // Only the first touch is kept until released; its timestamp opens the DRAG_AWAY_TIME
        // window.
        if(_touch == null) {
            _touch = touch;
            _touch.Used = true;
            _touchTimestamp = Time.time;
            _touch.Used = true;
        }
    }

    public void OnTouchUpdate(System.Collections.Generic.List<STTouch> touches) {
         if(!_active) {
            return;
        }
        _unModPos = trans.position;
        Vector3 inOrbitOffset = _inOrbitPos - GetOrbitLocation();
        Vector3 normal = Vector3.Cross(GetNormal(), inOrbitOffset).normalized;
        Vector3 dirVector = normal * GetCurrentDir();
        // On release: a tap starts the tap animation; a drag out of orbit flings the object into
        // the closest orbitable at its drag speed, with a swoosh at most every 0.1 s; a drag still
        // tethered either slings or waggles.
        if(_touch != null && _touch.State == STTouchState.Release) {
            if(_touch.Tapped) {
                _tapTimeStamp = Time.time;
            } else if(!_inOrbit) {
                _releaseTimeStamp = Time.time;
                SetNewOrbit(_manager.GetClosestOrbitable(_touch, this, trans.position));
                float linearSpeed = _velocity.magnitude;
                float volume = swoshVolumeFromSpeed.Evaluate(linearSpeed);
                float pitch = swoshPitchFromSpeed.Evaluate(linearSpeed);
                if (volume > 0f && Time.time - _swoshTimestamp > 0.1f) {
                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_genericPlanet_moveSwooshEffect, 0f, volume, pitch);
                    _swoshTimestamp = Time.time;
                }

            } else {
                // Points from the object back to its orbit spot. Pulls between 45° and 135° from
                // up sling it: direction from which side of the tangent the vector lies, strength
                // from the curve at pull length over 1.28 (DRAG_AWAY_DISTANCE × DRAG_AWAY_PART).
                // Other pulls waggle.
                _realeaseToOrbit = _inOrbitPos - trans.position;
                float angle = Vector3.Angle(_realeaseToOrbit, Vector3.up);
                if(angle > RELEASE_ANGLE && angle < 135) {
                    Vector3 touchDir = Vector3.ProjectOnPlane(_realeaseToOrbit, GetNormal());
                    float touchAngle = Vector3.Angle(normal, touchDir);
                    _dir = touchAngle > 90 ? -1 : 1;
                    _inOrbitPos = _unModPos;
                    _releaseMagnitute = _manager.releaseMagnitude.Evaluate(_realeaseToOrbit.magnitude / (DRAG_AWAY_DISTANCE * DRAG_AWAY_PART));
                    _releaseSpeedTimestamp = Time.time;
                } else {
                    _releaseWaggleTime = 0f;
                }
            }
            _touch = null;
        }
        // With no held touch, a touch's movement since its previous position, taken at the
        // object's depth, is a swipe when the ray along it hits this collider; its tangent part
        // changes speed by SWIPE_ACCERLEATION per unit, so 0.5 units adds 5, capped at
        // SWIPE_MAX_SPEED, and the sign sets the direction.
        if(_touch == null) { 
            for(int i=0; i<touches.Count; i++) {
                STTouch t = touches[i];
                if(t != _touch) {
                    Vector3 t1 = t.ScreenPositionAtZ(_unModPos.z);
                    Vector3 t0 = SimplyTouch.Instance.MainCamera.ScreenToWorldPoint(new Vector3(t.PrevPosition.x, t.PrevPosition.y, SimplyTouch.Instance.MainCamera.transform.position.z - _unModPos.z));
                    Vector3 diffVector = t1 - t0;
                    Ray checkInterestedRay = new Ray(t0, diffVector.normalized);
                    RaycastHit hit;
                    if(Physics.Raycast(checkInterestedRay, out hit, diffVector.magnitude) || Vector3.Distance(t0, _unModPos) < objectRadius) {
                        if(hit.collider == orbitObjectCollider) {
                            float diffMagnitute = Vector3.Project(diffVector, dirVector).magnitude;
                            float progressAngle = Vector3.Angle(normal, diffVector);
                            if(progressAngle < 90) {
                                _linearVelocity += SWIPE_ACCERLEATION * diffMagnitute;
                            } else {
                                _linearVelocity -= SWIPE_ACCERLEATION * diffMagnitute;
                            }
                            _dir = Mathf.Sign(_linearVelocity);
                            _linearVelocity = _dir * Mathf.Min(Mathf.Abs(_linearVelocity), SWIPE_MAX_SPEED);
                        }
                    }
                }
            }
        }
    }

    public bool IsInterestedInTouch(STTouch touch) {
        Ray checkInterestedRay = touch.ToRay();
        RaycastHit hit;
        // Accepts only when the first hit within 100 units is this object's collider.
        if(Physics.Raycast(checkInterestedRay, out hit, 100) && hit.collider == orbitObjectCollider) {
            return true;
        }
        return false;
    }

    public void SetActive(bool active) {
        _active = active;
        // A held touch is dropped either way; deactivating also ends and forgets the orbitable.
        _touch = null;
        if(!active) {
            if(_orbitable != null) {
                _orbitable.OnOrbitEnd(this);
                _orbitable = null;
            }
            _inOrbit = false;
        }
    }

    public bool IsReady() {
        return master != null && _active;
    }

    public bool IsTouched() {
        return _touch != null;
    }

    public bool IsInOrbit() {
        return _inOrbit;
    }

    public void Reset() {
        // Restores only the orbit transform cached in Init.
        inOrbitOf = _startInOrbitOf;
    }
}
