using UnityEngine;

public class InteractionInstrumentDrag : InteractionInstrument
{
	public bool alwaysReturnToInitialPosition;

	public AnimationCurve tapCurve;

	[Header("Z Push")]
	public bool hasPushZ;

	public bool invertPushZ;

	public AnimationCurve zPushCurveY;

	protected float _zPushSmooth;

	[Header("Axis Constraints")]
	public bool applyAxisConstraints;

	public Vector3 axisConstraintMin;

	public Vector3 axisConstraintMax;

	protected float _repositionDistance;

	protected Vector3 _touchStartWorldPos;

	protected Vector3 _previousTouchWorldPos;

	protected Vector3 _initLocalPosition;

	protected Vector3 _touchRepositioning;

	protected Vector3 _touchRepositioningOnStartTouch;

	protected bool _returnOnTap;

	private float _moveOnTapTime;

	private float _repositioningOnTouchStart;

	private float _repositionOverMaxClamp;

	[Header("Movement")]
	public float repositionAmount = 1f;

	public float repositionClamp = 1f;

	public float touchDragMaxClamp = 2f;

	public float transformReturnSpeed = 6f;

	[Header("Tap Behaviour")]
	public Vector3 tapMoveDirection = Vector3.up;

	public bool pushOnlyOnY = true;

	/// <summary>
	/// Snapshot is taken after base.Initialize, so transformRef is already resolved to the main
	/// bone.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		_initLocalPosition = transformRef.localPosition;
	}

	public override void OnTouchStart()
	{
		base.OnTouchStart();
		_touchStartWorldPos = touch.ScreenPositionAtDepth(TouchDistance);
		_previousTouchWorldPos = _touchStartWorldPos;
		_touchRepositioningOnStartTouch = _touchRepositioning;
		if (alwaysReturnToInitialPosition)
		{
			_touchRepositioning = Vector3.zero;
		}
		_returnOnTap = false;
	}

	public override void OnTouchEnd()
	{
		base.OnTouchEnd();
	}

	public override void OnTap()
	{
		base.OnTap();
		if ((_touchRepositioning - _touchRepositioningOnStartTouch).sqrMagnitude < 0.1f)
		{
			_returnOnTap = true;
			_touchRepositioning = Vector3.zero;
		}
		// Records whether the part was away from home, which sets the tap bounce direction: toward
		// tapMoveDirection when home, away otherwise.
		_repositioningOnTouchStart = _repositionDistance;
		_moveOnTapTime = 1f;
	}

	public override void FrameLateUpdate()
	{
		base.FrameLateUpdate();
		Vector3 zero = Vector3.zero;
		if (_moveOnTapTime > 0f)
		{
			_moveOnTapTime -= Time.deltaTime * 4f;
			if (_moveOnTapTime < 0f)
			{
				_moveOnTapTime = 0f;
			}
			if (_repositioningOnTouchStart < 0.1f)
			{
				zero = tapMoveDirection * tapCurve.Evaluate(_moveOnTapTime);
			}
			else
			{
				zero = -tapMoveDirection * tapCurve.Evaluate(_moveOnTapTime);
			}
		}
		// Distance taken in XY only; the Vector2 conversion drops Z, so the z push does not feed
		// back into it.
		_repositionDistance = Vector2.Distance(_initLocalPosition, boneController.targetPosition);
		// This check comes after boneController was already used, so it never saves a null
		// controller.
		if (boneController != null)
		{
			boneController.amountRepositioned = _repositionDistance / repositionClamp;
		}
		if (touch != null)
		{
			if (onlyPlaysInstrumentOnTouch && _touchValueMultiplier < 1f)
			{
				_touchValueMultiplier = Mathf.Clamp01(_touchValueMultiplier + Time.deltaTime * 4f);
				if (_touchValueMultiplier > 1f)
				{
					_touchValueMultiplier = 1f;
				}
			}
			Vector3 v = touch.ScreenPositionAtDepth(TouchDistance);
			Vector3 vector = v - _previousTouchWorldPos;
			Vector3 b = boneController.localLookRotation * vector;
			_previousTouchWorldPos = v;
			_touchRepositioning += b * repositionAmount;
			// The finger may drag past repositionClamp up to touchDragMaxClamp. On release the
			// extra is pulled back toward the clamp.
			_touchRepositioning = Vector3.ClampMagnitude(_touchRepositioning, touchDragMaxClamp);
			if (applyAxisConstraints)
			{
				_touchRepositioning = ClampMinMax(_touchRepositioning, boneController.localLookRotation);
			}
			Vector3 vector2 = _initLocalPosition + _touchRepositioning;
			Vector3 targetPosition = Vector3.Lerp(boneController.targetPosition, vector2, 12f * Time.deltaTime);
			boneController.targetPosition = targetPosition;
		}
		else
		{
			if (alwaysReturnToInitialPosition || _returnOnTap)
			{
				Vector3 targetPosition2 = Vector3.Lerp(boneController.targetPosition, _initLocalPosition + zero, transformReturnSpeed * Time.deltaTime);
				boneController.targetPosition = targetPosition2;
				_touchRepositioning = Vector3.zero;
			}
			else
			{
				if (_repositionDistance > repositionClamp)
				{
					// Pulls back to a length of repositionClamp/touchDragMaxClamp, with 1 and 2
					// giving 0.5, which is shorter than repositionClamp.
					Vector3 b2 = _touchRepositioning.normalized * (repositionClamp / touchDragMaxClamp);
					_touchRepositioning = Vector3.Lerp(_touchRepositioning, b2, transformReturnSpeed * Time.deltaTime);
					_touchRepositioning.z = 0f;
				}
				Vector3 vector3 = _initLocalPosition + _touchRepositioning + zero;
				Vector3 targetPosition3 = Vector3.Lerp(boneController.targetPosition, vector3, transformReturnSpeed * Time.deltaTime);
				boneController.targetPosition = targetPosition3;
			}
			if (onlyPlaysInstrumentOnTouch && _touchValueMultiplier > 0f)
			{
				_touchValueMultiplier -= Time.deltaTime * 4f;
				if (_touchValueMultiplier < 0f)
				{
					_touchValueMultiplier = 0f;
				}
			}
		}
		if (hasPushZ)
		{
			// Off the Y-only mode the input is squared length over the max clamp, and it is
			// divided by the max clamp again below.
			float b3 = ((!pushOnlyOnY) ? Mathf.Abs(_touchRepositioning.sqrMagnitude / touchDragMaxClamp) : Mathf.Abs(_touchRepositioning.y));
			float num = zPushCurveY.Evaluate(b3 / touchDragMaxClamp);
			if (invertPushZ)
			{
				num = 0f - num;
			}
			_zPushSmooth = Mathf.Lerp(_zPushSmooth, num, 10f * Time.deltaTime);
			boneController.targetPosition.z = boneController.initialPosition.z + _zPushSmooth;
		}
		_repositionOverMaxClamp = _repositionDistance / touchDragMaxClamp;
		if (trackObject != null)
		{
			float num2 = curveValue.Evaluate(_repositionDistance / repositionClamp);
			SetTrackObjectValue(trackObject, valueType, num2);
		}
		if (secondaryTrackObject != null)
		{
			float num3 = secondaryCurveValue.Evaluate(_repositionDistance / repositionClamp);
			SetTrackObjectValue(secondaryTrackObject, secondaryValueType, num3);
		}
		if (thirdTrackObject != null)
		{
			// Zero at repositionClamp and 1 at touchDragMaxClamp. The later division by
			// touchDragMaxClamp makes the overdrive range, with clamps 1 and 2, 0..0.5. Below the
			// clamp it is negative.
			float b4 = (_repositionDistance - repositionClamp) / (touchDragMaxClamp - repositionClamp);
			float num4 = b4 / touchDragMaxClamp;
			float num5 = thirdCurveValue.Evaluate(num4);
			SetTrackObjectValue(thirdTrackObject, thirdValueType, num5);
			float pitchFromNote = NoteSequence.GetPitchFromNote(thirdClipPitchValue.Evaluate(num4));
			SetClipPitchValue(thirdTrackObject, pitchFromNote);
			// Overrides the first and second track values set above. At overdrive 0.2 they reach
			// 0, and past that they go negative before the multiplier.
			if (fadeOutFirstTrack && num4 > 0f)
			{
				SetTrackObjectValue(trackObject, valueType, 1f - num4 * 5f);
			}
			if (fadeOutSecondTrack && num4 > 0f)
			{
				SetTrackObjectValue(secondaryTrackObject, secondaryValueType, 1f - num4 * 5f);
			}
		}
	}

	/// <summary>
	/// Constraint corners are rotated into look space and each axis uses the min/max of the rotated
	/// pair, so rotation cannot invert a range.
	/// </summary>
	protected Vector3 ClampMinMax(Vector3 v, Quaternion axisRotation)
	{
		Vector3 vector = axisRotation * axisConstraintMin;
		Vector3 vector2 = axisRotation * axisConstraintMax;
		v.x = Mathf.Clamp(v.x, Mathf.Min(vector.x, vector2.x), Mathf.Max(vector.x, vector2.x));
		v.y = Mathf.Clamp(v.y, Mathf.Min(vector.y, vector2.y), Mathf.Max(vector.y, vector2.y));
		v.z = Mathf.Clamp(v.z, Mathf.Min(vector.z, vector2.z), Mathf.Max(vector.z, vector2.z));
		return v;
	}

	public override void BrainReset()
	{
		base.BrainReset();
		_returnOnTap = true;
		_touchRepositioning = Vector3.zero;
	}

	public Vector3 GetTouchRepositioning()
	{
		return _touchRepositioning;
	}

	public float GetRepositionOverMaxClamp()
	{
		return _repositionOverMaxClamp;
	}
}
