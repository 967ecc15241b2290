/*
 * Builds the objects of the game's title scene in code whenever the engine reports that scene
 * loaded, and registers the Resources prefabs they load by path. OnLoad makes a holder and
 * subscribes to SceneManager.sceneLoaded. Each load of TitleScene runs Build, which registers
 * resources, creates each root inactive through Root, wires the components' fields to one another,
 * and then activates the roots in creation order. The level assets are made once and kept across
 * loads; everything else is made anew on each load. A caller can poll the public fields, game
 * above all, to learn that the build has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// What the engine loads for the title scene: its boot objects and the fields they read, with
/// blank assets (clips of some length, no art), and the Resources prefabs they load.
/// </summary>
public class TitleBoot
{
	public const string SceneName = "TitleScene";

	public Game game;
	public TitleScene title;
	public LevelManager levelManager;
	public LevelData titleLevel;
	public LevelData lobbyLevel;
	public Camera camera;
	public TitleCamera titleCamera;
	public Logo logo;
	public UiAnimationCurveButton playButton;
	public FrontDoor frontDoor;
	public OverlayGUI overlay;

	private readonly List<GameObject> _roots = new List<GameObject>();

	/// <summary>
	/// The returned holder is filled each time the engine loads TitleScene.
	/// </summary>
	public static TitleBoot OnLoad()
	{
		TitleBoot boot = new TitleBoot();
		// The handler is not removed here, so every later load of a scene with this name rebuilds
		// and overwrites the holder's fields.
		SceneManager.sceneLoaded += (scene, mode) =>
		{
			if (scene.name == SceneName)
			{
				// The loaded scene's build index becomes the title level's index, and the lobby
				// takes the next one.
				boot.Build(scene.buildIndex);
			}
		};
		return boot;
	}

	private void Build(int buildIndex)
	{
		RegisterResources();
		// Cleared so that the final loop activates only this load's roots.
		_roots.Clear();

		// Created first, so touches are read before the root ticks the masters.
		Root("SimplyTouch", Vector3.zero).AddComponent<SimplyTouch>();
		Root("SimplyAudio", Vector3.zero).AddComponent<SimplyAudio>();

		// Level assets outlive the scene, as the project's assets do.
		if (titleLevel == null)
		{
			// Only on the first load. For example, build index 1 gives Title at 1 and Lobby at 2,
			// with Lobby's previous level set to Title. Later loads keep these indices even if the
			// scene's index changes.
			titleLevel = Level("Title", buildIndex, LevelType.StartScreen, null);
			lobbyLevel = Level("Lobby", buildIndex + 1, LevelType.Hub, titleLevel);
		}

		GameObject rig = Root("TitleCamera", Vector3.zero);
		titleCamera = rig.AddComponent<TitleCamera>();
		// Ten units back on z, so the logo at z 0, the door at z 5 and the entrance point at z 6
		// all lie ahead of it.
		camera = Child(rig, "Main Camera", new Vector3(0f, 0f, -10f)).AddComponent<Camera>();
		titleCamera.cameraTransform = camera.transform;
		titleCamera.mainCamera = camera;
		titleCamera.moveToHouseCurve = new AnimationCurve();
		titleCamera.cameraRotationCurve = new AnimationCurve();
		// Each name gets a blank one-second clip, added under that same name.
		AddClips(rig.AddComponent<Animation>(), "TitleCameraIntro", "TitleCameraIdle", "TitleCameraOutro");

		GameObject logoObject = Root("Logo", new Vector3(0f, 3f, 0f));
		logoObject.AddComponent<BoxCollider>().size = new Vector3(6f, 2f, 0.2f);
		logo = logoObject.AddComponent<Logo>();
		logo.distAffectanceCurve = new AnimationCurve();
		// Four letters 1.5 apart: i * 1.5 - 2.25 gives x of -2.25, -0.75, 0.75 and 2.25, centred
		// on the logo.
		logo.logoLettersTransform = new Transform[4];
		for (int i = 0; i < logo.logoLettersTransform.Length; i++)
		{
			logo.logoLettersTransform[i] = Child(logoObject, "Letter" + i, new Vector3(i * 1.5f - 2.25f, 0f, 0f)).transform;
		}
		AddClips(logoObject.AddComponent<Animation>(), "LogoIntro", "LogoIdle", "LogoOutro");

		GameObject buttonObject = Root("PlayButton", new Vector3(0f, -3f, 0f));
		buttonObject.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 0.2f);
		GameObject buttonVisual = Child(buttonObject, "Visual", Vector3.zero);
		buttonVisual.AddComponent<MeshRenderer>();
		playButton = buttonObject.AddComponent<UiAnimationCurveButton>();
		playButton.buttonTransform = buttonVisual.transform;
		playButton.hideOnStart = true;
		playButton.scaleInCurve = new AnimationCurve();
		playButton.scaleOutCurve = new AnimationCurve();
		playButton.appearCurve = new AnimationCurve();
		playButton.removeCurve = new AnimationCurve();
		playButton.removeByPressCurve = new AnimationCurve();
		playButton.idlingCurve = new AnimationCurve();

		GameObject doorObject = Root("FrontDoor", new Vector3(0f, 0f, 5f));
		frontDoor = doorObject.AddComponent<FrontDoor>();
		// The two halves sit one unit to either side of the door root.
		frontDoor.leftDoor = Door(doorObject, "LeftDoor", -1f);
		frontDoor.rightDoor = Door(doorObject, "RightDoor", 1f);

		GameObject overlayObject = Root("OverlayGUI", Vector3.zero);
		overlayObject.AddComponent<MeshRenderer>();
		overlay = overlayObject.AddComponent<OverlayGUI>();

		TitleAudioHub hub = Root("TitleAudioHub", Vector3.zero).AddComponent<TitleAudioHub>();
		// NewPrefab objects are not added to _roots, so the final activation loop leaves them
		// alone.
		hub.general = EngineHost.NewPrefab("AudioHub").AddComponent<AudioHub>();
		hub.music = Clip("TitleMusic", 32f);
		// An empty array rather than null.
		hub.musicTracks = new AudioClip[0];
		hub.logoAppear = ScriptableObject.CreateInstance<SAEffect>();
		hub.logoAppear.Clips = new[] { Clip("LogoAppear", 1f) };

		levelManager = Root("LevelManager", Vector3.zero).AddComponent<LevelManager>();
		levelManager.levels = new[] { titleLevel, lobbyLevel };

		title = Root("TitleScene", Vector3.zero).AddComponent<TitleScene>();
		title.audioHub = hub;
		title.playButton = playButton;
		title.logo = logo;
		title.titleCamera = titleCamera;
		title.overlayGui = overlay;
		title.lobbyLevel = lobbyLevel;
		title.frontDoor = frontDoor;
		title.doorEntrancePosition = Root("DoorEntrancePosition", new Vector3(0f, 0f, 6f)).transform;
		title.titleMusicAudioMarkerData = ScriptableObject.CreateInstance<AudioMarkerData>();
		// The marker data and the hub share the same 32-second TitleMusic clip.
		title.titleMusicAudioMarkerData.audioClip = hub.music;

		MusicPlayer musicPlayer = EngineHost.NewPrefab("MusicPlayer").AddComponent<MusicPlayer>();
		musicPlayer.audioMixer = new AudioMixer();
		musicPlayer.doorTransitioningLoop = new[] { Clip("DoorTransitioningLoop", 8f) };

		game = Root("Game", Vector3.zero).AddComponent<Game>();
		// Program's frame loop waits until this field is no longer null. By then the rest of Build
		// has run, because the whole build happens inside the load callback.
		game.currentRoom = title;
		game.mainCamera = camera;
		game.musicPlayerPrefab = musicPlayer;

		// As a scene load: every object is in place before the first Awake.
		foreach (GameObject root in _roots)
		{
			root.SetActive(true);
		}
	}

	/// <summary>
	/// Runs on every Build, so each load registers new objects under the same paths. These are the
	/// filter manager with three blank device filters, and the loading screen with its animation
	/// prefabs.
	/// </summary>
	private static void RegisterResources()
	{
		MysteryLockFilterManager filters = EngineHost.NewPrefab("MysteryLockFilterManager").AddComponent<MysteryLockFilterManager>();
		filters.antialiasingFilter = ScriptableObject.CreateInstance<DeviceLockFilter>();
		filters.lockFramerate = ScriptableObject.CreateInstance<DeviceLockFilter>();
		filters.kitchenLowEnd = ScriptableObject.CreateInstance<DeviceLockFilter>();
		EngineHost.RegisterResource("MysteryLockFilterManager", filters.gameObject);

		LoadingScreen loading = EngineHost.NewPrefab("LoadingScreen").AddComponent<LoadingScreen>();
		loading.animationLocation = Child(loading.gameObject, "AnimationLocation", Vector3.zero).transform;
		loading.loadingFade = new AnimationCurve();
		List<LoadingScreen.LoadingAnimationData> animations = new List<LoadingScreen.LoadingAnimationData>();
		// One entry for each enum value, so every icon type gets a prefab. Each prefab is
		// registered at "LoadingScreen/" followed by the value's name, which is also the path its
		// data records.
		foreach (LoadingScreen.LoadingAnimationIconType type in Enum.GetValues<LoadingScreen.LoadingAnimationIconType>())
		{
			LoadingScreen.LoadingAnimationData data = new LoadingScreen.LoadingAnimationData();
			data.iconType = type;
			data.PrefabPath = "LoadingScreen/" + type;
			GameObject animation = EngineHost.NewPrefab(type.ToString());
			animation.AddComponent<SpriteRenderer>();
			EngineHost.RegisterResource(data.PrefabPath, animation);
			animations.Add(data);
		}
		loading.loadingAnimationsData = animations.ToArray();
		EngineHost.RegisterResource("LoadingScreen/LoadingScreen", loading.gameObject);
	}

	// Inactive until the whole scene is built.
	private GameObject Root(string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = position;
		// Recorded so that Build can activate it once the scene is complete.
		_roots.Add(go);
		return go;
	}

	private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		// The false argument keeps the local transform, and the next line then places the child
		// relative to its parent.
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	private static FrontDoorSingle Door(GameObject parent, string name, float x)
	{
		// Each half gets a Hinge child at its own origin and an empty opening curve.
		GameObject go = Child(parent, name, new Vector3(x, 0f, 0f));
		FrontDoorSingle door = go.AddComponent<FrontDoorSingle>();
		door.hingeTransform = Child(go, "Hinge", Vector3.zero).transform;
		door.openingCurve = new AnimationCurve();
		return door;
	}

	private static LevelData Level(string name, int buildIndex, LevelType type, LevelData previous)
	{
		LevelData level = ScriptableObject.CreateInstance<LevelData>();
		// The object name and levelName match.
		level.name = name;
		level.levelName = name;
		level.levelIndex = buildIndex;
		level.levelType = type;
		level.connectedPreviousLevel = previous;
		return level;
	}

	private static AudioClip Clip(string name, float length)
	{
		// A blank clip with only a name and a length, such as TitleMusic at 32 seconds.
		AudioClip clip = new AudioClip();
		clip.name = name;
		clip.length = length;
		return clip;
	}

	private static void AddClips(Animation animation, params string[] names)
	{
		foreach (string name in names)
		{
			AnimationClip clip = new AnimationClip();
			clip.name = name;
			clip.length = 1f;
			animation.AddClip(clip, name);
		}
	}
}
