/*
 * Drags a bone within a bounded local offset, limited to one axis or to none, and maps how far it
 * has moved onto an instrument track through axisBlendValue and curveValue. OnTouchStart records
 * the starting world point. Each FrameLateUpdate then adds the touch's frame-to-frame movement,
 * rotated into the bone's local frame, to _touchRepositioning and eases the bone target toward it.
 * A paired instrument touched earlier than this one receives a y-mirrored copy of the offset, and
 * a pulled antiEffect instrument forces this one to release and return. Taps that barely move the
 * part send it back to rest with a bounce from tapCurve.
 */
using System;
using UnityEngine;

public class InteractionInstrumentBlendShape : InteractionInstrument
{
	public enum MoveAxis
	{
		All,
		X,
		Y,
		None
	}

	[Header("Blend Shape")]
	public MoveAxis moveAxis = MoveAxis.X;

	[Header("Movement")]
	public float repositionAmount = 1f;

	public float repositionClamp = 1f;

	public float transformReturnSpeed = 8f;

	public AnimationCurve axisBlendValue;

	[MinMaxRange(-10f, 10f)]
	public Vector2 movementClamp;

	/// <summary>
	/// While this instrument's latest touch is newer than the pair's, this instrument drives the
	/// pair's amountRepositioned and gives it a y-mirrored offset every frame.
	/// </summary>
	public InteractionInstrumentBlendShape interactionInstrumentPair;

	/// <summary>
	/// When this instrument's amountRepositioned exceeds 0.1, this one drops its touch and returns
	/// to rest.
	/// </summary>
	public InteractionInstrumentBlendShape antiEffect;

	[NonSerialized]
	public float timeOfTouch;

	public bool alwaysReturnToInitialPosition;

	[Header("Tap Behaviour")]
	public AnimationCurve tapCurve;

	protected float _repositionDistance;

	protected Vector3 _touchRepositioning;

	protected Vector3 _touchRepositioningOnStartTouch;

	protected Vector3 _initLocalPosition;

	protected Vector3 _touchStartWorldPos;

	protected Vector3 _previousTouchWorldPos;

	protected bool _returnOnTap;

	protected Vector3 _initTouchTransLocalPosition;

	private float _moveOnTapTime;

	public override void Initialize()
	{
		base.Initialize();
		_initLocalPosition = transformRef.localPosition;
		_initTouchTransLocalPosition = touchTransform.localPosition;
	}

	public override void OnTouchStart()
	{
		base.OnTouchStart();
		_touchStartWorldPos = touch.ScreenPositionAtDepth(TouchDistance);
		_previousTouchWorldPos = _touchStartWorldPos;
		// Kept so OnTap can tell whether the touch moved the part.
		_touchRepositioningOnStartTouch = _touchRepositioning;
		if (alwaysReturnToInitialPosition)
		{
			_touchRepositioning = Vector3.zero;
		}
		timeOfTouch = Time.time;
		_returnOnTap = false;
	}

	public override void OnTouchEnd()
	{
		base.OnTouchEnd();
	}

	public override void OnTap()
	{
		// Replaces the base OnTap without calling it, so it plays tapAnimation itself. If the
		// offset changed by less than 0.1 squared, about 0.32 units, the tap sends the part back
		// to rest.
		if ((_touchRepositioning - _touchRepositioningOnStartTouch).sqrMagnitude < 0.1f)
		{
			_returnOnTap = true;
			_touchRepositioning = Vector3.zero;
		}
		// Starts the bounce, which FrameLateUpdate counts down from 1 to 0 over a quarter second.
		_moveOnTapTime = 1f;
		if (tapAnimation != null)
		{
			_monsterAnimation.PlayAnimation(tapAnimation, false);
		}
	}

	public override void FrameLateUpdate()
	{
		base.FrameLateUpdate();
		float tapBounce = 0f;
		if (_moveOnTapTime > 0f)
		{
			_moveOnTapTime -= Time.deltaTime * 4f;
			if (_moveOnTapTime < 0f)
			{
				_moveOnTapTime = 0f;
			}
			tapBounce = tapCurve.Evaluate(_moveOnTapTime);
		}
		// The squared length serves as the distance: an offset of (0.6, 0.8) gives 1.0, so with a
		// repositionClamp of 1, axisBlendValue is evaluated at 1.0.
		_repositionDistance = _touchRepositioning.sqrMagnitude;
		boneController.amountRepositioned = Mathf.Lerp(boneController.amountRepositioned, axisBlendValue.Evaluate(_repositionDistance / repositionClamp), 12f * Time.deltaTime);
		if (interactionInstrumentPair != null && interactionInstrumentPair.timeOfTouch < timeOfTouch)
		{
			interactionInstrumentPair.boneController.amountRepositioned = boneController.amountRepositioned;
			interactionInstrumentPair.SetTouchRepositioning(new Vector3(_touchRepositioning.x, 0f - _touchRepositioning.y, _touchRepositioning.z));
		}
		// Checked before touch input, so a pulled antiEffect overrides this touch in the same
		// frame.
		bool antiEffectPulled = antiEffect != null && antiEffect.boneController.amountRepositioned > 0.1f;
		if (antiEffectPulled)
		{
			_returnOnTap = true;
			_touchRepositioning = Vector3.zero;
			boneController.hasTouch = false;
			touch = null;
		}
		if (touch != null && !antiEffectPulled)
		{
			Vector3 touchWorldPos = touch.ScreenPositionAtDepth(TouchDistance);
			Vector3 touchDelta = touchWorldPos - _previousTouchWorldPos;
			if (moveAxis == MoveAxis.X)
			{
				touchDelta.y = 0f;
			}
			else if (moveAxis == MoveAxis.Y)
			{
				touchDelta.x = 0f;
			}
			else if (moveAxis == MoveAxis.None)
			{
				touchDelta = Vector3.zero;
			}
			// The axis mask above acts on the world-space delta, and rotating by localLookRotation
			// then turns that delta into the bone's local axes.
			Vector3 localDelta = boneController.localLookRotation * touchDelta;
			_previousTouchWorldPos = touchWorldPos;
			_touchRepositioning += localDelta * repositionAmount;
			// Each axis is clamped to movementClamp first, then the whole vector to
			// repositionClamp. For example, (3, 0.5) with a movementClamp of (-2, 2) and a
			// repositionClamp of 1 becomes (2, 0.5) and then about (0.97, 0.24).
			_touchRepositioning.x = Mathf.Clamp(_touchRepositioning.x, movementClamp.x, movementClamp.y);
			_touchRepositioning.y = Mathf.Clamp(_touchRepositioning.y, movementClamp.x, movementClamp.y);
			_touchRepositioning = Vector3.ClampMagnitude(_touchRepositioning, repositionClamp);
			Vector3 desiredLocalPosition = _initLocalPosition + _touchRepositioning + new Vector3(0f, tapBounce);
			boneController.targetPosition = Vector3.Lerp(boneController.targetPosition, desiredLocalPosition, 12f * Time.deltaTime);
		}
		else if (alwaysReturnToInitialPosition || _returnOnTap)
		{
			// Without a touch the part returns only when asked to; otherwise the bone target stays
			// where it was left.
			Vector3 returnPosition = Vector3.Lerp(boneController.targetPosition, _initLocalPosition, transformReturnSpeed * Time.deltaTime);
			_touchRepositioning = Vector3.Lerp(_touchRepositioning, Vector3.zero + new Vector3(0f, tapBounce), transformReturnSpeed * Time.deltaTime);
			boneController.targetPosition = returnPosition;
		}
		// The touch point follows the offset, so it stays over the moved part.
		touchTransform.localPosition = _initTouchTransLocalPosition + _touchRepositioning;
		if (trackObject != null)
		{
			// The track value comes from the smoothed amountRepositioned, not from the raw offset.
			SetTrackObjectValue(trackObject, valueType, curveValue.Evaluate(boneController.amountRepositioned));
		}
	}

	public void SetTouchRepositioning(Vector3 pos)
	{
		_touchRepositioning = pos;
	}

	public override void BrainReset()
	{
		base.BrainReset();
		// Marks the part to return and clears the offset; the return itself happens over the
		// following frames in FrameLateUpdate.
		_returnOnTap = true;
		_touchRepositioning = Vector3.zero;
	}
}
