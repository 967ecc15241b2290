/*
 * Turns a nose drag into head rotation and a tracked value. Each late frame, the drag offset is
 * shaped by per-axis curves, smoothed, negated and written to the head controller, while
 * _touchTimer eases a curve input that feeds SetTrackObjectValue.
 */
using UnityEngine;

public class InteractionInstrumentNose : InteractionInstrumentDrag {

	public BoneControllerObject headRotationController;
	public AnimationCurve headRotationCurveX;
	public AnimationCurve headRotationCurveY;

	Vector3 _headRotationSmooth;
	float _xValSmooth;
	float _yValSmooth;

	float _touchFlangeT;
	float _extraFlange;

	public override void Initialize()
	{
		base.Initialize ();
	}

	public override void OnTouchStart ()
	{
		base.OnTouchStart ();
	}

	public override void OnTouchEnd ()
	{
		base.OnTouchEnd ();
		_touchTimer = 0f;

		AudioManager.PlayEffect(_basementAudioHub.noseSnapBack);
	}

	public override void FrameLateUpdate ()
	{
		base.FrameLateUpdate ();

		if (touch != null)
		{
			float xT = Mathf.Abs(_touchRepositioning.x) / touchDragMaxClamp;
			float yT = Mathf.Abs(_touchRepositioning.y) / touchDragMaxClamp;

			float xVal = _touchRepositioning.x * headRotationCurveX.Evaluate(xT);
			float yVal = _touchRepositioning.y * headRotationCurveY.Evaluate(yT);

			// Blends the raw value and the smoothed value by how far the drag reaches: at xT 0 the
			// raw value passes straight through, and at xT 1 only the 12-per-second lerp is used,
			// so small drags respond at once.
			_xValSmooth = Mathf.Lerp(xVal, Mathf.Lerp(_xValSmooth, xVal, 12f * Time.deltaTime), xT);
			_yValSmooth = Mathf.Lerp(yVal, Mathf.Lerp(_yValSmooth, yVal, 12f * Time.deltaTime), yT);

			_headRotationSmooth = Vector3.Lerp(_headRotationSmooth, new Vector3(-_xValSmooth, -_yValSmooth), 16f * Time.deltaTime);

			_touchFlangeT = Mathf.Lerp(_touchFlangeT, Mathf.Clamp01(_touchTimer * 4f), 8f * Time.deltaTime);

			// Opposite-sign axis values cancel here; for example, x 2 and y -2 add no extra
			// flange.
			_extraFlange = Mathf.Abs(_xValSmooth + _yValSmooth) * 0.1f;
		}
		else
		{
			_xValSmooth = 0f;
			_yValSmooth = 0f;
			_headRotationSmooth = Vector3.Lerp(_headRotationSmooth, Vector3.zero, 10f * Time.deltaTime);

			_touchFlangeT = 0f;
			_extraFlange = 0f;
		}

		SetTrackObjectValue(trackObject, valueType, curveValue.Evaluate(_touchFlangeT) + _extraFlange);

		headRotationController.touchRotationAngles = _headRotationSmooth;
	}

	public override void BrainReset ()
	{
		base.BrainReset ();
	}
}
