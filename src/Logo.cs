/*
 * Makes the title logo's letters react to touches. Presses that hit the logo's collider are
 * claimed and tracked, and on each late tick any letter near a tracked touch is eased backward
 * along local z by an amount shaped by a distance curve. Setup must run first, because it caches
 * each letter's starting viewport position. Later frames shift that position by however far the
 * logo itself has moved on screen. The child Animation plays the intro, idle and outro clips, and
 * Outro also turns touch reactions off for good.
 */
using UnityEngine;
using System.Collections.Generic;

/*================================================================================================*/
public class Logo : MasterBehaviour
{
	/*============================================================================================*/
	public class LogoLetter
	{
		/// <summary>
		/// Holds one letter's push state: targetPushAmount is the curve value picked from touch
		/// distance, and currentPushAmount is the eased push in local units.
		/// </summary>
		public Transform letterTransform;
		public float targetPushAmount;
		public float currentPushAmount;
		public Vector2 initViewportPosition;

		/*========================================================================================*/
		public LogoLetter(Transform logoLetterTransform, Camera cam, Vector2 offset)
		{
			letterTransform = logoLetterTransform;
			// The offset is added in world units before projecting, so the point compared with
			// touches is not the letter's pivot itself.
			initViewportPosition =
					cam.WorldToViewportPoint(letterTransform.position + (Vector3)offset);
		}
	}
	/*============================================================================================*/

	/*============================================================================================*/
	public class ActiveTouch
	{
		public STTouch touch;
		/// <summary>
		/// Refreshed from the touch's screen position on each Press or Hold callback; LateTick
		/// measures letter distances against it.
		/// </summary>
		public Vector2 viewportPosition;
		
		/*========================================================================================*/
		public ActiveTouch(STTouch touch)
		{
			this.touch = touch;
		}
	}
	/*============================================================================================*/

	/*============================================================================================*/
	public Transform[] logoLettersTransform;
	public AnimationCurve distAffectanceCurve;

	private LogoLetter[] _logoLetters;
	private List<ActiveTouch> _activeTouches = new List<ActiveTouch>();
	private Animation _animation;
	/// <summary>
	/// Once DisableTouches clears this, nothing in this class sets it back, so new presses are
	/// ignored and LateTick eases every letter to zero push.
	/// </summary>
	private bool _allowTouches = true;

	private const string INTRO_ANIM = "LogoIntro";
	private const string IDLE_ANIM = "LogoIdle";
	private const string OUTRO_ANIM = "LogoOutro";

	[Header("Touch Settings")]
	public STTouchPriorityEnum touchPriority = STTouchPriorityEnum.Prio8;
	public float maxViewportTouchDist = .1f;
	public float pushInAmount = .3f;

	private Camera _cam;
	private Collider _touchCollider;
	private Vector2 _initLogoViewport;
	private Vector2 _letterWorldToViewportOffset = new Vector2(-.25f, 1.0f);
	/*============================================================================================*/

	/*============================================================================================*/
	public override void Setup()
	{
		base.Setup();

		_animation = GetComponentInChildren<Animation>();

		_cam = Game.Instance.mainCamera;
		_touchCollider = GetComponent<Collider>();

		// A negative enum value skips registration, so the logo gets no touches while its letters
		// still tick.
		int touchPriority = (int)this.touchPriority;

		if(touchPriority > -1)
			SimplyTouch.Instance.AddTouchDelegate(OnTouch, touchPriority);

		_logoLetters = new LogoLetter[logoLettersTransform.Length];

		for(int i = 0; i < _logoLetters.Length; i++)
			_logoLetters[i] = new LogoLetter(logoLettersTransform[i], _cam, _letterWorldToViewportOffset);

		// Reference point for LateTick, which shifts letters by how far the logo has moved in the
		// viewport since this moment.
		_initLogoViewport = _cam.WorldToViewportPoint(trans.position);
	}
	
	/*============================================================================================*/
	private void OnTouch(List<STTouch> touches)
	{
		if(!_allowTouches)
			return;

		for(int i = 0; i < touches.Count; i++)
		{
			STTouch touch = touches[i];

			// Only fresh presses that land on the logo's collider are taken; setting Used makes
			// the !touch.Used test reject the same touch on later callbacks.
			if(!touch.Used && touch.State == STTouchState.Press && IsInterestedInTouch(touch))
			{
				_activeTouches.Add(new ActiveTouch(touch));
				touch.Used = true;
			}
		}

		// Walks backward so RemoveAt does not skip the next entry; released touches are dropped,
		// and any other state leaves the entry as it is.
		for(int i = _activeTouches.Count-1; i > -1; i--)
		{
			ActiveTouch activeTouch = _activeTouches[i];

			if(activeTouch.touch.State == STTouchState.Press || activeTouch.touch.State ==  STTouchState.Hold)
			{
				activeTouch.viewportPosition =
						_cam.ScreenToViewportPoint(activeTouch.touch.Position);
			}
			else if(activeTouch.touch.State == STTouchState.Release)
			{
				_activeTouches.RemoveAt(i);
			}
		}
	}

	/*============================================================================================*/
	private bool IsInterestedInTouch(STTouch touch)
	{
		RaycastHit hit;
		// Casts the touch's ray against this collider only, up to 100 units, so other colliders in
		// front do not block it.
		return _touchCollider.Raycast(touch.ToRay(), out hit, 100);
	}

	/*============================================================================================*/
	public void DisableTouches()
	{
		_allowTouches = false;
	}

	/*============================================================================================*/
	public override void LateTick()
	{
		bool isActive = true;

		if(_activeTouches.Count == 0 || !_allowTouches)
			isActive = false;

		// The logo's current on-screen position, projected every frame so the letters' hit points
		// follow it.
		Vector3 viewportPos = _cam.WorldToViewportPoint(trans.position);

		for(int i = 0; i < _logoLetters.Length; i++)
		{
			LogoLetter logoLetter = _logoLetters[i];
			// Example: if the logo started at viewport (0.5, 0.5) and is now at (0.5, 0.6), the
			// difference is (0, -0.1), so a letter first at (0.4, 0.7) is tested at (0.4, 0.8).
			Vector2 letterViewportPosition =
					logoLetter.initViewportPosition - (_initLogoViewport - (Vector2)viewportPos);

			if(isActive)
			{
				for(int j = 0; j < _activeTouches.Count; j++)
				{
					ActiveTouch activeTouch = _activeTouches[j];

					float dist = Vector2.Distance(letterViewportPosition, activeTouch.viewportPosition);

					if(dist < maxViewportTouchDist)
					{
						// Closer touches read the curve nearer 0. With maxViewportTouchDist 0.1, a
						// touch 0.05 away reads it at 0.5, and a touch at 0.1 or beyond sets zero.
						logoLetter.targetPushAmount =
								distAffectanceCurve.Evaluate(Mathf.Clamp01(dist / maxViewportTouchDist));
					}
					else
					{
						logoLetter.targetPushAmount = 0;
					}
				}
			}
			else
			{
				logoLetter.targetPushAmount = 0;
			}

			// Eases toward pushInAmount times the target at a rate of 8 per second of frame time.
			// A target of 1 with the default 0.3 approaches 0.3 over several frames.
			logoLetter.currentPushAmount =
					Mathf.Lerp(logoLetter.currentPushAmount,
							pushInAmount * logoLetter.targetPushAmount, 8 * Time.deltaTime);

			Vector3 pos = logoLetter.letterTransform.localPosition;
			// The push is applied as negative local z on top of the letter's current local
			// position.
			Vector3 targetPos = pos + new Vector3(0, 0, -logoLetter.currentPushAmount);
			logoLetter.letterTransform.localPosition = targetPos;
		}
	}

	/*============================================================================================*/
	private void TouchLetterRoutine()
	{

	}


	/*============================================================================================*/
	public void SetActiveDebug(bool active)
	{
		gameObject.SetActive(active);

		if(active)
			_animation.Play(INTRO_ANIM);
	}

	/*============================================================================================*/
	public void Show()
	{
		if(_animation != null)
		{
			_animation.Play(INTRO_ANIM);
			// The idle clip is queued to start after the intro ends.
			_animation.PlayQueued(IDLE_ANIM);
		}
	}

	/*============================================================================================*/
	public void Outro()
	{
		DisableTouches();
		// Touches are switched off first so the letters relax during the 0.2 s cross-fade, which
		// stops every other clip.
		_animation.CrossFade(OUTRO_ANIM, 0.2f, PlayMode.StopAll);
	}
}
