/*
 * Draws a full-screen colored quad after the camera renders and fades its color over time for
 * transitions. Each public fade stops any running coroutine and starts _Fade, which sets the start
 * color, waits two end-of-frame points, then interpolates along fadeCurve until the duration
 * passes. OnPostRender draws the quad only while _draw is set. _Fade turns _draw on, and at the
 * end clears it if stopDrawAfterFade is true. Awake stores the static Instance and makes the
 * material copy, so it must run before any fade call.
 */
using UnityEngine;
using System.Collections;

public class FadeQuad : MonoBehaviour {
	public AnimationCurve fadeCurve;
	public Color loadingColor;

	public Material material;

	private Camera _camera;
	private bool _isFading;
	private float _fadeInDuration = 0.82f;
	private float _fadeOutDuration = 0.82f;

	public float FadeOutDuration {
		get {
			return _fadeOutDuration;
		}
	}

	public bool IsFading { get { return _isFading; } }

	private bool _draw = true;

	public static FadeQuad Instance;
	public void Awake() {
		Instance = this;

		// Builds a new material from the assigned one so color changes do not touch the source,
		// and raises its render queue by 100.
		material = new Material( material );
		material.renderQueue += 100;
		_camera = GetComponent<Camera>();
	}

	public Color GetCurrentColor() {
		return material.color;
	}

	public float FadeInWhite( bool stopDrawAfterFade = true ) {
		Color initialColor = Color.white;
		initialColor.a = 0.0f;

		StopAllCoroutines();
		StartCoroutine( _Fade( Color.white, initialColor, _fadeInDuration, stopDrawAfterFade ) );
		return _fadeInDuration;
	}

	public void FadeOutWhiteNow( bool stopDrawAfterFade = false ) {
		material.color = Color.white;
		_draw = !stopDrawAfterFade;
	}

	public void FadeOutColorNow( Color color, bool stopDrawAfterFade = false ) {
		material.color = color;
		_draw = !stopDrawAfterFade;
	}

	public void FadeInNow(){
		_draw = false;
	}
	
	/*
     * Allow fading out to different colors during game flow
     */
    public float FadeOutColor( Color color, bool stopDrawAfterFade = false, bool fromCurrentColor = false ) {
		Color initialColor = Color.white;
		// While a fade runs, the new fade starts from the color on screen so there is no jump.
		// Otherwise it starts from the target color at zero alpha.
		if ( IsFading ) {
			initialColor = GetCurrentColor();
		} else {
			initialColor = color;
			initialColor.a = 0.0f;
		}

		StopAllCoroutines();
		StartCoroutine( _Fade( initialColor, color, _fadeOutDuration, stopDrawAfterFade ) );
		return _fadeOutDuration;
	}

	/*
     * Fading in should always be the same duration, so there's no need to pass the duration as a parameter
     */
    public float FadeInColor( Color color, bool stopDrawAfterFade = true ) {
		Color endColorCopy = color;
		endColorCopy.a = 0.0f;

		StopAllCoroutines();
		StartCoroutine( _Fade( color, endColorCopy, _fadeInDuration, stopDrawAfterFade ) );
		return _fadeInDuration;
	}

	/**
	* Fade from transparent to white
	*/
	public float FadeOutWhite( bool stopDrawAfterFade = false ) {
		Color endColorCopy = Color.white;
		endColorCopy.a = 0.0f;

		StopAllCoroutines();

		StartCoroutine( _Fade( endColorCopy, Color.white, _fadeOutDuration, stopDrawAfterFade ) );

		return _fadeOutDuration;
	}

	public float FadeInLoading( bool stopDrawAfterFade = true ) {
		Color endColorCopy = loadingColor;
		endColorCopy.a = 0.0f;

		StopAllCoroutines();
		StartCoroutine( _Fade( loadingColor, endColorCopy, _fadeInDuration, stopDrawAfterFade ) );
		return _fadeInDuration;
	}

	public float FadeOutLoading( bool stopDrawAfterFade = false ) {
		FadeOutLoading( _fadeOutDuration, stopDrawAfterFade );
		return _fadeOutDuration;
	}

	public float FadeOutLoading( float duration, bool stopDrawAfterFade = false ) {
		Color endColorCopy = loadingColor;
		endColorCopy.a = 0.0f;

		StopAllCoroutines();

		// The fade lasts a fifth of the given duration, so 0.82 becomes 0.164 seconds, while the
		// full duration is what gets returned.
		StartCoroutine( _Fade( endColorCopy, loadingColor, duration * 0.2f, stopDrawAfterFade ) );

		return duration;
	}

	public float GetFadeValue() {
		return material.color.a;
	}

	private IEnumerator _Fade( Color from, Color to, float duration, bool stopDrawAfterFade ) {
		material.color = from;

		_draw = true;
		_isFading = true;

		// Two end-of-frame waits hold the start color on screen before interpolation begins.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		Color fromCopy = from;
		Color toCopy = to;
		float durationCopy = duration;
		float t = 0.0f;
		// t advances by the frame time after each yield, so the last lerp uses r below 1. Setting
		// toCopy after the loop lands on the exact end color.
		while ( t < durationCopy ) {
			float r = ( t / durationCopy );
			float p = fadeCurve.Evaluate( r );
			Color fc = Color.Lerp( fromCopy, toCopy, p );
			material.color = fc;

			yield return null;
			t += Time.deltaTime;
		}

		material.color = toCopy;

		_draw = !stopDrawAfterFade;
		_isFading = false;
	}

	private void OnPostRender() {
		if ( _draw ) {
			DrawScreenQuad();
		}
	}

	private void DrawScreenQuad() {
		float quadDepth = _camera.nearClipPlane + 0.1f;

		material.SetPass( 0 );
		GL.PushMatrix();
		// LoadPixelMatrix makes vertex coordinates screen pixels, so the corners at 0 and
		// Screen.width and Screen.height cover the whole view.
		GL.LoadPixelMatrix();
		GL.Viewport( new Rect( 0, 0, Screen.width, Screen.height ) );
		GL.Begin( GL.QUADS );
		GL.Vertex3( 0f, 0f, quadDepth ); //low to left
		GL.Vertex3( 0f, Screen.height, quadDepth ); //high to the left
		GL.Vertex3( Screen.width, Screen.height, quadDepth ); //high to the right
		GL.Vertex3( Screen.width, 0, quadDepth ); //low to the right
		GL.End();
		GL.PopMatrix();
	}
}
