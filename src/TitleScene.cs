/*
 * Runs the title room as a small state machine. It waits for the level transition and the camera
 * intro, then shows the play button and starts the music. A play press hides the GUI, opens the
 * front door and plays the camera and logo outros before the lobby level loads. Each Tick advances
 * the time in the current state and switches on it, while a touch delegate added in ShowGUI hands
 * at most one touch to the button. Each audio marker resets the button's idle pulse, keeping it in
 * step with the music.
 */
using System.Collections.Generic;
using UnityEngine;

/*================================================================================================*/
public class TitleScene : Room
{
	/*============================================================================================*/
	private enum State
	{
		FadingIn,
		Idle,
		HidingGUI,
		FadingOut,
		LoadingScene
	}

	[Header("References")]
	public UiAnimationCurveButton playButton;

	public Logo logo;

	public TitleCamera titleCamera;
	public OverlayGUI overlayGui;

	public LevelData lobbyLevel;

	public FrontDoor frontDoor;

	public Transform doorEntrancePosition;

	public AudioMarkerData titleMusicAudioMarkerData;

	[Header("Settings")]
	public float logoAppearSoundStartTime = 0.333f;
	
	public float appStartSpecialTransitionOverlayTime = 1f;
	public float logoOutroSpecialTransitionOverlayTime = 1f;

	/// <summary>
	/// Static, so these flags are shared by every instance and keep their values across scene
	/// loads.
	/// </summary>
	private static bool _renderPlayButton = true;
	private static bool _renderTitle = true;
	private static bool _renderCrosspromo = true;

	private Camera _touchCamera;

	private LevelData _previousLevel;

	private State _state;

	private float _timeInState = 0;

	private float _timeOnStartScene;
	private bool _logoAppearSoundHasPlayed;
	private bool _isPlayingMusic;

	/// <summary>
	/// Idle pulse phase in 0..1, advanced by tempo in IdleTick and reset to zero by each audio
	/// marker.
	/// </summary>
	private float _startButtonIdleTime;
	/*============================================================================================*/
	public override void Setup()
	{
		base.Setup();

		_touchCamera = SimplyTouch.Instance.MainCamera;

		_previousLevel = LevelManager.Instance.GetPreviousLevel();

		_state = State.FadingIn;

		PreloadRoomMusic();

		MusicPlayer.Instance.SetLowpassCutoff(1.0f, true);
		MusicPlayer.Instance.SetHighpassCutoff(0f, true);
		LevelManager.Instance.SetSpecialTransitionTime(appStartSpecialTransitionOverlayTime);

		MusicPlayer.Instance.SetAudioMarkerData(titleMusicAudioMarkerData);
		// Paired with the removal in Unsetup; without that removal the marker data would keep
		// calling this instance.
		titleMusicAudioMarkerData.OnMarkerTrigger += OnAudioMarker;

		_timeOnStartScene = Time.time;
	}

	/*============================================================================================*/
	void SetPlayButtonVisibility()
	{
		playButton.ccRenderer.enabled = _renderPlayButton;
	}

	/*============================================================================================*/
	void SetTitleVisibility()
	{
		logo.SetActiveDebug(_renderTitle);
	}

	/*============================================================================================*/
	void SetCrosspromoVisibility()
	{
		if (_renderCrosspromo)	ShowCrossPromo();
		else					HideCrossPromo();
	}
	/*============================================================================================*/
	public override void Unsetup()
	{
		titleMusicAudioMarkerData.OnMarkerTrigger -= OnAudioMarker;
	}

	/*============================================================================================*/
	void OnAudioMarker()
	{
		_startButtonIdleTime = 0;
	}

	/*============================================================================================*/
	public override void Tick()
	{
		base.Tick();

		// Kept so that crossing a time threshold is seen on exactly one tick, as the Idle case
		// does at one second.
		float timeInStateBefore = _timeInState;
		_timeInState += Time.deltaTime;

		// Fires once, on the first tick more than logoAppearSoundStartTime seconds after Setup.
		// With music off the sound is skipped but the flag is still set.
		if(!_logoAppearSoundHasPlayed &&
			(Time.time - _timeOnStartScene) > logoAppearSoundStartTime)
		{
			if(Game.IsMusicEnabled())
				AudioManager.PlayEffect(AudioHub.title.logoAppear);

			_logoAppearSoundHasPlayed = true;
		}

		switch(_state)
		{
			// ========================== Fading In ========================
			case State.FadingIn:
				// Both the level transition and the camera intro must be finished before the
				// button appears.
				if(!LevelManager.Instance.IsTransitioning() && titleCamera.IsIntroDone())
				{
					ShowGUI();
					PlayRoomMusic();
					MusicPlayer.Instance.SetClipVolumeImmediately(_currentLevel.musicVolume);
					SwitchToState(State.Idle);
					_isPlayingMusic = true;
				}
				break;
			// =============================================================

			// ================================ Idle =======================
			case State.Idle:
				IdleTick();

				// True only on the tick where time in Idle passes one second, so the cross
				// promotion is shown once.
				if(timeInStateBefore < 1.0f && _timeInState >= 1.0f)
					ShowCrossPromo();
				break;
			// =============================================================

			// ============================= Hiding GUI ====================
			case State.HidingGUI:
				// Gives the GUI half a second to hide before the fade-out starts.
				if(_timeInState > .5f)
				{
					SwitchToState(State.FadingOut);

				}
				break;
			// =============================================================

			// ================================ Fading Out =================
			case State.FadingOut:
				// _LoadNextScene runs once, because LoadingScene has no case and later ticks do
				// nothing here.
				if(!LevelManager.Instance.IsTransitioning())
				{
					_LoadNextScene();
					SwitchToState(State.LoadingScene);
				}
				break;
			// =============================================================
		}
	}

	/*============================================================================================*/
	private void IdleTick()
	{
		if(_isPlayingMusic)
		{
			// One full cycle per two beats. Example: at 120 bpm the phase rises by 1 per second
			// and wraps with % 1; at 60 bpm a cycle takes two seconds.
			_startButtonIdleTime += Time.deltaTime * (titleMusicAudioMarkerData.bpm / 120f);
			_startButtonIdleTime = _startButtonIdleTime % 1;
			playButton.SetIdleTime(_startButtonIdleTime);
		}

		if(playButton.touch != null)
		{
			// Checked on every tick while the button holds a touch, so sliding off or back on
			// updates the button.
			bool touchIsInside = playButton.InterestedInTouch(playButton.touch, false, _touchCamera);

			if(playButton.touch.State == STTouchState.Release)
			{
				if(touchIsInside)
				{
					// A release inside starts the exit: state, music flag, cross promotion, door
					// and both outros. Then all touch input is turned off so no further press
					// lands.
					playButton.Release(false);

					SwitchToState(State.HidingGUI);
					_isPlayingMusic = false;
					HideCrossPromo();

					frontDoor.Open();
					titleCamera.Outro();
					logo.Outro();

					SimplyTouch.Instance.Deactivate();
				}
				else
				{
					playButton.ReleaseOutside(false);
				}

				// The button lets go of its touch on every release, inside or outside, so it can
				// claim a new one.
				playButton.ReleaseTouch();
			}
			else
			{
				playButton.UpdateOnButton(touchIsInside);
			}
		}
	}

	/*============================================================================================*/
	private void SwitchToState(State state)
	{
		_state = state;
		_timeInState = 0;
	}


	/*============================================================================================*/
	private void _LoadNextScene()
	{
		LevelManager.Instance.SetSpecialTransitionTime(logoOutroSpecialTransitionOverlayTime);
		LevelManager.Instance.LoadLevelWithTransition(
				lobbyLevel, doorEntrancePosition.position, true);
	}

	/*============================================================================================*/
	private void ShowGUI()
	{
		playButton.Appear();
		// Registered only once the GUI appears, so touches before the intro finishes never reach
		// the button.
		SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.MAX);
	}

	// ========================= CROSSPROMO FUNCTIONS ========================

	/*============================================================================================*/
	void ShowCrossPromo()
	{
		if (_renderCrosspromo)	MelreDor.Facade.ShowGUI(true, false);
	}

	/*============================================================================================*/
	void HideCrossPromo()
	{
		MelreDor.Facade.HideGUI(true);
	}

	/*============================================================================================*/
	private void OnTouch(List<STTouch> touches)
	{
		// Runs only while the button has no touch; the first touch that qualifies is claimed and
		// the loop stops.
		if(playButton.touch == null)
		{
			for(int i = 0; i < touches.Count; i++)
			{
				STTouch touch = touches[i];

				if(ShouldReceiveTouch(touch))
				{
					touch.Used = true;
					ReceiveTouch(touch);

					break;
				}
			}
		}
	}

	/*============================================================================================*/
	public bool ShouldReceiveTouch(STTouch touch)
	{
		if(MelreDor.Facade.IsParentalLockVisible() ||
			MelreDor.Facade.IsModalOpen())
		{
			return false;
		}

		// Besides the parental lock and modal checks, the scene must be Idle, the button must want
		// the touch, and the title camera must not already hold it.
		return
				_state == State.Idle &&
				playButton.InterestedInTouch(touch, true, _touchCamera) &&
				!titleCamera.HasThisTouch(touch);
	}

	/*============================================================================================*/
	public void ReceiveTouch(STTouch touch)
	{
		playButton.TakeTouch(touch);
		playButton.Press(false, true);
	}
}
