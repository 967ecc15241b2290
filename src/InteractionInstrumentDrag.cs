/*
 * Drags a bone freely with a soft limit. The drag offset may reach touchDragMaxClamp, but after
 * release any length beyond repositionClamp is pulled back, and the 2D distance of the bone target
 * from rest is mapped onto up to three instrument tracks. OnTouchStart records the start point,
 * each FrameLateUpdate adds rotated touch movement and eases the bone target, and OnTap chooses
 * between snapping back and bouncing along tapMoveDirection. Optional axis constraints, a depth
 * push driven by the offset, and a fade of _touchValueMultiplier under onlyPlaysInstrumentOnTouch
 * shape the result. The third track reacts only past repositionClamp and can fade the first two
 * out.
 */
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

	/// <summary>
	/// Distance from rest captured at tap time; it chooses the direction of the tap bounce.
	/// </summary>
	private float _repositioningOnTouchStart;

	/// <summary>
	/// Distance from rest as a fraction of touchDragMaxClamp, exposed through
	/// GetRepositionOverMaxClamp.
	/// </summary>
	private float _repositionOverMaxClamp;

	[Header("Movement")]
	public float repositionAmount = 1f;

	public float repositionClamp = 1f;

	/// <summary>
	/// Hard limit on the offset's length while touched; repositionClamp is the softer length the
	/// offset relaxes toward after release.
	/// </summary>
	public float touchDragMaxClamp = 2f;

	public float transformReturnSpeed = 6f;

	[Header("Tap Behaviour")]
	public Vector3 tapMoveDirection = Vector3.up;

	public bool pushOnlyOnY = true;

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
		// A tap that changed the offset by less than 0.1 squared sends the part back to rest.
		if ((_touchRepositioning - _touchRepositioningOnStartTouch).sqrMagnitude < 0.1f)
		{
			_returnOnTap = true;
			_touchRepositioning = Vector3.zero;
		}
		_repositioningOnTouchStart = _repositionDistance;
		_moveOnTapTime = 1f;
	}

	public override void FrameLateUpdate()
	{
		base.FrameLateUpdate();
		Vector3 tapOffset = Vector3.zero;
		if (_moveOnTapTime > 0f)
		{
			_moveOnTapTime -= Time.deltaTime * 4f;
			if (_moveOnTapTime < 0f)
			{
				_moveOnTapTime = 0f;
			}
			// A part tapped near rest bounces along tapMoveDirection, and one tapped while
			// displaced bounces the opposite way.
			if (_repositioningOnTouchStart < 0.1f)
			{
				tapOffset = tapMoveDirection * tapCurve.Evaluate(_moveOnTapTime);
			}
			else
			{
				tapOffset = -tapMoveDirection * tapCurve.Evaluate(_moveOnTapTime);
			}
		}
		// Vector2.Distance ignores z, so the depth push below doesn't count as repositioning;
		// going from (0,0,0) to a target of (0.3,0.4,0.5) gives 0.5.
		_repositionDistance = Vector2.Distance(_initLocalPosition, boneController.targetPosition);
		if (boneController != null)
		{
			boneController.amountRepositioned = _repositionDistance / repositionClamp;
		}
		if (touch != null)
		{
			// Fades track values in at 4 per second while touched, reaching full strength a
			// quarter second after silence.
			if (onlyPlaysInstrumentOnTouch && _touchValueMultiplier < 1f)
			{
				_touchValueMultiplier = Mathf.Clamp01(_touchValueMultiplier + Time.deltaTime * 4f);
				if (_touchValueMultiplier > 1f)
				{
					_touchValueMultiplier = 1f;
				}
			}
			Vector3 touchWorldPos = touch.ScreenPositionAtDepth(TouchDistance);
			Vector3 touchDelta = touchWorldPos - _previousTouchWorldPos;
			Vector3 localDelta = boneController.localLookRotation * touchDelta;
			_previousTouchWorldPos = touchWorldPos;
			_touchRepositioning += localDelta * repositionAmount;
			// The length is clamped first and the optional per-axis box second, so the constraints
			// can only shorten the vector further.
			_touchRepositioning = Vector3.ClampMagnitude(_touchRepositioning, touchDragMaxClamp);
			if (applyAxisConstraints)
			{
				_touchRepositioning = ClampMinMax(_touchRepositioning, boneController.localLookRotation);
			}
			Vector3 desiredLocalPosition = _initLocalPosition + _touchRepositioning;
			boneController.targetPosition = Vector3.Lerp(boneController.targetPosition, desiredLocalPosition, 12f * Time.deltaTime);
		}
		else
		{
			if (alwaysReturnToInitialPosition || _returnOnTap)
			{
				boneController.targetPosition = Vector3.Lerp(boneController.targetPosition, _initLocalPosition + tapOffset, transformReturnSpeed * Time.deltaTime);
				_touchRepositioning = Vector3.zero;
			}
			else
			{
				if (_repositionDistance > repositionClamp)
				{
					// Pulls an overstretched offset toward a length of repositionClamp /
					// touchDragMaxClamp with z zeroed; with the defaults of 1 and 2, that length
					// is 0.5.
					Vector3 pulledBackRepositioning = _touchRepositioning.normalized * (repositionClamp / touchDragMaxClamp);
					_touchRepositioning = Vector3.Lerp(_touchRepositioning, pulledBackRepositioning, transformReturnSpeed * Time.deltaTime);
					_touchRepositioning.z = 0f;
				}
				Vector3 desiredLocalPosition = _initLocalPosition + _touchRepositioning + tapOffset;
				boneController.targetPosition = Vector3.Lerp(boneController.targetPosition, desiredLocalPosition, transformReturnSpeed * Time.deltaTime);
			}
			// Fades track values out at 4 per second after release, from full strength to 0 in a
			// quarter second.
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
			// With pushOnlyOnY the push follows the absolute y offset; otherwise it follows the
			// squared length over touchDragMaxClamp. The input is divided by touchDragMaxClamp
			// again before the curve, so y = 1 with the default of 2 evaluates the curve at 0.5.
			float pushInput = ((!pushOnlyOnY) ? Mathf.Abs(_touchRepositioning.sqrMagnitude / touchDragMaxClamp) : Mathf.Abs(_touchRepositioning.y));
			float zPush = zPushCurveY.Evaluate(pushInput / touchDragMaxClamp);
			if (invertPushZ)
			{
				zPush = 0f - zPush;
			}
			_zPushSmooth = Mathf.Lerp(_zPushSmooth, zPush, 10f * Time.deltaTime);
			// Only z of the bone target is overridden, and it is measured from the bone's initial
			// position, not the dragged one.
			boneController.targetPosition.z = boneController.initialPosition.z + _zPushSmooth;
		}
		_repositionOverMaxClamp = _repositionDistance / touchDragMaxClamp;
		if (trackObject != null)
		{
			float firstTrackValue = curveValue.Evaluate(_repositionDistance / repositionClamp);
			SetTrackObjectValue(trackObject, valueType, firstTrackValue);
		}
		if (secondaryTrackObject != null)
		{
			float secondTrackValue = secondaryCurveValue.Evaluate(_repositionDistance / repositionClamp);
			SetTrackObjectValue(secondaryTrackObject, secondaryValueType, secondTrackValue);
		}
		if (thirdTrackObject != null)
		{
			// The distance past repositionClamp as a share of the soft-to-hard range, divided
			// again by touchDragMaxClamp. With clamps of 1 and 2, a distance of 1.5 gives 0.5 and
			// then 0.25; below repositionClamp the result is negative.
			float overClamp = (_repositionDistance - repositionClamp) / (touchDragMaxClamp - repositionClamp);
			float overdrive = overClamp / touchDragMaxClamp;
			float thirdTrackValue = thirdCurveValue.Evaluate(overdrive);
			SetTrackObjectValue(thirdTrackObject, thirdValueType, thirdTrackValue);
			// The third curve yields a note value, which NoteSequence.GetPitchFromNote turns into
			// the clip pitch.
			float pitchFromNote = NoteSequence.GetPitchFromNote(thirdClipPitchValue.Evaluate(overdrive));
			SetClipPitchValue(thirdTrackObject, pitchFromNote);
			if (fadeOutFirstTrack && overdrive > 0f)
			{
				// Overrides the value written above with 1 - 5 × overdrive, so the track reaches 0
				// at an overdrive of 0.2, which is a distance of 1.4 with clamps of 1 and 2.
				SetTrackObjectValue(trackObject, valueType, 1f - overdrive * 5f);
			}
			if (fadeOutSecondTrack && overdrive > 0f)
			{
				SetTrackObjectValue(secondaryTrackObject, secondaryValueType, 1f - overdrive * 5f);
			}
		}
	}

	/// <summary>
	/// Rotates the constraint box corners by the given rotation and clamps each component between
	/// the rotated corners' smaller and larger values, since rotation can swap which corner is
	/// lower on an axis.
	/// </summary>
	protected Vector3 ClampMinMax(Vector3 v, Quaternion axisRotation)
	{
		Vector3 rotatedMin = axisRotation * axisConstraintMin;
		Vector3 rotatedMax = axisRotation * axisConstraintMax;
		v.x = Mathf.Clamp(v.x, Mathf.Min(rotatedMin.x, rotatedMax.x), Mathf.Max(rotatedMin.x, rotatedMax.x));
		v.y = Mathf.Clamp(v.y, Mathf.Min(rotatedMin.y, rotatedMax.y), Mathf.Max(rotatedMin.y, rotatedMax.y));
		v.z = Mathf.Clamp(v.z, Mathf.Min(rotatedMin.z, rotatedMax.z), Mathf.Max(rotatedMin.z, rotatedMax.z));
		return v;
	}

	public override void BrainReset()
	{
		base.BrainReset();
		// Clearing the offset and setting _returnOnTap makes the following untouched frames ease
		// the bone back to rest.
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
