using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameTest;

/// <summary>
/// The top floor as its scene would hold it, shared by the top-floor test classes: the room, its
/// services, table, plates, travellers, selector, rituals and the three magic objects.
/// </summary>
internal sealed class TopFloorScene
{
	TopFloor _room;

	public TopFloor Room => _room;
	public Camera Camera => _camera;

	/// <summary>Builds the whole room afresh, wakes it and runs its first frame.</summary>
	public void Build()
	{
		_parts.Clear();
		BuildTopFloor();
		StartRoom();
	}

	public static TopFloorEndingSequenciableSubComponent EndingOf(TopFloorMagicObject magicObject)
	{
		return magicObject is TopFloorCube cube ? cube.endingSequence : magicObject is TopFloorFruitPot pot ? pot.endingSequence : ((TopFloorTeaMachine)magicObject).endingSequence;
	}

	readonly List<MonoBehaviour> _parts = new List<MonoBehaviour>();
	GameObject _scene;

	/// <summary>A game behaviour on its own object under parent (the inactive scene root by default).</summary>
	T Part<T>(Transform parent = null, string name = null) where T : MonoBehaviour
	{
		T part = Child(parent ?? _scene.transform, name ?? typeof(T).Name).AddComponent<T>();
		_parts.Add(part);
		return part;
	}

	/// <summary>
	/// The top-floor room and the services of its scene, under an inactive root; the room's parts
	/// are added by the caller, then StartRoom wakes it all.
	/// </summary>
	void BuildRoom()
	{
		_scene = Inactive("Scene");
		Camera camera = _camera = Child(_scene.transform, "Main Camera").AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 0, -10);
		Part<SimplyTouch>();
		Part<SimplyAudio>();
		ShadowManager shadows = Part<ShadowManager>();
		shadows.shadowPrefab = EngineHost.NewPrefab("Shadow");
		shadows.shadowPrefab.AddComponent<MeshRenderer>();
		shadows.shadowPrefab.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		shadows.shadowShapes = Enum.GetValues(typeof(ShadowShapeEnum)).Cast<ShadowShapeEnum>().Select(shape => new ShadowShapeInfo { shadowShape = shape, mesh = new Mesh() }).ToArray();
		EngineHost.RegisterResource("MysteryLockFilterManager", EngineHost.NewPrefab("MysteryLockFilterManager"));

		LevelData level = ScriptableObject.CreateInstance<LevelData>();
		level.levelName = "TopFloor";
		level.levelIndex = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
		Part<LevelManager>().levels = new[] { level };
		_sceneGui = Part<SceneGUI>();
		_sceneGui.guiCamera = camera;
		_sceneGui.overlayGui = Part<OverlayGUI>(_sceneGui.transform);
		_sceneGui.overlayGui.gameObject.AddComponent<MeshRenderer>();
		_sceneGui.backButton = Part<UiAnimationCurveButton>(_sceneGui.transform, "BackButton");
		_sceneGui.backButton.transform.position = new Vector3(100, 100, 0);
		_sceneGui.backButton.gameObject.AddComponent<BoxCollider>();

		_room = Part<TopFloor>(null, "TopFloor");
		_room.audioHub = _room.gameObject.AddComponent<TopFloorAudioHub>();
		_parts.Add(_room.audioHub);
		_room.playMusicAutomatically = false;
		_room.guiCamera = camera;
		_room.uiButton = Part<UiAnimationCurveButton>(null, "DebugButton");
		_room.uiButton.transform.position = new Vector3(-6, 3, 0);
		_room.uiButton.gameObject.AddComponent<BoxCollider>();
		_room.tableTransform = Child(_room.transform, "Table").transform;
		_room.saveDataController = Part<TopFloorSaveDataController>(_room.transform);
		Part<MusicPlayer>();
	}

	/// <summary>The whole room: table, plates, travellers, selector, rituals and the three magic objects.</summary>
	void BuildTopFloor()
	{
		BuildRoom();
		Transform room = _room.transform;
		_room.sceneTransform = Child(room, "SceneRoot").transform;
		_room.tableTransform.position = new Vector3(0, -1, 0);

		_room.cube = Part<TopFloorCube>(room);
		_room.cube.magicObjectType = TopFloorMagicObject.TopFloorMagicObjectType.Cube;
		_room.fruitPot = Part<TopFloorFruitPot>(room);
		_room.fruitPot.magicObjectType = TopFloorMagicObject.TopFloorMagicObjectType.FruitPot;
		_room.teaMachine = Part<TopFloorTeaMachine>(room);
		_room.teaMachine.magicObjectType = TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine;
		_room.teaMachine.gameObject.AddComponent<BoxCollider>();

		TopFloorPlateManager plates = _room.plateManager = Part<TopFloorPlateManager>(room);
		plates.playerPlate = Plate(TopFloorPlateTarget.Player, new Vector3(0, -1, -2));
		plates.leftTraverlerPlate = Plate(TopFloorPlateTarget.LeftTraveller, new Vector3(-3, -1, 0));
		plates.rightTravelerPlate = Plate(TopFloorPlateTarget.RightTraveller, new Vector3(3, -1, 0));

		_room.travellers = new[] { Traveller(TopFloorPlateTarget.LeftTraveller, -4), Traveller(TopFloorPlateTarget.RightTraveller, 4) };
		_room.travellersManager = Part<TopFloorMonsterManager>(room);
		_room.travellersManager.leftTraveler = _room.travellers[0];
		_room.travellersManager.rightTraveler = _room.travellers[1];

		_room.glassManager = Part<TopFloorGlassManager>(room);
		_room.glassManager.glasses = Enumerable.Range(0, 3).Select(i =>
		{
			TopFloorGlass glass = Part<TopFloorGlass>(room, "Glass" + i);
			glass.touchCollider = glass.gameObject.AddComponent<BoxCollider>();
			// A drawn glass, on a layer the plates look for.
			glass.gameObject.layer = 13;
			Fill(glass, glass.transform, Authoring.Dressed);
			// The appear and drop curves run from the machine's head or the release point (1) down
			// to the table (0); a held glass keeps its height.
			glass.appearPositionCurve = glass.appearHeightCurve = glass.appearScaleCurve = glass.releaseCurve = glass.upsideDownOffsetCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
			glass.pickUpCurve = new AnimationCurve(new Keyframe(0, -10));
			glass.sections.sections[0].pivot.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.up * 0.4f, new Vector3(0.6f, 0.8f, 0.6f)) };
			return new TopFloorGlassManager.GlassInfo { glass = glass, fillsNeeded = 1 };
		}).ToList();
		_room.fruitManager = Part<TopFloorFruitManager>(room);
		_room.fruitManager.foodInfos = Foods<TopFloorFruit>();
		foreach (TopFloorFoodManager.FoodInfo info in _room.fruitManager.foodInfos)
		{
			((TopFloorFruit)info.food).jiggleBone = Part<JiggleBone>(info.food.transform);
		}
		_room.cubeFoodManager = Part<TopFloorCubeFoodManager>(room);
		_room.cubeFoodManager.foodInfos = Foods<TopFloorCubeFood>();
		_room.orbitManager = Part<TopFloorOrbitManager>(room);
		// A tap sends an orbiter off at three times its cruising speed, easing back over a second.
		_room.orbitManager.tapSpeed = new AnimationCurve(new Keyframe(0, 3), new Keyframe(1, 1));
		TopFloorFruitPotObjectManager potObjects = _room.fruitPotObjectManager = Part<TopFloorFruitPotObjectManager>(room);
		potObjects.orbitManager = _room.orbitManager;
		potObjects.planet = PotObject<TopFloorFruitPotAstronomicalBody>("Planet");
		potObjects.planet.isPlantable = true;
		potObjects.sun = PotObject<TopFloorFruitPotAstronomicalBody>("Sun");
		potObjects.moon = PotObject<TopFloorFruitPotAstronomicalBody>("Moon");
		potObjects.cloud = PotObject<TopFloorFruitPotCloud>("Cloud");
		Fill(_room, room, Authoring.Dressed);
		Child(_room.particlesHub.fruitPotParticles.rainParticles, "Rain").AddComponent<ParticleSystem>();
		_room.particlesHub.teaMachineParticles.waterStreamParticles = Part<TopFloorWaterStreamParticles>(room);
		_room.particlesHub.teaMachineParticles.waterStreamParticles.gameObject.AddComponent<ParticleSystemRenderer>().trailMaterial = new Material((Shader)null);
		Fill(_room.fruitPot, _room.fruitPot.transform, Authoring.Dressed);
		TopFloorFruitPotPlant plant = _room.fruitPot.plant;
		Child(plant.stem.parentTransform, "Segment0").transform.localPosition = Vector3.up;
		Child(plant.stem.parentTransform, "Segment1");
		// A unit pot with its hole on top; objects orbit it 2 units out.
		_room.fruitPot.gameObject.AddComponent<BoxCollider>();
		TopFloorPot.Hole hole = _room.fruitPot.pot.hole;
		hole.spawnPivot.localPosition = hole.holeTransform.localPosition = Vector3.up * 0.5f;
		_room.fruitPot.orbitable.radius = 2;
		// Its orbit leans toward the camera around a point above the pot.
		_room.fruitPot.orbitable.orbitTransform.localPosition = Vector3.up * 1.5f;
		_room.fruitPot.orbitable.orbitTransform.localRotation = Quaternion.Euler(-20, 0, 0);
		foreach (TopFloorFruitPotAstronomicalBody body in new[] { potObjects.planet, potObjects.sun, potObjects.moon })
		{
			body.orbit = new TopFloorOrbitObject { inOrbitOf = _room.fruitPot.transform };
		}
		// The planet's seed and ring spin on pivots of their own.
		_parts.Add(potObjects.planet.gameObject.AddComponent<TopFloorPlanetRotation>());
		plant.growLevels = Enumerable.Range(1, 5).Select(level => new TopFloorFruitPotPlant.PlantGrowLevel
		{
			growLevel = (TopFloorFruitPotPlant.State)level,
			animationClip = Clip(plant.bulbAnimation, "grow" + level),
			idleClip = Clip(plant.bulbAnimation, "idle" + level),
			pokeClip = Clip(plant.bulbAnimation, "poke" + level),
			sunReactionClip = Clip(plant.bulbAnimation, "sun" + level),
		}).ToArray();
		potObjects.objects = new[] { potObjects.planet, potObjects.sun, potObjects.moon }
			.Select(body => new TopFloorFruitPotObjectManager.PotObject { potObject = body }).ToList();
		_room.backgroundColor = Part<topFloorBackgroundColor>(room);
		_room.backgroundColor.colorSets = new[] { new topFloorBackgroundColor.colorSet(new Gradient(), new Gradient(), new Gradient(), new Gradient()) };
		_room.window = Part<TopFloorWindow>(room);
		_room.musicSequencer = Part<TopFloorMusicSequencer>(room);
		Fill(_room.musicSequencer, room, Authoring.Dressed);
		_room.musicSequencer.corridorInstrument = _room.musicSequencer.topFloorInstruments[0];

		TopFloorEndOfSequenceManager ending = _room.endOfSequenceManager = Part<TopFloorEndOfSequenceManager>(room);
		ending.fadingQuadBack = Part<TopFloorEndOfSequenceFadingQuad>(ending.transform, "Back");
		ending.fadingQuadFront = Part<TopFloorEndOfSequenceFadingQuad>(ending.transform, "Front");
		ending.overlayLightingQuad = Part<TopFloorEndOfSequenceFadingQuad>(ending.transform, "Overlay");
		foreach (TopFloorEndOfSequenceFadingQuad quad in new[] { ending.fadingQuadBack, ending.fadingQuadFront, ending.overlayLightingQuad })
		{
			quad.gameObject.AddComponent<MeshRenderer>();
		}
		ending.sequences = new[] { Part<TopFloorEndOfSequence>(ending.transform) };
		ending.stateInfos = Enum.GetValues(typeof(TopFloorEndOfSequenceManager.State)).Cast<TopFloorEndOfSequenceManager.State>()
			.Select(state => new TopFloorEndOfSequenceManager.StateInfo { state = state, startDelay = 0.5f }).ToArray();


		Transform selectorPivot = Child(room, "SelectorPivot").transform;
		TopFloorMagicObjectSelector selector = _room.magicObjectSelector = Part<TopFloorMagicObjectSelector>(selectorPivot);
		selector.touchCollider = selector.gameObject.AddComponent<BoxCollider>();
		selector.graphicsPivot = Child(selector.transform, "Graphics").transform;
		Child(selector.graphicsPivot, "Idle");
		selector.options = new TopFloorMagicObject[] { _room.cube, _room.fruitPot, _room.teaMachine }
			.Select((magicObject, i) => new TopFloorMagicObjectSelector.MagicObjectOption { targetMagicObject = magicObject, blendShapeIndex = i, scaleFactor = 1, shaderShapeString = "_Shape" + i }).ToArray();

		TopFloorEnterRoomRitual ritual = _room.enterRoomRitual = Part<TopFloorEnterRoomRitual>(room);
		ritual.openingSequenceIntroAnimation = Child(ritual.transform, "Ritual").AddComponent<Animation>();
		ritual.openingSequenceIntroAnimation.AddClip(new AnimationClip { length = 3 }, "opening_sequence");
		ritual.openingSequenceIntroAnimation.AddClip(new AnimationClip { length = 3 }, "ending_sequence");
		ritual.objectInfos = new[]
		{
			RitualObject(TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine, TopFloorPlateTarget.None),
			RitualObject(TopFloorMagicObject.TopFloorMagicObjectType.None, TopFloorPlateTarget.Player),
			RitualObject(TopFloorMagicObject.TopFloorMagicObjectType.None, TopFloorPlateTarget.LeftTraveller),
			RitualObject(TopFloorMagicObject.TopFloorMagicObjectType.None, TopFloorPlateTarget.RightTraveller),
		};
		ritual.maskInfos = new[] { new TopFloorEnterRoomRitual.MaskInfo { maskConfiguration = Child(ritual.transform, "Mask").transform } };
		ritual.endRitualMagicObjectMaskTransform = Child(ritual.transform, "MaskPivot").transform;
		Child(ritual.endRitualMagicObjectMaskTransform, "Mask");
		ritual.mainObjectRenderer = Child(Child(ritual.transform, "MainPivot").transform, "Main").AddComponent<SkinnedMeshRenderer>();

		Fill(_room.teaMachine, _room.teaMachine.transform, Authoring.Dressed);
		_room.teaMachine.bouncyBall.shapes = Enum.GetValues(typeof(TopFloorTeaMachineBouncryBall.ShapeType)).Cast<TopFloorTeaMachineBouncryBall.ShapeType>()
			.Select((shape, i) => new TopFloorTeaMachineBouncryBall.ShapeInfo { shapeType = shape, blendShapeIndex = i }).ToArray();
		_room.teaMachine.insides.insideSections = new TopFloorTeaMachineSection[3];
		Fill(_room.teaMachine, _room.teaMachine.transform, Authoring.Dressed);
		// The top sits fully open, 3 units up, over three drawn sections hanging below it; each is
		// shown at the angle it is twisted to.
		TopFloorTeaMachine tea = _room.teaMachine;
		tea.topSemisphereTransform.localPosition = Vector3.up * 3;
		for (int i = 0; i < 3; i++)
		{
			Transform section = tea.insides.insideSections[i].mainPivot;
			section.SetParent(tea.topSemisphereTransform, false);
			section.localPosition = Vector3.down * (0.5f + 0.9f * i);
			section.GetChild(0).localPosition = Vector3.zero;
			section.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(1.5f, 0.6f, 1.5f)) };
		}
		tea.insides.rotationCurve = new AnimationCurve(new Keyframe(-1e5f, -1e5f, 1, 1), new Keyframe(1e5f, 1e5f, 1, 1));

		Fill(_room.cube, _room.cube.transform, Authoring.Dressed);
		Fill(_room.fruitPot, _room.fruitPot.transform, Authoring.Dressed);
		foreach (TopFloorMagicObject magicObject in new TopFloorMagicObject[] { _room.cube, _room.fruitPot, _room.teaMachine })
		{
			EndingOf(magicObject).duration = 3;
			// One instrument a step, Synth01 first: a step per stage, then one for the ending ritual.
			magicObject.puzzleMusicTrack.puzzleMusic = Enumerable.Range(0, 7).Select(i => new TopFloorPuzzleMusic { trackType = (TopFloorInstrumentType)(1 << i) }).ToArray();
		}
		_room.musicSequencer.initialInstrumentsPlaying = TopFloorInstrumentType.Synth01;

		// The cube's puzzles are scene objects of their own, started after the plates they read.
		TopFloorCube cube = _room.cube;
		cube.inflateCube = new TopFloorCubePuzzle { puzzleBase = Part<TopFloorInflateCube>(room) };
		cube.jumpCube = new TopFloorCubePuzzle { puzzleBase = Part<TopFloorJumpCube>(room) };
		cube.unfoldCube = new TopFloorCubePuzzle { puzzleBase = Part<TopFloorUnfoldCube>(room) };
		TopFloorRythmCube rythm = Part<TopFloorRythmCube>(Child(room, "RythmCubePivot").transform);
		cube.rythmCube = new TopFloorCubePuzzle { puzzleBase = rythm };
		Transform beats = Child(rythm.transform.parent, "Sequence").transform;
		rythm.cubeBeats = new[] { Part<TopFloorRythmCubeBeat>(beats, "Beat0"), Part<TopFloorRythmCubeBeat>(beats, "Beat1") };
		rythm.cubeBeats[1].transform.position = new Vector3(2, 0, 0);
		rythm.sequences = new[] { new TopFloorRythmCube.CubeBeatSequence { sequencePivot = beats } };
		cube.knockCube = new TopFloorCubePuzzle { puzzleBase = Part<TopFloorKnockCube>(room) };
		_room.cameraController = Part<CameraController>(room);
		((TopFloorInflateCube)cube.inflateCube.puzzleBase).totalInflationLevels = 3;
		TopFloorUnfoldCube unfold = (TopFloorUnfoldCube)cube.unfoldCube.puzzleBase;
		Fill(unfold, unfold.transform, Authoring.Dressed);
		unfold.plateOffsetInfos[0].plateTarget = TopFloorPlateTarget.Player;
		TopFloorKnockCube knock = (TopFloorKnockCube)cube.knockCube.puzzleBase;
		knock.cubeFoodSpitSpline = Spline(knock.transform, Vector3.up);
		Fill(knock, knock.transform, Authoring.Dressed);
		knock.topBall.configurations = Enum.GetValues(typeof(TopFloorKnockCube.State)).Cast<TopFloorKnockCube.State>()
			.Select(state => new TopFloorKnockCube.TopReceiverBall.BallConfiguration { state = state }).ToArray();
		knock.cubeFoodPathInfos = _room.cubeFoodManager.foodInfos.Select(info => new TopFloorKnockCube.CubeFoodPathInfo
		{
			foodTarget = info.target,
			spline = Spline(knock.transform, PlateFor(info.target).transform.position),
		}).ToArray();
		// A unit cube standing on the table, one face per side, each with its graphics and shadow pivot.
		unfold.transform.position = new Vector3(0, -0.5f, 0);
		unfold.graphicsPivot.localPosition = Vector3.zero;
		// Turned a quarter of a right angle, as the cube rolls along the table's diagonals.
		unfold.graphicsPivot.localRotation = Quaternion.Euler(0, 45, 0);
		unfold.facesTransform = new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back }.Select(side =>
		{
			GameObject face = Child(unfold.graphicsPivot, "Face" + side);
			face.transform.localPosition = side * 0.5f;
			face.AddComponent<BoxCollider>();
			Child(face.transform, "Graphics").AddComponent<MeshRenderer>();
			Child(face.transform, "Shadow").AddComponent<MeshRenderer>();
			return face.transform;
		}).ToArray();
	}

	TopFloorEnterRoomRitual.EnterRoomObjectInfo RitualObject(TopFloorMagicObject.TopFloorMagicObjectType type, TopFloorPlateTarget plate)
	{
		GameObject animated = Child(_room.transform, "Animated" + type + plate);
		animated.AddComponent<MeshRenderer>();
		return new TopFloorEnterRoomRitual.EnterRoomObjectInfo { animatedTransform = animated.transform, magicObjectType = type, plateType = plate };
	}

	PlaygroundSplines.PlaygroundSpline Spline(Transform parent, Vector3 end)
	{
		PlaygroundSplines.PlaygroundSpline spline = Part<PlaygroundSplines.PlaygroundSpline>(parent);
		spline.points = new List<Vector3> { Vector3.zero, Vector3.up, end + Vector3.up, end };
		return spline;
	}

	TopFloorPlate PlateFor(TopFloorFoodBase.FoodTarget target)
	{
		TopFloorPlateManager plates = _room.plateManager;
		return target == TopFloorFoodBase.FoodTarget.Player ? plates.playerPlate : target == TopFloorFoodBase.FoodTarget.LeftTraveller ? plates.leftTraverlerPlate : plates.rightTravelerPlate;
	}

	T PotObject<T>(string name) where T : TopFloorFruitPotObject
	{
		T potObject = Part<T>(_room.transform, name);
		potObject.touchCollider = potObject.gameObject.AddComponent<SphereCollider>();
		return potObject;
	}

	/// <summary>One food per plate, in the plate manager's order: left, right, player.</summary>
	TopFloorFoodManager.FoodInfo[] Foods<T>() where T : TopFloorFoodBase
	{
		TopFloorFoodBase.FoodTarget[] targets = { TopFloorFoodBase.FoodTarget.LeftTraveller, TopFloorFoodBase.FoodTarget.RightTraveller, TopFloorFoodBase.FoodTarget.Player };
		return targets.Select(target =>
		{
			// Each food rests on its plate, on a layer the plates look for.
			T food = Part<T>(_room.transform, typeof(T).Name + target);
			food.transform.position = PlateFor(target).transform.position + Vector3.up * 0.2f;
			food.gameObject.AddComponent<SphereCollider>();
			food.gameObject.layer = 12;
			return new TopFloorFoodManager.FoodInfo { food = food, target = target };
		}).ToArray();
	}

	TopFloorPlate Plate(TopFloorPlateTarget target, Vector3 position)
	{
		TopFloorPlate plate = Part<TopFloorPlate>(_room.transform, "Plate" + target);
		plate.transform.position = position;
		plate.gameObject.AddComponent<BoxCollider>();
		plate.plateTarget = target;
		plate.plateObjectInfos = Enum.GetValues(typeof(TopFloorPlateObjectType)).Cast<TopFloorPlateObjectType>()
			.Select(type => new TopFloorPlate.PlateObjectInfo { objectType = type, eatingPivot = Child(plate.transform, "Eat" + type).transform }).ToArray();
		return plate;
	}

	TopFloorMonster Traveller(TopFloorPlateTarget plate, float x)
	{
		TopFloorMonster traveller = Part<TopFloorMonster>(_room.transform, "Traveller" + plate);
		traveller.transform.position = new Vector3(x, 0, 0);
		traveller.gameObject.AddComponent<BoxCollider>();
		traveller.plateTarget = plate;
		Fill(traveller, traveller.transform, Authoring.Dressed);
		traveller.monsterPatterns.patterns = new[] { TopFloorMagicObject.TopFloorMagicObjectType.Cube, TopFloorMagicObject.TopFloorMagicObjectType.FruitPot, TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine }
			.Select(type => new TopFloorMonsterPatterns.Pattern { magicObjectType = type, patternName = "_Pattern" + type }).ToArray();
		return traveller;
	}

	SceneGUI _sceneGui;
	Camera _camera;

	/// <summary>Fills the scene, wakes it and the game root (which needs the room), runs Start.</summary>
	void StartRoom()
	{
		HashSet<object> seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
		foreach (MonoBehaviour part in _parts)
		{
			Fill(part, part.transform, Authoring.Dressed, seen);
		}
		Wake(_scene, _room, _camera, _sceneGui);
		EngineHost.Frame();
	}
}

public class TopFloorObjectsTests : GameTest
{
	readonly TopFloorScene _topFloor = new TopFloorScene();
	TopFloor _room => _topFloor.Room;
	TopFloorMagicObjectSelector Selector => _room.magicObjectSelector;

	/// <summary>A first visit, past the intro ritual: the selector waits for a choice.</summary>
	void StartTopFloor()
	{
		_topFloor.Build();
		EngineHost.RunSeconds(4, 0.1f);
	}

	Vector2 ScreenOf(Vector3 world)
	{
		Vector3 screen = _topFloor.Camera.WorldToScreenPoint(world);
		return new Vector2(screen.x, screen.y);
	}

	/// <summary>Waits for the drifting wheel to show the object, taps it and lets it come out.</summary>
	T Select<T>(T wanted) where T : TopFloorMagicObject
	{
		for (int i = 0; i < 600 && Selector.options[Selector.GetSelectedIndex()].targetMagicObject != wanted; i++)
		{
			EngineHost.Frame(0.1f);
		}
		Tap(ScreenOf(Selector.transform.position));
		EngineHost.RunSeconds(1.5f, 0.1f);
		return wanted;
	}

	/// <summary>
	/// A finger pressed on the world point, moved to the other one over moveFrames, held there for
	/// holdFrames and lifted; other fingers given are held still throughout.
	/// </summary>
	void DragWorld(Vector3 from, Vector3 to, int moveFrames, int holdFrames, params Touch[] held)
	{
		Touch Finger1(Vector3 at, TouchPhase phase) => Finger(ScreenOf(at), phase, 1);
		EngineHost.SetTouches(held.Append(Finger1(from, TouchPhase.Began)).ToArray());
		EngineHost.Frame();
		for (int i = 1; i <= moveFrames + holdFrames; i++)
		{
			EngineHost.SetTouches(held.Append(Finger1(Vector3.Lerp(from, to, i / (float)moveFrames), TouchPhase.Moved)).ToArray());
			EngineHost.Frame();
		}
		EngineHost.SetTouches(held.Append(Finger1(to, TouchPhase.Ended)).ToArray());
		EngineHost.Frame();
		EngineHost.SetTouches(held);
		EngineHost.Frame();
	}

	// ---- J48 ----

	/// <summary>Takes hold of the lid and pulls it up by the given height, held for half a second.</summary>
	void PullLid(TopFloorFruitPot pot, float height)
	{
		DragWorld(pot.transform.position, pot.transform.position + Vector3.up * height, 10, 30);
	}

	/// <summary>Waits for the pot to shoot its objects out, then drags the body just above the hole.</summary>
	void DropInHole(TopFloorFruitPot pot, TopFloorFruitPotAstronomicalBody body)
	{
		EngineHost.RunSeconds(4, 0.1f);
		// The finger is held 0.75 units above what it drags.
		DragWorld(body.transform.position, pot.pot.hole.holeTransform.position + Vector3.up * 1.5f, 20, 40);
	}

	[Fact]
	public void J48_PullingTheLidOffLetsAPlanetBePlantedAndEachStageHandsOnToTheNext()
	{
		StartTopFloor();
		TopFloorFruitPot pot = Select(_room.fruitPot);
		TopFloorFruitPotObjectManager objects = _room.fruitPotObjectManager;
		Assert.True(pot.openingSequence.IsActive());
		Assert.False(objects.planet.gameObject.activeSelf);

		// Pulling the lid more than a unit up for over 0.2 s pops it; the pot shoots its objects out.
		PullLid(pot, 1.5f);
		Assert.True(pot.openingSequence.IsCompleted());
		Assert.True(pot.plantingSequence.IsActive());
		Assert.Equal(1, pot.GetCurrentSequenceIndex());
		Assert.True(objects.planet.gameObject.activeSelf);

		DropInHole(pot, objects.planet);
		Assert.True(objects.HasFinishedSpawning());
		Assert.True(objects.planet.IsPlantedInPlot());
		EngineHost.RunSeconds(4, 0.1f);
		Assert.True(pot.plantingSequence.IsCompleted());
		Assert.False(objects.planet.gameObject.activeSelf);
		Assert.True(pot.wateringSequence.IsActive());

		// Rain on the bulb, sun and moon near the plant and a held pull on the fruit are long
		// physical play: those stages are completed through the object's own NextSequence.
		pot.NextSequence();
		Assert.True(pot.growingSequence.IsActive());
		pot.NextSequence();
		Assert.True(pot.pullingFruitSequence.IsActive());
		EngineHost.RunSeconds(1, 0.1f);
		Assert.True(pot.plant.IsFullyGrown());
		Assert.False(objects.sun.gameObject.activeSelf);
		pot.NextSequence();
		Assert.True(pot.puttingFruitOnPlatesSequence.IsActive());
		Assert.All(_room.fruitManager.foodInfos, info => Assert.True(info.food.HasJumped()));
		Assert.False(pot.CanReceiveTouches());

		// The fruit sitting on all three plates for two seconds starts the ending.
		EngineHost.RunSeconds(3, 0.1f);
		Assert.True(pot.puttingFruitOnPlatesSequence.IsCompleted());
		Assert.True(pot.endingSequence.IsActive());
	}

	[Fact]
	public void TheLidStaysOnForAMissOrAShortPullAndABodyThatIsNoSeedIsPushedBackOutOfThePot()
	{
		StartTopFloor();
		TopFloorFruitPot pot = Select(_room.fruitPot);
		TopFloorFruitPotObjectManager objects = _room.fruitPotObjectManager;

		Tap(ScreenOf(pot.transform.position + Vector3.right * 3));
		PullLid(pot, 0.5f);
		EngineHost.RunSeconds(1, 0.1f);
		Assert.True(pot.openingSequence.IsActive());
		Assert.False(objects.planet.gameObject.activeSelf);

		// A quick upward swipe pops it as well.
		Drag(ScreenOf(pot.transform.position), ScreenOf(pot.transform.position + Vector3.up * 1.2f), 4);
		EngineHost.Frame();
		Assert.True(pot.plantingSequence.IsActive());

		DropInHole(pot, objects.sun);
		Assert.True(objects.sun.IsPlantedInPlot());
		EngineHost.RunSeconds(4, 0.1f);
		Assert.False(objects.sun.IsPlantedInPlot());
		Assert.True(objects.sun.gameObject.activeSelf);
		Assert.True(pot.plantingSequence.IsActive());
	}

	// ---- J49 ----

	Vector3 _openGrip;

	/// <summary>Takes hold of the closed machine's top and pulls it up; the finger stays down.</summary>
	void PullOpen(TopFloorTeaMachine tea, float height)
	{
		Vector3 top = tea.topSemisphereTransform.position;
		_openGrip = top + Vector3.up * height;
		EngineHost.SetTouches(Finger(ScreenOf(top), TouchPhase.Began));
		EngineHost.Frame();
		for (int i = 1; i <= 150; i++)
		{
			EngineHost.SetTouches(OpenHold);
			EngineHost.Frame();
			_openGrip = top + Vector3.up * height * Mathf.Min(1, i / 30f);
		}
	}

	Touch OpenHold => Finger(ScreenOf(_openGrip), TouchPhase.Moved);

	void LetGo()
	{
		EngineHost.SetTouches(Finger(ScreenOf(_openGrip), TouchPhase.Ended));
		EngineHost.Frame();
		EngineHost.SetTouches();
		EngineHost.Frame();
	}

	/// <summary>Signed degrees from the section's face to the nearer of the faces toward or away from the camera.</summary>
	static float Misalignment(TopFloorTeaMachineSection section)
	{
		Vector3 forward = section.mainPivot.forward;
		return Mathf.DeltaAngle(0, Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg * 2) / 2;
	}

	/// <summary>
	/// While the machine is held open, twists each section sideways with a second finger until it
	/// faces the camera, a few rounds over, as a twist also turns some of the others.
	/// </summary>
	void TwistSectionsIntoLine(TopFloorTeaMachine tea)
	{
		for (int round = 0; round < 4; round++)
		{
			foreach (TopFloorTeaMachineSection section in tea.insides.insideSections.Where(section => Mathf.Abs(Misalignment(section)) > 15))
			{
				Vector3 at = section.mainPivot.position;
				EngineHost.SetTouches(OpenHold, Finger(ScreenOf(at), TouchPhase.Began, 1));
				EngineHost.Frame();
				for (int i = 0; i < 200 && Mathf.Abs(Misalignment(section)) > 5; i++)
				{
					at += Vector3.right * (Misalignment(section) > 0 ? -0.05f : 0.05f);
					EngineHost.SetTouches(OpenHold, Finger(ScreenOf(at), TouchPhase.Moved, 1));
					EngineHost.Frame();
				}
				DragWorld(at, at, 1, 20, OpenHold);
			}
		}
	}

	[Fact]
	public void J49_PullingTheMachineOpenAndTwistingItsSectionsIntoLineStartsThePump()
	{
		StartTopFloor();
		TopFloorTeaMachine tea = Select(_room.teaMachine);
		Assert.True(tea.open.IsActive());

		// The top sticks under each section until it pops up, then opens past 70%.
		PullOpen(tea, 4);
		Assert.True(tea.open.IsCompleted());
		Assert.Equal(1, tea.open.GetOpenAmmount(), 2);
		Assert.True(tea.unlockByDragSequence.IsActive());
		Assert.All(tea.insides.insideSections, section => Assert.True(section.IsVisible()));

		TwistSectionsIntoLine(tea);
		for (int i = 0; i < 200 && !tea.pumpingSequence.IsActive(); i++)
		{
			EngineHost.SetTouches(OpenHold);
			EngineHost.Frame();
		}
		Assert.True(tea.unlockByDragSequence.IsCompleted());
		Assert.True(tea.pumpingSequence.IsActive());
		Assert.True(tea.legs.areLegsUnfolded);
		LetGo();

		// Ten full squeezes of the pump and the pouring walk are long physical play: those stages
		// are completed through the object's own NextSequence.
		tea.NextSequence();
		Assert.True(tea.pouringTeaSequence.IsActive());
		tea.NextSequence();
		Assert.True(tea.puttingGlassesOnPlatesSequence.IsActive());
		Assert.True(_room.glassManager.AreAllGlassesFilled());
		Assert.All(_room.glassManager.glasses.Where(info => info.glass != null), info => Assert.True(info.glass.gameObject.activeSelf));
		Assert.False(tea.CanReceiveTouches());
	}

	[Fact]
	public void AMachineLetGoBeforeItIsOpenClosesAgainAndAwaitsTheNextPull()
	{
		StartTopFloor();
		TopFloorTeaMachine tea = Select(_room.teaMachine);

		// A finger far from the machine does not take hold of it.
		PullOpen(tea, 0);
		LetGo();
		DragWorld(tea.transform.position + Vector3.right * 4, tea.transform.position + Vector3.right * 4 + Vector3.up * 4, 10, 30);
		Assert.Equal(0, tea.open.GetOpenAmmount(), 2);

		// Held at half height the top stops under the second section; let go, it closes.
		PullOpen(tea, 1.5f);
		Assert.True(tea.open.IsActive());
		Assert.InRange(tea.open.GetOpenAmmount(), 0.1f, 0.5f);
		LetGo();
		EngineHost.RunSeconds(1, 0.1f);
		Assert.Equal(0, tea.open.GetOpenAmmount(), 2);
		Assert.True(tea.open.IsActive());
		Assert.All(tea.insides.insideSections, section => Assert.False(section.IsVisible()));

		PullOpen(tea, 4);
		Assert.True(tea.unlockByDragSequence.IsActive());
	}

	// ---- J50 ----

	/// <summary>
	/// Drags the glasses from the heap where the machine threw them onto the plates; the plate
	/// nearest the heap on screen comes last, as a glass on it would stand in the way.
	/// </summary>
	void GlassesOntoPlates()
	{
		Vector3 heap = _room.glassManager.glasses[0].glass.touchCollider.bounds.center;
		foreach (TopFloorPlate plate in _room.plateManager.plates.OrderByDescending(plate => (ScreenOf(plate.transform.position) - ScreenOf(heap)).magnitude))
		{
			Vector3 target = plate.transform.position;
			target.y = heap.y;
			DragWorld(heap, target, 30, 30);
			EngineHost.RunSeconds(1, 0.1f);
		}
	}

	TopFloorTeaMachine TeaReadyToServe()
	{
		StartTopFloor();
		TopFloorTeaMachine tea = Select(_room.teaMachine);
		while (!tea.puttingGlassesOnPlatesSequence.IsActive())
		{
			tea.NextSequence();
		}
		EngineHost.RunSeconds(2, 0.1f);
		return tea;
	}

	[Fact]
	public void J50_GlassesDraggedOntoThePlatesStartTheFeastAndTappingYourOwnGlassDrinksIt()
	{
		TopFloorTeaMachine tea = TeaReadyToServe();
		TopFloorPlateManager plates = _room.plateManager;
		Assert.Equal(0, plates.GetNumberOfReadyPlates());

		GlassesOntoPlates();
		Assert.Equal(3, plates.GetNumberOfReadyPlates());
		Assert.All(plates.plates, plate => Assert.Equal(TopFloorPlateObjectType.Glass, plate.GetPlateObject().GetPlateObjectType()));
		EngineHost.RunSeconds(2, 0.1f);
		Assert.True(tea.puttingGlassesOnPlatesSequence.IsCompleted());
		Assert.True(tea.endingSequence.IsActive());

		// Once the feast begins the player's glass rises to its eating pivot; each tap is a sip.
		TopFloorGlass mine = (TopFloorGlass)plates.playerPlate.GetPlateObject();
		EngineHost.RunSeconds(1.5f, 0.1f);
		Assert.True(mine.IsFilled());
		Tap(ScreenOf(mine.touchCollider.bounds.center));
		Assert.False(mine.IsFilled());
		Assert.All(plates.plates.Where(plate => plate != plates.playerPlate), plate => Assert.True(((TopFloorGlass)plate.GetPlateObject()).IsFilled()));
	}

	[Fact]
	public void AGlassDroppedBesideThePlatesLeavesThemWaitingAndTheTeaUnserved()
	{
		TopFloorTeaMachine tea = TeaReadyToServe();
		Vector3 heap = _room.glassManager.glasses[0].glass.touchCollider.bounds.center;
		DragWorld(heap, heap + Vector3.right * 1.5f, 30, 30);
		EngineHost.RunSeconds(4, 0.1f);
		Assert.Equal(0, _room.plateManager.GetNumberOfReadyPlates());
		Assert.All(_room.plateManager.plates, plate => Assert.False(plate.HaveItem()));
		Assert.True(tea.puttingGlassesOnPlatesSequence.IsActive());
	}

	// ---- J52 ----

	[Fact]
	public void J52_AnIdleTravellerTappedIsPokedAndAPlanetDraggedOverToItOrbitsIt()
	{
		StartTopFloor();
		TopFloorMonster traveller = _room.travellers[1];
		Animator animator = traveller.monsterAnimator.animator;

		// Busy (in no idle state) the traveller lets the tap pass.
		Tap(ScreenOf(traveller.transform.position));
		Assert.False(animator.GetBool("ReactionPoke"));
		// The engine's controller would rest in a state tagged idle; the stand-in has none, so the
		// test puts the traveller's animator there, as the engine would.
		animator.Play("IdlingHigh");
		EngineHost.Frame();
		Tap(ScreenOf(traveller.transform.position));
		Assert.True(animator.GetBool("ReactionPoke"));

		TopFloorFruitPot pot = Select(_room.fruitPot);
		PullLid(pot, 1.5f);
		EngineHost.RunSeconds(4, 0.1f);
		TopFloorFruitPotAstronomicalBody planet = _room.fruitPotObjectManager.planet;
		Assert.Same(pot.transform, planet.orbit.inOrbitOf);
		Assert.True(planet.orbit.IsInOrbit());
		Assert.Contains(planet.orbit, pot.orbitingObjects);

		// Dragged out of its orbit and let go near the traveller, it circles the traveller instead.
		DragWorld(planet.transform.position, traveller.transform.position + Vector3.up * 2, 30, 30);
		Assert.Same(traveller.transform, planet.orbit.inOrbitOf);
		Assert.DoesNotContain(planet.orbit, pot.orbitingObjects);
		EngineHost.RunSeconds(3);
		Assert.InRange(Vector3.Distance(planet.transform.position, traveller.transform.position), 0.3f, 3f);
	}

	[Fact]
	public void ATappedPlanetSpeedsAlongItsOrbitAndItsSeedStopsSpinningWhileHeld()
	{
		StartTopFloor();
		TopFloorFruitPot pot = Select(_room.fruitPot);
		PullLid(pot, 1.5f);
		EngineHost.RunSeconds(6, 0.1f);
		TopFloorFruitPotAstronomicalBody planet = _room.fruitPotObjectManager.planet;
		TopFloorPlanetRotation rotation = planet.GetComponent<TopFloorPlanetRotation>();

		// Cruising at 1.2 units a second on an orbit of radius 2: about 34 degrees a second.
		float cruising = Mathf.Abs(planet.orbit.GetCurrentAngularVelocity());
		Assert.InRange(cruising, 30, 40);
		Tap(ScreenOf(planet.transform.position));
		Assert.InRange(Mathf.Abs(planet.orbit.GetCurrentAngularVelocity()), 2 * cruising, 4 * cruising);

		// Untouched the seed spins at 90 degrees a second; held, it slows to a stop.
		float SeedTurn()
		{
			Quaternion before = rotation.seedPivot.rotation;
			EngineHost.Frame();
			return Quaternion.Angle(before, rotation.seedPivot.rotation);
		}
		Assert.InRange(SeedTurn(), 1.4f, 1.6f);
		Vector2 at = ScreenOf(planet.transform.position);
		EngineHost.SetTouches(Finger(at, TouchPhase.Began));
		EngineHost.Frame();
		for (int i = 0; i < 40; i++)
		{
			EngineHost.SetTouches(Finger(at, TouchPhase.Moved));
			EngineHost.Frame();
		}
		Assert.True(planet.orbit.IsTouched());
		Assert.InRange(SeedTurn(), 0, 0.01f);
	}
}
