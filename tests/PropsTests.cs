/*
 * Drives corridor props, ambience and the basement lift end to end. Each test builds a scene
 * through Scene or LiftScene, lets it wake and run its fade-in, then presses, drags and lifts at
 * screen points that At projects from world positions through the main camera. Results are read
 * back from the engine: Playing and LoopVolume scan the AudioSources under SimplyAudio, transforms
 * give angles and heights, and reflection reaches private state such as the rail movement's
 * followed touches and LevelManager's previous level. The fields below belong to the scene being
 * built and are set at the start of every Scene call, so helpers that use them work only from
 * inside fill or after Scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Corridor props, ambience and the basement elevator (J16–J22): each test builds the parts of a
/// room's scene that the job's code reads, then drives frames and touches through the engine.
/// </summary>
public class PropsTests : GameTest
{
	private Camera _camera;
	private SimplyAudio _audio;
	/// <summary>
	/// Created inactive, so everything Add puts under it stays asleep until Scene activates it; Add
	/// uses it as the default parent.
	/// </summary>
	private GameObject _root;
	private Game _game;

	/// <summary>
	/// A room scene: the Game root on a room of type T (with its audio hubs), the LevelManager and
	/// the fade overlay and back button it drives, SimplyTouch, SimplyAudio and the main camera at
	/// the origin looking along +z. fill sets the room's fields and builds the job's objects while
	/// the scene is still asleep; all of it wakes together, as a loaded scene does.
	/// </summary>
	private T Scene<T, THub>(Action<T, THub> fill = null, LevelType type = LevelType.Hub, float fade = 0.05f) where T : Room where THub : SceneAudioHub
	{
		// The prefab is registered under this name before any scene object exists, so it is in
		// place before anything wakes.
		EngineHost.RegisterResource("MysteryLockFilterManager", EngineHost.NewPrefab("MysteryLockFilterManager"));
		_root = Inactive("Scene");
		_camera = Add<Camera>("Camera");
		Add<SimplyTouch>("SimplyTouch");
		_audio = Add<SimplyAudio>("SimplyAudio");
		// The only level LevelManager is given. The arguments set its type and fade time, so
		// corridor and lift scenes differ here only in those two.
		LevelData level = ScriptableObject.CreateInstance<LevelData>();
		level.levelName = "Test";
		level.levelType = type;
		level.transitionTime = fade;
		level.backButtonType = BackButtonType.Hidden;
		Add<LevelManager>("LevelManager").levels = new[] { level };
		SceneGUI gui = Add<SceneGUI>("SceneGUI");
		gui.overlayGui = Add<OverlayGUI>("Overlay");
		gui.overlayGui.gameObject.AddComponent<MeshRenderer>();
		gui.backButton = Add<UiAnimationCurveButton>("BackButton");
		gui.backButton.buttonTransform = gui.backButton.transform;
		// An AnimationCurve with no keys evaluates to 0 at every time, so the back button's idling
		// reads a flat 0.
		gui.backButton.idlingCurve = new AnimationCurve();
		gui.backButton.gameObject.AddComponent<BoxCollider>();
		gui.backButton.gameObject.AddComponent<MeshRenderer>();
		THub hub = Add<THub>("AudioHub");
		// The general hub sits on the same object as the typed hub; fill sets its lurker, eye and
		// window sounds.
		hub.general = hub.gameObject.AddComponent<AudioHub>();
		T room = Add<T>("Room");
		room.audioHub = hub;
		_game = Add<Game>("Game");
		_game.currentRoom = room;
		_game.mainCamera = _camera;
		_game.sceneGui = gui;
		// fill gets the room and hub as the caller's own types, so it can set subclass fields such
		// as a kitchen hub's fridge sound.
		fill?.Invoke(room, hub);
		// With the default fade of 0.05 the scene then runs 0.15 + 0.05 = 0.2 s before Scene
		// returns. The lab music test passes 1, which makes 1.15 s.
		_root.SetActive(true);
		// Start, then LevelManager's fade-in (which keeps doors and ambience waiting) runs out.
		EngineHost.RunSeconds(0.15f + fade);
		return room;
	}

	private T Add<T>(string name, Transform parent = null) where T : Component
	{
		return Child(parent ?? _root.transform, name).AddComponent<T>();
	}

	private Vector2 At(Vector3 world)
	{
		// Screen pixel of a world point, with z dropped. With the camera at the origin looking
		// along +z, a 60° field of view and a 1920×1080 screen, (0, 0, 5) lands at (960, 540) and
		// (−2.5, 0, 5) near x 492.
		return _camera.WorldToScreenPoint(world);
	}

	/// <summary>How many sources play one of the effect's clips now.</summary>
	private int Playing(SAEffect effect)
	{
		// The AudioSource used here stops reporting isPlaying once Time.time passes a non-looping
		// clip's length. A count of 0 therefore means nothing of this effect is still sounding,
		// not that it never played.
		return _audio.GetComponentsInChildren<SASource>().Count(s => s.Source.isPlaying && effect.Clips.Contains(s.Source.clip));
	}

	/// <summary>Volume of the source that plays the loop, or -1 when none does.</summary>
	private float LoopVolume(SALoop loop)
	{
		// −1 lies outside any volume, so an assertion can tell a loop that is not playing from one
		// playing at volume 0.
		SASource source = _audio.GetComponentsInChildren<SASource>().FirstOrDefault(s => s.PlayingLoop && s.CurrentLoop == loop);
		return source == null ? -1f : source.Source.volume;
	}

	/// <summary>The player: a Character whose rail movement takes the drags props hand over.</summary>
	private MovementControllerRail Player(out Character character)
	{
		character = Add<Character>("Player");
		MovementControllerRail movement = character.gameObject.AddComponent<MovementControllerRail>();
		// It stands still: walking itself (rails and splines) is another job's.
		movement.canMove = false;
		character.movement = movement;
		_game.character = character;
		return movement;
	}

	private static int Following(MovementControllerRail movement)
	{
		// Counts the private list of touches the rail movement follows; 1 means a touch was handed
		// over to walking. If the field is renamed, GetField returns null and GetValue throws, so
		// the helper fails at once.
		return ((List<STTouch>)typeof(MovementControllerRail).GetField("_activeTouches", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(movement)).Count;
	}

	/// <summary>A tappable prop at (x, y, 5) with a unit box collider.</summary>
	private T Prop<T>(float x = 0f, float y = 0f) where T : Component
	{
		T prop = Add<T>(typeof(T).Name);
		// Depth 5 keeps props in front of the camera. At that depth the 1920 pixels span 2·5·tan
		// 30°·16/9 ≈ 10.26 units, about 187 pixels per unit.
		prop.transform.position = new Vector3(x, y, 5f);
		// A touch's ray hits this collider. A unit box centred at z 5 shows its front face at z
		// 4.5.
		prop.gameObject.AddComponent<BoxCollider>();
		return prop;
	}

	[Fact]
	public void J16_TapPlaysThePropAndADragGoesToWalking()
	{
		SimplePlayInteractible prop = null;
		MovementControllerRail walking = null;
		SAEffect squeak = Sound<SAEffect>(0.05f);
		Scene<Corridor, SceneAudioHub>((room, hub) =>
		{
			walking = Player(out _);
			prop = Prop<SimplePlayInteractible>();
			// The 0.5 s touch clip sets how long the prop refuses a new press below.
			prop.gameObject.AddComponent<Animation>().AddClip(new AnimationClip { name = "Touch", length = 0.5f }, "Touch");
			prop.touchAnimation = new SimpleAnimationClip();
			prop.idleAnimationLoop = new SimpleAnimationClip();
			prop.soundEffect = squeak;
			prop.particles = Add<ParticleSystem>("Dust");
		});
		// The prop at (0, 0, 5) projects to the screen centre, (960, 540).
		Vector2 at = At(prop.transform.position);

		// The press alone, before any lift, starts the clip, the squeak and the dust.
		Press(at);
		Assert.True(prop.animationRef.IsPlaying("Touch"));
		Assert.Equal(1, Playing(squeak));
		Assert.True(prop.particles.isPlaying);
		Lift(at);

		// Within the touch clip a non-spammable prop refuses the press; after it, it plays again.
		EngineHost.RunSeconds(0.2f);
		// 0.2 s after the first press, inside the 0.5 s clip, the press is refused and no squeak
		// sounds.
		Press(at);
		Assert.Equal(0, Playing(squeak));
		Lift(at);
		EngineHost.RunSeconds(0.5f);
		// 0.7 s after the first press the clip has run out, so this press plays again.
		Press(at);
		Assert.Equal(1, Playing(squeak));

		// Moving the finger a tenth of the screen hands the touch to walking.
		EngineHost.SetTouches(Finger(at + new Vector2(200f, 0f), TouchPhase.Moved));
		// One frame is enough for the hand-over. The 200 pixels are about 10% of the 1920-pixel
		// width and about 1.07 units at depth 5.
		EngineHost.Frame();
		Assert.Equal(1, Following(walking));
		Lift(at);

		// A press beside the prop leaves it alone.
		EngineHost.RunSeconds(1f);
		// 300 pixels is about 1.6 units right of the prop's centre, well outside its unit box.
		Press(at + new Vector2(300f, 0f));
		Assert.Equal(0, Playing(squeak));
		Assert.False(prop.animationRef.IsPlaying("Touch"));
	}

	[Fact]
	public void J16_SpinDampsLinearlyRefusesTapsWhileTurningAndTriggersOnce()
	{
		SimpleRotateInteractible fan = null;
		SimpleTriggerInteractibleAnim trigger = null;
		AnimationClip flap = new AnimationClip { name = "Flap", length = 0.5f };
		Scene<Corridor, SceneAudioHub>((room, hub) =>
		{
			fan = Prop<SimpleRotateInteractible>();
			// The asserts below read this kick as 200°/s, losing 100°/s². Each 100°/s is
			// normalized to 0.1, so a fresh kick reads 0.2.
			fan.velocityOnTouch = new Vector2(200f, 200f);
			trigger = Add<SimpleTriggerInteractibleAnim>("Flap");
			trigger.gameObject.AddComponent<Animation>().AddClip(flap, "Flap");
			trigger.triggerClip = flap;
			// Linking the trigger makes the first spin play Flap. The end of the test checks that
			// a later kick does not play it again.
			fan.triggerInteractible = new SimpleTriggerInteractible[] { trigger };
		});
		Vector2 at = At(fan.transform.position);

		Tap(at);
		Animation animation = trigger.GetComponent<Animation>();
		Assert.True(animation.IsPlaying("Flap"));
		EngineHost.RunSeconds(1f);
		// 200°/s less 100°/s²: half the kick is left after a second.
		Assert.Equal(0.1f, fan.GetNormalizedAngularVelocity(), 1);
		// Taps during the spin are refused: the reading keeps falling to 0.09 instead of jumping
		// back to 0.2.
		Tap(at);
		Assert.Equal(0.09f, fan.GetNormalizedAngularVelocity(), 1);

		// 2.5 s after the kick the spin is over, since 200 − 100·2 reaches 0 at 2 s.
		EngineHost.RunSeconds(1.5f);
		Assert.Equal(0f, fan.GetNormalizedAngularVelocity());
		// The spin turned 200·2 − 50·2² = 200° in all. Quaternion.Angle never exceeds 180, so one
		// such turn about a single axis reads 160, and the range accepts both readings.
		float restAngle = Quaternion.Angle(Quaternion.identity, fan.transform.localRotation);
		Assert.InRange(restAngle, 160f, 200f);
		// Flap is stopped by hand, so a replay on the next kick would show in the last assertion.
		animation.Stop();
		Tap(at);
		Assert.Equal(0.2f, fan.GetNormalizedAngularVelocity(), 1);
		Assert.False(animation.IsPlaying("Flap"));
	}

	private SimpleLurkerManager Lurkers(MovementControllerRail walking)
	{
		SimpleLurkerManager manager = Add<SimpleLurkerManager>("Lurkers");
		manager.playerMovement = walking;
		// The same single linear curve serves every appear and disappear list. Equal ends in
		// showWaitTime give the wait back to the surface no spread.
		manager.appearCurves = manager.disappearCurves = manager.spiderAppearCurves = manager.spiderDisappearCurves = new[] { Linear() };
		manager.showWaitTime = new Vector2(1f, 1f);
		return manager;
	}

	/// <summary>A lurker at (x, 0, 5) that hides one unit down.</summary>
	private SimpleLurker Lurker(float x, SimpleLurker.LurkerType type)
	{
		SimpleLurker lurker = Add<SimpleLurker>("Lurker");
		lurker.transform.position = new Vector3(x, 0f, 5f);
		lurker.lurkerType = type;
		// The lurker hides one unit below its spot: the asserts expect y −1 while hidden and 0
		// while shown.
		lurker.hiddenPosition = Vector3.down;
		lurker.antennas = new SimpleLurker.LurkerAntenna[0];
		lurker.eyes = new SimpleLurker.LurkerEye[0];
		return lurker;
	}

	[Fact]
	public void J17_APressNearALurkerHidesItUntilItCreepsBack()
	{
		SimpleLurker runner = null;
		SimpleLurker spider = null;
		SALoop run = Sound<SALoop>();
		SAEffect hide = Sound<SAEffect>();
		Scene<Corridor, SceneAudioHub>((room, hub) =>
		{
			Lurkers(Player(out _));
			runner = Lurker(-2.5f, SimpleLurker.LurkerType.Runner);
			spider = Lurker(2.5f, SimpleLurker.LurkerType.Spider);
			hub.general.lurkerRun = run;
			hub.general.lurkerSpiderHide = hide;
		});
		// The runner projects near x 492. 150 pixels to the right is about 0.8 units off it, close
		// enough to hide it, while the spider at x 2.5 is about 4.2 units from the press and
		// stays.
		Vector2 near = At(runner.transform.position) + new Vector2(150f, 0f);

		Tap(near);
		EngineHost.RunSeconds(0.6f);
		// 0.6 s after the tap the runner is fully down and the spider untouched.
		Assert.Equal(new Vector3(-2.5f, -1f, 5f), runner.transform.position);
		Assert.Equal(new Vector3(2.5f, 0f, 5f), spider.transform.position);

		// Back after the show wait, running (and heard) on the way up.
		EngineHost.RunSeconds(1.5f);
		// 2.1 s after the tap the runner is partway up, and the run loop plays at 0.2–0.25.
		Assert.InRange(runner.transform.position.y, -0.9f, -0.1f);
		Assert.InRange(LoopVolume(run), 0.2f, 0.25f);
		EngineHost.RunSeconds(0.6f);
		// By 2.7 s the runner is fully back at y 0.
		Assert.Equal(new Vector3(-2.5f, 0f, 5f), runner.transform.position);

		// A spider in view squeaks as it hides; a press half the screen above hides nothing.
		Tap(At(spider.transform.position));
		Assert.Equal(1, Playing(hide));
		EngineHost.RunSeconds(0.6f);
		// 500 pixels up is about 2.7 units at depth 5 (1080 pixels span about 5.77 units), too far
		// from either lurker.
		Tap(At(runner.transform.position) + new Vector2(0f, 500f));
		EngineHost.RunSeconds(0.6f);
		Assert.Equal(new Vector3(-2.5f, 0f, 5f), runner.transform.position);
	}

	[Fact]
	public void J17_APressBeforeAnyLurkerIsThereIsLetThrough()
	{
		Scene<Corridor, SceneAudioHub>((room, hub) => Lurkers(Player(out _)));
		// There is no assertion: the test passes if a tap at (100, 100) throws nothing while no
		// lurker is in the scene.
		Tap(new Vector2(100f, 100f));
	}

	[Fact]
	public void J17_AWatchedLurkerHidesOnceThePlayerWalksAndReturnsWhenHeStops()
	{
		SimpleLurker lurker = null;
		MovementControllerRail walking = null;
		Scene<Corridor, SceneAudioHub>((room, hub) =>
		{
			hub.general.lurkerRun = Sound<SALoop>();
			walking = Player(out _);
			// Unlike Player's default, this player can move, so a drag advances it along the rail
			// at the constant magnitude 1.
			walking.canMove = true;
			walking.movementMagnitudeCurve = Constant(1f);
			Add<RailManager>("Rails");
			Rail rail = Add<Rail>("Rail");
			// The rail's path is a straight line along x, from −10 to 10, through four points.
			Add<PlaygroundSplines.PlaygroundSpline>("Path", rail.transform).points = new List<Vector3> { new Vector3(-10f, 0f, 0f), new Vector3(-5f, 0f, 0f), new Vector3(5f, 0f, 0f), new Vector3(10f, 0f, 0f) };
			// hideWaitTime (0.5, 0.5): after half a second of being watched, the lurker is ready
			// to hide once the player walks.
			Lurkers(walking).hideWaitTime = new Vector2(0.5f, 0.5f);
			lurker = Lurker(0f, SimpleLurker.LurkerType.Runner);
		});

		// Watched past the hide wait, it stays while the player stands still.
		EngineHost.RunSeconds(1f);
		// After 1 s of being watched, the lurker is still up because the player has not moved.
		Assert.Equal(0f, lurker.transform.position.y);
		float before = walking.GetPlayerSplineTime();
		// The drag runs 400 pixels right to left along y 200, away from the screen centre where
		// the lurker projects.
		Drag(new Vector2(1500f, 200f), new Vector2(1100f, 200f));
		Assert.True(walking.GetPlayerSplineTime() > before);
		EngineHost.RunSeconds(0.6f);
		// 0.6 s after the walk the lurker has sunk to y −1.
		Assert.Equal(-1f, lurker.transform.position.y);
		// After 3 s of standing still it is back at y 0.
		EngineHost.RunSeconds(3f);
		Assert.Equal(0f, lurker.transform.position.y);
	}

	[Fact]
	public void J17_TouchedWallEyesCloseSinkAndComeBack()
	{
		BasementElevatorEyes[] eyes = null;
		SAEffect squelch = Sound<SAEffect>();
		Scene<Room, SceneAudioHub>((room, hub) =>
		{
			hub.general.wallEyes = squelch;
			GameObject prefab = EngineHost.NewPrefab("Eyes");
			prefab.AddComponent<BoxCollider>();
			BasementElevatorEyes pair = prefab.AddComponent<BasementElevatorEyes>();
			Transform eye = new GameObject("Eye").transform;
			eye.SetParent(prefab.transform, false);
			eye.gameObject.AddComponent<MeshRenderer>();
			pair.eyes = new[] { eye };
			pair.eyesMaterial = new Material((Shader)null);
			pair.blinkWaitVariation = new Vector2(60f, 60f);
			pair.blinkHideTime = 0.2f;
			// The hide curve runs from 1 to 0, the eye's vertical scale when closed.
			pair.blinkHideCurve = Linear(1f, 1f, 0f);
			pair.blinkInTime = new Vector2(0.2f, 0.2f);
			pair.blinkInCurve = Linear();
			// Hide and reveal take 0.3 s each with 1 s hidden between them, 1.6 s in all. The
			// waits below bracket this: 0.4 s after the tap the pair is down, and 1.8 s after it
			// the pair is back.
			pair.hideMotionTime = pair.revealMotionTime = 0.3f;
			pair.hideCurve = pair.revealCurve = Linear();
			pair.hideTime = new Vector2(1f, 1f);
			BasementElevatorEyesSpawner spawner = Add<BasementElevatorEyesSpawner>("Spawner");
			spawner.eyesPrefab = pair;
			// The spawner's own transform parents the two spawn points below, at x −1 and 1, and
			// one pair of eyes is expected at each.
			spawner.eyesSpawnPontsParent = spawner.transform;
			Add<Transform>("Point", spawner.transform).position = new Vector3(-1f, 0f, 5f);
			Add<Transform>("Point", spawner.transform).position = new Vector3(1f, 0f, 5f);
		});
		// The eyes are searched for after the scene wakes, because the spawner creates them from
		// the prefab then.
		eyes = UnityEngine.Object.FindObjectsOfType<BasementElevatorEyes>();
		// Off the origin, where a disabled collider's empty bounds sit.
		_camera.transform.position = new Vector3(0f, 0f, -1f);
		Assert.Equal(2, eyes.Length);
		BasementElevatorEyes left = eyes.Single(e => e.transform.position.x < 0f);
		BasementElevatorEyes right = eyes.Single(e => e.transform.position.x > 0f);

		// A tap on the left pair squelches, closes its eye, sinks it one unit and turns off its
		// collider. The right pair is untouched.
		Tap(At(left.transform.position));
		Assert.Equal(1, Playing(squelch));
		EngineHost.RunSeconds(0.4f);
		Assert.Equal(0f, left.eyes[0].localScale.y);
		Assert.Equal(-1f, left.transform.localPosition.y, 3);
		Assert.False(left.GetComponent<Collider>().enabled);
		Assert.Equal(1f, right.eyes[0].localScale.y);
		// The sunk pair's collider is off, so this tap adds no second squelch; the count stays at
		// one.
		Tap(At(left.transform.position));
		Assert.Equal(1, Playing(squelch));

		EngineHost.RunSeconds(1.4f);
		Assert.Equal(Vector3.zero, left.transform.localPosition);
		Assert.Equal(1f, left.eyes[0].localScale.y, 3);
		Assert.True(left.GetComponent<Collider>().enabled);
	}

	/// <summary>The lab corridor's jungle: one flower at (0, 0, 5) with note spheres at x -1 and 1.</summary>
	private JungleFlowerManager Jungle(SAEffect[] notes, params string[] names)
	{
		JungleFlowerManager jungle = Add<JungleFlowerManager>("Jungle");
		jungle.soundEffectsOnTouch = notes;
		jungle.particlesOnTouch = Add<ParticleSystem>("Sparks");
		jungle.pollenOnTouch = Add<ParticleSystem>("Pollen");
		jungle.window = Add<OpenCloseInteractible>("Window");
		jungle.window.interactionColliders = new Collider[0];
		JungleFlower flower = Add<JungleFlower>("Flower");
		flower.transform.position = new Vector3(0f, 0f, 5f);
		flower.notes = names;
		// Each sphere collider is one bloom. Centres i·2 − 1 give x −1 for colliders[0] and 1 for
		// colliders[1], matched in order to the note names.
		flower.colliders = new Collider[2];
		for (int i = 0; i < 2; i++)
		{
			SphereCollider bloom = flower.gameObject.AddComponent<SphereCollider>();
			bloom.center = new Vector3(i * 2f - 1f, 0f, 0f);
			flower.colliders[i] = bloom;
		}
		jungle.jungleFlowers = new[] { flower };
		return jungle;
	}

	[Fact]
	public void J18_FlowersPlayTheirNotesAndTheTreeReactsOnceItIsFree()
	{
		// Six note effects. The left bloom's E4 is expected to play the one at index 4.
		SAEffect[] notes = Enumerable.Range(0, 6).Select(i => Sound<SAEffect>(0.05f)).ToArray();
		SAEffect creak = Sound<SAEffect>(0.05f);
		JungleFlowerManager jungle = null;
		TreeMonsterAnimation tree = null;
		Transform head = null;
		AnimationClip wave = new AnimationClip { name = "Wave", length = 1f };
		AnimationClip climb = new AnimationClip { name = "Climb", length = 1f };
		AnimationClip sway = new AnimationClip { name = "Sway", length = 1f };
		Scene<LaboratoryCorridor, LabCorridorAudioHub>((room, hub) =>
		{
			room.playerCharacter = Player(out _).GetComponent<Character>();
			jungle = Jungle(notes, "E4", "H2");
			// The tree stands at (0, 2, 5), above the flower.
			TreeMonster monster = Prop<TreeMonster>(0f, 2f);
			tree = monster.gameObject.AddComponent<TreeMonsterAnimation>();
			tree._soundEffect = creak;
			head = Add<Transform>("Head", monster.transform);
			monster.monsterLookAt = new MonsterLookAt { MonsterHeadPosition = head };
			// Both tangents equal the chord's slope, 360° over 4 units = 90, so the Hermite
			// segment is a straight line: 0 at 0, ±180 at ±2, 90° per unit.
			AnimationCurve turn = new AnimationCurve(new Keyframe(-2f, -180f, 90f, 90f), new Keyframe(2f, 180f, 90f, 90f));
			monster.monsterLookAt.LookAtJoints = new[] { new MonsterLookAt.LookAtJoint { joint = head, horizontalTurnCurve = turn, verticalTurnCurve = turn } };
			Animation body = monster.gameObject.AddComponent<Animation>();
			tree.animOnTouch = wave;
			tree.animClimb = climb;
			tree.animIdle = wave;
			foreach (AnimationClip clip in new[] { wave, climb })
			{
				body.AddClip(clip, clip.name);
			}
			tree.treeAnimation = Add<Animation>("Branches", monster.transform);
			tree.treeAnimation.AddClip(sway, sway.name);
			tree.treeAnimOnTouch = sway;
			tree.treeBranchMixTransform = tree.treeAnimation.transform;
		});

		// Pressing the left bloom at (−1, 0, 5) also moves the sparks to that point.
		Press(At(new Vector3(-1f, 0f, 5f)));
		Assert.Equal(1, Playing(notes[4]));
		Assert.Equal(new Vector3(-1f, 0f, 5f), jungle.particlesOnTouch.transform.position);
		Assert.True(jungle.particlesOnTouch.isPlaying);
		Lift(Vector2.zero);
		// A note name the table does not know plays the first note.
		Press(At(new Vector3(1f, 0f, 5f)));
		Assert.Equal(1, Playing(notes[0]));
		Lift(Vector2.zero);

		// The tree watches the player, waves and creaks when tapped, and ignores taps until it has
		// climbed back.
		Assert.NotEqual(Quaternion.identity, head.rotation);
		Vector2 atTree = At(tree.transform.position);
		Press(atTree);
		Assert.True(tree.animationRef.IsPlaying("Wave"));
		Assert.True(tree.treeAnimation.IsPlaying("Sway"));
		Assert.Equal(1, Playing(creak));
		Lift(atTree);
		// One second later the tree has not climbed back, so it ignores the press and does not
		// creak.
		EngineHost.RunSeconds(1f);
		Press(atTree);
		Assert.Equal(0, Playing(creak));
		Lift(atTree);
		// After 6 s more it takes taps again.
		EngineHost.RunSeconds(6f);
		Press(atTree);
		Assert.Equal(1, Playing(creak));
	}

	private KitchenDrawer Drawer(float x, float y)
	{
		KitchenDrawer drawer = Prop<KitchenDrawer>(x, y);
		drawer.touchCollider = drawer.GetComponent<Collider>();
		drawer.animationPivot = Add<Transform>("Pivot", drawer.transform);
		drawer.openCurve = Linear(0.5f, 0f, 90f);
		drawer.closeCurve = Linear(0.5f, 90f, 0f);
		// The distance curve turns finger travel into angle; the hold test expects half a unit of
		// travel to read as 45°.
		drawer.touchDistanceToAngleCurve = Linear(1f, 0f, 90f);
		return drawer;
	}

	private static float Angle(Transform pivot)
	{
		return Quaternion.Angle(Quaternion.identity, pivot.localRotation);
	}

	[Fact]
	public void J19_CutleryClinksTheFridgeOpensAndTheDrawerToggles()
	{
		KitchenCorridorAudioHub sounds = null;
		HangingPhysObjectsGroup cutlery = null;
		Door fridge = null;
		KitchenDrawer drawer = null;
		Scene<KitchenCorridor, KitchenCorridorAudioHub>((room, hub) =>
		{
			sounds = hub;
			hub.cuttleryEffect = Sound<SAEffect>();
			hub.fridgeOpen = Sound<SAEffect>();
			cutlery = Prop<HangingPhysObjectsGroup>(-3f, 1f);
			cutlery.touchAreaCollider = cutlery.GetComponent<Collider>();
			// The mover is a separate sphere with a Rigidbody. The asserts expect it enabled only
			// while the finger is down.
			cutlery.touchMoveCollider = Add<SphereCollider>("Mover");
			cutlery.touchMoveCollider.gameObject.AddComponent<Rigidbody>();
			cutlery.touchMover = cutlery.touchMoveCollider.transform;
			HangingPhysObj spoon = Add<HangingPhysObj>("Spoon");
			spoon.hangObjRigidbody = spoon.gameObject.AddComponent<Rigidbody>();
			cutlery.physObjects = new[] { spoon };
			fridge = Prop<Door>(3f, 1f);
			// Typed as a fridge door, which the test expects to sound 0.1 s after the tap and to
			// settle at 160°.
			fridge.doorType = DoorBase.DoorType.FRIDGEDOOR;
			fridge.interactionColliders = new[] { fridge.GetComponent<Collider>() };
			fridge.hingeTransform = Add<Transform>("Hinge", fridge.transform);
			fridge.openingCurve = Linear();
			drawer = Drawer(1f, -1f);
		});

		// The ray from the camera toward (−3, 1, 5) meets the box's front face, z 4.5, at t =
		// 4.5/5 = 0.9, which gives (−2.7, 0.9, 4.5) for the mover.
		Press(At(new Vector3(-3f, 1f, 5f)));
		Assert.Equal(1, Playing(sounds.cuttleryEffect));
		Assert.True(cutlery.touchMoveCollider.enabled);
		// The mover sits where the ray meets the front of the touch area.
		Near(new Vector3(-2.7f, 0.9f, 4.5f), cutlery.touchMover.position, 1e-3f);
		Lift(Vector2.zero);
		Assert.False(cutlery.touchMoveCollider.enabled);

		Tap(At(fridge.transform.position));
		EngineHost.RunSeconds(0.1f);
		Assert.Equal(1, Playing(sounds.fridgeOpen));
		EngineHost.RunSeconds(2f);
		Assert.Equal(160f, Angle(fridge.hingeTransform), 1);

		Vector2 atDrawer = At(drawer.transform.position);
		// Two taps toggle the drawer: open to 90° within the 0.5 s curve, then closed to 0.
		Tap(atDrawer);
		EngineHost.RunSeconds(0.6f);
		Assert.Equal(90f, Angle(drawer.animationPivot), 1);
		Tap(atDrawer);
		EngineHost.RunSeconds(0.6f);
		Assert.Equal(0f, Angle(drawer.animationPivot), 1);
	}

	[Fact]
	public void J19_ADrawerFollowsAHeldFingerAndTogglesOnlyOnTapOrSwipe()
	{
		KitchenDrawer drawer = null;
		Scene<KitchenCorridor, KitchenCorridorAudioHub>((room, hub) => drawer = Drawer(0f, 0f));
		Vector2 at = At(drawer.transform.position);

		// Held past the tap time and moved half a unit: the drawer follows, then stays put.
		Press(at);
		// 0.4 s of holding puts the touch past a tap.
		EngineHost.RunSeconds(0.4f);
		// 94 pixels right is about 0.5 units at depth 5 (94 / 187).
		EngineHost.SetTouches(Finger(at + new Vector2(94f, 0f), TouchPhase.Moved));
		EngineHost.Frame();
		Assert.Equal(45f, Angle(drawer.animationPivot), 0);
		Lift(at);
		// After a slow, short move the release is neither a tap nor a swipe, so the drawer stays
		// at 45°.
		EngineHost.RunSeconds(0.6f);
		Assert.Equal(45f, Angle(drawer.animationPivot), 0);

		// A slow swipe of a fifth of the screen still toggles it open.
		Press(at);
		EngineHost.RunSeconds(0.4f);
		// 220 pixels is about a fifth of the 1080-pixel height, about 1.18 units.
		EngineHost.SetTouches(Finger(at + new Vector2(-220f, 0f), TouchPhase.Moved));
		EngineHost.Frame();
		Lift(at + new Vector2(-220f, 0f));
		EngineHost.RunSeconds(0.6f);
		Assert.Equal(90f, Angle(drawer.animationPivot), 1);
	}

	private PlaygroundSplines.PlaygroundSpline Arc(Vector3 from, Vector3 to)
	{
		PlaygroundSplines.PlaygroundSpline spline = Add<PlaygroundSplines.PlaygroundSpline>("Arc");
		// The four points are the two ends and a point one unit above each.
		spline.points = new List<Vector3> { from, from + Vector3.up, to + Vector3.up, to };
		return spline;
	}

	[Fact]
	public void J19_PotsJumpAndTheStewPotFlingsItsIngredients()
	{
		TapPotWithLid lidPot = null;
		TapPotWithObjects stewPot = null;
		SAEffect bang = Sound<SAEffect>(0.05f);
		SAEffect voice = Sound<SAEffect>(0.05f);
		SAEffect splash = Sound<SAEffect>(0.05f);
		Scene<KitchenCorridor, KitchenCorridorAudioHub>((room, hub) =>
		{
			// Flat tangents make a hump: 0 at 0, 1 at 0.5, 0 at 1. At 0.25 the Hermite weights are
			// 0.5 and 0.5, so the value is 0.5·0 + 0.5·1 = 0.5.
			AnimationCurve hump = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
			lidPot = Prop<TapPotWithLid>(-2f);
			lidPot.soundEffect = bang;
			lidPot.potTransform = lidPot.transform;
			lidPot.potJumpCurve = lidPot.lidJumpCurve = hump;
			lidPot.lidTransform = Add<Transform>("Lid", lidPot.transform);
			stewPot = Prop<TapPotWithObjects>(2f);
			stewPot.hitSoundEffect = bang;
			stewPot.splashSoundEffect = splash;
			stewPot.potTransform = stewPot.transform;
			stewPot.potJumpCurve = stewPot.potJumpRotationCurve = hump;
			stewPot.trajectorySpline = Arc(new Vector3(2f, 0f, 5f), new Vector3(4f, 0f, 5f));
			stewPot.trajectorySpline2 = Arc(new Vector3(2f, 0f, 5f), new Vector3(0f, 0f, 5f));
			stewPot.splashParticles = Add<ParticleSystem>("Splash");
			// amountInStew 2: the waking scene is expected to leave two inactive Carrot clones
			// under the pot.
			stewPot.stewIngredients = new[] { new StewIngredient { stewObject = EngineHost.NewPrefab("Carrot"), voice = voice, amountInStew = 2 } };
		});
		EngineHost.RunSeconds(0.2f);

		Press(At(lidPot.transform.position));
		Assert.Equal(1, Playing(bang));
		Lift(Vector2.zero);
		// Right after the press the pot is already above 0.01.
		Assert.True(lidPot.transform.position.y > 0.01f);
		EngineHost.RunSeconds(0.3f);
		// 0.3 s later it is back on its base.
		Assert.Equal(0f, lidPot.transform.position.y, 3);

		// The stew pot throws one ingredient along the first arc; it splashes down a second later.
		Transform[] carrots = stewPot.GetComponentsInChildren<Transform>(true).Where(t => t.name == "Carrot(Clone)").ToArray();
		Assert.Equal(2, carrots.Length);
		Press(At(stewPot.transform.position));
		Assert.Equal(1, Playing(voice));
		// The one clone made active is the one being thrown.
		Transform flying = carrots.Single(c => c.gameObject.activeSelf);
		Lift(Vector2.zero);
		EngineHost.RunSeconds(0.5f);
		Assert.True(flying.position.y > 0.5f);
		EngineHost.RunSeconds(0.5f);
		Assert.False(flying.gameObject.activeSelf);
		// It lands at the end of the first arc, (4, 0, 5); the second arc, toward x 0, is not
		// taken.
		Near(new Vector3(4f, 0f, 5f), flying.position, 1e-3f);
		Assert.True(stewPot.splashParticles.isPlaying);
	}

	private TopFloorCorridorMoonCaseMoon Moon(float x)
	{
		TopFloorCorridorMoonCaseMoon moon = Prop<TopFloorCorridorMoonCaseMoon>(x, 1f);
		moon.moonTransform = Add<Transform>("Moon", moon.transform);
		moon.orbitDots1 = Add<MeshRenderer>("Dots", moon.transform).transform;
		moon.orbitDots2 = Add<MeshRenderer>("Dots", moon.transform).transform;
		moon.touchPS = Add<ParticleSystem>("Glow", moon.transform);
		moon.touchScaleCurve = Constant(1f);
		return moon;
	}

	[Fact]
	public void J20_TouchingAMoonCaseTurnsEveryMoonAndTheSkyMoon()
	{
		TopFloorCorridorMoonCase moonCase = null;
		TopFloorCorridorAudioHub sounds = null;
		Scene<TopFloorCorridor, TopFloorCorridorAudioHub>((room, hub) =>
		{
			sounds = hub;
			hub.moonCaseTouch = Sound<SAEffect>();
			TopFloor(room);
			moonCase = Add<TopFloorCorridorMoonCase>("MoonCase");
			moonCase.playerTransform = room.playerCharacter.transform;
			// Two moons stand at x −1 and 1, one unit up.
			moonCase.moons = new[] { Moon(-1f), Moon(1f) };
			moonCase.skyMoonGroup = Add<Transform>("SkyMoons");
			moonCase.skyMoonTurnObject = Add<Transform>("SkyMoon", moonCase.skyMoonGroup);
			moonCase.moonRotCurve = Linear();
		});

		// Touching either moon turns every moon and the sky moon by 45°.
		Tap(At(moonCase.moons[1].transform.position));
		Assert.Equal(1, Playing(sounds.moonCaseTouch));
		EngineHost.RunSeconds(0.6f);
		foreach (TopFloorCorridorMoonCaseMoon moon in moonCase.moons)
		{
			Assert.Equal(-45f, moon.moonRotY);
			Assert.Equal(45f, Quaternion.Angle(Quaternion.identity, moon.moonTransform.localRotation), 1);
		}
		Assert.Equal(45f, Quaternion.Angle(Quaternion.identity, moonCase.skyMoonTurnObject.localRotation), 1);

		// A second touch stacks another 45 degrees on every moon.
		Tap(At(moonCase.moons[0].transform.position));
		EngineHost.RunSeconds(0.6f);
		Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, moonCase.moons[1].moonTransform.localRotation), 1);
	}

	[Fact]
	public void J20_TheScopeCyclesItsTiltsAndAStarTogglesTheConstellations()
	{
		TopFloorCorridorStarScope scope = null;
		TopFloorCorridorStarConstellation sky = null;
		TopFloorCorridorAudioHub sounds = null;
		Scene<TopFloorCorridor, TopFloorCorridorAudioHub>((room, hub) =>
		{
			sounds = hub;
			hub.starScopeUp = Sound<SAEffect>(0.05f);
			hub.starScopeDown = Sound<SAEffect>(0.05f);
			hub.starSignTouch = Sound<SAEffect>();
			TopFloor(room);
			scope = Prop<TopFloorCorridorStarScope>(-2f);
			scope.col = scope.GetComponent<Collider>();
			scope.tiltTransform = Add<Transform>("Tube", scope.transform);
			scope.tiltCurve = Linear();
			scope.tiltRotX = new[] { 0f, 20f, 40f };
			sky = Add<TopFloorCorridorStarConstellation>("Sky");
			sky.touchPS = Add<ParticleSystem>("Twinkle");
			sky.constellations = new[] { new TopFloorCorridorStarConstellation.Constellation { stars = new[] { Add<Transform>("Star", sky.transform), Add<Transform>("Star", sky.transform) } } };
			sky.constellations[0].stars[0].position = new Vector3(2f, 1f, 20f);
			sky.constellations[0].stars[1].position = new Vector3(4f, 2f, 20f);
			// What the editor leaves in the scene: line objects, star colliders and spin speeds (the
			// colliders are gathered again here, as the scene is still inactive).
			sky.SetupStars();
			sky.starColliders = sky.GetComponentsInChildren<Collider>(true);
		});
		Vector2 atScope = At(scope.transform.position);

		// Odd steps tilt up (and sound so), even ones down; the third wraps to the first angle.
		Press(atScope);
		Assert.Equal(1, Playing(sounds.starScopeUp));
		Lift(atScope);
		// 1.1 s lets the tilt reach 20°.
		EngineHost.RunSeconds(1.1f);
		Assert.Equal(20f, scope.tiltTransform.localEulerAngles.x, 1);
		Tap(atScope);
		Assert.Equal(1, Playing(sounds.starScopeDown));
		Tap(atScope);
		EngineHost.RunSeconds(1.1f);
		Assert.Equal(0f, scope.tiltTransform.localEulerAngles.x, 1);

		LineRenderer lines = sky.constellations[0].lineRenderer;
		// Touching the far star at (4, 2, 20) hides the lines (width 0); touching the other star
		// brings them back to 1.
		Tap(At(new Vector3(4f, 2f, 20f)));
		Assert.Equal(1, Playing(sounds.starSignTouch));
		EngineHost.RunSeconds(0.4f);
		Assert.Equal(0f, lines.widthMultiplier);
		Tap(At(new Vector3(2f, 1f, 20f)));
		EngineHost.RunSeconds(0.4f);
		Assert.Equal(1f, lines.widthMultiplier);
	}

	/// <summary>The top-floor corridor's player and the plank, wall and colour set-up its Init reads.</summary>
	private void TopFloor(TopFloorCorridor room)
	{
		// Player writes the character straight into the room's field through out.
		Player(out room.playerCharacter);
		room.outsideDownPlanksGroup = Add<Transform>("DownPlanks");
		room.outsideUpPlanksGroup = Add<Transform>("UpPlanks");
		room.insidePlanksGroup = Add<Transform>("InsidePlanks");
		foreach (Transform group in new[] { room.outsideDownPlanksGroup, room.outsideUpPlanksGroup, room.insidePlanksGroup })
		{
			// Two planks per group: the test reads child 1 of the up group and child 0 of the down
			// group.
			Add<Transform>("Plank", group);
			Add<Transform>("Plank", group);
		}
		room.planksHideGroup = Add<Transform>("Planks").gameObject;
		room.windowWallHideGroup = Add<Transform>("WindowWall").gameObject;
		room.planksMaterial = new Material((Shader)null);
		room.stairsMaterial = new Material((Shader)null);
		room.planksMatEndColor = Color.white;
		room.stairsEndColor = Color.red;
		room.windowRim = Add<MeshRenderer>("Rim");
		room.crackParticlesGroup = Add<Transform>("Cracks");
		room.crackParticles = new[] { room.crackParticlesGroup.gameObject.AddComponent<ParticleSystem>() };
	}

	private static void StandAt(Character player, float splineTime)
	{
		// Puts the player at a spline time and lets the room follow it for 2 s.
		player.SetRailMovementInfo(splineTime, Vector3.zero, Quaternion.identity);
		EngineHost.RunSeconds(2f, 0.1f);
	}

	[Fact]
	public void J20_ClimbingTheCorridorLiftsThePlanksAndWalkingBackRestoresThem()
	{
		TopFloorCorridor room = Scene<TopFloorCorridor, TopFloorCorridorAudioHub>((corridor, hub) => TopFloor(corridor));
		Transform upPlank = room.outsideUpPlanksGroup.GetChild(1);
		Transform downPlank = room.outsideDownPlanksGroup.GetChild(0);

		// At 0.4 the planks have moved ±10 and the plank colour is half way from the black it
		// shows at 0.2 to its white end colour.
		StandAt(room.playerCharacter, 0.4f);
		Assert.Equal(10f, upPlank.position.y, 1);
		Assert.Equal(-10f, downPlank.position.y, 1);
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), room.planksMaterial.color);
		Assert.Equal(0.5f, room.windowRim.material.GetFloat("_Tint"), 3);
		Assert.True(room.crackParticles[0].isPlaying);
		Assert.True(room.planksHideGroup.activeSelf);

		// At 0.7 the plank and window-wall groups are hidden and the stairs show their red end
		// colour.
		StandAt(room.playerCharacter, 0.7f);
		Assert.False(room.planksHideGroup.activeSelf);
		Assert.False(room.windowWallHideGroup.activeSelf);
		Assert.Equal(Color.red, room.stairsMaterial.color);
		EngineHost.Quit();
		Assert.Equal(Color.black, room.stairsMaterial.color);

		// The scene keeps running after Quit: walking back to 0.2 restores the groups, puts the up
		// plank back at y 0 and makes the planks black.
		StandAt(room.playerCharacter, 0.2f);
		Assert.True(room.planksHideGroup.activeSelf);
		Assert.True(room.windowWallHideGroup.activeSelf);
		Assert.Equal(0f, upPlank.position.y, 2);
		Assert.Equal(Color.black, room.planksMaterial.color);
	}

	/// <summary>A value curve over spline times from..to, at value in between.</summary>
	private SplineExtensionValueCurve Area(float from, float to, float value = 1f)
	{
		SplineExtensionValueCurve area = Add<SplineExtensionValueCurve>("Area");
		// Each area gets a new spline and covers only the span between its start and end times.
		area.spline = Add<PlaygroundSplines.PlaygroundSpline>("Spline");
		area.startTime = from;
		area.endTime = to;
		area.valueCurve = Constant(value);
		return area;
	}

	/// <summary>
	/// The music player the Game makes from its prefab, playing the room's music, and the general
	/// window sounds the audio controllers read for every window.
	/// </summary>
	private void Music(SceneAudioHub hub)
	{
		GameObject prefab = EngineHost.NewPrefab("MusicPlayer");
		// The MusicPlayer here gets an AudioMixer that just stores and returns the floats set on
		// it.
		prefab.AddComponent<MusicPlayer>().audioMixer = new UnityEngine.Audio.AudioMixer();
		_game.musicPlayerPrefab = prefab.GetComponent<MusicPlayer>();
		hub.music = new AudioClip { length = 60f };
		hub.general.windowAmbienceLoop = Sound<SALoop>();
		hub.general.windowSlideEnd = Sound<SAEffect>();
		hub.general.windowSlideJussi = Sound<SALoop>();
	}

	private SlidingDoor Window()
	{
		SlidingDoor window = Prop<SlidingDoor>(4f, 2f);
		window.interactionColliders = new[] { window.GetComponent<Collider>() };
		window.slidingTransform = Add<Transform>("Pane", window.transform);
		window.openingCurve = Linear();
		return window;
	}

	private Door LevelDoor(float x)
	{
		Door door = Prop<Door>(x, 2f);
		door.interactionColliders = new[] { door.GetComponent<Collider>() };
		door.hingeTransform = Add<Transform>("Hinge", door.transform);
		door.openingCurve = Linear();
		return door;
	}

	private static void WalkTo(Character player, float splineTime)
	{
		player.SetRailMovementInfo(splineTime, Vector3.zero, Quaternion.identity);
		EngineHost.RunSeconds(1f);
	}

	[Fact]
	public void J21_KitchenCorridorLoopsAndFridgeMusicFollowThePlayersPlace()
	{
		KitchenCorridorAudioHub sounds = null;
		KitchenCorridor room = Scene<KitchenCorridor, KitchenCorridorAudioHub>((corridor, hub) =>
		{
			sounds = hub;
			Music(hub);
			hub.ambienceEnvironmentLoop = Sound<SALoop>();
			hub.lowerAmbienceEnvironmentLoop = Sound<SALoop>();
			hub.lavaLampFloaty = Sound<SALoop>();
			hub.lavalampRegular = Sound<SALoop>();
			Player(out corridor.playerCharacter);
			corridor.slidingWindows = new[] { Window() };
			corridor.doors = new[] { LevelDoor(-4f), LevelDoor(-3f) };
			// The areas cover spline time: upper ambience 0–0.6 at 0.8, lower 0.5–1 at 1, lava
			// lamps 0.2–0.4 at 0.5, and the window and fridge curves the whole corridor.
			corridor.upperAmbienceKitchen = Area(0f, 0.6f, 0.8f);
			corridor.lowerAmbienceKitchen = Area(0.5f, 1f);
			corridor.lavaLamps = Area(0.2f, 0.4f, 0.5f);
			corridor.ambienceWindow = Area(0f, 1f);
			corridor.fridgeMusicVolumeCurve = Area(0f, 1f, 0.7f);
			corridor.fridgeMusicPanCurve = Area(0f, 1f, 0.3f);
			corridor.fridgeMusicLowPassCurve = Area(0f, 1f, 0.4f);
			corridor.audioController = Add<KitchenCorridorAudioController>("Audio");
		});

		// At 0.1 only the upper area covers the player: ambience at 0.8 and no lava loop (−1).
		WalkTo(room.playerCharacter, 0.1f);
		Assert.Equal(0.8f, LoopVolume(sounds.ambienceEnvironmentLoop));
		Assert.Equal(-1f, LoopVolume(sounds.lavaLampFloaty));
		MusicLoop music = MusicPlayer.Instance.GetMusicLoopWithAudioClip(sounds.music);
		// A shut fridge adds nothing; the pan is mirrored to the left.
		Assert.Equal(0.7f, music.volume, 2);
		Assert.Equal(-0.3f, music.source.panStereo, 2);
		Assert.Equal(0.4f, MusicPlayer.Instance.GetCurrentLowpassCutoff(), 2);

		// By the lava lamps both lamp loops join the upper ambience, each on its own source.
		WalkTo(room.playerCharacter, 0.3f);
		Assert.Equal(0.8f, LoopVolume(sounds.ambienceEnvironmentLoop));
		Assert.Equal(0.5f, LoopVolume(sounds.lavaLampFloaty));
		Assert.Equal(0.5f, LoopVolume(sounds.lavalampRegular));

		// At 0.8 the player is past the upper area, which ends at 0.6, and inside the lower one,
		// which starts at 0.5.
		WalkTo(room.playerCharacter, 0.8f);
		Assert.Equal(-1f, LoopVolume(sounds.ambienceEnvironmentLoop));
		Assert.Equal(1f, LoopVolume(sounds.lowerAmbienceEnvironmentLoop));
	}

	[Fact]
	public void J21_CorridorMusicBlendsIntoTheMonsterRoomsSettingsDuringTheDoorFade()
	{
		LabCorridorAudioHub sounds = null;
		LaboratoryCorridor room = Scene<LaboratoryCorridor, LabCorridorAudioHub>((corridor, hub) =>
		{
			sounds = hub;
			Music(hub);
			hub.ambienceEnvironmentLoop = hub.jungleEnvironmentLoop = hub.general.lampAmbience = Sound<SALoop>();
			Player(out corridor.playerCharacter);
			corridor.slidingWindows = new[] { Window() };
			corridor.doors = new[] { LevelDoor(-4f) };
			corridor.ambienceArea = corridor.jungleArea = corridor.ambienceLamp = corridor.ambienceWindow = Area(0f, 1f);
			// Across the whole corridor: music volume 0.2, pan 0.5, lowpass 0.1.
			corridor.musicArea = Area(0f, 1f, 0.2f);
			corridor.musicPanArea = Area(0f, 1f, 0.5f);
			corridor.musicLowpassFreqArea = Area(0f, 1f, 0.1f);
			corridor.audioController = Add<LabCorridorAudioController>("Audio");
		}, LevelType.Corridor, 1f);
		MusicLoop music = MusicPlayer.Instance.GetMusicLoopWithAudioClip(sounds.music);
		Assert.Equal(0.2f, music.volume, 2);

		LevelData lab = ScriptableObject.CreateInstance<LevelData>();
		lab.musicVolume = 0.6f;
		// The level change runs a transition over the corridor level's 1 s transition time.
		LevelManager.Instance.LoadLevelWithTransition(lab, Vector3.zero);
		EngineHost.RunSeconds(0.5f);
		// Halfway through: volume 0.2 + 0.5·(0.6 − 0.2) = 0.4, and a pan of 0.25 is half way from
		// 0.5 toward 0. The lab sets only musicVolume.
		Assert.Equal(0.5f, LevelManager.Instance.GetTransitionAmount(), 2);
		Assert.Equal(0.4f, music.volume, 2);
		Assert.Equal(0.25f, music.source.panStereo, 1);
	}

	[Fact]
	public void J21_LightningFlashesAtRandomUnlessTheIntervalIsNegativeAndOnCall()
	{
		Flash flash = null;
		Scene<Room, SceneAudioHub>((room, hub) =>
		{
			flash = Add<Flash>("Lightning");
			// The renderer starts off; it is expected to be on only while a flash animates.
			flash.gameObject.AddComponent<MeshRenderer>().enabled = false;
			flash.gradient = new Gradient();
			flash.lightingAnimations = new[] { Linear(0.5f) };
			// Equal ends fix the first random flash at 2 s.
			flash.interval = new Vector2(2f, 2f);
		});
		MeshRenderer mesh = flash.GetComponent<MeshRenderer>();

		// At 1.6 s there is no flash yet; by 2.0 s one is running.
		EngineHost.RunSeconds(1.6f);
		Assert.False(flash.IsAnimating());
		EngineHost.RunSeconds(0.4f);
		Assert.True(flash.IsAnimating());
		Assert.True(mesh.enabled);
		// 0.8 s later the single 0.5 s flash is over and the renderer is off again.
		EngineHost.RunSeconds(0.8f);
		Assert.False(mesh.enabled);

		// A negative interval stops random flashes, while Animate still plays one on call.
		flash.interval = new Vector2(-1f, -1f);
		flash.Animate(Color.white);
		Assert.True(mesh.enabled);
		EngineHost.RunSeconds(0.3f);
		Assert.True(mesh.material.GetColor("_Color").r > 0.2f);
		// 5 s pass with no random flash.
		EngineHost.RunSeconds(5f);
		Assert.False(flash.IsAnimating());
	}

	private ElevatorDoor LiftDoor(string name, Transform parent)
	{
		ElevatorDoor door = Add<ElevatorDoor>(name, parent);
		// The lift doors have no colliders: LiftScene opens and closes them through the shaft's
		// event listeners.
		door.interactionColliders = new Collider[0];
		door.leftDoorTransform = Add<Transform>("Left", door.transform);
		door.rightDoorTransform = Add<Transform>("Right", door.transform);
		door.openingCurve = Linear();
		return door;
	}

	/// <summary>Where a finger takes the lever: on its handle, 0.4 above the pivot.</summary>
	private Vector2 Handle(BasementElevator room)
	{
		// The handle point (0, −0.6, 5) projects to about (960, 428).
		return At(room.controllBox.transform.position + Vector3.up * 0.4f);
	}

	/// <summary>
	/// The basement-elevator scene, entered from a level of the given type: a 30-unit shaft whose
	/// top and bottom doors sit in height ranges 0.9–1 and 0–0.1 (wired, as the scene does, to
	/// close the doors on leaving the top and to open the bottom door on arrival), the lever box at
	/// (0, -1, 5), the lift, its camera, hinter, indicator and music.
	/// </summary>
	private BasementElevator LiftScene(LevelType cameFrom, List<string> events = null, ElevatorShaft.ElevatorStatus startPos = ElevatorShaft.ElevatorStatus.atTop)
	{
		LevelData previous = ScriptableObject.CreateInstance<LevelData>();
		previous.levelType = cameFrom;
		// LevelManager's private static previous level is written before the scene wakes, and
		// every LiftScene call writes it again. The theory below shows the cabin's start depends
		// on it.
		typeof(LevelManager).GetField("_previousLevel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, previous);
		return Scene<BasementElevator, BasementElevatorAudioHub>((room, hub) =>
		{
			Music(hub);
			// Every public hub field whose type derives from SABase gets a sound: loop fields an
			// SALoop, all others an SAEffect made with 5.
			foreach (FieldInfo field in typeof(BasementElevatorAudioHub).GetFields().Where(f => typeof(SABase).IsAssignableFrom(f.FieldType)))
			{
				field.SetValue(hub, field.FieldType == typeof(SALoop) ? Sound<SALoop>() : Sound<SAEffect>(5f));
			}
			hub.general.elevatorDoorBellInElevator = Sound<SAEffect>(5f);

			ElevatorShaft shaft = room.shaft = Add<ElevatorShaft>("Shaft");
			shaft.shaftPivot = Add<Transform>("World", shaft.transform);
			shaft.topPositionPivot = Add<Transform>("Top", shaft.transform);
			// The top pivot is 30 units up; the bottom pivot stays at the shaft's origin.
			shaft.topPositionPivot.localPosition = new Vector3(0f, 30f, 0f);
			shaft.bottomPositionPivot = Add<Transform>("Bottom", shaft.transform);
			shaft.boxToSpeed = shaft.normalEngineVolumeFromSpeed = shaft.boostEngineVolumeFromSpeed = Linear();
			shaft.normalEnginePitchFromSpeed = shaft.boostEnginePitchFromSpeed = Constant(1f);
			shaft.extraHeightCurve = shaft.limitVolumeCurve = shaft.limitPitchCurve = Linear();
			shaft.crashCameraShakeMagnitude = shaft.crashEffectVolume = Constant(1f);
			shaft.debrisParticlesGroup = Add<Transform>("Debris");
			shaft.debrisDustParticles = new[] { shaft.debrisParticlesGroup.gameObject.AddComponent<ParticleSystem>() };
			shaft.pushParticlesSpawnTransforms = new[] { Add<Transform>("DebrisSpot") };
			shaft.pushParticleSpawnInterval = 0.5f;
			// Two event ranges over normalized height: index 0 is the top (0.9–1) and index 1 the
			// bottom (0–0.1).
			shaft.events = new ElevatorShaftEvents { events = new ElevatorShaftEvents.ElevatorEvent[2] };
			for (int i = 0; i < 2; i++)
			{
				ElevatorShaftEvents.ElevatorEvent range = new ElevatorShaftEvents.ElevatorEvent { range = i == 0 ? new Vector2(0.9f, 1f) : new Vector2(0f, 0.1f), start = new ElevatorShaftEvents.ElevatorUnityEvent(), update = new ElevatorShaftEvents.ElevatorUnityEvent(), end = new ElevatorShaftEvents.ElevatorUnityEvent() };
				string zone = i == 0 ? "top" : "bottom";
				// These listeners log each range's start and end. When events is null they add
				// nothing.
				range.start.AddListener(h => events?.Add(zone + " start"));
				range.end.AddListener(h => events?.Add(zone + " end"));
				shaft.events.events[i] = range;
			}
			room.topElevatorDoor = LiftDoor("TopDoor", shaft.shaftPivot);
			room.bottomElevatorDoor = LiftDoor("BottomDoor", shaft.shaftPivot);
			// Leaving the top range closes the doors; entering the bottom range opens the bottom
			// door.
			shaft.events.events[0].end.AddListener(h => shaft.CloseElevatorDoors());
			shaft.events.events[1].start.AddListener(h => room.bottomElevatorDoor.Open());

			ElevatorControllBox box = room.controllBox = Add<ElevatorControllBox>("LeverBox");
			// The box stands at (0, −1, 5), turned so its forward points up and its up points
			// left.
			box.transform.SetPositionAndRotation(new Vector3(0f, -1f, 5f), Quaternion.LookRotation(Vector3.up, Vector3.left));
			box.leverPivot = Add<Transform>("Lever", box.transform);
			box.leverCollider = box.leverPivot.gameObject.AddComponent<BoxCollider>();
			box.springSpeed = 200f;
			box.springDamping = 25f;
			// Both tangents, 4/3, equal the chord's slope of 80/60, so the segment is straight:
			// Evaluate(30) = 40, and it reaches 80 at 60. Past 60 Evaluate holds 80, so the last
			// key's out tangent is never read.
			box.targetToAngle = new AnimationCurve(new Keyframe(0f, 0f, 4f / 3f, 4f / 3f), new Keyframe(60f, 80f, 4f / 3f, 0f));
			box.leverVibrationStrenght = Constant(0f);
			// A flat-tangent hump that peaks at 30 at 0.25 s and returns to 0 at 0.5 s; the tap
			// and hint checks look for the lever within 15–40°.
			box.shakeTargetCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 30f), new Keyframe(0.5f, 0f));

			room.startPos = startPos;
			room.elevator = Add<Elevator>("Cabin");
			room.elevator.shaking = new ElevatorShaking { elevatorSpeedToIntensity = Linear(), shakingParts = new ElevatorShaking.ElevatorShakingPart[0] };
			room.elevator.impact = new ElevatorImpact { elevatorPivot = room.elevator.transform, impactOffset = Linear(), impactRotation = Linear() };
			BasementCameraController view = Add<BasementCameraController>("View");
			view.mainCamera = _camera;
			view.targetTransform = Add<Transform>("CameraRig");
			view.cameraPosition = Add<Transform>("CameraSpot");
			view.velocityVerticleOffset = Constant(0f);
			room.cameraController = view;
			Add<ElevatorHinter>("Hinter");
			ElevatorIndicator indicator = Add<ElevatorIndicator>("Indicator");
			indicator.armPivot = Add<Transform>("Arm", indicator.transform);
			indicator.elevatorIndicator = shaft.gameObject;
			// Linear(1, 1, 0) maps height to the indicator arm's position.
			indicator.indicatorPosition = Linear(1f, 1f, 0f);
			indicator.shakeStrenght = Constant(0f);
			BasementElevatorAudioController audio = Add<BasementElevatorAudioController>("Audio");
			audio.shaft = shaft;
			audio.basementMusicVolume = audio.basementMusicLowpass = Linear();
			room.audioController = audio;
		}, LevelType.Corridor);
	}

	[Fact]
	public void J22_HoldingTheLeverTakesTheLiftFromTheLobbyDownToACrashAndTheDoorsFollow()
	{
		List<string> events = new List<string>();
		BasementElevator room = LiftScene(LevelType.Hub, events);
		BasementElevatorAudioHub sounds = (BasementElevatorAudioHub)room.audioHub;
		Vector2 lever = Handle(room);

		// From the lobby the cabin starts at the top, where the top door is shown open and closes.
		Assert.Equal(1f, room.shaft.GetCurrentNormalizedHeight());
		Assert.True(room.topElevatorDoor.GetOpenAmount() > 0.3f);
		EngineHost.RunSeconds(1f);
		Assert.True(room.topElevatorDoor.GetOpenAmount() < 0f);

		// Lever pushed right of its pivot: full speed down, then the crash at the bottom.
		Press(lever);
		// 300 pixels right of the handle is about 1.6 units, well to the side, which GetBoxDir
		// reads as full throttle, 1.
		EngineHost.SetTouches(Finger(lever + new Vector2(300f, 0f), TouchPhase.Moved));
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(1f, room.controllBox.GetBoxDir(), 1);
		Assert.InRange(room.shaft.GetCurrentNormalizedHeight(), 0.1f, 0.99f);
		Assert.Equal(1, Playing(sounds.elevatorEngineStarting));
		// Pushed for 3 s in all, then released, with 1 s to settle on the floor.
		EngineHost.RunSeconds(2.5f);
		Lift(lever + new Vector2(300f, 0f));
		EngineHost.RunSeconds(1f);
		Assert.Equal(0f, room.shaft.GetCurrentNormalizedHeight(), 2);
		Assert.Equal(1, Playing(sounds.elevatorCrashOnFloor));
		Assert.Equal(1, Playing(room.audioHub.general.elevatorDoorBellInElevator));
		Assert.True(room.shaft.debrisDustParticles[0].isPlaying);
		// Starting inside the top range fires no start; the crash's bounce past the floor may end
		// the bottom range again after it began.
		Assert.Equal(new[] { "top end", "bottom start" }, events.Take(2));
		Assert.True(room.bottomElevatorDoor.IsOpen());

		// The floor arm and the music read the height: bottom of the shaft, door open.
		Assert.Equal(-66f, Mathf.DeltaAngle(0f, UnityEngine.Object.FindObjectOfType<ElevatorIndicator>().armPivot.localEulerAngles.z), 0);
		// The music volume at the bottom with the door open is expected to be 0.33.
		Assert.Equal(0.33f, MusicPlayer.Instance.GetMusicLoopWithAudioClip(room.audioHub.music).volume, 2);
	}

	[Theory]
	[InlineData(LevelType.Hub, 1f, true, false)]
	[InlineData(LevelType.MonsterRoom, 0f, false, true)]
	[InlineData(LevelType.Corridor, 0f, false, false)]
	public void J22_TheCabinStartsAtTheFloorThePlayerCameFrom(LevelType cameFrom, float height, bool topOpen, bool bottomOpen)
	{
		// Every row asks for the bottom through startPos, yet a lobby (Hub) start still puts the
		// cabin at the top, so the level the player came from decides. A corridor start leaves it
		// at the bottom with both doors shut, and a monster-room start leaves it at the bottom
		// with the bottom door open.
		BasementElevator room = LiftScene(cameFrom, startPos: ElevatorShaft.ElevatorStatus.atBottom);

		Assert.Equal(height, room.shaft.GetCurrentNormalizedHeight());
		Assert.Equal(topOpen, room.topElevatorDoor.GetOpenAmount() > 0.3f);
		Assert.Equal(bottomOpen, room.bottomElevatorDoor.GetOpenAmount() > 0.3f);
	}

	private static float Lever(BasementElevator room)
	{
		// DeltaAngle folds localEulerAngles.x from 0–360 into −180–180, so a lever tipped back to
		// 350° reads −10.
		return Mathf.DeltaAngle(0f, room.controllBox.leverPivot.localEulerAngles.x);
	}

	[Fact]
	public void J22_TapsAndIdlingWiggleTheLeverAndTheBackDeadZoneIsIgnored()
	{
		BasementElevator room = LiftScene(LevelType.Hub);
		Vector2 lever = Handle(room);
		EngineHost.RunSeconds(1f);

		// A tap on the handle kicks the lever. 0.2 s later it sits in 15–40°, near the shake
		// curve's 30° peak, and the lift has not moved.
		Tap(lever);
		EngineHost.RunSeconds(0.2f);
		Assert.InRange(Lever(room), 15f, 40f);
		Assert.True(room.shaft.GetCurrentNormalizedHeight() > 0.99f);

		// A finger straight below the pivot is in the dead zone: the lever stays at rest.
		EngineHost.RunSeconds(1f);
		Press(lever);
		// 375 pixels down is about 2 units, which puts the finger at y −2.6, straight below the
		// pivot at (0, −1, 5).
		EngineHost.SetTouches(Finger(lever + new Vector2(0f, -375f), TouchPhase.Moved));
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(0f, room.controllBox.GetBoxDir(), 2);
		Lift(lever + new Vector2(0f, -375f));

		// Any tap nobody used, and then 20 s without lever use, wiggle it as a hint.
		EngineHost.RunSeconds(1f);
		// This tap lands about 2.7 units right of and 1.6 up from the handle, on nothing, and
		// still wiggles the lever.
		Tap(lever + new Vector2(500f, 300f));
		EngineHost.RunSeconds(0.2f);
		Assert.InRange(Lever(room), 15f, 40f);
		// 0.2 + 19.5 = 19.7 s after that tap the lever is at rest. 0.8 s more crosses 20 s, and
		// the hint wiggle starts.
		EngineHost.RunSeconds(19.5f, 0.1f);
		Assert.Equal(0f, Lever(room), 0);
		EngineHost.RunSeconds(0.8f);
		Assert.InRange(Lever(room), 5f, 40f);
	}

	[Fact]
	public void J22_ReleasingAtFullThrottleStopsFromBoostAndPushingAtTheBottomStrainsTheLimits()
	{
		BasementElevator room = LiftScene(LevelType.Hub);
		BasementElevatorAudioHub sounds = (BasementElevatorAudioHub)room.audioHub;
		Vector2 lever = Handle(room);
		// 300 pixels right of the handle, about 1.6 units, is full throttle.
		Vector2 right = lever + new Vector2(300f, 0f);

		Press(lever);
		EngineHost.SetTouches(Finger(right, TouchPhase.Moved));
		EngineHost.RunSeconds(0.5f);
		// A release after 0.5 s at full throttle plays the stop-from-boost sound, not the plain
		// stop.
		Lift(right);
		Assert.Equal(1, Playing(sounds.elevatorEngineStopingFromBoost));
		Assert.Equal(0, Playing(sounds.elevatorEngineStoping));

		Press(lever);
		EngineHost.SetTouches(Finger(right, TouchPhase.Moved));
		// 3 s at full push drive the cabin below the floor (height under −0.05), and the
		// pushing-limits loop sounds.
		EngineHost.RunSeconds(3f);
		Assert.True(LoopVolume(sounds.elevatorPushingLimits) > 0f);
		Assert.True(room.shaft.GetCurrentNormalizedHeight() < -0.05f);
		Lift(right);
		// After the release the cabin settles back to 0 and the loop stops (−1).
		EngineHost.RunSeconds(1f);
		Assert.Equal(-1f, LoopVolume(sounds.elevatorPushingLimits));
		Assert.Equal(0f, room.shaft.GetCurrentNormalizedHeight(), 2);

		// Half throttle (30 degrees off the handle) ends with the plain stop.
		Press(lever);
		// The point is measured from the box's pivot, not the handle: it is a unit offset 30° from
		// straight up, with a sideways part of sin 30° = 0.5 and an upward part of cos 30° ≈
		// 0.866, read as half throttle.
		EngineHost.SetTouches(Finger(At(room.controllBox.transform.position + new Vector3(0.5f, 0.866f, 0f)), TouchPhase.Moved));
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(0.5f, room.controllBox.GetBoxDir(), 1);
		Lift(lever);
		Assert.Equal(1, Playing(sounds.elevatorEngineStoping));
	}
}
