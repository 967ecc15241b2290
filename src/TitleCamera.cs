/*
 * Drives the title screen camera. It plays an intro clip, then lets finger drags tilt the camera
 * within angle limits and springs back when fingers lift. Setup starts the intro coroutine and
 * registers a touch handler that collects pressed touches and drops released ones. Tick turns the
 * touches' per-frame movement into an accumulated offset, maps it through a curve to yaw and
 * pitch, and smooths the result onto the camera's rotation from Setup. Outro starts the outro clip
 * and brings the tilt back to neutral.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*================================================================================================*/
public class TitleCamera : MasterBehaviour
{
	/*============================================================================================*/
	public AnimationCurve moveToHouseCurve;

	public Transform cameraTransform;
	public Camera mainCamera;

	public float moveToHouseTime = 1.5f;
	public float cameraHorizontalMaxAngle = 10f;
	public float cameraVerticalMaxAngle = 5f;

	public AnimationCurve cameraRotationCurve;
	

	private Animation _animation;
	private bool _isIntroDone;

	private const string INTRO_ANIM = "TitleCameraIntro";
	private const string IDLE_ANIM = "TitleCameraIdle";
	private const string OUTRO_ANIM = "TitleCameraOutro";

	private bool _isMovingToHouse;
	private Vector3 _moveToHouseInitPosition, _moveToHouseTargetPosition;
	/// <summary>
	/// Progress of the outro move, advanced in Tick and held at 1 once reached.
	/// </summary>
	private float _moveToHouseT;

	private List<STTouch> _activeTouches = new List<STTouch>();
	/// <summary>
	/// Captured in Setup; every frame the camera's local rotation is this base times the smoothed
	/// drag offset.
	/// </summary>
	private Quaternion _initialCameraLocalRot;
	private Quaternion _smoothCameraRotation;
	/// <summary>
	/// Accumulated drag in pixels; each value decays toward zero while no finger is down or the
	/// outro runs.
	/// </summary>
	private float _cameraHorizontalRotTime;
	private float _cameraVerticalRotTime;


	/*============================================================================================*/
	public override void Setup()
	{
		_initialCameraLocalRot = cameraTransform.localRotation;
		_animation = GetComponentInChildren<Animation>();
		_isIntroDone = false;
		// The coroutine sets _isIntroDone later, and until then Tick ignores drags.
		StartCoroutine(PlayIntro());
		SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER);
	}

	/*============================================================================================*/
	private void OnTouch(List<STTouch> touches)
	{

		// At most one pressed touch is taken per callback, and only while no parental lock or
		// modal is showing; it is marked Used and kept until released.
		STTouch touch = SimplyTouch.FilterTouch(touches, STTouchState.Press, false);

		if (touch != null)
		{
			if (!MelreDor.Facade.IsParentalLockVisible() &&
				!MelreDor.Facade.IsModalOpen())
			{
				touch.Used = true;
				_activeTouches.Add(touch);

				OnTouchStart(touch);
			}
		}

		// Backward walk so RemoveAt is safe: Hold touches update, Release touches end and are
		// dropped, and a Press touch just waits.
		for(int i = _activeTouches.Count-1; i > -1; i--)
		{
			STTouch t = _activeTouches[i];
			if(t.State == STTouchState.Hold)
			{
				OnTouchUpdate(t);
			}
			else if(t.State == STTouchState.Release)
			{
				OnTouchEnd(t);
				_activeTouches.RemoveAt(i);
			}
		}
	}

	/*============================================================================================*/
	private void OnTouchStart(STTouch touch)
	{

	}

	/*============================================================================================*/
	private void OnTouchUpdate(STTouch touch)
	{

	}

	/*============================================================================================*/
	private void OnTouchEnd(STTouch touch)
	{

	}


	/*============================================================================================*/
	public override void Tick()
	{
		
		if(_isMovingToHouse)
		{
			// Example: with moveToHouseTime 1.5, each second adds about 0.67, so the flag clears
			// after about 1.5 s.
			_moveToHouseT += Time.deltaTime / moveToHouseTime;

			if(_moveToHouseT > 1)
			{
				_moveToHouseT = 1;
				_isMovingToHouse = false;

			}
		}

		float dragHorizontalFactor = 0;
		float dragVerticalFactor = 0;

		if (_isIntroDone && !_isMovingToHouse)
		{
			for(int i = 0; i < _activeTouches.Count; i++)
			{
				STTouch touch = _activeTouches[i];
				// Previous minus current position, so dragging right or up gives a negative value;
				// several fingers add together.
				dragHorizontalFactor += (touch.PrevPosition.x - touch.Position.x);
				dragVerticalFactor += (touch.PrevPosition.y - touch.Position.y);
			}
		}

		if(_activeTouches == null || _activeTouches.Count == 0 || _isMovingToHouse)
		{
			// Pulls the accumulated drag toward zero at 8 per second of frame time.
			_cameraHorizontalRotTime =
					Mathf.Lerp(_cameraHorizontalRotTime, 0, 8 * Time.deltaTime);

			_cameraVerticalRotTime =
					Mathf.Lerp(_cameraVerticalRotTime, 0, 8 * Time.deltaTime);
		}

		_cameraHorizontalRotTime += dragHorizontalFactor;
		_cameraVerticalRotTime += dragVerticalFactor;

		// The absolute drag, as a fraction of screen size, goes through the curve, and Mathf.Lerp
		// clamps the result to the 0 to max range. Example: 540 px on a 1080 px wide screen reads
		// the curve at 0.5; if the curve returns 0.5, the yaw is 5 degrees with the default limit
		// of 10.
		float horizontalAngleFactor =
				Mathf.Lerp(0, cameraHorizontalMaxAngle,
						cameraRotationCurve.Evaluate(Mathf.Abs(_cameraHorizontalRotTime /
						Screen.width)));

		// The lerp only gives non-negative angles, so the drag's sign is restored here; for pitch
		// the sign is inverted.
		if(_cameraHorizontalRotTime < 0)
			horizontalAngleFactor = -horizontalAngleFactor;

		float verticalAngleFactor =
				Mathf.Lerp(0, cameraVerticalMaxAngle,
						cameraRotationCurve.Evaluate(Mathf.Abs(_cameraVerticalRotTime /
						Screen.height)));

		if(_cameraVerticalRotTime > 0)
			verticalAngleFactor = -verticalAngleFactor;

		if(!_isMovingToHouse)
		{
			// Yaw about the up axis is applied before pitch about the right axis, and the result
			// is smoothed at 10 per second of frame time.
			_smoothCameraRotation =
					Quaternion.Slerp(_smoothCameraRotation,
							Quaternion.AngleAxis(horizontalAngleFactor, Vector3.up) *
							Quaternion.AngleAxis(verticalAngleFactor, Vector3.right),
							10 * Time.deltaTime);
		}
		else
		{
			// During the outro the offset relaxes to identity more slowly, at 2 per second.
			_smoothCameraRotation =
					Quaternion.Slerp(_smoothCameraRotation, Quaternion.identity,
							2 * Time.deltaTime);
		}

		cameraTransform.localRotation = _initialCameraLocalRot * _smoothCameraRotation;
	}

	/*============================================================================================*/
	public void ShowLogo()
	{
		RootBehaviour<Game>.Instance.title.logo.Show();
	}

	/*============================================================================================*/
	private IEnumerator PlayIntro()
	{
		float logoIntroAnimLength = _animation.GetClip(INTRO_ANIM).length;
		_animation.Play(INTRO_ANIM);
		// The idle clip fades in over a time equal to the whole intro length.
		_animation.CrossFadeQueued(IDLE_ANIM, logoIntroAnimLength);

		// The intro counts as done at 80% of its length, which lets TitleScene leave FadingIn and
		// turns on drag rotation.
		yield return new WaitForSeconds(logoIntroAnimLength * 0.8f);

		_isIntroDone = true;
	}

	/*============================================================================================*/
	public bool IsIntroDone()
	{
		return _isIntroDone;
	}


	/*============================================================================================*/
	public void Outro()
	{
		// One-second cross-fade that stops all other clips. The flag stops drags from taking
		// effect and starts returning the tilt to neutral.
		_animation.CrossFade(OUTRO_ANIM, 1, PlayMode.StopAll);
		_isMovingToHouse = true;
	}


	/*============================================================================================*/

	public bool	HasTouch()
	{
		return _activeTouches.Count > 0;
	}

	/*============================================================================================*/
	public bool HasThisTouch(STTouch touch)
	{
		// Reference comparison. TitleScene uses it so the play button does not take a touch the
		// camera already holds.
		for(int i = 0; i < _activeTouches.Count; i++)
		{
			STTouch t = _activeTouches[i];

			if(touch == t)
				return true;
		}

		return false;
	}
}
