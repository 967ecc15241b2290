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

	private float _shakeTime = -1f;

	private List<STTouch> _touches;

	private RaycastHit _hit;

	private float _targetAngle;

	private float _currentAngle;

	private float _springVelocity;

	private const float MAX_ANGLE = 80f;

	private const float ANGLE_DEAD_ZONE = 150f;

	private const float LEVER_VIBRATION_FREQUENCY = 4f;

	private const float LEVER_VIBRATION_MAGNITUDE = 1.5f;

	private const float TOUCH_DISTANCE = 1f;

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
			STTouch sTTouch = _touches[0];
			Vector3 b = sTTouch.ScreenPositionAtZ(leverPivot.position.z);
			Vector3 vector = b - leverPivot.position;
			// Signed angle between the box forward and the touch direction; the sign comes from
			// which side of the down axis the touch lies.
			float num = Vector3.Angle(base.transform.forward, vector) * Mathf.Sign(Vector3.Dot(-base.transform.up, vector));
			// Angles of 150 degrees or more are ignored, keeping the previous target instead of
			// flipping sign near the back.
			if (Mathf.Abs(num) < 150f)
			{
				_targetAngle = ClampAngle(Mathf.Sign(num) * targetToAngle.Evaluate(Mathf.Abs(num)));
			}
		}
		else if (_shakeTime >= 0f && _shakeTime < shakeTargetCurve.Duration())
		{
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
		float num2 = _targetAngle - _currentAngle;
		// The step is capped at 1/30 s so a long frame cannot make the spring overshoot.
		float num3 = Mathf.Min(1f / 30f, Time.deltaTime);
		_springVelocity -= _springVelocity * springDamping * num3;
		_springVelocity += num2 * springSpeed * num3;
		_currentAngle = ClampAngle(_currentAngle + _springVelocity * num3);
		float num4 = leverVibrationStrenght.Evaluate(_currentAngle);
		// 4 times 4 gives a 16 Hz wobble of up to 1.5 degrees scaled by the curve at the current
		// angle.
		float num5 = Mathf.Sin(Time.time * Mathf.PI * 2f * 4f * 4f) * num4 * 1.5f;
		leverPivot.localRotation = Quaternion.Euler(_currentAngle + num5, 0f, 0f);
	}

	private void OnTouch(List<STTouch> touches)
	{
		for (int i = 0; i < touches.Count; i++)
		{
			STTouch sTTouch = touches[i];
			if (sTTouch.State == STTouchState.Press && IsIntrestedinTouch(sTTouch))
			{
				_touches.Add(sTTouch);
				// Marks the touch as taken so lower-priority handlers such as the wall eyes ignore
				// it.
				sTTouch.Used = true;
				_shakeTime = -1f;
			}
			else if (sTTouch.State == STTouchState.Release && _touches.Contains(sTTouch))
			{
				_touches.Remove(sTTouch);
				// A short tap on the lever, with no drag, plays the shake animation instead.
				if (sTTouch.Tapped)
				{
					ShakeLever();
				}
			}
		}
	}

	private bool IsIntrestedinTouch(STTouch touch)
	{
		Vector3 vector = touch.ScreenPositionAtZ(leverPivot.position.z);
		Vector3 p = leverCollider.ClosestPoint(vector);
		float num = Vector3.Distance(vector, p);
		if (num < 1f)
		{
			return true;
		}
		return false;
	}

	private float ClampAngle(float angle)
	{
		return Mathf.Clamp(angle, -80f, 80f);
	}

	/// <summary>
	/// Returns -1 to 1 from the lever angle, only while a touch holds the lever; otherwise 0.
	/// </summary>
	public float GetBoxDir()
	{
		if (_touches.Count > 0)
		{
			return _currentAngle / 80f;
		}
		return 0f;
	}

	public void ShakeLever()
	{
		// Never restarts a running shake, and no shake while the lever is held.
		if (_shakeTime < 0f && _touches.Count == 0)
		{
			_shakeTime = 0f;
		}
	}
}
