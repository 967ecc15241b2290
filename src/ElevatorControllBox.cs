/*
 * Drives a touch lever as a damped spring toward a target angle, clamped to ±80 degrees. A held
 * touch sets the target from its direction around the pivot. A tap with nothing held plays the
 * shake curve once. Otherwise the target returns to 0. Setup must run before Tick, because Setup
 * creates the touch list. GetBoxDir reports the lever position as -1..1, but only while a touch is
 * held.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElevatorControllBox : MasterBehaviour
{
	[Header("Spring")]
	public float springSpeed = 10f;

	public float springDamping = 10f;

	public Transform leverPivot;

	public Collider leverCollider;

	[Header("Animation")]
	public AnimationCurve targetToAngle;

	public AnimationCurve leverVibrationStrenght;

	public AnimationCurve shakeTargetCurve;

	/// <summary>
	/// A negative value means no shake is playing. Values from 0 up to the curve's duration are the
	/// playback time.
	/// </summary>
	private float _shakeTime = -1f;

	private List<STTouch> _touches;

	private RaycastHit _hit;

	private float _targetAngle;

	private float _currentAngle;

	private float _springVelocity;

	private const float MAX_ANGLE = 80f;

	/// <summary>
	/// A touch angle of 150 degrees or more is ignored and the previous target is kept. This stops
	/// the sign from flipping when the touch is almost directly behind the forward axis.
	/// </summary>
	private const float ANGLE_DEAD_ZONE = 150f;

	private const float LEVER_VIBRATION_FREQUENCY = 4f;

	private const float LEVER_VIBRATION_MAGNITUDE = 1.5f;

	private const float TOUCH_DISTANCE = 1f;

	/// <summary>
	/// Frame time is capped at 1/30 s, so a long frame cannot make the spring jump or overshoot.
	/// </summary>
	private const float DELTA_TIME_LIMIT = 1f / 30f;

	public override void Init()
	{
		base.Init();
	}

	public override void Setup()
	{
		base.Setup();
		_touches = new List<STTouch>();
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER);
	}

	public override void Tick()
	{
		base.Tick();
		if (_touches.Count > 0)
		{
			STTouch touch = _touches[0];
			Vector3 touchPosition = touch.ScreenPositionAtZ(leverPivot.position.z);
			Vector3 toTouch = touchPosition - leverPivot.position;
			// The unsigned angle from forward gets its sign from which side of the box's down axis
			// the touch lies on.
			float touchAngle = Vector3.Angle(base.transform.forward, toTouch) * Mathf.Sign(Vector3.Dot(-base.transform.up, toTouch));
			if (Mathf.Abs(touchAngle) < ANGLE_DEAD_ZONE)
			{
				_targetAngle = ClampAngle(Mathf.Sign(touchAngle) * targetToAngle.Evaluate(Mathf.Abs(touchAngle)));
			}
		}
		else if (_shakeTime >= 0f && _shakeTime < shakeTargetCurve.Duration())
		{
			// Once the time reaches the curve's duration, the shake resets to -1. The next frame
			// then falls through to a zero target.
			_shakeTime += Time.deltaTime;
			_targetAngle = shakeTargetCurve.Evaluate(_shakeTime);
			if (_shakeTime >= shakeTargetCurve.Duration())
			{
				_shakeTime = -1f;
			}
		}
		else
		{
			_targetAngle = 0f;
		}
		float angleDelta = _targetAngle - _currentAngle;
		float dt = Mathf.Min(DELTA_TIME_LIMIT, Time.deltaTime);
		// Damping is applied first, then acceleration toward the target, then the angle is
		// integrated and clamped. For example, with speed 10, a delta of 40 degrees and dt 1/30,
		// velocity gains about 13.3.
		_springVelocity -= _springVelocity * springDamping * dt;
		_springVelocity += angleDelta * springSpeed * dt;
		_currentAngle = ClampAngle(_currentAngle + _springVelocity * dt);
		float vibrationStrength = leverVibrationStrenght.Evaluate(_currentAngle);
		// The sine runs at 16 cycles per second. Its strength is a curve of the current angle.
		float vibration = Mathf.Sin(Time.time * Mathf.PI * 2f * 4f * 4f) * vibrationStrength * LEVER_VIBRATION_MAGNITUDE;
		leverPivot.localRotation = Quaternion.Euler(_currentAngle + vibration, 0f, 0f);
	}

	private void OnTouch(List<STTouch> touches)
	{
		for (int i = 0; i < touches.Count; i++)
		{
			STTouch touch = touches[i];
			if (touch.State == STTouchState.Press && IsIntrestedinTouch(touch))
			{
				_touches.Add(touch);
				// The touch is marked Used, so lower-priority handlers skip it. Any shake playing
				// is cancelled.
				touch.Used = true;
				_shakeTime = -1f;
			}
			else if (touch.State == STTouchState.Release && _touches.Contains(touch))
			{
				_touches.Remove(touch);
				// A released touch that counts as a tap starts a shake. ShakeLever ignores the
				// request if another touch is still held.
				if (touch.Tapped)
				{
					ShakeLever();
				}
			}
		}
	}

	private bool IsIntrestedinTouch(STTouch touch)
	{
		Vector3 touchPosition = touch.ScreenPositionAtZ(leverPivot.position.z);
		Vector3 closestPoint = leverCollider.ClosestPoint(touchPosition);
		float distance = Vector3.Distance(touchPosition, closestPoint);
		if (distance < TOUCH_DISTANCE)
		{
			return true;
		}
		return false;
	}

	private float ClampAngle(float angle)
	{
		return Mathf.Clamp(angle, -MAX_ANGLE, MAX_ANGLE);
	}

	/// <summary>
	/// Returns 0 whenever no touch is held, even if a shake is moving the lever.
	/// </summary>
	public float GetBoxDir()
	{
		if (_touches.Count > 0)
		{
			return _currentAngle / MAX_ANGLE;
		}
		return 0f;
	}

	public void ShakeLever()
	{
		if (_shakeTime < 0f && _touches.Count == 0)
		{
			_shakeTime = 0f;
		}
	}
}
