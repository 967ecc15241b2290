/*
 * Touch instrument that ramps a 0–1 progress value up over timeLength seconds while touched and
 * back down after release, and each late frame drives the main and optional secondary track object
 * values through their curves.
 */
using UnityEngine;
using UnityEngine.Audio;

public class InteractionInstrumentTouch : InteractionInstrument
{
	[Header("Touch")]
	public float timeLength = 1.0f;

	private float _currentTime;

	public override void Initialize ()
	{
		base.Initialize ();
	}

	public override void OnTouchStart ()
	{
		base.OnTouchStart ();
	}
	
	public override void FrameLateUpdate ()
	{
		base.FrameLateUpdate ();

		if(touch != null)
		{
			// With timeLength 0.5 at 60 fps, each frame adds about 0.033, so a full ramp takes 30
			// frames; the clamps keep the curve input within 0..1.
			_currentTime += Time.deltaTime / timeLength;
			if(_currentTime > 1.0f)
			{
				_currentTime = 1.0f;
			}
		}
		else
		{
			_currentTime -= Time.deltaTime / timeLength;
			if(_currentTime < 0.0f)
			{
				_currentTime = 0.0f;			
			}
		}

		float trackObjValue = curveValue.Evaluate(_currentTime);
		SetTrackObjectValue(trackObject, valueType, trackObjValue);

		if(secondaryTrackObject != null)
		{
			float secondaryValue = secondaryCurveValue.Evaluate(_currentTime);
			SetTrackObjectValue(secondaryTrackObject, secondaryValueType, secondaryValue);
		}
	}
}
