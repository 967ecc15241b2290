/*
 * Slides slidingTransform from its starting local position along slideDirection. The distance is
 * the opening curve, evaluated at the base class's smoothed open value, times slideMax. The
 * fraction of slideMax is reported back as the visual open amount.
 */
using UnityEngine;

public class SlidingDoor : OpenCloseInteractible
{
	[HeaderAttribute("Sliding References")]
	public Transform slidingTransform;
	public bool      invertDrag;

	[HeaderAttribute("Sliding Config")]
	public float        slideMax        = 1.0f;
	public Vector3      slideDirection  = Vector3.up;
	[MinMaxRange(0.0f, 1.0f)]
	public Vector2      dragMinMax      = new Vector2( 0.0f, 1.0f );

	private float  _currentSlideVal;
	private Vector3 _initLocalPosition;

	public override void Setup()
	{
		base.Setup();

		_initLocalPosition = slidingTransform.localPosition;

		// Copies the inspector drag settings into the base class fields.
		_dragMinMax   = dragMinMax;
		_invertDrag   = invertDrag;
	}

	public override void Tick()
	{
		base.Tick();

		_currentSlideVal                = openingCurve.Evaluate( _smoothedOpenT ) * slideMax;
		slidingTransform.localPosition = _initLocalPosition + slideDirection * _currentSlideVal;

		_visualOpenAmount = _currentSlideVal / slideMax;
	}

	public bool IsOpen()
	{
		// Counts as open past 20% of slideMax, so 0.3 of a slideMax of 1 is open.
		return _currentSlideVal / slideMax > 0.2f;
	}
}
