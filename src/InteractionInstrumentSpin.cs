/*
 * Rotates an object from touch drags through a list of RotationBehaviour entries. It can also play
 * a single spin about swipeAxis, started by a fast flick, by a large rotation at release, or by a
 * tap. FrameLateUpdate combines the initial rotation, the spin and each behaviour's touch or idle
 * rotation, then maps one behaviour's normalized angle through curveValue into the tracked value.
 * OnTouchEnd and OnTap set spin state that FrameLateUpdate consumes, and the getters expose it.
 */
using UnityEngine;
using System;

public class InteractionInstrumentSpin : InteractionInstrument {

	[Header("Rotation Behaviours")]
	public RotationBehaviour[] rotationBehaviours;
	public AnimationCurve spinCurve;

	public TouchAxis touchSwipeAxis;

	Quaternion _initLocalRotation;
	Vector3 _touchStartWorldPos;
	Vector3 _prevTouchPosition;

	float _currentSpinTime;
	bool _isSpinning;

	Vector3 _spinAxis;
	int _spinDir;

	bool _returnOnTapOrSpin;
	bool _didSwipe;

	bool _hasPulled;
	float _prevInstrumentValue;
	float _instrumentValue;

	[Header("Swipe Spin")]
	public bool canSpin = true;
	public float spinSwipeThreshold = 0.2f;
	public float spinRotationThreshold = 0.8f;
	public float spinTimeLength = 1f;
	public Vector3 swipeAxis = Vector3.up;

	public override void Initialize ()
	{
		base.Initialize ();

		_initLocalRotation = transformRef.localRotation;
		isAvailableForTouches = false;

		_prevInstrumentValue = _instrumentValue = 0f;
	}

	public override void OnTouchStart ()
	{
		base.OnTouchStart ();

		_touchStartWorldPos = touch.ScreenPositionAtDepth(TouchDistance);
		_prevTouchPosition = _touchStartWorldPos;
		_returnOnTapOrSpin = false;
	}

	public override void OnTouchEnd ()
	{
		// Last-frame pointer movement divided by screen size and scaled by TouchDistance; for
		// example, a 96 px move on a 1920 px wide screen at distance 5 gives 0.25, which is above
		// the default 0.2 swipe threshold.
		Vector2 touchDelta = new Vector2(touch.Position.x - touch.PrevPosition.x, touch.Position.y - touch.PrevPosition.y);
		touchDelta.x /= Screen.width;
		touchDelta.y /= Screen.height;
		touchDelta *= TouchDistance;

		if (canSpin)
		{
			float touchDelt = (touchSwipeAxis == TouchAxis.Horizontal) ? touchDelta.x : touchDelta.y;
			// Only the first behaviour's normalized angle is tested, so rotationBehaviours needs
			// at least one entry while canSpin is true.
			float rotVal = rotationBehaviours[0].GetNormalizedRotationValue();

			_didSwipe = Mathf.Abs(touchDelt) > spinSwipeThreshold;
			bool didAxisSwipe = Mathf.Abs(rotVal) > spinRotationThreshold;

			if (!_isSpinning)
			{
				if (_didSwipe)
				{
					// A negative flick (left or down) spins about +swipeAxis with direction 1, and
					// a positive one spins about -swipeAxis with -1; the rotation branch below
					// uses the same sign rule.
					if (touchDelt < 0f)
					{
						_spinAxis = swipeAxis;
						_spinDir = 1;
					}
					else
					{
						_spinAxis = -swipeAxis;
						_spinDir = -1;
					}
				}
				else if (didAxisSwipe)
				{
					if (rotVal < 0f)
					{
						_spinAxis = swipeAxis;
						_spinDir = 1;
					}
					else
					{
						_spinAxis = -swipeAxis;
						_spinDir = -1;
					}
				}

				if (_didSwipe || didAxisSwipe)
				{
					_currentSpinTime = 0f;
					_isSpinning = true;
					// Clearing canSpin allows a single spin; this class never sets it back to
					// true.
					canSpin = false;
				}
			}
		}

		_hasPulled = false;
		base.OnTouchEnd ();
	}

	public override void OnTap ()
	{
		base.OnTap ();
		_returnOnTapOrSpin = true;

		// Reads the _didSwipe left by the latest OnTouchEnd; a tap without fast motion spins the
		// default way, about +swipeAxis.
		if (canSpin && !_isSpinning && !_didSwipe)
		{
			Vector2 touchStartDelta = new Vector2(touch.Position.x - touch.PrevPosition.x, touch.Position.y - touch.PrevPosition.y);
			touchStartDelta.x /= Screen.width;
			touchStartDelta.y /= Screen.height;
			touchStartDelta *= TouchDistance;

			float deltaX = touchStartDelta.x;
			float deltaY = touchStartDelta.y;
			bool didSwipe = Mathf.Abs(deltaX) > spinSwipeThreshold || Mathf.Abs(deltaY) > spinSwipeThreshold;

			if (!didSwipe)
			{
				_currentSpinTime = 0f;

				_spinAxis = swipeAxis;
				_spinDir = 1;

				_isSpinning = true;
				canSpin = false;
				_didSwipe = false;
			}
		}
	}

	public override void FrameLateUpdate ()
	{
		base.FrameLateUpdate ();

		Quaternion swipeSpin = Quaternion.identity;

		if (_isSpinning)
		{
			// Progress passes 1 after spinTimeLength seconds, which ends the spin; spinCurve gives
			// the angle in degrees, so a curve ending at 360 makes a full turn.
			_currentSpinTime += Time.deltaTime / spinTimeLength;
			float spinAngle = spinCurve.Evaluate(_currentSpinTime);
			swipeSpin = Quaternion.AngleAxis(spinAngle, _spinAxis);
			_returnOnTapOrSpin = true;

			if (_currentSpinTime > 1f)
			{
				_spinDir = 0;
				_isSpinning = false;
			}
		}

		// Composition order: initial rotation first, then the spin, then each behaviour in array
		// order.
		Quaternion endRot = _initLocalRotation * swipeSpin;
		float normalValue = 0f;

		if (touch != null)
		{
			Vector3 moveSpot = touch.ScreenPositionAtDepth(TouchDistance);
			// Previous point minus current point, so the delta points opposite the drag, and its z
			// is dropped.
			Vector2 touchDelta = _prevTouchPosition - moveSpot;

			for (int i = 0; i < rotationBehaviours.Length; i++)
			{
				RotationBehaviour behaviour = rotationBehaviours[i];
				endRot *= behaviour.TouchRotation(touchDelta);

				if(behaviour.setsInstrumentValue)
				{
					// If several behaviours set the value, the last one in the array wins.
					normalValue = behaviour.GetNormalizedRotationValue();
				}
			}

			_prevTouchPosition = moveSpot;

			if(_instrumentValue > 1.05f || _instrumentValue < 0.95f)
			{
				if(!Mathf.Approximately(_instrumentValue, _prevInstrumentValue) && !_hasPulled)
				{
					Tracking.CatchTouches(Tracking.FeatureTouches.BrainSpeed);
					_hasPulled = true;
				}
			}
		}
		else
		{
			for (int i = 0; i < rotationBehaviours.Length; i++)
			{
				RotationBehaviour behaviour = rotationBehaviours[i];
				endRot *= behaviour.IdleRotation(_returnOnTapOrSpin);

				if(behaviour.setsInstrumentValue)
				{
					normalValue = behaviour.GetNormalizedRotationValue();
				}
			}
		}

		transformRef.localRotation = endRot;

		_instrumentValue = curveValue.Evaluate(normalValue);

		SetTrackObjectValue(trackObject, valueType, _instrumentValue);
	}

	public bool IsSpinning()
	{
		return _isSpinning;
	}
	
	public float GetCurrentSpinTime()
	{
		return _currentSpinTime;
	}
	
	public int GetSpinDirection()
	{
		return _spinDir;
	}

	/// <summary>
	/// Per-axis drag rotation: _angleTarget accumulates scaled drag, _angle follows it with
	/// smoothing, and both can ease back to zero while idle.
	/// </summary>
	[Serializable]
	public class RotationBehaviour
	{
		[Header("On Touch Rotation")]
		public Vector3 rotationAxis = Vector3.forward;
		public TouchAxis touchAxis;
		public float speed = 10f;
		public float smoothing;
		public float maxRotation = 45f;

		public bool clamp;
		public AnimationCurve clampCurve;
		
		public bool returnOnTap;

		[Header("Instrument Value Connection")]
		public bool setsInstrumentValue;


		float _angle;
		float _angleTarget;

		[Header("Idle Rotation")]
		public bool alwaysReturnToInitialPosition = true;
		public float returnSpeed = 10f;

		public Quaternion TouchRotation(Vector2 touchDelta)
		{
			float delta = touchAxis == TouchAxis.Horizontal ? touchDelta.x : touchDelta.y;
			delta *= speed;

			if(clamp)
			{
				float testValue = _angleTarget + delta;
				float curveVal = clampCurve.Evaluate(testValue);

				// Only motion away from zero is damped, using the curve at the tentative angle;
				// for example, target 30, delta 5 and clampCurve(35) = 0.2 give a 1-degree step.
				if((_angleTarget < 0f && testValue < _angleTarget) || (_angleTarget > 0f && testValue > _angleTarget))
				{
					delta *= curveVal;
				}
			}

			_angleTarget += delta;
			_angle = Mathf.Lerp(_angle, _angleTarget, smoothing * Time.deltaTime);

			return Quaternion.AngleAxis(_angle, rotationAxis);
		}

		public Quaternion IdleRotation(bool forceReturnByTap)
		{

			if(alwaysReturnToInitialPosition || (returnOnTap && forceReturnByTap))
			{
				_angle = Mathf.Lerp(_angle, 0f, returnSpeed * Time.deltaTime);
				// Copying _angle into the target makes the next touch continue from the current
				// pose.
				_angleTarget = _angle;
			}
			else
			{
				_angle = Mathf.Lerp(_angle, _angleTarget, smoothing * Time.deltaTime);
			}

			return Quaternion.AngleAxis(_angle, rotationAxis);
		}

		public float GetNormalizedRotationValue()
		{
			// For example, 22.5 degrees with maxRotation 45 gives 0.5; the sign is kept.
			return _angle / maxRotation;
		}
	}

	public enum TouchAxis
	{
		Horizontal,
		Vertical
	}
}
