/*
 * Drives the game's start-up through a simulated engine host. Each test builds a controller or the
 * title scene, advances time with EngineHost.Frame or RunSeconds, feeds touches and keys, then
 * checks scene objects and the text captured from the host log. Tests that reach the lobby call
 * BuildLobbyOnLoad before asking for the level change, because its sceneLoaded handler builds the
 * lobby and fills _lobbyManager, _sceneGui and _lobbyCamera. Every wait loop has a frame cap, so a
 * stalled state fails an assertion instead of hanging. All log checks read one shared writer, so
 * text from earlier steps of the same test stays searchable.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Start-up and shell: intro, title scene boot, title screen, level change, back and quit. The
/// title scene is the host's own (host/TitleBoot.cs), built when the engine loads it.
/// </summary>
public class StartupTests : GameTest
{
	/// <summary>
	/// Fixed frame step in seconds for the timed checks; at this step the caps of 30, 60 and 100
	/// frames allow 1.5 s, 3 s and 5 s.
	/// </summary>
	const float Dt = 0.05f;

	/// <summary>
	/// Receives everything the host logs once the constructor installs it; Contains and Count
	/// search its accumulated text.
	/// </summary>
	readonly StringWriter _log = new StringWriter();
	/// <summary>
	/// Incremented by the sceneLoaded handlers the intro tests subscribe.
	/// </summary>
	int _loads;
	/// <summary>
	/// Set by the BuildLobbyOnLoad handler; while it is still null, the wait loops know the lobby
	/// has not been built yet.
	/// </summary>
	LevelManager _lobbyManager;
	SceneGUI _sceneGui;
	Camera _lobbyCamera;

	public StartupTests()
	{
		// xUnit makes a new instance for each test, so each test starts with an empty log.
		EngineHost.LogWriter = _log;
	}

	// ---- J1 launch and intro movie ----

	[Fact]
	public void J01_IntroHandsTheMovieToTheSdkThenLoadsTheTitleScene()
	{
		SceneManager.sceneLoaded += (scene, mode) => _loads++;
		Make<IntroController>();
		// Four frames are enough for the movie hand-over, and the assertions below show the title
		// load comes only on the fifth frame.
		for (int i = 0; i < 4; i++)
		{
			EngineHost.Frame();
		}
		Assert.Contains("[SDK] PlayIntroMovie Mystery_Intro_HD.mp4", _log.ToString());
		// The movie was handed over, yet no scene has loaded yet.
		Assert.Equal(0, _loads);
		EngineHost.Frame();
		Assert.Equal(1, _loads);
		Assert.Equal(TitleBoot.SceneName, SceneManager.GetActiveScene().name);
		Assert.Contains("[SDK] OnApplicationStart", _log.ToString());
		Assert.Equal(60, Application.targetFrameRate);
	}

	/// <summary>
	/// The cases sit on either side of each threshold: 1280x845 gives High but 1279x845 gives Med,
	/// and 960x580 gives Med but 960x579 gives Low. 2560x1079 falls to High because its height
	/// misses the HD size even though its width exceeds it.
	/// </summary>
	[Theory]
	[InlineData(1920, 1080, "HD")]
	[InlineData(2560, 1079, "High")]
	[InlineData(1280, 845, "High")]
	[InlineData(1279, 845, "Med")]
	[InlineData(960, 580, "Med")]
	[InlineData(960, 579, "Low")]
	public void IntroPicksTheLargestMovieBothScreenSidesMeet(int width, int height, string size)
	{
		// Set before the controller exists, so the intro reads this size when it chooses the
		// movie.
		EngineHost.SetScreenSize(width, height);
		Make<IntroController>();
		for (int i = 0; i < 4; i++)
		{
			EngineHost.Frame();
		}
		Assert.Contains("[SDK] PlayIntroMovie Mystery_Intro_" + size + ".mp4", _log.ToString());
	}

	[Fact]
	public void IntroLoadsTheTitleOnceWhenTheAppResumesFromTheMovie()
	{
		SceneManager.sceneLoaded += (scene, mode) => _loads++;
		Make<IntroController>();
		EngineHost.Frame();
		// A resume before the movie is handed over loads nothing.
		EngineHost.Pause(false);
		for (int i = 0; i < 3; i++)
		{
			EngineHost.Frame();
		}
		// The native player pauses the app, and its resume loads the title; the coroutine's own
		// load a frame later must not load it again.
		EngineHost.Pause(true);
		// The pause alone loads nothing.
		Assert.Equal(0, _loads);
		EngineHost.Pause(false);
		// Gives the coroutine time to reach its own load, which would raise the count to two if it
		// ran.
		EngineHost.RunSeconds(0.1f);
		Assert.Equal(1, _loads);
		// A single start event also shows that the title's start-up did not run twice.
		Assert.Equal(1, Count("[SDK] OnApplicationStart"));
	}

	// ---- J2 scene bootstrap and the master tick loop ----

	[Fact]
	public void J02_GameBootsTheTitleSceneAndTicksItsMasters()
	{
		TitleBoot boot = LoadTitle();
		RunToIdle(boot);
		// The title's Game becomes the root, but the check at the end of the method shows it is
		// not a ticked master.
		Assert.Same(boot.game, Root.root);
		Assert.Same(boot.title, boot.game.title);
		Assert.Same(boot.title.audioHub, AudioHub.title);
		Assert.Same(boot.title.audioHub.general, AudioHub.generalHub);
		Assert.Same(ApplicationDataManager.Instance, boot.game.applicationDataManager);
		foreach (MasterBehaviour master in new MasterBehaviour[] { boot.title, boot.titleCamera, boot.logo, boot.frontDoor, boot.overlay })
		{
			Assert.Contains(master, Root.MasterBehaviours);
		}
		Assert.DoesNotContain(boot.game, Root.MasterBehaviours);
		// The filters spawned from Resources: blank filters do not pass, so full quality.
		Assert.Single(Object.FindObjectsOfType<MysteryLockFilterManager>());
		Assert.Equal(4, QualitySettings.antiAliasing);
		// Exactly one music player exists, and it is already playing.
		Assert.True(Assert.Single(Object.FindObjectsOfType<MusicPlayer>()).IsPlaying());
		Assert.Contains("Location Name=Title", _log.ToString());
	}

	[Fact]
	public void ReloadingTheTitleKeepsOneMusicPlayerAndTicksOnlyTheNewMasters()
	{
		TitleBoot boot = LoadTitle();
		EngineHost.RunSeconds(0.5f, Dt);
		TitleScene firstTitle = boot.title;
		MusicPlayer music = Object.FindObjectOfType<MusicPlayer>();
		// Reloading replaces the scene's objects, and boot's fields then point at the new ones, as
		// the NotSame check shows.
		SceneManager.LoadScene(TitleBoot.SceneName);
		EngineHost.RunSeconds(0.5f, Dt);
		Assert.NotSame(firstTitle, boot.title);
		Assert.Same(boot.game, Root.root);
		Assert.Contains(boot.title, Root.MasterBehaviours);
		Assert.DoesNotContain(firstTitle, Root.MasterBehaviours);
		// The player from the first load survives, and no second one is spawned.
		Assert.Same(music, Assert.Single(Object.FindObjectsOfType<MusicPlayer>()));
	}

	// ---- J3 title screen look-around and logo ----

	[Fact]
	public void J03_DraggingTiltsTheTitleCameraUpToItsLimitAndItEasesBack()
	{
		TitleBoot boot = LoadTitle();
		// A linear curve with slope 1, so the angle follows the drag directly instead of through a
		// scene-tuned curve.
		boot.titleCamera.cameraRotationCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		RunToIdle(boot);
		Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
		// Two screen widths left of centre is far past any limit, so the clamp alone sets the
		// final angle.
		Vector2 left = centre - new Vector2(Screen.width * 2f, 0f);
		EngineHost.SetTouches(Finger(centre, TouchPhase.Began));
		EngineHost.Frame(Dt);
		EngineHost.SetTouches(Finger(left, TouchPhase.Moved));
		EngineHost.RunSeconds(1f, Dt);
		// A leftward drag turns the camera about up, clamped at the horizontal limit.
		Assert.Equal(boot.titleCamera.cameraHorizontalMaxAngle, boot.camera.transform.localEulerAngles.y, 1);
		EngineHost.SetTouches(Finger(left, TouchPhase.Ended));
		EngineHost.Frame(Dt);
		// With no touch at all, the camera eases back to within 0.5 degrees of identity during the
		// next second.
		EngineHost.SetTouches();
		EngineHost.RunSeconds(1f, Dt);
		Assert.True(Quaternion.Angle(Quaternion.identity, boot.camera.transform.localRotation) < 0.5f);
	}

	[Fact]
	public void TouchingTheLogoPushesInOnlyTheLettersNearTheFinger()
	{
		TitleBoot boot = LoadTitle();
		// A flat curve of 1 means distance only decides whether a letter is reached, not how far
		// it moves.
		boot.logo.distAffectanceCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		RunToIdle(boot);
		Transform near = boot.logo.logoLettersTransform[0];
		Transform far = boot.logo.logoLettersTransform[3];
		// Letters are measured 0.25 left of and 1 above themselves; the finger is just below that.
		EngineHost.SetTouches(Finger(OnScreen(boot.camera, near.position + new Vector3(-0.25f, 0.9f, 0f)), TouchPhase.Began));
		EngineHost.RunSeconds(0.3f, Dt);
		Assert.True(near.localPosition.z < 0f);
		Assert.Equal(0f, far.localPosition.z);
		// The logo consumed the touch, so the camera never took it.
		Assert.False(boot.titleCamera.HasTouch());
		EngineHost.SetTouches();
		EngineHost.Frame(Dt);
		// Off the logo the camera takes the finger.
		EngineHost.SetTouches(Finger(new Vector2(Screen.width / 2f, Screen.height / 2f), TouchPhase.Began));
		EngineHost.Frame(Dt);
		Assert.True(boot.titleCamera.HasTouch());
	}

	[Theory]
	[InlineData(1, 1)]
	[InlineData(0, 0)]
	public void TheLogoSoundPlaysOnlyWithMusicEnabled(int musicEnabled, int sources)
	{
		// Read when the title loads, so it must be set first.
		PlayerPrefs.SetInt("music_enabled", musicEnabled);
		LoadTitle();
		EngineHost.RunSeconds(0.5f, Dt);
		// The logo sound appears as a child of SimplyAudio: one child when music is on, none when
		// it is off.
		Assert.Equal(sources, SingleBehaviour<SimplyAudio>.Instance.transform.childCount);
	}

	// ---- J4 press Play and enter the hotel ----

	[Fact]
	public void J04_PressingPlayOpensTheDoorsAndStartsLoadingTheLobby()
	{
		TitleBoot boot = LoadTitle();
		RunToIdle(boot);
		Tap(OnScreen(boot.camera, boot.playButton.transform.position));
		EngineHost.RunSeconds(0.6f, Dt);
		// After 0.6 s the lobby is queued with the door entrance as target, and the save file has
		// been written.
		Assert.Same(boot.lobbyLevel, boot.levelManager.GetLoadingLevelData());
		Assert.Equal(boot.title.doorEntrancePosition.position, boot.levelManager.GetTargetPosition());
		Assert.True(File.Exists(FilePaths.ApplicationSaveData()));
		EngineHost.RunSeconds(1f, Dt);
		Assert.True(boot.frontDoor.IsFullyOpen());
		EngineHost.RunSeconds(0.8f, Dt);
		// The doors are open by 1.6 s, and the lobby is the active scene by 2.4 s.
		Assert.Equal(boot.lobbyLevel.levelIndex, SceneManager.GetActiveScene().buildIndex);
		Assert.Same(boot.lobbyLevel, boot.levelManager.GetCurrentLevel());
		Assert.Same(boot.titleLevel, boot.levelManager.GetPreviousLevel());
		// Unity's == reports a destroyed object as null, so this shows the title scene object was
		// destroyed on leaving.
		Assert.True(boot.title == null);
	}

	[Fact]
	public void PlayIgnoresACameraDragOntoItAndAPressReleasedOutside()
	{
		TitleBoot boot = LoadTitle();
		RunToIdle(boot);
		Vector2 play = OnScreen(boot.camera, boot.playButton.transform.position);
		Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
		// The first drag starts on the camera and ends on Play; the second starts on Play and is
		// released off it. Neither counts as a press.
		Drag(centre, play);
		Drag(play, centre);
		EngineHost.RunSeconds(0.6f, Dt);
		Assert.False(boot.levelManager.IsPreparingToLoadLevel());
		// No touch stays attached to the button after the drags.
		Assert.Null(boot.playButton.touch);
		// A plain tap still works afterwards, so the drags left no stuck state.
		Tap(play);
		EngineHost.RunSeconds(0.6f, Dt);
		Assert.True(boot.levelManager.IsPreparingToLoadLevel());
	}

	// ---- J5 cross-promo overlay and parental gate ----

	[Fact]
	public void J05_CrossPromoShowsOneSecondIntoIdleAndHidesOnPlay()
	{
		TitleBoot boot = LoadTitle();
		RunToIdle(boot);
		EngineHost.RunSeconds(0.9f, Dt);
		Assert.Equal(0, Count("[SDK] ShowGUI"));
		EngineHost.RunSeconds(2f, Dt);
		// Exactly one show call after 2.9 s of idle, so the overlay is not shown twice.
		Assert.Equal(1, Count("[SDK] ShowGUI crossPromo=True parentArea=False"));
		// No parental lock or modal: the gate lets Play through, which hides the overlay.
		Tap(OnScreen(boot.camera, boot.playButton.transform.position));
		// The hide is logged during the tap itself, before any further frame runs.
		Assert.Equal(1, Count("[SDK] HideGUI crossPromo=True"));
		EngineHost.RunSeconds(0.6f, Dt);
		Assert.True(boot.levelManager.IsPreparingToLoadLevel());
	}

	// ---- J6 level change with fade and loading screen ----

	[Fact]
	public void J06_LevelChangeFadesOutLoadsTheLobbyAndFadesIn()
	{
		TitleBoot boot = LoadTitle();
		// Registered before the load request, so the handler is in place when the lobby scene
		// loads.
		BuildLobbyOnLoad(boot);
		EngineHost.Frame(Dt);
		boot.levelManager.LoadLevelWithTransition(boot.lobbyLevel, Vector3.zero, true);
		Assert.True(File.Exists(FilePaths.ApplicationSaveData()));
		EngineHost.RunSeconds(0.2f, Dt);
		// Partway through the fade-out the alpha is neither 0 nor 1.
		Assert.InRange(boot.overlay.GetAlpha(), 0.1f, 0.9f);
		bool loadingShown = false;
		// Polls until the lobby handler has run. The loading screen is sampled every frame because
		// it may show and hide within the wait.
		for (int i = 0; _lobbyManager == null; i++)
		{
			Assert.True(i < 30);
			EngineHost.Frame(Dt);
			loadingShown |= LoadingScreen.Instance.IsActive();
		}
		Assert.True(loadingShown);
		Assert.Same(boot.lobbyLevel, _lobbyManager.GetCurrentLevel());
		Assert.Same(boot.titleLevel, _lobbyManager.GetPreviousLevel());
		EngineHost.RunSeconds(1f, Dt);
		Assert.False(_lobbyManager.IsTransitioning());
		Assert.Equal(0f, _sceneGui.overlayGui.GetAlpha());
		Assert.Equal(1f, AudioManager.levelLoadingVolume);
		// From the lobby, the back button leads to the title level.
		Assert.Same(boot.titleLevel, _sceneGui.levelToLoadOnBackButton);
		// Only one loading screen exists after the change.
		Assert.Single(Object.FindObjectsOfType<LoadingScreen>());
		// From the start screen no transitioning loop plays.
		Assert.False(TransitionLoopPlaying());
	}

	[Fact]
	public void OnlyTheFirstLevelRequestOfATransitionCounts()
	{
		TitleBoot boot = LoadTitle();
		EngineHost.Frame(Dt);
		// The second request arrives while the first is pending and is dropped. The target stays
		// Vector3.one and the flag stays true instead of false.
		boot.levelManager.LoadLevelWithTransition(boot.lobbyLevel, Vector3.one, true);
		boot.levelManager.LoadLevelWithTransition(boot.titleLevel, Vector3.zero, false);
		Assert.Same(boot.lobbyLevel, boot.levelManager.GetLoadingLevelData());
		Assert.Equal(Vector3.one, boot.levelManager.GetTargetPosition());
		Assert.True(boot.levelManager.ShouldUseTargetPosition());
	}

	[Fact]
	public void TheLoadingScreenHidesAtOnceBeforeItsAnimationShowsAndStaysTwoSecondsAfter()
	{
		LoadTitle();
		EngineHost.Frame(Dt);
		LoadingScreen screen = LoadingScreen.Instance;
		screen.ShowLoadingScreen(true);
		// Hidden before the animation's delay, the screen is already off by the next frame.
		screen.HideLoadingScreen();
		EngineHost.Frame(Dt);
		Assert.False(screen.IsActive());
		screen.ShowLoadingScreen(true);
		// The animation fades in after the 0.5 s delay; hiding is asked once it is up.
		EngineHost.RunSeconds(0.8f, Dt);
		screen.HideLoadingScreen();
		EngineHost.RunSeconds(1.6f, Dt);
		// Still active 1.6 s after the hide request at 0.8 s, and off by 2.2 s after it, so the
		// two-second hold ends between these checks.
		Assert.True(screen.IsActive());
		EngineHost.RunSeconds(0.6f, Dt);
		Assert.False(screen.IsActive());
	}

	// ---- J7 go back / quit ----

	[Fact]
	public void J07_TheBackButtonReturnsToTheTitleWhereEscapeQuits()
	{
		TitleBoot boot = LoadTitle();
		BuildLobbyOnLoad(boot);
		GoToLobby(boot);
		// The tap lands at the back button's screen position as seen by the lobby camera.
		Tap(OnScreen(_lobbyCamera, _sceneGui.backButton.transform.position));
		Assert.Same(boot.titleLevel, _lobbyManager.GetLoadingLevelData());
		// Leaving a hub for the start screen plays the transitioning loop.
		Assert.True(TransitionLoopPlaying());
		// Waits up to 30 frames for the title to become the active scene again.
		for (int i = 0; SceneManager.GetActiveScene().buildIndex != boot.titleLevel.levelIndex; i++)
		{
			Assert.True(i < 30);
			EngineHost.Frame(Dt);
		}
		RunToIdle(boot);
		// The save is deleted so the later existence check proves that Escape on the title wrote
		// it again.
		File.Delete(FilePaths.ApplicationSaveData());
		PressEscape();
		Assert.True(EngineHost.QuitRequested);
		Assert.True(File.Exists(FilePaths.ApplicationSaveData()));
	}

	[Fact]
	public void EscapeWaitsForTheFadeAndGoesBackWithoutATargetFromTheLobby()
	{
		TitleBoot boot = LoadTitle();
		BuildLobbyOnLoad(boot);
		EngineHost.Frame(Dt);
		PressEscape();
		// Escape pressed one frame after the title load, before the fade ends, does not quit.
		Assert.False(EngineHost.QuitRequested);
		GoToLobby(boot);
		Vector2 back = OnScreen(_lobbyCamera, _sceneGui.backButton.transform.position);
		// The drag leaves the back button by 300 px right and down before release, so no level
		// change starts.
		Drag(back, back + new Vector2(300f, -300f));
		Assert.False(_lobbyManager.IsPreparingToLoadLevel());
		PressEscape();
		Assert.Same(boot.titleLevel, _lobbyManager.GetLoadingLevelData());
		// Going back with Escape from the lobby sets no target position.
		Assert.False(_lobbyManager.ShouldUseTargetPosition());
		Assert.False(EngineHost.QuitRequested);
	}

	[Fact]
	public void EscapeInALevelWithNoPreviousLevelStaysThere()
	{
		TitleBoot boot = LoadTitle();
		BuildLobbyOnLoad(boot);
		// Leaves Escape no previous level to go to.
		boot.lobbyLevel.connectedPreviousLevel = null;
		GoToLobby(boot);
		PressEscape();
		EngineHost.RunSeconds(1f, Dt);
		Assert.False(_lobbyManager.IsPreparingToLoadLevel());
		Assert.Same(boot.lobbyLevel, _lobbyManager.GetCurrentLevel());
		Assert.False(EngineHost.QuitRequested);
	}

	// ---- helpers ----

	static TitleBoot LoadTitle()
	{
		// OnLoad runs before LoadScene, so the boot builds the title scene when the engine loads
		// it.
		TitleBoot boot = TitleBoot.OnLoad();
		SceneManager.LoadScene(TitleBoot.SceneName);
		// One frame so the loaded scene's objects exist before the caller uses them.
		EngineHost.Frame();
		return boot;
	}

	// Until the fade-in and camera intro are over and the Play button is up.
	static void RunToIdle(TitleBoot boot)
	{
		int frames = 0;
		do
		{
			// Fails after 100 frames (5 s at Dt) instead of looping forever.
			Assert.True(frames++ < 100);
			EngineHost.Frame(Dt);
		}
		while (!boot.playButton.IsEnabled());
	}

	void GoToLobby(TitleBoot boot)
	{
		EngineHost.Frame(Dt);
		boot.levelManager.LoadLevelWithTransition(boot.lobbyLevel, Vector3.zero, true);
		// At most 60 frames for the lobby to be built, then one second for its fade-in.
		for (int i = 0; _lobbyManager == null; i++)
		{
			Assert.True(i < 60);
			EngineHost.Frame(Dt);
		}
		EngineHost.RunSeconds(1f, Dt);
	}

	static void PressEscape()
	{
		// Held for exactly one frame, so a single press is seen.
		EngineHost.SetKey(KeyCode.Escape, true);
		EngineHost.Frame(Dt);
		EngineHost.SetKey(KeyCode.Escape, false);
	}

	static Vector2 OnScreen(Camera camera, Vector3 world)
	{
		// WorldToScreenPoint returns a Vector3; the conversion to Vector2 drops its depth.
		return camera.WorldToScreenPoint(world);
	}

	int Count(string line)
	{
		// Counts non-overlapping occurrences as pieces minus one: two occurrences split the log
		// into three pieces and give 2.
		return _log.ToString().Split(line).Length - 1;
	}

	static bool TransitionLoopPlaying()
	{
		MusicPlayer music = SingleBehaviour<MusicPlayer>.Instance;
		foreach (AudioSource source in music.GetComponents<AudioSource>())
		{
			// The first clip of doorTransitioningLoop counts only while a source holding it is
			// playing.
			if (source.clip == music.doorTransitioningLoop[0] && source.isPlaying)
			{
				return true;
			}
		}
		return false;
	}

	// The lobby as the engine loads it for these paths: a plain room with its audio hub, the scene
	// GUI with overlay and back button, the level manager and the root Game.
	void BuildLobbyOnLoad(TitleBoot boot)
	{
		SceneManager.sceneLoaded += (scene, mode) =>
		{
			// Every scene load fires this handler; only the lobby's build index builds anything.
			if (scene.buildIndex != boot.lobbyLevel.levelIndex)
			{
				return;
			}
			List<GameObject> roots = new List<GameObject>();
			// Gathers each root so the final loop can activate them together, after all references
			// are assigned.
			GameObject Root(string name)
			{
				GameObject go = Inactive(name);
				roots.Add(go);
				return go;
			}
			Root("SimplyTouch").AddComponent<SimplyTouch>();
			Root("SimplyAudio").AddComponent<SimplyAudio>();
			_lobbyCamera = Root("Camera").AddComponent<Camera>();
			// Ten units back on z so the GUI objects at z 0 are in front of the camera.
			_lobbyCamera.transform.position = new Vector3(0f, 0f, -10f);
			GameObject gui = Root("SceneGUI");
			_sceneGui = gui.AddComponent<SceneGUI>();
			_sceneGui.guiCamera = _lobbyCamera;
			GameObject overlay = Child(gui, "Overlay", Vector3.zero);
			overlay.AddComponent<MeshRenderer>();
			_sceneGui.overlayGui = overlay.AddComponent<OverlayGUI>();
			// Placed up and left of centre, so the back button lies away from the screen's middle.
			GameObject back = Child(gui, "BackButton", new Vector3(-4f, 2.5f, 0f));
			back.AddComponent<BoxCollider>();
			GameObject visual = Child(back, "Visual", Vector3.zero);
			visual.AddComponent<MeshRenderer>();
			_sceneGui.backButton = back.AddComponent<UiAnimationCurveButton>();
			_sceneGui.backButton.buttonTransform = visual.transform;
			// Gives every public AnimationCurve field of the button an empty curve.
			foreach (FieldInfo curve in typeof(UiAnimationCurveButton).GetFields())
			{
				if (curve.FieldType == typeof(AnimationCurve))
				{
					curve.SetValue(_sceneGui.backButton, new AnimationCurve());
				}
			}
			SceneAudioHub hub = Root("AudioHub").AddComponent<SceneAudioHub>();
			hub.general = EngineHost.NewPrefab("AudioHub").AddComponent<AudioHub>();
			Room lobby = Root("Lobby").AddComponent<Room>();
			lobby.audioHub = hub;
			_lobbyManager = Root("LevelManager").AddComponent<LevelManager>();
			// Holds both title and lobby, so the lobby's manager can report either as the current,
			// previous or loading level.
			_lobbyManager.levels = new[] { boot.titleLevel, boot.lobbyLevel };
			Game game = Root("Game").AddComponent<Game>();
			game.currentRoom = lobby;
			game.mainCamera = _lobbyCamera;
			game.sceneGui = _sceneGui;
			// Activated last, once every component and field on these objects has been wired.
			foreach (GameObject root in roots)
			{
				root.SetActive(true);
			}
		};
	}
}
