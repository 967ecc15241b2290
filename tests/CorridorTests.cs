/*
 * Builds small corridor, lobby and lift scenes out of inactive GameObjects, wakes them in a fixed
 * order and drives them frame by frame with scripted touches to check walking, arrival, doors,
 * level loading, trigger areas, the achievement wall, the lobby clock and the basement lift. A
 * test first calls Corridor for the game, managers, player, rail and audio hubs, then adds doors
 * or props, then Room, which has to come after the doors, and then Open, which activates every
 * root and runs the first frames. The shared fields keep the pieces that the assertions read
 * afterwards. _roots gathers every root so that Open can wake them together, and it is emptied
 * once they are awake. LevelManager's private statics are set by reflection so that the scene
 * looks as if a level change had opened it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PlaygroundSplines;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

/// <summary>
/// Tests are grouped J8 to J15 by behaviour. The fields below are filled by the scene builders and
/// stay null for any piece a test never builds.
/// </summary>
public class CorridorTests : GameTest
{
	// ---- scene: a corridor 20 units long along x, the player facing +z at the wall ----

	readonly List<GameObject> _roots = new List<GameObject>();
	Game _game;
	LevelManager _levelManager;
	Character _character;
	MovementControllerRail _movement;
	Camera _camera;
	PlaygroundSpline _spline;
	/// <summary>
	/// Reads its direction from _spline and is handed to rooms and lobbies as their direction
	/// vector.
	/// </summary>
	SplineExtensionDirectionVector _direction;
	/// <summary>
	/// Its child SASource components are what Played and CountPlays scan to tell which clips were
	/// started.
	/// </summary>
	SimplyAudio _audio;
	/// <summary>
	/// _general holds the shared door and elevator sounds. _hub is the scene-specific hub of the
	/// type Corridor is given, and it points back at _general.
	/// </summary>
	AudioHub _general;
	SceneAudioHub _hub;

	/// <summary>Roots start inactive so fields are filled before Awake, as a scene load does.</summary>
	GameObject Root(string name)
	{
		GameObject go = Inactive(name);
		// Only Open activates the listed roots, so a root made after Open stays inactive until
		// Open runs again.
		_roots.Add(go);
		return go;
	}

	/// <summary>
	/// Builds an in-memory LevelData whose name and levelName are the same string. The index
	/// defaults to 0, as the corridor levels in these tests use.
	/// </summary>
	static LevelData Level(string name, LevelType type, int index = 0)
	{
		LevelData level = ScriptableObject.CreateInstance<LevelData>();
		level.name = name;
		level.levelName = name;
		level.levelType = type;
		level.levelIndex = index;
		return level;
	}

	/// <summary>
	/// Game, managers, player and rail of a corridor scene whose current level is `level`, with an
	/// audio hub of type THub; the room comes with Room, after the doors.
	/// </summary>
	void Corridor<THub>(LevelData level, LevelData previous = null) where THub : SceneAudioHub
	{
		// Registered before anything wakes, so a resource lookup under this name during startup
		// finds a prefab.
		EngineHost.RegisterResource("MysteryLockFilterManager", EngineHost.NewPrefab("MysteryLockFilterManager"));
		// What the level change that opened this scene left in the level manager's statics.
		typeof(LevelManager).GetField("_currentLevel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, level);
		// previous decides which door the arrival uses in the J9 and J15 tests. Null means the
		// scene was reached from no level.
		typeof(LevelManager).GetField("_previousLevel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, previous);

		// Each root here starts inactive, so none of these components has run Awake before Open.
		Root("SimplyTouch").AddComponent<SimplyTouch>();
		_game = Root("Game").AddComponent<Game>();
		_audio = Root("SimplyAudio").AddComponent<SimplyAudio>();

		GameObject audio = Root("AudioHubs");
		_general = audio.AddComponent<AudioHub>();
		_general.floorSqueakGroup = Sound<SAEffect>(0.1f, "floorSqueak");
		_general.doorOpenInit = Sound<SAEffect>(0.1f, "doorOpen");
		_general.doorClose = Sound<SAEffect>(0.1f, "doorClose");
		_general.elevatorDoorBell = Sound<SAEffect>(0.1f, "elevatorBell");
		_general.elevatorDoorOpen = Sound<SAEffect>(0.1f, "elevatorOpen");
		_general.doorSqueakOpenClip = new AudioClip { length = 1f };
		_general.doorSqueakCloseClip = new AudioClip { length = 1f };
		// Both hubs sit on one GameObject. Because the scene hub has the generic type, kitchen and
		// lobby tests can cast _hub back to their own hub class.
		_hub = audio.AddComponent<THub>();
		_hub.general = _general;

		_levelManager = Root("LevelManager").AddComponent<LevelManager>();
		// The level manager's list holds only the current level.
		_levelManager.levels = new[] { level };
		MusicPlayer music = Root("MusicPlayer").AddComponent<MusicPlayer>();
		music.audioMixer = new AudioMixer();
		music.doorTransitioningLoop = new[] { new AudioClip { length = 1f } };
		Root("DoorSqueaking").AddComponent<DoorSqueaking>().volumeMultiplierOverOpenT = Linear();

		GameObject gui = Root("SceneGUI");
		SceneGUI sceneGui = gui.AddComponent<SceneGUI>();
		GameObject overlay = Child(gui, "Overlay", Vector3.zero);
		overlay.AddComponent<MeshRenderer>();
		sceneGui.overlayGui = overlay.AddComponent<OverlayGUI>();
		// Top left in the GUI camera's view.
		GameObject back = Child(gui, "Back", new Vector3(91f, 104.5f, 0f));
		back.AddComponent<MeshRenderer>();
		back.AddComponent<BoxCollider>();
		UiAnimationCurveButton button = back.AddComponent<UiAnimationCurveButton>();
		button.buttonTransform = back.transform;
		// All five button curves share one linear curve, and the idling curve has no keys.
		button.scaleInCurve = button.scaleOutCurve = button.appearCurve = button.removeCurve = button.removeByPressCurve = Linear();
		button.idlingCurve = new AnimationCurve();
		sceneGui.backButton = button;

		GameObject rail = Root("Rail");
		rail.AddComponent<RailManager>();
		rail.AddComponent<Rail>().railDirection = RailDirection.Horizontal;
		_spline = Child(rail, "Spline", Vector3.zero).AddComponent<PlaygroundSpline>();
		// Seven points are made for i = 0 to 6, at x = -10, -6.67, -3.33, 0, 3.33, 6.67 and 10.
		// The middle one, i = 3, is x = 0, which is time 0.5.
		for (int i = 0; i <= 6; i++)
		{
			// Two straight curves with evenly spaced handles: time t lies at x = -10 + 20t.
			_spline.points.Add(new Vector3(-10f + i * 20f / 6f, 0f, 0f));
		}
		// The camera point sits at rail time 0.5 (x = 0), which is where J08 finds the player when
		// no arrival door applies.
		Child(rail, "CameraPoint", Vector3.zero).AddComponent<RailCameraPoint>().railTime = 0.5f;
		_direction = rail.AddComponent<SplineExtensionDirectionVector>();
		_direction.spline = _spline;

		GameObject player = Root("Player");
		_character = player.AddComponent<Character>();
		_movement = player.AddComponent<MovementControllerRail>();
		// The first-step curve rises from 0 to 40 at its middle and falls back to 0. J09 relies on
		// the arriving player taking a small step on its own.
		_movement.movementMagnitudeCurve = new AnimationCurve(new Keyframe(0f, 0.3f), new Keyframe(1f, 1f));
		_movement.firstStepMovementCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 40f), new Keyframe(1f, 0f));
		_character.movement = _movement;
		// OnScreen projects through this camera, so every touch position in the tests is worked
		// out from the player's view.
		_camera = Child(player, "Camera", Vector3.zero).AddComponent<Camera>();
		// Added after the player's camera, which stays Camera.main.
		sceneGui.guiCamera = Child(gui, "GuiCamera", new Vector3(100f, 100f, -10f)).AddComponent<Camera>();
		// Game gets its camera, character and GUI last, once every piece they refer to exists.
		_game.mainCamera = _camera;
		_game.character = _character;
		_game.sceneGui = sceneGui;
	}

	/// <summary>
	/// The room starts after the doors: its Init shows the arrival door open, which needs the
	/// door's Setup to have taken the hinge pose.
	/// </summary>
	T Room<T>() where T : Room
	{
		T room = Root("Room").AddComponent<T>();
		room.audioHub = _hub;
		// Music is kept off so that tests drive the music player themselves; J09 sets a track by
		// hand.
		room.playMusicAutomatically = false;
		// Only one room per scene is supported here, because a second call would replace
		// Game.currentRoom.
		_game.currentRoom = room;
		return room;
	}

	/// <summary>Wakes the scene (the Game first, as it must become root before the rest) and runs its first frames.</summary>
	void Open(int frames = 2)
	{
		// Open needs Corridor to have run. Without a root named Game, Find returns null and this
		// line throws.
		_roots.Find(r => r.name == "Game").SetActive(true);
		foreach (GameObject root in _roots)
		{
			// Game is already active, so activating it again changes nothing. The other roots wake
			// in the order they were created.
			root.SetActive(true);
		}
		// Cleared so that a later Open, or the second scene built after EngineHost.Reset in the
		// intro test, starts from an empty list.
		_roots.Clear();
		// frames defaults to 2. The J09 tests pass 1 so they can inspect the arrival state before
		// the doors move on.
		for (int i = 0; i < frames; i++)
		{
			EngineHost.Frame();
		}
	}

	/// <summary>A hinged level door on the wall at x, z = 3, with its doorway loader behind it.</summary>
	T Door<T>(float x, LevelData levelToLoad) where T : Door
	{
		GameObject go = Root("Door" + x);
		go.transform.position = new Vector3(x, 0f, 3f);
		T door = go.AddComponent<T>();
		// The hinge sits 0.75 left of the door's centre and the leaf 0.75 right of the hinge, so
		// the 1.5-wide leaf is centred on the door. For x = 1.5 the hinge is at 0.75 and the leaf
		// centre is at 1.5.
		door.hingeTransform = Child(go, "Hinge", new Vector3(-0.75f, 0f, 0f)).transform;
		GameObject leaf = Child(door.hingeTransform.gameObject, "Leaf", new Vector3(0.75f, 0f, 0f));
		BoxCollider leafCollider = leaf.AddComponent<BoxCollider>();
		leafCollider.size = new Vector3(1.5f, 2.5f, 0.2f);
		door.interactionColliders = new Collider[] { leafCollider };
		door.openingCurve = Linear();
		door.openingTime = 0.5f;
		// The doorway lies 0.5 behind the wall, at z 3.5, which is the z that GetTargetPosition
		// reports in J09 and J11.
		GameObject doorway = Child(go, "Doorway", new Vector3(0f, 0f, 0.5f));
		BoxCollider doorwayCollider = doorway.AddComponent<BoxCollider>();
		doorwayCollider.size = new Vector3(1.5f, 2.5f, 0.2f);
		door.connectedLevelLoader = doorway.AddComponent<LevelLoaderCollider>();
		door.connectedLevelLoader.levelToLoad = levelToLoad;
		// requiredDoor points back at the door, so the door and its loader reference each other.
		door.connectedLevelLoader.requiredDoor = door;
		return door;
	}

	/// <summary>A lobby room with the given doors; the entrance may be null.</summary>
	Lobby LobbyRoom(DoorBase[] doors, EntranceDoorLobby entrance)
	{
		// Built through Room, so like any room it has to come after the doors it is given.
		Lobby lobby = Room<Lobby>();
		lobby.doors = doors;
		lobby.entranceDoor = entrance;
		lobby.playerCharacter = _character;
		lobby.navigationSpline = _spline;
		lobby.directionVector = _direction;
		lobby.achievementWallPosition = Child(lobby.gameObject, "AchievementWall", new Vector3(-4f, 1f, 2f)).transform;
		// The two intro clips are 3 s and 1 s long, and the J09 intro test waits on exactly these
		// lengths.
		lobby.longCameraIntro = new AnimationClip { name = "LongIntro", length = 3f };
		lobby.shortCameraIntro = new AnimationClip { name = "ShortIntro", length = 1f };
		return lobby;
	}

	Vector2 OnScreen(Vector3 world)
	{
		// The depth is dropped. The tested points lie at z 3 or so, in front of a player camera
		// that faces +z.
		Vector3 p = _camera.WorldToScreenPoint(world);
		return new Vector2(p.x, p.y);
	}

	/// <summary>Whether the effect's clip went to one of SimplyAudio's sources.</summary>
	bool Played(SABase effect)
	{
		foreach (SASource source in _audio.GetComponentsInChildren<SASource>())
		{
			// Only the effect's first clip is compared. A source counts while that clip is still
			// assigned to it, whether or not it is playing, and a source that has since been given
			// another clip no longer counts.
			if (source.Source.clip == effect.Clips[0])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>Runs frames and counts how often a source starts playing the effect's clip.</summary>
	int CountPlays(SABase effect, float seconds, float deltaTime = 1f / 60f)
	{
		int plays = 0;
		// Holds the sources that were playing the clip in the previous frame, so a start is
		// counted once and not once per frame. For example, a source that plays for frames 1 to 3,
		// stops at frame 4 and plays again at frame 6 counts as 2.
		HashSet<SASource> playing = new HashSet<SASource>();
		// About seconds/deltaTime frames run; 4.7 s at 1/60 is about 282 frames. Float
		// accumulation can shift that count by one.
		for (float t = 0f; t < seconds; t += deltaTime)
		{
			EngineHost.Frame(deltaTime);
			foreach (SASource source in _audio.GetComponentsInChildren<SASource>())
			{
				bool now = source.Source.clip == effect.Clips[0] && source.Source.isPlaying;
				if (now && playing.Add(source))
				{
					plays++;
				}
				else if (!now)
				{
					playing.Remove(source);
				}
			}
		}
		return plays;
	}

	/// <summary>A finger held still at one point for the given time, then lifted.</summary>
	static void Hold(Vector2 position, float seconds)
	{
		Press(position);
		// Between Press and Lift the finger is reported as Stationary, so every frame in the hold
		// sees a touch that has not moved.
		EngineHost.SetTouches(Finger(position, TouchPhase.Stationary));
		EngineHost.RunSeconds(seconds);
		Lift(position);
	}

	/// <summary>
	/// Two points 600 px apart on one row. A drag from Right to Left pulls the world left and walks
	/// toward +x.
	/// </summary>
	static readonly Vector2 Left = new Vector2(600f, 500f);
	static readonly Vector2 Right = new Vector2(1200f, 500f);

	// ---- J8: walking ----

	[Fact]
	public void J08_SwipeWalksThePlayerAlongTheRail()
	{
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Corridor));
		Room<LaboratoryCorridor>();
		Open();
		// With no arrival door the player starts at the camera point, time 0.5, which is x = 0.
		Assert.Equal(0.5f, _movement.GetPlayerSplineTime(), 2);

		// Dragging the world to the left walks on toward +x, dragging it back walks back.
		Drag(Right, Left);
		EngineHost.RunSeconds(1f);
		float ahead = _movement.GetPlayerSplineTime();
		// Time 0.55 is x = -10 + 11 = 1, so the drag has to carry the player at least a unit along
		// the rail.
		Assert.True(ahead > 0.55f, "time " + ahead);
		Assert.True(_character.transform.position.x > 0.5f);
		Drag(Left, Right);
		EngineHost.RunSeconds(1f);
		Assert.True(_movement.GetPlayerSplineTime() < ahead - 0.05f);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void J08_AFlickKeepsWalkingButAFingerStoppedBeforeReleaseDoesNot(bool flick)
	{
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Corridor));
		Room<LaboratoryCorridor>();
		Open();
		EngineHost.SetTouches(Finger(Right, TouchPhase.Began));
		EngineHost.Frame();
		// Ten Moved frames each take the finger 60 px from Right toward Left.
		for (int i = 1; i <= 10; i++)
		{
			EngineHost.SetTouches(Finger(Vector2.Lerp(Right, Left, i / 10f), TouchPhase.Moved));
			EngineHost.Frame();
		}
		// A flick lifts the finger still moving; a stopped finger lifts where it rests.
		Vector2 lift = Left;
		if (flick)
		{
			// A flick lifts 60 px past Left, one more step at the same pace, so the finger is
			// still moving when it ends.
			lift -= new Vector2(60f, 0f);
		}
		else
		{
			EngineHost.SetTouches(Finger(Left, TouchPhase.Stationary));
			EngineHost.RunSeconds(0.1f);
		}
		EngineHost.SetTouches(Finger(lift, TouchPhase.Ended));
		EngineHost.Frame();
		// Passing no touches clears them, so the following frames see no finger.
		EngineHost.SetTouches();
		float atRelease = _movement.GetPlayerSplineTime();
		EngineHost.RunSeconds(1f);
		float coasted = _movement.GetPlayerSplineTime() - atRelease;
		// A time of 0.01 is 0.2 units of x. A flick has to coast more than that, while a stopped
		// finger has to stay within 0.001 (0.02 units).
		Assert.True(flick ? coasted > 0.01f : Mathf.Abs(coasted) < 0.001f, "coasted " + coasted);
	}

	[Fact]
	public void J08_AVerticalSwipeShiftsTheViewWithoutWalking()
	{
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Corridor));
		Room<LaboratoryCorridor>();
		Open();
		Vector2 low = new Vector2(900f, 300f);
		EngineHost.SetTouches(Finger(low, TouchPhase.Began));
		EngineHost.Frame();
		// The finger jumps 400 px straight up in a single frame.
		EngineHost.SetTouches(Finger(low + new Vector2(0f, 400f), TouchPhase.Moved));
		EngineHost.Frame();
		EngineHost.SetTouches(Finger(low + new Vector2(0f, 400f), TouchPhase.Stationary));
		EngineHost.RunSeconds(1f);
		// The view's vertical shift is read from the character's own height.
		float shift = _character.transform.position.y;
		Assert.True(Mathf.Abs(shift) > 0.1f, "shift " + shift);
		// The view also tilts, turning forward away from +z by more than half a degree.
		Assert.True(Vector3.Angle(_character.transform.forward, Vector3.forward) > 0.5f);
		EngineHost.SetTouches(Finger(low + new Vector2(0f, 400f), TouchPhase.Ended));
		EngineHost.Frame();
		EngineHost.SetTouches();
		EngineHost.RunSeconds(5f, 0.05f);
		// A vertical swipe must not walk: the time is still 0.5 to three decimals.
		Assert.Equal(0.5f, _movement.GetPlayerSplineTime(), 3);
		// After release the shift eases back to under a quarter of its peak.
		Assert.True(Mathf.Abs(_character.transform.position.y) < Mathf.Abs(shift) / 4f);
	}

	[Theory]
	[InlineData("Stairs", 0.5f)]
	[InlineData("Default", 0f)]
	public void J08_OnStairsTheViewDropsToTheStepUnderTheRail(string stepLayer, float drop)
	{
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Corridor));
		// A mask with only the Stairs layer's bit set.
		_movement.stairsLayer = 1 << LayerMask.NameToLayer("Stairs");
		SplineValuesToCharacter values = Root("SplineValues").AddComponent<SplineValuesToCharacter>();
		values.stairsValue = values.gameObject.AddComponent<SplineExtensionValueCurve>();
		values.stairsValue.spline = _spline;
		// The stairs value is 1 along the whole spline.
		values.stairsValue.valueCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		// A step whose top lies 0.8 below the rail: the view sits 0.3 above it.
		GameObject step = Root("Step");
		step.layer = LayerMask.NameToLayer(stepLayer);
		step.transform.position = new Vector3(0f, -1.3f, 0f);
		// A default BoxCollider is one unit tall, so at y = -1.3 the step's top is at -0.8. A 0.3
		// offset above it gives the expected drop of 0.5.
		step.AddComponent<BoxCollider>();
		Room<LaboratoryCorridor>();
		Open();
		// A long run lets the view settle. On the Default layer the step is not in the stairs
		// mask, so the expected height stays at 0.
		EngineHost.RunSeconds(8f, 0.1f);
		Assert.Equal(-drop, _character.transform.position.y, 2);
	}

	// ---- J9: arriving ----

	[Fact]
	public void J09_TheCorridorPutsThePlayerAtTheDoorBackToThePreviousLevel()
	{
		LevelData lobby = Level("Lobby", LevelType.Hub, 1);
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Corridor), lobby);
		// The lab door at x -6 lies at time 0.2, and the lobby door at x 6 lies at (6 + 10) / 20 =
		// 0.8.
		Door toLab = Door<Door>(-6f, Level("Laboratory", LevelType.MonsterRoom, 2));
		Door toLobby = Door<Door>(6f, lobby);
		toLobby.firstStepMoveDirection = FirstStepMoveDirection.Left;
		LaboratoryCorridor room = Room<LaboratoryCorridor>();
		room.doors = new[] { toLab, toLobby };
		room.playerCharacter = _character;
		room.navigationSpline = _spline;
		room.directionVector = _direction;
		// One frame only, so the arrival state is checked before the door starts to close.
		Open(1);

		Assert.Equal(0.8f, _movement.GetPlayerSplineTime(), 2);
		Assert.Equal(6f, _character.transform.position.x, 2);
		// The player faces the door wall at +z, so the dot product with +z is 1.
		Assert.Equal(1f, Vector3.Dot(_character.transform.forward, Vector3.forward), 3);
		// The target is the lobby door's doorway: the door's x and the wall's z plus 0.5.
		Assert.Equal(new Vector3(6f, 0f, 3.5f), _levelManager.GetTargetPosition());
		Assert.True(toLobby.IsOpen());
		Assert.False(toLab.IsOpen());
		EngineHost.RunSeconds(1f);
		// With an openingTime of 0.5, a second is enough for the arrival door to close.
		Assert.True(toLobby.IsClosed());
		// The first step walks a little to the left on its own.
		Assert.True(_movement.GetPlayerSplineTime() < 0.78f);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void J09_WithNoDoorBackToThePreviousLevelThePlayerStaysPut(bool hasPrevious)
	{
		// Whether the previous level is null or a level with no door in this corridor, the player
		// is expected to stay at the camera point.
		Corridor<KitchenCorridorAudioHub>(Level("KitchenCorridor", LevelType.Corridor), hasPrevious ? Level("Basement", LevelType.MonsterRoom, 4) : null);
		Door door = Door<Door>(6f, Level("Kitchen", LevelType.MonsterRoom, 2));
		door.firstStepMoveDirection = FirstStepMoveDirection.Left;
		KitchenCorridor room = Room<KitchenCorridor>();
		room.doors = new[] { door };
		room.playerCharacter = _character;
		room.navigationSpline = _spline;
		room.directionVector = _direction;
		Open();
		EngineHost.RunSeconds(1f);
		Assert.Equal(0.5f, _movement.GetPlayerSplineTime(), 3);
		// The only door stays shut even though its first-step direction is set.
		Assert.True(door.IsClosed());
	}

	[Fact]
	public void J09_FromTheTitleTheLobbyPlaysTheLongIntroOnceThenTheShortOne()
	{
		LevelData title = Level("Title", LevelType.StartScreen);
		// The second pass expects ShortIntro because Lobby.hasVisitedLobby, set during the first
		// pass, carries over into it.
		foreach (string intro in new[] { "LongIntro", "ShortIntro" })
		{
			EngineHost.Reset();
			EngineHost.LogWriter = null;
			Corridor<LobbyAudioHub>(Level("Lobby", LevelType.Hub, 1), title);
			// The entrance at x -8 lies at time 0.1.
			EntranceDoorLobby entrance = Door<EntranceDoorLobby>(-8f, title);
			entrance.secondaryHingeTransform = Child(entrance.gameObject, "SecondLeaf", Vector3.left).transform;
			LobbyRoom(new DoorBase[0], entrance);
			MusicPlayer music = _roots.Find(r => r.name == "MusicPlayer").GetComponent<MusicPlayer>();
			Open(1);
			// The title's music is still playing when the lobby opens.
			music.SetMusicTrack(new AudioClip { length = 10f }, true);

			Animation camera = _camera.GetComponent<Animation>();
			Assert.True(camera.IsPlaying(intro));
			Assert.True(Lobby.hasVisitedLobby);
			// Time 0.3 is x = -4, the same x as the achievement wall point that LobbyRoom sets.
			Assert.Equal(0.3f, _movement.GetPlayerSplineTime(), 2);
			Assert.False(_movement.canMove);
			Assert.True(entrance.IsOpen());
			float length = intro == "LongIntro" ? 3f : 1f;
			// Just before the intro ends, the player is still locked and the entrance is still
			// open.
			EngineHost.RunSeconds(length - 0.2f);
			Assert.False(_movement.canMove);
			Assert.True(entrance.IsOpen());
			// Together with the wait before it, this ends 2 s after the intro's length, by which
			// time the lobby has to have freed the player, closed the entrance and stopped the
			// title music.
			EngineHost.RunSeconds(2.2f);
			Assert.True(_movement.canMove);
			Assert.True(entrance.IsClosed());
			Assert.False(music.IsPlaying());
			Assert.True(_movement.GetPlayerSplineTime() > 0.31f);
		}
	}

	// ---- J10: doors ----

	/// <summary>A lab corridor with one level door at x 1.5, faded in and ready for touches.</summary>
	T CorridorWithDoor<T>() where T : Door
	{
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Corridor));
		T door = Door<T>(1.5f, Level("Laboratory", LevelType.MonsterRoom, 2));
		Room<LaboratoryCorridor>();
		Open();
		// Waits out the arrival fade, which J10_ATapDuringTheArrivalFadeIsIgnored shows is still
		// running right after Open.
		EngineHost.RunSeconds(0.5f);
		return door;
	}

	Vector2 Leaf(DoorBase door)
	{
		// The screen point of the first interaction collider, which is the leaf's centre for doors
		// made by Door.
		return OnScreen(door.interactionColliders[0].transform.position);
	}

	[Fact]
	public void J10_ATapOpensTheDoorAndAnotherClosesIt()
	{
		Door door = CorridorWithDoor<Door>();
		Tap(Leaf(door));
		EngineHost.RunSeconds(1f);
		Assert.True(door.IsOpen());
		// An open level door has its hinge turned to 160 degrees about y.
		Assert.Equal(160f, door.hingeTransform.localRotation.eulerAngles.y, 1);
		Assert.True(Played(_general.doorOpenInit));
		// Opening the leaf on its own starts no level load.
		Assert.False(_levelManager.IsPreparingToLoadLevel());

		Tap(Leaf(door));
		EngineHost.RunSeconds(1f);
		Assert.True(door.IsClosed());
		Assert.Equal(0f, door.hingeTransform.localRotation.eulerAngles.y, 1);
		Assert.True(Played(_general.doorClose));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void J10_DraggingDownOpensTheDoorAndDraggingSidewaysWalks(bool down)
	{
		Door door = CorridorWithDoor<Door>();
		Vector2 leaf = Leaf(door);
		// A steady pull: the door keeps up with the finger (a faster one would hand the touch to
		// walking while the door still lags at its lower drag limit).
		Drag(leaf, leaf - (down ? new Vector2(0f, 400f) : new Vector2(400f, 0f)), 40);
		EngineHost.RunSeconds(1f);
		// A downward pull opens the door and keeps the player at 0.5. A sideways pull walks the
		// player and leaves the door mostly shut.
		Assert.Equal(down, door.GetOpenAmount() > 0.5f);
		Assert.Equal(down, Mathf.Approximately(0.5f, _movement.GetPlayerSplineTime()));
	}

	[Fact]
	public void J10_ATapDuringTheArrivalFadeIsIgnored()
	{
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Corridor));
		Door door = Door<Door>(1.5f, Level("Laboratory", LevelType.MonsterRoom, 2));
		Room<LaboratoryCorridor>();
		Open();
		// Right after Open the arrival transition is still running, and a tap during it has to
		// leave the door closed.
		Assert.True(_levelManager.IsTransitioning());
		Tap(Leaf(door));
		EngineHost.RunSeconds(1f);
		Assert.True(door.IsClosed());
	}

	[Theory]
	[InlineData(DoorBase.DoorType.LEVELDOOR, "doorOpen")]
	[InlineData(DoorBase.DoorType.FRIDGEDOOR, "fridgeOpen")]
	public void J10_TheFridgeDoorSoundsLikeAFridge(DoorBase.DoorType type, string sound)
	{
		Corridor<KitchenCorridorAudioHub>(Level("KitchenCorridor", LevelType.Corridor));
		// The cast holds because Corridor was given KitchenCorridorAudioHub.
		KitchenCorridorAudioHub hub = (KitchenCorridorAudioHub)_hub;
		hub.fridgeOpen = Sound<SAEffect>(0.1f, "fridgeOpen");
		hub.fridgeClose = Sound<SAEffect>(0.1f, "fridgeClose");
		Door door = Door<Door>(1.5f, Level("Kitchen", LevelType.MonsterRoom, 2));
		door.doorType = type;
		Room<KitchenCorridor>().doors = new[] { door };
		Open();
		EngineHost.RunSeconds(0.5f);
		Tap(Leaf(door));
		EngineHost.RunSeconds(0.3f);
		// Exactly one of the two open sounds is expected, chosen by the door type.
		Assert.Equal(sound == "doorOpen", Played(_general.doorOpenInit));
		Assert.Equal(sound == "fridgeOpen", Played(hub.fridgeOpen));
	}

	[Fact]
	public void J10_WindowsSlideAndElevatorDoorsSplit()
	{
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Hub));
		GameObject frame = Root("Window");
		frame.transform.position = new Vector3(-1.5f, 0f, 3f);
		SlidingDoor window = frame.AddComponent<SlidingDoor>();
		window.slidingTransform = Child(frame, "Pane", Vector3.zero).transform;
		window.slidingTransform.gameObject.AddComponent<BoxCollider>();
		window.interactionColliders = new Collider[] { window.slidingTransform.GetComponent<BoxCollider>() };
		window.openingCurve = Linear();
		// The asserts below expect the pane to rise by exactly slideMax.
		window.slideMax = 0.8f;

		GameObject lift = Root("Lift");
		lift.transform.position = new Vector3(1.5f, 0f, 3f);
		// Its front faces the player, so its own +x lies on the player's left.
		lift.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		ElevatorDoor doors = lift.AddComponent<ElevatorDoor>();
		doors.leftDoorTransform = Child(lift, "LeftLeaf", new Vector3(0.4f, 0f, 0f)).transform;
		// The leaves start 0.4 either side of the lift's centre and are expected to end at 2.4 and
		// -2.4.
		doors.rightDoorTransform = Child(lift, "RightLeaf", new Vector3(-0.4f, 0f, 0f)).transform;
		BoxCollider leaf = doors.leftDoorTransform.gameObject.AddComponent<BoxCollider>();
		leaf.size = new Vector3(0.8f, 2f, 0.1f);
		doors.interactionColliders = new Collider[] { leaf };
		doors.openingCurve = Linear();
		Room<LaboratoryCorridor>();
		Open();
		EngineHost.RunSeconds(0.5f);

		Tap(OnScreen(window.slidingTransform.position));
		// The two taps come in one frame after the other, so both doors animate during the same
		// two seconds.
		Tap(OnScreen(doors.leftDoorTransform.position));
		EngineHost.RunSeconds(2f);
		Assert.Equal(0.8f, window.slidingTransform.localPosition.y, 3);
		Assert.True(window.IsOpen());
		Assert.Equal(2.4f, doors.leftDoorTransform.localPosition.x, 3);
		Assert.Equal(-2.4f, doors.rightDoorTransform.localPosition.x, 3);
		Assert.True(Played(_general.elevatorDoorOpen));
	}

	// ---- J11: entering a room ----

	[Fact]
	public void J11_ATapOnTheOpenDoorwayLoadsItsLevel()
	{
		Door door = CorridorWithDoor<Door>();
		Tap(Leaf(door));
		EngineHost.RunSeconds(1f);
		// One tap only swings the leaf; it does not load the level.
		Assert.False(_levelManager.IsPreparingToLoadLevel());

		// The leaf has swung aside; the tap now lands on the doorway.
		Tap(OnScreen(new Vector3(1.5f, 0f, 3f)));
		Assert.True(_levelManager.IsPreparingToLoadLevel());
		Assert.Same(door.connectedLevelLoader.levelToLoad, _levelManager.GetLoadingLevelData());
		// The target keeps the doorway's x and z; y is what the loader reports for this door.
		Assert.Equal(new Vector3(1.5f, -2f, 3.5f), _levelManager.GetTargetPosition());
	}

	[Fact]
	public void J11_ADragFromTheDoorwayWalksInsteadOfEntering()
	{
		Door door = CorridorWithDoor<Door>();
		Tap(Leaf(door));
		EngineHost.RunSeconds(1f);
		Vector2 doorway = OnScreen(new Vector3(1.5f, 0f, 3f));
		Drag(doorway, doorway - new Vector2(400f, 0f));
		Assert.False(_levelManager.IsPreparingToLoadLevel());
		// A time above 0.52 is x above 0.4. The drag that starts on the doorway walks the player
		// and does not enter the room.
		Assert.True(_movement.GetPlayerSplineTime() > 0.52f);
	}

	[Fact]
	public void J11_ALevelLoadDoorLoadsOnTheFirstTap()
	{
		LevelLoadDoorOnOpen door = CorridorWithDoor<LevelLoadDoorOnOpen>();
		Tap(Leaf(door));
		// No wait follows the tap: this door type is expected to start loading at once.
		Assert.True(_levelManager.IsPreparingToLoadLevel());
		Assert.Same(door.connectedLevelLoader.levelToLoad, _levelManager.GetLoadingLevelData());
	}

	[Fact]
	public void J11_TheLobbyEntranceLoadsOnlyWhenTappedOpen()
	{
		LevelData title = Level("Title", LevelType.StartScreen);
		Corridor<LobbyAudioHub>(Level("Lobby", LevelType.Hub, 1));
		EntranceDoorLobby entrance = Door<EntranceDoorLobby>(1.5f, title);
		// The entrance's second leaf, one unit right of the door.
		Transform second = Child(entrance.gameObject, "SecondLeaf", Vector3.right).transform;
		entrance.secondaryHingeTransform = second;
		LobbyRoom(new DoorBase[0], entrance);
		Open();
		EngineHost.RunSeconds(0.5f);

		Tap(Leaf(entrance));
		EngineHost.RunSeconds(1f);
		Assert.True(entrance.IsOpen());
		// The first tap swings the second leaf to 20 degrees without loading.
		Assert.Equal(20f, second.localRotation.eulerAngles.y, 1);
		Assert.False(_levelManager.IsPreparingToLoadLevel());
		Tap(Leaf(entrance));
		// The second tap starts loading the title level right away.
		Assert.Same(title, _levelManager.GetLoadingLevelData());
		EngineHost.RunSeconds(0.2f);
		Assert.True(entrance.IsOpen());
		// While loading, the entrance stays open and its open angle limit has been raised past
		// 160.
		Assert.True(entrance.maxOpenAngle > 160f);
	}

	// ---- J12: walk-triggered animations and areas ----

	SimpleTriggerAnimation TriggerAt(float x)
	{
		GameObject prop = Root("Prop");
		prop.transform.position = new Vector3(x, 0f, 3f);
		Animation animation = prop.AddComponent<Animation>();
		AnimationClip clip = new AnimationClip { name = "Wobble", length = 5f };
		animation.AddClip(clip, clip.name);
		SimpleTriggerAnimation trigger = prop.AddComponent<SimpleTriggerAnimation>();
		// The prop plays Wobble with a sound once the player's spline time reaches the trigger
		// time.
		trigger.triggerAnimation = new SimpleTriggerAnimationClip
		{
			triggerType = SimpleTriggerAnimationClip.SimpleTriggerType.PlayerSplineTime,
			animationClip = clip,
			playType = SimpleTriggerAnimationClip.SimpleAnimationPlayType.Play,
			triggerSoundEffect = Sound<SAEffect>(0.1f, "wobble")
		};
		return trigger;
	}

	[Fact]
	public void J12_WalkingPastAPropPlaysItsAnimation()
	{
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Corridor));
		SimpleTriggerAnimation trigger = TriggerAt(3f);
		Room<LaboratoryCorridor>();
		Open();
		// A 100 px drag, too short to reach time 0.65.
		Drag(Right, new Vector2(1100f, 500f));
		EngineHost.RunSeconds(0.5f);
		Assert.False(trigger.animationRef.IsPlaying("Wobble"));
		// The trigger time is taken from the spline point nearest the prop: x 3 is time 0.65.
		Assert.Equal(0.65f, trigger.triggerAnimation.splineTriggerTime, 2);
		Drag(Right, Left);
		// Two full drags carry the player past x 3.
		Drag(Right, Left);
		EngineHost.RunSeconds(0.5f);
		Assert.True(_movement.GetPlayerSplineTime() > 0.65f);
		Assert.True(trigger.animationRef.IsPlaying("Wobble"));
		Assert.True(Played(trigger.triggerAnimation.triggerSoundEffect));
	}

	[Fact]
	public void J12_AnAreaReportsEnterUpdateAndExitOfItsAgents()
	{
		Corridor<LabCorridorAudioHub>(Level("LabCorridor", LevelType.Corridor));
		SplineExtensionEventArea area = Root("Area").AddComponent<SplineExtensionEventArea>();
		area.spline = _spline;
		area.startTime = 0.55f;
		// Times 0.55 to 0.6 are x 1 to 2.
		area.endTime = 0.6f;
		// The player and, off the rail beyond the radius, a bystander.
		Transform bystander = Root("Bystander").transform;
		bystander.position = new Vector3(1.5f, 0f, 3f);
		area.eventTriggerAgents = new[] { _character.transform, bystander };
		List<string> events = new List<string>();
		area.onEnter = new SplineExtensionEventAreaEvent();
		area.onUpdate = new SplineExtensionEventAreaEvent();
		area.onExit = new SplineExtensionEventAreaEvent();
		// The reported value is printed to one decimal, so the enter and exit events show where
		// the agent was.
		area.onEnter.AddListener((go, value) => events.Add("enter " + value.ToString("0.0")));
		area.onUpdate.AddListener((go, value) => events.Add("update"));
		area.onExit.AddListener((go, value) => events.Add("exit " + value.ToString("0.0")));
		Room<LaboratoryCorridor>();
		Open();
		Assert.Empty(events);
		Drag(Right, Left);
		Drag(Right, Left);
		EngineHost.RunSeconds(3f);
		// Past x 2, the player has gone beyond the area's end at time 0.6.
		Assert.True(_character.transform.position.x > 2f);
		Assert.StartsWith("enter 0.", events[0]);
		Assert.Contains("update", events);
		Assert.Equal("exit 1.0", events[events.Count - 1]);
		// Only one enter is recorded, so the bystander beside the rail never entered.
		Assert.Equal(1, events.FindAll(e => e.StartsWith("enter")).Count);
	}

	[Theory]
	[InlineData(false, 0.1f, 0f)]
	[InlineData(false, 0.3f, 0.5f)]
	[InlineData(false, 1.3f, 0f)]
	[InlineData(true, 1.3f, 0.5f)]
	[InlineData(true, -0.7f, 0.5f)]
	public void J12_AValueCurveCountsOnlyInsideItsRangeAndWrapsOnALoop(bool loop, float time, float value)
	{
		// A fresh spline, separate from the corridor scene.
		PlaygroundSpline spline = Make<PlaygroundSpline>();
		spline.Loop = loop;
		SplineExtensionValueCurve curve = spline.gameObject.AddComponent<SplineExtensionValueCurve>();
		curve.spline = spline;
		curve.startTime = 0.2f;
		curve.endTime = 0.4f;
		curve.valueCurve = Linear();
		// The curve runs over times 0.2 to 0.4. Time 0.3 is halfway, giving 0.5, while 0.1 is
		// outside and gives 0. Without a loop 1.3 is outside and gives 0; with a loop both 1.3 and
		// -0.7 wrap to 0.3 and give 0.5.
		Assert.Equal(value, curve.Evaluate(time), 3);
	}

	// ---- J13: achievement wall ----

	[Fact]
	public void J13_TheWallShowsTrophiesForCompletedAchievements()
	{
		Corridor<LobbyAudioHub>(Level("Lobby", LevelType.Hub, 1));
		LobbyRoom(new DoorBase[0], null);
		// The wall is its own root, not a child of the lobby.
		GameObject wall = Root("AchievementWall");
		AchievementObject[] slots = new AchievementObject[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject slot = Child(wall, "Slot" + i, Vector3.zero);
			slots[i] = slot.AddComponent<AchievementObject>();
			// Slot 0 stands for puzzleCube and slot 1 for puzzleTea.
			slots[i].achievementType = i == 0 ? Achievements.AchievementsList.puzzleCube : Achievements.AchievementsList.puzzleTea;
			slots[i].onAchievementEnabledObjects = new[] { Child(slot, "Trophy", Vector3.zero).transform };
			slots[i].onAchievementDisabledObjects = new[] { Child(slot, "Empty", Vector3.zero).transform };
			slots[i].toggleInteractionCollider = slot.AddComponent<BoxCollider>();
		}
		// Completed earlier in this session.
		Assert.NotNull(ApplicationDataManager.Instance);
		// Marked before Open, so the slots read the completed state when they wake.
		Achievements.SetAchievementCompleted(Achievements.AchievementsList.puzzleCube);
		Open();

		// The completed slot shows its trophy, hides its empty marker and enables its collider;
		// the other slot is expected to do the opposite.
		Assert.True(slots[0].onAchievementEnabledObjects[0].gameObject.activeSelf);
		Assert.False(slots[0].onAchievementDisabledObjects[0].gameObject.activeSelf);
		Assert.True(slots[0].toggleInteractionCollider.enabled);
		Assert.True(Achievements.IsAchievementActive(Achievements.AchievementsList.puzzleCube));
		Assert.False(slots[1].onAchievementEnabledObjects[0].gameObject.activeSelf);
		Assert.True(slots[1].onAchievementDisabledObjects[0].gameObject.activeSelf);
		Assert.False(slots[1].toggleInteractionCollider.enabled);
		Assert.False(Achievements.IsAchievementActive(Achievements.AchievementsList.puzzleTea));
	}

	// ---- J14: lobby clock ----

	LobbyClock Clock()
	{
		Corridor<LobbyAudioHub>(Level("Lobby", LevelType.Hub, 1));
		LobbyAudioHub hub = (LobbyAudioHub)_hub;
		hub.clockTick = Sound<SAEffect>(0.1f, "tick");
		hub.clockTock = Sound<SAEffect>(0.1f, "tock");
		hub.clockBellWindUp = Sound<SAEffect>(0.1f, "windUp");
		hub.clockOneBell = Sound<SAEffect>(0.1f, "bell");
		hub.clockClose = Sound<SAEffect>(0.1f, "close");
		LobbyRoom(new DoorBase[0], null);
		GameObject go = Root("Clock");
		go.transform.position = new Vector3(0f, 1f, 3f);
		LobbyClock clock = go.AddComponent<LobbyClock>();
		// The pendant hangs one unit below the clock.
		clock.pendant = Child(go, "Pendant", Vector3.down).transform;
		clock.swingCurve = Linear();
		clock.hoursPointers = new[] { Child(go, "Hours", Vector3.zero).transform };
		clock.minutesPointers = new[] { Child(go, "Minutes", Vector3.zero).transform };
		clock.cogs = new LobbyClock.ClockWorkCog[0];
		clock.openAnimation = Child(go, "Case", Vector3.zero).AddComponent<Animation>();
		clock.bellAnimation = Child(go, "Machinery", Vector3.zero).AddComponent<Animation>();
		// The clock plays these two clip names on its case animation.
		foreach (string name in new[] { "LobbyClockwork-OpenAnimation", "LobbyClockwork-CloseAnimation" })
		{
			clock.openAnimation.AddClip(new AnimationClip { name = name, length = 5f }, name);
		}
		GameObject face = Child(go, "Face", Vector3.zero);
		// The clock face is the clock's touchable part.
		clock.interactible = face.AddComponent<SimplePlayInteractible>();
		clock.interactible.touchCollider = face.AddComponent<BoxCollider>();
		clock.interactible.touchAnimation = new SimpleAnimationClip();
		clock.interactible.idleAnimationLoop = new SimpleAnimationClip();
		return clock;
	}

	[Fact]
	public void J14_TheClockShowsTheTimeAndTicksAndTocks()
	{
		LobbyClock clock = Clock();
		Open();
		EngineHost.RunSeconds(1f);
		TimeSpan before = DateTime.Now.TimeOfDay;
		EngineHost.Frame();
		TimeSpan after = DateTime.Now.TimeOfDay;
		float hours = clock.hoursPointers[0].localRotation.eulerAngles.z;
		float minutes = clock.minutesPointers[0].localRotation.eulerAngles.z;
		// The hour hand turns 30 degrees per hour and the minute hand 6 per minute; at 2.5 hours
		// the hour hand is at 75 degrees. The allowed error is 0.1 degree plus however far the
		// hands moved while the frame ran.
		Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 0f, hours), Quaternion.Euler(0f, 0f, (float)before.TotalHours * 30f)) <= 0.1f + (float)(after - before).TotalHours * 30f);
		Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 0f, minutes), Quaternion.Euler(0f, 0f, (float)before.TotalMinutes * 6f)) <= 0.1f + (float)(after - before).TotalMinutes * 6f);

		// The pendant swings at 4 rad/s: a tick at one end and a tock at the other.
		LobbyAudioHub hub = (LobbyAudioHub)_hub;
		// At 4 rad/s one swing takes 2π/4 ≈ 1.571 s, so 4.7 s holds 2.99 swings, which gives 3
		// ticks.
		Assert.Equal(3, CountPlays(hub.clockTick, 4.7f));
		Assert.True(Played(hub.clockTock));
		// The closed clock does not take touches.
		Assert.False(clock.interactible.enabled);
		Assert.False(clock.interactible.touchCollider.enabled);
	}

	[Theory]
	[InlineData(3)]
	[InlineData(1)]
	public void J14_OnTheHourTheOpenClockRingsItsBellsThenCloses(int bells)
	{
		LobbyClock clock = Clock();
		Open();
		// The state the hour change leaves (it comes from the system clock): the clock is open
		// with its bells pending.
		foreach ((string field, object value) in new (string, object)[] { ("_pendingBells", bells), ("_totalBells", bells), ("_pendingBellsTimer", 0.5f) })
		{
			// These private fields are reached by name. If one is renamed, GetField returns null
			// and SetValue throws.
			typeof(LobbyClock).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(clock, value);
		}
		// Enables the interactible, as an open clock has it.
		typeof(LobbyClock).GetMethod("SetInteractableEnabled", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(clock, new object[] { true });
		clock.openAnimation.Play("LobbyClockwork-OpenAnimation");

		LobbyAudioHub hub = (LobbyAudioHub)_hub;
		// All pending bells are expected to ring within bells + 0.2 seconds, while the clock stays
		// touchable.
		Assert.Equal(bells, CountPlays(hub.clockOneBell, bells + 0.2f));
		Assert.True(clock.interactible.enabled);
		// After the bells the clock closes once, turns touch off and plays its close animation.
		Assert.Equal(1, CountPlays(hub.clockClose, 3f));
		Assert.False(clock.interactible.enabled);
		Assert.False(clock.interactible.touchCollider.enabled);
		Assert.True(clock.openAnimation.IsPlaying("LobbyClockwork-CloseAnimation"));
		// No bells are left afterwards.
		Assert.Equal(0, CountPlays(hub.clockOneBell, 2f));
	}

	// ---- J15: basement elevator ----

	/// <summary>
	/// The lift door in the lobby wall at x 1.5 (its doorway leads to the elevator level), its call
	/// button to the right and the floor indicator above.
	/// </summary>
	BasementElevatorLobbyDoor Lift(LevelData elevatorLevel, out ElevatorIndicator indicator)
	{
		LobbyAudioHub hub = (LobbyAudioHub)_hub;
		hub.basementElevatorEngineLoop = Sound<SALoop>(0.1f, "engine");
		hub.basementElevatorButtonStart = Sound<SAEffect>(0.1f, "buttonIn");
		hub.basementElevatorButtonStop = Sound<SAEffect>(0.1f, "buttonOut");
		GameObject go = Root("LiftDoor");
		go.transform.position = new Vector3(1.5f, 0f, 3f);
		// Turned 180 degrees like the elevator in J10, so the local -0.5 z of the doorway lands at
		// world z 3.5, and the local x -1.2 of the button lands at x 2.7, right of the door.
		go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		BasementElevatorLobbyDoor door = go.AddComponent<BasementElevatorLobbyDoor>();
		door.leftDoorTransform = Child(go, "LeftLeaf", new Vector3(0.4f, 0f, 0f)).transform;
		door.rightDoorTransform = Child(go, "RightLeaf", new Vector3(-0.4f, 0f, 0f)).transform;
		// Both leaves take touches.
		door.interactionColliders = new Collider[2];
		for (int i = 0; i < 2; i++)
		{
			BoxCollider leaf = (i == 0 ? door.leftDoorTransform : door.rightDoorTransform).gameObject.AddComponent<BoxCollider>();
			leaf.size = new Vector3(0.8f, 2.5f, 0.1f);
			door.interactionColliders[i] = leaf;
		}
		door.openingCurve = Linear();
		door.elevatorProgressor = Linear(2f);
		// A constant 1 from 0 to 2, also reused for the sound's volume and pitch.
		door.elevatorDoorShakeMagnitude = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(2f, 1f));
		door.elevatorMovingSoundVolume = door.elevatorDoorShakeMagnitude;
		door.elevatorMovingSoundPitch = door.elevatorDoorShakeMagnitude;
		door.bellRingTime = 1.5f;
		GameObject doorway = Child(go, "Doorway", new Vector3(0f, 0f, -0.5f));
		doorway.AddComponent<BoxCollider>().size = new Vector3(1.6f, 2.5f, 0.1f);
		door.connectedLevelLoader = doorway.AddComponent<LevelLoaderCollider>();
		door.connectedLevelLoader.levelToLoad = elevatorLevel;
		door.connectedLevelLoader.requiredDoor = door;

		GameObject button = Child(go, "Button", new Vector3(-1.2f, 0f, 0.1f));
		door.button = new BasementElevatorLobbyDoorButton { buttonPivot = button.transform, activeColorGradiant = new Gradient(), activeColorAnimation = Linear(), pressCurve = Linear() };
		door.button.buttonCollider = button.AddComponent<BoxCollider>();
		door.button.buttonRenderer = button.AddComponent<MeshRenderer>();

		indicator = Child(go, "Indicator", new Vector3(0f, 1.8f, 0f)).AddComponent<ElevatorIndicator>();
		indicator.armPivot = Child(indicator.gameObject, "Arm", Vector3.zero).transform;
		indicator.elevatorIndicator = go;
		indicator.indicatorPosition = Linear();
		// The shake strength is zero throughout.
		indicator.shakeStrenght = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
		return door;
	}

	[Fact]
	public void J15_HoldingTheButtonCallsTheLiftWhichOpensOnArrival()
	{
		Corridor<LobbyAudioHub>(Level("Lobby", LevelType.Hub, 1));
		LevelData elevatorLevel = Level("BasementElevator", LevelType.MonsterRoom, 3);
		BasementElevatorLobbyDoor door = Lift(elevatorLevel, out ElevatorIndicator indicator);
		LobbyRoom(new DoorBase[] { door }, null);
		Open();
		EngineHost.RunSeconds(0.5f);
		// Before any call the indicator arm rests at 66 degrees.
		Assert.Equal(66f, indicator.armPivot.localRotation.eulerAngles.z, 1);

		Hold(OnScreen(door.button.buttonPivot.position), 0.2f);
		Assert.True(door.IsInMovement());
		// The bell plays when the call starts, and the doors stay shut while the lift moves.
		Assert.True(Played(_general.elevatorDoorBell));
		Assert.False(door.IsOpen());
		EngineHost.RunSeconds(0.8f);
		float arm = indicator.armPivot.localRotation.eulerAngles.z;
		// Partway through the trip the arm is between its start and 0.
		Assert.True(arm < 66f && arm > 0f, "arm " + arm);
		Assert.False(door.IsOpen());
		// 2.5 s after the hold the lift has arrived and opened fully.
		EngineHost.RunSeconds(1.5f);
		Assert.False(door.IsInMovement());
		Assert.True(door.IsOpen());
		Assert.Equal(1f, door.GetProgress());

		// Now the doorway leads into the lift.
		Tap(OnScreen(door.connectedLevelLoader.transform.position));
		Assert.Same(elevatorLevel, _levelManager.GetLoadingLevelData());
	}

	[Fact]
	public void J15_BackFromTheLiftTheDoorIsAlreadyAtTheLobby()
	{
		LevelData elevatorLevel = Level("BasementElevator", LevelType.MonsterRoom, 3);
		// The elevator level as previous makes this door the arrival door.
		Corridor<LobbyAudioHub>(Level("Lobby", LevelType.Hub, 1), elevatorLevel);
		BasementElevatorLobbyDoor door = Lift(elevatorLevel, out ElevatorIndicator indicator);
		LobbyRoom(new DoorBase[] { door }, null);
		Open();
		Assert.True(door.IsOpen());
		// The player is placed at the door's x, 1.5, which is time 0.575.
		Assert.Equal(1.5f, _character.transform.position.x, 2);
		EngineHost.RunSeconds(2f);
		Assert.Equal(0.4f, door.leftDoorTransform.localPosition.x, 3);
		// eulerAngles.z lies in 0 to 360, and DeltaAngle maps 294 to -66, the opposite end from
		// the 66 seen before a call.
		Assert.Equal(-66f, Mathf.DeltaAngle(0f, indicator.armPivot.localRotation.eulerAngles.z), 1);

		// The button now just opens the doors: no call, no bell.
		Hold(OnScreen(door.button.buttonPivot.position), 0.2f);
		EngineHost.RunSeconds(1f);
		Assert.True(door.IsOpen());
		Assert.False(door.IsInMovement());
		Assert.False(Played(_general.elevatorDoorBell));
	}

	[Fact]
	public void J15_TouchingTheDoorBeforeTheLiftCameCallsItAndWalks()
	{
		Corridor<LobbyAudioHub>(Level("Lobby", LevelType.Hub, 1));
		BasementElevatorLobbyDoor door = Lift(Level("BasementElevator", LevelType.MonsterRoom, 3), out _);
		LobbyRoom(new DoorBase[] { door }, null);
		Open();
		EngineHost.RunSeconds(0.5f);
		Vector2 leaf = OnScreen(door.leftDoorTransform.position);
		// A drag that starts on a leaf both calls the lift and walks: time above 0.52 is x above
		// 0.4.
		Drag(leaf, leaf - new Vector2(400f, 0f));
		Assert.True(door.IsInMovement());
		Assert.True(_movement.GetPlayerSplineTime() > 0.52f);
		Assert.False(door.IsOpen());
	}
}
