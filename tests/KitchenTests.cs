/*
 * Runs the kitchen play scene end to end inside a headless engine host. BuildKitchen puts together
 * the object graph and references an inspector would hold, and StartKitchen passes each recorded
 * component to Fill and wakes the scene. The tests then feed touches, frames and hand-made
 * collision callbacks, and assert on physics, audio, camera, achievement and analytics state.
 * Calls must come in a fixed order: BuildKitchen, then any tweaks to the built objects, then
 * StartKitchen, then input. LeaveKitchen goes through the level manager and clears _parts, so a
 * test can visit the kitchen twice; Counted then reads the report line that leaving writes to
 * _log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PlaygroundSplines;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Saved = SerializedKitchenNodeStructure;
using Shape = NodeShapeEnum;

/// <summary>
/// Each test builds its own scene through these helpers. Static game state such as
/// Kitchen.playerSavedNodeStructure, Lobby.hasVisitedLobby and achievements is not reset here, and
/// the J32 tests depend on it lasting from one visit to the next.
/// </summary>
public class KitchenTests : GameTest
{
	/// <summary>
	/// Physics layer index given to blobs and toys. The suction hose's vacuumMask is 1 &lt;&lt; 12,
	/// so that mask holds just this layer.
	/// </summary>
	const int Draggable = 12;
	/// <summary>
	/// Layer of the static floor. Several masks are built from it: sticker.stickyMask,
	/// blowCollisionMask and stickyParticleCollisionLayer, each equal to 1 &lt;&lt; 9 = 512.
	/// </summary>
	const int Wall = 9;

	/// <summary>
	/// Root returned by Inactive("Scene"). Every non-prefab object is parented under it, and
	/// StartKitchen passes it to Wake.
	/// </summary>
	GameObject _scene;
	/// <summary>
	/// Every scene component that StartKitchen must pass to Fill. Part, Blob, Toy and Vacuum add to
	/// it, and BuildKitchen adds the components it attaches with plain AddComponent. Prefab
	/// components are filled at once instead and never enter this list.
	/// </summary>
	readonly List<MonoBehaviour> _parts = new List<MonoBehaviour>();
	Kitchen _kitchen;
	Camera _camera;
	CameraTargetController _cameraRig;
	/// <summary>
	/// Face prefab shared by every blob's faceAnimator. Blob reads it, so BuildKitchen must create
	/// it before the node prefabs and scene blobs are built.
	/// </summary>
	GameObject _face;
	KitchenAudioHub _hub;
	SceneGUI _sceneGui;
	/// <summary>
	/// The kitchenLowEnd filter. The low-end theory changes excludeDevicesOverRAM on it between
	/// BuildKitchen and StartKitchen.
	/// </summary>
	DeviceLockFilter _lowEnd;
	/// <summary>
	/// Installed as EngineHost.LogWriter in StartKitchen. Counted searches it for the feature
	/// report.
	/// </summary>
	readonly StringWriter _log = new StringWriter();

	// ---- scene: what the inspector would hold ----

	static Vector3 V(float x, float y, float z = 0)
	{
		// z defaults to 0 for play-field points. Camera positions pass -10.
		return new Vector3(x, y, z);
	}

	/// <summary>
	/// Adds a new child under parent, or under the scene root when parent is null, puts the
	/// component on it and records it in _parts. The child's name defaults to the type name, so
	/// Part&lt;Kitchen&gt;() without a name is called "Kitchen".
	/// </summary>
	T Part<T>(Transform parent = null, string name = null, Vector3? position = null) where T : MonoBehaviour
	{
		T part = ChildAt(parent ?? _scene.transform, name ?? typeof(T).Name, position).AddComponent<T>();
		_parts.Add(part);
		return part;
	}

	/// <summary>A slime blob: body pivot with body and bubble meshes, face pivot, joints; a prefab when prefab is set.</summary>
	KitchenNodeMonster Blob(Shape shape, Vector3 position, bool prefab = false, KitchenNodeMonster.NodePersonality personality = default(KitchenNodeMonster.NodePersonality))
	{
		// A prefab comes from EngineHost.NewPrefab and ignores position. A scene blob is a child
		// of the scene root placed at position. In both cases the pivot children below are placed
		// at position.
		GameObject go = prefab ? EngineHost.NewPrefab("Blob" + shape) : ChildAt(_scene.transform, "Blob" + shape, position);
		go.layer = Draggable;
		// Heavy blobs weigh 4 and every other shape weighs 1. J37 checks for mass 4 after an eye
		// poke turns a sphere into a Heavy blob.
		go.AddComponent<Rigidbody2D>().mass = shape == Shape.Heavy ? 4 : 1;
		go.AddComponent<CircleCollider2D>().radius = 0.5f;
		// Both joints start disabled. The J33 wall test expects the sticky joint to be enabled
		// only once a wall collision happens.
		go.AddComponent<TargetJoint2D>().enabled = false;
		go.AddComponent<FrictionJoint2D>().enabled = false;
		go.AddComponent<KitchenToy>();
		KitchenNodeMonster node = go.AddComponent<KitchenNodeMonster>();
		node.nodeShape = shape;
		node.nodePersonality = personality;
		Transform pivot = ChildAt(go.transform, "BodyPivot", position).transform;
		// The body renderer and the shapeChanger's body mesh filter sit on the same "Body" object.
		// The bubble mesh is a separate sibling under the pivot.
		node.body = new KitchenMonsterBody { targetRenderer = Drawn(pivot, "Body") };
		node.shapeChanger = new KitchenNodeMonsterShapeChanger { bodyMeshFilter = node.body.targetRenderer.GetComponent<MeshFilter>(), bubbleMeshFilter = Drawn(pivot, "Bubble").GetComponent<MeshFilter>() };
		node.faceAnimator = new KitchenMonsterAnimator { facePrefab = _face, facePivot = ChildAt(go.transform, "FacePivot", position).transform };
		// Heavy blobs get the Heavy voice and every other shape, Light included, gets Regular.
		// These are the only two voices the hub defines.
		node.voice = new KitchenMonsterVoice { voiceType = shape == Shape.Heavy ? KitchenMonsterVoiceType.Heavy : KitchenMonsterVoiceType.Regular };
		// Relative-speed thresholds for collision sounds. The J33 collisions use speeds 8 and 14,
		// which are at or above the upper threshold.
		node.velocityToSoundThresholds = new[] { 2f, 8f };
		// The sticker reacts only to the Wall layer, so hitting the straw in J33 does not make the
		// blob stick.
		node.sticker = new KitchenMonsterSticker { stickyMask = 1 << Wall };
		// A prefab is filled here because it never enters _parts. A scene blob is filled later in
		// StartKitchen, together with its KitchenToy.
		if (prefab)
		{
			Fill(node, go.transform);
		}
		else
		{
			_parts.AddRange(new MonoBehaviour[] { node, go.GetComponent<KitchenToy>() });
		}
		return node;
	}

	/// <summary>
	/// dispensible defaults to true. The hose tentacles and the ukulele and soda added by
	/// individual tests pass false, and InFlight counts only dispensible toys.
	/// </summary>
	KitchenToy Toy(ToyShapeEnum shape, Vector3 position, bool dispensible = true)
	{
		GameObject go = ChildAt(_scene.transform, "Toy" + shape, position);
		go.layer = Draggable;
		go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 0.4f);
		go.AddComponent<TargetJoint2D>().enabled = false;
		// Only the soda bottle gets the subclass, which lets the J35 soda test cast the result.
		KitchenToy toy = shape == ToyShapeEnum.SodaBottle ? go.AddComponent<KitchenToySodaBottle>() : go.AddComponent<KitchenToy>();
		toy.toyShape = shape;
		toy.isDispensible = dispensible;
		toy.graphicsPivot = Drawn(go.transform, "Graphics").transform;
		_parts.Add(toy);
		return toy;
	}

	/// <summary>
	/// The hose is itself a non-dispensible tentacle toy with a spring joint, hanging from an
	/// anchor 3 units above it. For example, the suction hose at (-8, 3) gets its anchor at (-8,
	/// 6).
	/// </summary>
	KitchenVacuum Vacuum(KitchenVacuum.VacuumStates direction, Vector3 position)
	{
		Transform anchor = ChildAt(_scene.transform, "Anchor" + direction, position + Vector3.up * 3).transform;
		KitchenToy toy = Toy(direction == KitchenVacuum.VacuumStates.Suck ? ToyShapeEnum.SuctionTentacle : ToyShapeEnum.BlowTentacle, position, false);
		toy.gameObject.AddComponent<SpringJoint2D>();
		KitchenVacuum vacuum = toy.gameObject.AddComponent<KitchenVacuum>();
		_parts.Add(vacuum);
		vacuum.vacuumDirection = direction;
		vacuum.jointAnchour = anchor;
		vacuum.nozzleTip = ChildAt(toy.transform, "NozzleTip", position).transform;
		// The nozzle points away from the anchor the hose hangs from.
		vacuum.nozzleTip.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
		// The 3D nozzle pivot is nested two levels deep, at Nozzle3D/Pivot under the toy.
		vacuum.nozzle3DPivot = ChildAt(ChildAt(toy.transform, "Nozzle3D", position).transform, "Pivot", position).transform;
		vacuum.hosePivot = ChildAt(toy.transform, "HosePivot", position).transform;
		vacuum.vacuumMask = 1 << Draggable;
		vacuum.blowCollisionMask = 1 << Wall;
		// Minimum and maximum are equal, so any value taken from this range is 0.5.
		vacuum.shootFrequencyRange = new Vector2(0.5f, 0.5f);
		return vacuum;
	}

	/// <summary>A spline from a to b (one straight bezier).</summary>
	PlaygroundSpline Spline(string name, Vector3 a, Vector3 b)
	{
		// The inner control points lie at 1/3 and 2/3 along the segment, so the cubic bezier
		// traces the straight line. For (0, 0) to (0, 1) the points are (0, 0), (0, 1/3), (0, 2/3)
		// and (0, 1).
		PlaygroundSpline spline = ChildAt(_scene.transform, name).AddComponent<PlaygroundSpline>();
		spline.points = new List<Vector3> { a, Vector3.Lerp(a, b, 1 / 3f), Vector3.Lerp(a, b, 2 / 3f), b };
		return spline;
	}

	/// <summary>
	/// The kitchen with its services: blobs (Sphere at -3, Heavy at -1.5), the extra toys (the box takes
	/// 11 of them), a straw at (3, 0), hoses, dispenser, big monster below at y -20, floor lamps.
	/// </summary>
	void BuildKitchen(int extraToys = 12)
	{
		_scene = Inactive("Scene");
		Part<SimplyTouch>();
		// The rig and its camera stand at z -10, looking at the play field at z 0.
		_cameraRig = Part<CameraTargetController>(null, "CameraRig", V(0, 0, -10));
		_camera = ChildAt(_cameraRig.transform, "Main Camera", V(0, 0, -10)).AddComponent<Camera>();
		_cameraRig.mainCamera = _camera;
		_cameraRig.targetTransform = _cameraRig.transform;
		_cameraRig.cameraDirection = CameraDirection.Vertical;
		// Target 0 is the top floor at y 0 and target 1 is the belly at y -20, where the big
		// monster is placed. J38 expects the camera at exactly these positions.
		_cameraRig.targets = new[] { V(0, 0, -10), V(0, -20, -10) }
			.Select((p, i) => new CameraTarget { transform = ChildAt(_scene.transform, "Target" + i, p).transform, fieldOfView = 60 }).ToArray();

		Part<SimplyAudio>();
		ShadowManager shadows = Part<ShadowManager>();
		// The shadow prefab gets a renderer and an empty mesh. J32 expects a toy's _shadow to be
		// null only on low-end devices.
		shadows.shadowPrefab = EngineHost.NewPrefab("Shadow");
		shadows.shadowPrefab.AddComponent<MeshRenderer>();
		shadows.shadowPrefab.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		Part<MusicPlayer>().audioMixer = new UnityEngine.Audio.AudioMixer();
		// The filter manager is a prefab registered as a resource under its own name. It holds
		// three separate DeviceLockFilter instances, and only the low-end one is kept in _lowEnd.
		GameObject filters = EngineHost.NewPrefab("MysteryLockFilterManager");
		MysteryLockFilterManager filterManager = filters.AddComponent<MysteryLockFilterManager>();
		filterManager.antialiasingFilter = ScriptableObject.CreateInstance<DeviceLockFilter>();
		filterManager.lockFramerate = ScriptableObject.CreateInstance<DeviceLockFilter>();
		filterManager.kitchenLowEnd = _lowEnd = ScriptableObject.CreateInstance<DeviceLockFilter>();
		EngineHost.RegisterResource("MysteryLockFilterManager", filters);

		_sceneGui = Part<SceneGUI>();
		_sceneGui.overlayGui = Part<OverlayGUI>(_sceneGui.transform);
		_sceneGui.overlayGui.gameObject.AddComponent<MeshRenderer>();
		_sceneGui.backButton = Part<UiAnimationCurveButton>(_sceneGui.transform, "Back", V(100, 100));
		// The level manager knows only "Kitchen". LeaveKitchen loads a separately made "Lobby"
		// level.
		LevelData level = ScriptableObject.CreateInstance<LevelData>();
		level.levelName = "Kitchen";
		Part<LevelManager>().levels = new[] { level };

		_kitchen = Part<Kitchen>(null, "Kitchen");
		_kitchen.cameraController = _cameraRig;
		// These controllers go onto the Kitchen object through plain AddComponent rather than
		// Part, which is why the call further down adds them and the hub to _parts by hand.
		_kitchen.touchController = _kitchen.gameObject.AddComponent<TouchController2D>();
		_kitchen.audioController = _kitchen.gameObject.AddComponent<KitchenAudioController>();
		_hub = _kitchen.gameObject.AddComponent<KitchenAudioHub>();
		_hub.general = _kitchen.gameObject.AddComponent<AudioHub>();
		_hub.monsterVoices = new[] { KitchenMonsterVoiceType.Regular, KitchenMonsterVoiceType.Heavy }.Select(v => new KitchenMonsterVoiceCharacteristic { voiceType = v }).ToArray();
		_hub.collisions = new[] { new KitchenMonsterCollisionCharacteristic() };
		_hub.vacuumHoseAbsorb = new SAEffect[3];
		_hub.birthHoseShootOut = new SAEffect[3];
		// The music clip is 60 seconds long.
		_hub.music = new AudioClip { length = 60 };
		_kitchen.audioHub = _hub;
		_parts.AddRange(new MonoBehaviour[] { _kitchen.touchController, _kitchen.audioController, _hub, _hub.general });
		StickyParticles sticky = _kitchen.stickyParticles = Part<StickyParticles>();
		sticky.useMultithreading = false;
		_kitchen.blowAreaEffectors = new[] { ChildAt(_scene.transform, "BlowArea").AddComponent<AreaEffector2D>() };
		// The structures asset starts empty. VisitKitchen sets its nodeStructures between
		// BuildKitchen and StartKitchen.
		_kitchen.startingNodeStructures = new Kitchen.StartingNodeStructures { structures = ScriptableObject.CreateInstance<KitchenStartingNodeStructures>() };
		// A 40-wide floor at y -5 on the Wall layer. Tests find it by the name "Floor" to use as
		// static geometry.
		GameObject floor = ChildAt(_scene.transform, "Floor", V(0, -5));
		floor.layer = Wall;
		floor.AddComponent<BoxCollider2D>().size = new Vector2(40, 1);

		_face = EngineHost.NewPrefab("Face");
		Animation animation = _face.AddComponent<Animation>();
		// Every non-public string field of a fresh KitchenMonsterAnimator is taken as a clip name,
		// and each gets a 0.5-second clip on the face prefab. OfType<string> drops null fields, so
		// only fields that hold a name produce a clip.
		KitchenMonsterAnimator names = new KitchenMonsterAnimator();
		foreach (string clip in typeof(KitchenMonsterAnimator).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(names)).OfType<string>())
		{
			animation.AddClip(new AnimationClip { length = 0.5f }, clip);
		}
		// Builds l_eye_GRP and r_eye_GRP, each with three drawn parts. For example, the left eye
		// gets l_eye_white_GEO, l_eye_pupilOpen_GEO and l_eye_pupilClosed_GEO.
		foreach (string side in new[] { "l", "r" })
		{
			Transform eye = ChildAt(_face.transform, side + "_eye_GRP").transform;
			foreach (string part in new[] { "white", "pupilOpen", "pupilClosed" })
			{
				Drawn(eye, side + "_eye_" + part + "_GEO");
			}
		}
		ChildAt(_face.transform, "mouth_GRP");

		_kitchen.toysManager = Part<KitchenToysManager>(_kitchen.transform);
		KitchenTentaclesManager tentacles = _kitchen.tentaclesManager = Part<KitchenTentaclesManager>(_kitchen.transform);
		GameObject tentacle = EngineHost.NewPrefab("Tentacle");
		Transform segment = ChildAt(tentacle.transform, "Group").transform;
		List<Transform> segments = new List<Transform>();
		// Each segment is drawn as a child of the previous one, so Segment2 is the deepest. After
		// the loop, segment refers to Segment2, and the grabbed indicator uses it.
		for (int i = 0; i < 3; i++)
		{
			segment = Drawn(segment, "Segment" + i).transform;
			segments.Add(segment);
		}
		tentacles.tentaclePrefab = tentacle.AddComponent<KitchenMonsterTentacle>();
		tentacles.tentaclePrefab.segmentTransforms = segments.ToArray();
		tentacles.tentaclePrefab.coloredRenderers = segments.Select(s => s.GetComponent<Renderer>()).ToArray();
		tentacles.tentaclePrefab.grabbedIndicator = new KitchenMonsterTentacle.GrabbedIndicator { transform = segment };
		Fill(tentacles.tentaclePrefab, tentacle.transform);

		KitchenNodeMonsterManager nodes = _kitchen.nodesManager = Part<KitchenNodeMonsterManager>(_kitchen.transform);
		// One prefab per type, built through Blob's prefab path for Sphere, Heavy and Light, in
		// that order.
		nodes.typeInfos = new[] { Shape.Sphere, Shape.Heavy, Shape.Light }
			.Select(s => new KitchenNodeMonsterManager.KitchenNodeTypeInfo { nodePrefab = Blob(s, Vector3.zero, true) }).ToArray();
		nodes.stickyParticleCollisionLayer = 1 << Wall;

		// The two scene blobs stand 1.5 apart on the x axis. J33 expects the joint distance
		// between them to be 1.5 * 0.8 = 1.2.
		Blob(Shape.Sphere, V(-3, 0));
		Blob(Shape.Heavy, V(-1.5f, 0), false, KitchenNodeMonster.NodePersonality.Sad);
		// The box takes toys in the order they started, so the last extra (an apple) and the straw stay out.
		for (int i = 0; i < extraToys; i++)
		{
			// The shape value counts down as i rises, so the last extra (i = extraToys - 1) always
			// gets value 2. With 12 extras, i = 0 gets 2 + 11 % 7 = 6. Positions wrap every 8
			// toys, so i = 9 sits at (1, -3).
			Toy((ToyShapeEnum)(2 + (extraToys - 1 - i) % 7), V(i % 8, -3));
		}
		// The straw is created after all the extras, so it is the newest loose toy.
		Toy(ToyShapeEnum.Straw, V(3, 0));

		// Suction hose at x -8 and blower at x -6, both at height 3.
		_kitchen.suctioningVacuum = Vacuum(KitchenVacuum.VacuumStates.Suck, V(-8, 3));
		_kitchen.blowingVacuum = Vacuum(KitchenVacuum.VacuumStates.Blow, V(-6, 3));

		KitchenToyDispenser dispenser = _kitchen.toyDispenser = Part<KitchenToyDispenser>(null, "Dispenser", V(7, 3));
		// The lid is a 3D box collider of size 2 at the dispenser's position (7, 3), and tests tap
		// that position to hit it.
		ChildAt(dispenser.transform, "Lid", V(7, 3)).AddComponent<BoxCollider>().size = V(2, 2, 2);
		dispenser.positioner = Part<AspectRatioPositioner>(dispenser.transform);
		dispenser.positioner.gameObject.SetActive(false);
		// The close curve falls from 1 at time 0 to 0 at time 0.5. J34 expects the lid pivot's z
		// angle between 0 and 1 once the lid has closed.
		dispenser.lid = new KitchenToyDispenserLid { closeAnimation = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0)) };
		dispenser.shooter = new KitchenToyDispenserShooter
		{
			shootDirection = ChildAt(dispenser.transform, "Shoot", V(6, 3)).transform,
			shotSpline = Spline("ShotSpline", V(6, 3, 2), V(2, 1)),
		};
		// A 180-degree turn about z makes the shoot transform's right axis point toward negative
		// x. J34 expects the shot's x velocity to lie between -34 and -22.
		dispenser.shooter.shootDirection.rotation = Quaternion.Euler(0, 0, 180);
		// A straight jump path one unit upward, from (0, 0) to (0, 1).
		dispenser.recycler = new KitchenToyDispencerRecycler { jumpOfSpline = Spline("JumpSpline", Vector3.zero, V(0, 1)) };

		KitchenBigMonster monster = _kitchen.bigMonster = Part<KitchenBigMonster>(null, "BigMonster", V(0, -20));
		Transform body = monster.transform;
		monster.monsterRenderer = new KitchenBigMonsterRenderer { targetRenderer = Drawn(body, "Body") };
		Transform pivot = ChildAt(body, "Pivot", body.position).transform;
		// Three eyes and the mouth sit one unit above the body, at x offsets i - 1.5: -1.5, -0.5,
		// 0.5 and 1.5. Index 0 is the right eye and index 2 the left, and the eyes object further
		// down relies on this order.
		Transform[] eyes = new[] { "REye", "MEye", "LEye", "Mouth" }.Select((n, i) => ChildAt(pivot, n, body.position + V(i - 1.5f, 1)).transform).ToArray();
		foreach (Transform eye in eyes)
		{
			ChildAt(eye, eye.name + "Root", eye.position);
		}
		// Every brain segment shares "Pivot" as its parent. J37 reads segments[0].parent as the
		// body pivot that leans and springs back.
		monster.brain = new KitchenBigMonsterBrain { segments = eyes.Select(e => new KitchenBigMonsterBrain.Segment { pivot = e, parent = pivot }).ToArray() };
		monster.eyes = new KitchenBigMonsterEyes { rightEyeTransform = eyes[0], middleEyeTransform = eyes[1], leftEyeTransform = eyes[2], mouthTransform = eyes[3] };
		// Named children for eye geometry and arm joints, all placed at the body's origin.
		foreach (string name in new[] { "l_eye_white_GEO", "l_eye_pupilOpen_GEO", "m_eye_white_GEO", "m_eye_pupilOpen_GEO", "r_eye_white_GEO", "r_eye_pupilOpen_GEO",
			"l_armTopRoot_JNT", "l_armTopMid_JNT", "l_armLowRoot_JNT", "l_armLowMid_JNT", "r_armLowRoot_JNT", "r_armLowMid_JNT", "r_armTopRoot_JNT", "r_armTopTip_JNT" })
		{
			ChildAt(body, name, body.position);
		}
		// Two hold points, at x -2 and 2, one unit below the body, with their target joints
		// disabled. J37 presses at +1.5 and expects the +2 point to be the one used.
		TargetJoint2D[] holds = new[] { -2, 2 }.Select(x => ChildAt(body, "Hold" + x, body.position + V(x, -1)).AddComponent<TargetJoint2D>()).ToArray();
		Array.ForEach(holds, h => h.enabled = false);
		monster.holdPoints = new KithchenBigMonsterHoldPoints { holdPointsTransforms = holds.Select(h => h.transform).ToArray() };
		monster.physics = new KitchenBigMonsterPhysics { SuctionVauum = _kitchen.suctioningVacuum, BlowVacuum = _kitchen.blowingVacuum };

		// The animation-events component sits on the "Model" child. J37 finds it there with
		// GetComponentInChildren and calls BigMonsterBlurp on it directly.
		ChildAt(body, "Model", body.position).AddComponent<KitchenBigMonsterAnimationEvents>();

		KitchenFloorIndicator floors = Part<KitchenFloorIndicator>(null, "Floors");
		floors.targetController = _cameraRig;
		floors.mainCamera = _camera;
		// Lamp renderers for floors 0 and 1, in child order. J38 reads them with GetChild(0) and
		// GetChild(1).
		Drawn(floors.transform, "Floor0");
		Drawn(floors.transform, "Floor1");
	}

	/// <summary>Fills the scene, wakes it and the game root (which needs the room) and runs the first frame.</summary>
	void StartKitchen()
	{
		// One reference-equality set is shared across every Fill call, so objects reached from
		// several parts are tracked by identity rather than by Equals.
		HashSet<object> seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
		foreach (MonoBehaviour part in _parts)
		{
			Fill(part, part.transform, seen: seen);
		}
		// The log writer is set after waking and before the first frame.
		Wake(_scene, _kitchen, _camera, _sceneGui);
		EngineHost.LogWriter = _log;
		EngineHost.Frame();
	}

	Vector2 Px(Vector3 world)
	{
		// Uses the current camera pose, so the same world point gives a different screen point
		// once the camera has moved to the belly.
		return _camera.WorldToScreenPoint(world);
	}

	void Press(Vector3 world, int id = 0)
	{
		// Began is delivered for one frame, and then a Stationary touch stays queued so the finger
		// counts as held through later frames until Lift.
		EngineHost.SetTouches(Finger(Px(world), TouchPhase.Began, id));
		EngineHost.Frame();
		EngineHost.SetTouches(Finger(Px(world), TouchPhase.Stationary, id));
	}

	void Lift(Vector3 world, int id = 0)
	{
		// The Ended phase takes one frame, and a second frame with no touches follows so the
		// release is fully handled before the next input.
		EngineHost.SetTouches(Finger(Px(world), TouchPhase.Ended, id));
		EngineHost.Frame();
		EngineHost.SetTouches();
		EngineHost.Frame();
	}

	void Hold(Vector3 world, float seconds)
	{
		Press(world);
		EngineHost.RunSeconds(seconds);
		Lift(world);
	}

	/// <summary>The engine's part: a collision callback with the given other collider and relative velocity.</summary>
	static void Collide(MonoBehaviour body, Collider2D other, Vector2 velocity, Vector2 contact = default(Vector2))
	{
		// Builds a single contact whose normal points up, at the given point. GetMethod returns
		// null when the type has no OnCollisionEnter2D, and the Invoke call then throws a
		// NullReferenceException.
		Collision2D collision = new Collision2D { collider = other, rigidbody = other.attachedRigidbody, relativeVelocity = velocity, contacts = new[] { new ContactPoint2D { point = contact, normal = Vector2.up } } };
		body.GetType().GetMethod("OnCollisionEnter2D", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(body, new object[] { collision });
	}

	KitchenNodeMonster Node(Shape shape)
	{
		// Throws if the manager has no node of that shape.
		return _kitchen.nodesManager.nodes.First(n => n.nodeShape == shape);
	}

	KitchenToy ActiveToy(ToyShapeEnum shape)
	{
		return _kitchen.toyDispenser.GetActiveToys().First(t => t.toyShape == shape);
	}

	/// <summary>Dispensed toys in flight: shot out, not yet landed.</summary>
	static int InFlight()
	{
		// A dispensible toy is taken to be in flight while its collider is off and its rigidbody
		// is not kinematic.
		return Object.FindObjectsOfType<KitchenToy>().Count(t => t.isDispensible && !t._collider.enabled && !t._rigidbody.isKinematic);
	}

	static int Playing(params SABase[] sounds)
	{
		// Counts audio sources under SimplyAudio that are playing the first clip of any of the
		// given sounds. Two sources playing the same effect count twice.
		return SimplyAudio.Instance.GetComponentsInChildren<AudioSource>().Count(s => s.isPlaying && sounds.Any(sound => sound.Clips[0] == s.clip));
	}

	/// <summary>Leaves through the level manager (as the back button does) and lets the scene unload.</summary>
	void LeaveKitchen()
	{
		// The lobby level is made on the spot and never added to the LevelManager's levels.
		LevelData lobby = ScriptableObject.CreateInstance<LevelData>();
		lobby.levelName = "Lobby";
		LevelManager.Instance.LoadLevelWithTransition(lobby, Vector3.zero);
		UnityEngine.SceneManagement.SceneManager.LoadScene(0);
		EngineHost.Frame();
		// Static game state is left alone, so a later VisitKitchen in the same test sees what this
		// visit saved.
		_parts.Clear();
	}

	/// <summary>A count of the kitchen report sent on leaving.</summary>
	int Counted(string feature)
	{
		// Takes the last matching line, so after two leaves the latest report wins. Last throws if
		// no report line was logged.
		string report = _log.ToString().Split('\n').Last(line => line.Contains("Kichen Features"));
		// The pattern needs a space before the name and digits after "=". For "Toy Dispenser", it
		// matches " Toy Dispenser=1" and returns 1. If the feature is not in the line, the match
		// fails and int.Parse throws.
		return int.Parse(System.Text.RegularExpressions.Regex.Match(report, " " + feature + "=(\\d+)").Groups[1].Value);
	}

	/// <summary>A starting layout: the straw at (3, 1), the sphere at the given point, the heavy blob at (2, 1) holding the straw.</summary>
	static Saved Layout(Vector3 spherePosition)
	{
		Saved layout = ScriptableObject.CreateInstance<Saved>();
		// The same straw entry is both the layout's toy and the heavy blob's tentacle connection,
		// which links the toy to the blob.
		var straw = new Saved.KitchenNodeStructureToyInfo { toyShape = ToyShapeEnum.Straw, position = V(3, 1), rotation = Quaternion.identity };
		layout.nodeStructure = new Saved.KitchenNodeStructure
		{
			toys = new[] { straw },
			nodes = new[]
			{
				new Saved.KitchenNodeStructureNodeInfo { nodeShape = Shape.Sphere, position = spherePosition, rotation = Quaternion.identity, index = 1, tentacleConnections = new Saved.KitchenNodeStructureItem[0] },
				new Saved.KitchenNodeStructureNodeInfo { nodeShape = Shape.Heavy, nodePersonality = KitchenNodeMonster.NodePersonality.Sad, position = V(2, 1), rotation = Quaternion.identity, index = 2, tentacleConnections = new[] { straw } },
			},
		};
		return layout;
	}

	void VisitKitchen(params Saved[] layouts)
	{
		BuildKitchen();
		// With no arguments the array is empty, so no starting layout is placed.
		_kitchen.startingNodeStructures.structures.nodeStructures = layouts;
		StartKitchen();
		// LateSetup, then two frames before the play area is filled.
		EngineHost.RunSeconds(0.1f);
	}

	// ---- J32 kitchen set-up and play-field restore ----

	[Fact]
	public void J32_LeavingTheKitchenKeepsThePlayFieldForTheNextVisit()
	{
		VisitKitchen(Layout(V(1, 1)));
		// The first visit with no saved field places the sphere from the layout.
		Near(V(1, 1), Node(Shape.Sphere).transform.position);
		// The engine's part: the sphere was flung elsewhere.
		Node(Shape.Sphere).transform.position = V(-2, 2);
		LeaveKitchen();

		VisitKitchen(Layout(V(1, 1)));
		// The second visit restores the sphere at the saved (-2, 2) instead of the layout's (1,
		// 1), with the straw still held and sharing the heavy blob's group.
		Near(V(-2, 2), Node(Shape.Sphere).transform.position);
		KitchenNodeMonster heavy = Node(Shape.Heavy);
		Near(V(2, 1), heavy.transform.position);
		KitchenToy straw = ActiveToy(ToyShapeEnum.Straw);
		Near(V(3, 1), straw.transform.position);
		Assert.Same(straw, heavy.tentacles[0].GetGrabbedToy());
		Assert.Same(heavy.group, straw.group);
	}

	[Fact]
	public void J32_ALayoutWhoseToyIsNotInTheBoxStillPlacesItsBlobs()
	{
		Saved layout = Layout(V(1, 1));
		// Changing the toy shape means the toy no longer matches the straw, so this checks that
		// the blobs are still placed and the heavy blob holds nothing.
		layout.nodeStructure.toys[0].toyShape = ToyShapeEnum.Ukelele;
		VisitKitchen(layout);
		Near(V(1, 1), Node(Shape.Sphere).transform.position);
		Near(V(2, 1), Node(Shape.Heavy).transform.position);
		Assert.Null(Node(Shape.Heavy).tentacles.FirstOrDefault()?.GetGrabbedToy());
	}

	[Fact]
	public void J32_ALobbyVisitDropsTheSavedFieldForTheNextStartingLayout()
	{
		Saved[] layouts = { Layout(V(1, 1)), Layout(V(-1, -1)) };
		VisitKitchen(layouts);
		Vector3 first = Node(Shape.Sphere).transform.position;
		LeaveKitchen();
		// Leaving saved the field, and the second visit is expected to throw it away.
		Assert.NotNull(Kitchen.playerSavedNodeStructure);
		// The lobby sets this when the player walks through it.
		Lobby.hasVisitedLobby = true;

		VisitKitchen(layouts);
		// The visit clears the lobby flag again and picks a starting layout. The sphere then
		// stands at one of the two layout points, different from the first visit's.
		Assert.False(Lobby.hasVisitedLobby);
		Assert.Null(Kitchen.playerSavedNodeStructure);
		Vector3 second = Node(Shape.Sphere).transform.position;
		Assert.Contains(layouts, l => l.nodeStructure.nodes[0].position == second);
		Assert.NotEqual(first, second);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void J32_PhysicsIsTunedAndLowEndDevicesGetCheaperSettings(bool lowEnd)
	{
		BuildKitchen();
		// int.MaxValue makes the low-end filter apply and 0 keeps it off, so the two cases expect
		// different settings.
		_lowEnd.excludeDevicesOverRAM = lowEnd ? int.MaxValue : 0;
		StartKitchen();
		EngineHost.Frame();
		// Gravity is five times standard, -49.05, and the step is 1/30 s on low end or 1/120 s
		// otherwise. The toy cap is 15 or 30, and a shadow appears only on the higher-end setting.
		Assert.Equal(-5 * 9.81f, Physics2D.gravity.y, 3);
		Assert.Equal(15f, Physics2D.maxRotationSpeed);
		Assert.Equal(lowEnd ? 1 / 30f : 1 / 120f, Time.fixedDeltaTime, 6);
		Assert.Equal(lowEnd ? 15 : 30, KitchenToyDispenser.MAX_TOYS_IN_SCENE);
		Assert.Equal(lowEnd, ActiveToy(ToyShapeEnum.Straw)._shadow == null);
	}

	// ---- J33 slime blobs ----

	[Fact]
	public void J33_HeldBlobJoinsTheBlobBesideItWhenReleased()
	{
		VisitKitchen();
		KitchenNodeMonster sphere = Node(Shape.Sphere), heavy = Node(Shape.Heavy);
		Assert.NotSame(sphere.group, heavy.group);

		// Releasing the held sphere beside the heavy blob is expected to join them into one group.
		// The sphere's tentacle grabs the heavy blob's toy, and a spring joint of length 1.2 links
		// them.
		Hold(sphere.transform.position, 0.5f);
		EngineHost.Frame();

		Assert.Same(sphere.group, heavy.group);
		Assert.Single(_kitchen.nodesManager.monsterGroups);
		Assert.Same(heavy.GetToy(), sphere.tentacles[0].GetGrabbedToy());
		SpringJoint2D joint = sphere.GetComponent<SpringJoint2D>();
		Assert.Same(heavy._rigidbody, joint.connectedBody);
		Assert.Equal(1.5f * 0.8f, joint.distance, 3);
		Assert.Equal(5f, sphere.group.liftingWeight);
	}

	[Fact]
	public void J33_DoubleTapTearsTheBlobFreeAndSplitsTheGroup()
	{
		VisitKitchen();
		EngineHost.RunSeconds(0.5f);
		KitchenNodeMonster sphere = Node(Shape.Sphere), heavy = Node(Shape.Heavy);
		// Loads the tentacle directly instead of through touch. The 0.5 s wait before it means the
		// two taps below are the only recent touches.
		sphere.LoadTentacleTo(heavy.GetToy());
		Assert.Same(sphere.group, heavy.group);

		// A single tap keeps the grab. The second tap right after it counts as a double tap and
		// splits the group, and the spring joint is removed.
		Tap(Px(sphere.transform.position));
		Assert.Same(heavy.GetToy(), sphere.tentacles[0].GetGrabbedToy());
		Tap(Px(sphere.transform.position));
		EngineHost.Frame();

		Assert.NotSame(sphere.group, heavy.group);
		Assert.Equal(2, _kitchen.nodesManager.monsterGroups.Count);
		Assert.All(sphere.tentacles, t => Assert.Null(t.GetGrabbedToy()));
		Assert.Null(sphere.GetComponent<SpringJoint2D>());
	}

	[Fact]
	public void J33_BlobSticksToWallsAndComesOffPastItsBreakDistance()
	{
		VisitKitchen();
		KitchenNodeMonster sphere = Node(Shape.Sphere);
		Collider2D wall = GameObject.Find("Floor").GetComponent<Collider2D>();
		// Hitting the straw, which is not on the Wall layer, must not stick.
		Collide(sphere, ActiveToy(ToyShapeEnum.Straw)._collider, new Vector2(0, 8));
		Assert.False(sphere.sticker.isSticking());

		Collide(sphere, wall, new Vector2(0, 8), new Vector2(-3, -0.5f));
		Assert.True(sphere._stickyJoint.enabled);
		// The sticky joint is anchored at the contact point and the blob's velocity is zeroed.
		Assert.Equal(new Vector2(-3, -0.5f), sphere._stickyJoint.connectedAnchor);
		Assert.Equal(Vector2.zero, sphere._rigidbody.velocity);

		// The engine's part: the blob is pulled away from the wall.
		sphere.transform.position += Vector3.up * 0.3f;
		EngineHost.Frame();
		Assert.True(sphere.sticker.isSticking());
		// A 0.3 pull keeps the blob stuck, and after a further 0.4 (0.7 in total) it lets go. The
		// blob then moves upward at the sticker's release force.
		sphere.transform.position += Vector3.up * 0.4f;
		EngineHost.Frame();
		Assert.False(sphere._stickyJoint.enabled);
		Near(new Vector2(0, sphere.sticker.releaseForce), sphere._rigidbody.velocity);
	}

	[Theory]
	[InlineData(Shape.Heavy, true, 0.98f)]
	[InlineData(Shape.Heavy, false, 0f)]
	[InlineData(Shape.Sphere, true, 0f)]
	public void J33_OnlyAHeavyBlobHittingStaticGeometryShakesTheCamera(Shape shape, bool hitsWall, float shake)
	{
		VisitKitchen();
		Collider2D other = hitsWall ? GameObject.Find("Floor").GetComponent<Collider2D>() : ActiveToy(ToyShapeEnum.Straw)._collider;
		// At relative speed 14 only the Heavy blob hitting the floor gives an offset of 0.98. The
		// private _screenShakeOffset is read by reflection.
		Collide(Node(shape), other, new Vector2(0, 14));
		Vector3 offset = (Vector3)typeof(CameraTargetController).GetField("_screenShakeOffset", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_cameraRig);
		Assert.Equal(shake, offset.y, 3);
	}

	// ---- J34 toy dispenser ----

	[Fact]
	public void J34_TappingTheLidSpitsOneToyThatLandsInThePlayArea()
	{
		VisitKitchen();
		KitchenToyDispenser dispenser = _kitchen.toyDispenser;
		// Set-up boxed the first 11 loose toys.
		Assert.Equal(new[] { ToyShapeEnum.Apple, ToyShapeEnum.Straw }, dispenser.GetActiveToys().Select(t => t.toyShape));
		KitchenToy apple = ActiveToy(ToyShapeEnum.Apple);
		Tap(Px(dispenser.transform.position));

		// Single fails unless exactly one toy is in flight.
		KitchenToy shot = Object.FindObjectsOfType<KitchenToy>().Single(t => t.isDispensible && !t._collider.enabled && !t._rigidbody.isKinematic);
		Assert.InRange(shot._rigidbody.velocity.x, -34f, -22f);
		Assert.True(Achievements.IsAchievementCompleted(Achievements.AchievementsList.toySpitt));
		Assert.Equal(1, Playing(_hub.toyDispenserRelease));
		// One toy fewer in the box: the oldest loose toy jumps back in.
		Assert.True(apple._rigidbody.isKinematic);
		Assert.DoesNotContain(apple, dispenser.GetActiveToys());

		// The engine's part: the flight ends at the end of the shot spline.
		shot.transform.position = V(2, 1);
		EngineHost.RunSeconds(1f);
		Assert.Contains(shot, dispenser.GetActiveToys());
		Assert.True(shot._collider.enabled);
		Assert.False(apple.gameObject.activeSelf);
		LeaveKitchen();
		Assert.Equal(1, Counted("Toy Dispenser"));
	}

	[Fact]
	public void J34_HoldingTheOpenLidShootsToysUntilReleased()
	{
		VisitKitchen();
		KitchenToyDispenser dispenser = _kitchen.toyDispenser;
		Vector3 lid = dispenser.transform.position;
		Press(lid);
		for (int i = 1; i <= 10; i++)
		{
			// Drags the finger 0.3 higher each frame, to 3 above the lid after ten frames. This
			// opens the lid, and then 2 or 3 toys are expected in flight within 1.5 s.
			EngineHost.SetTouches(Finger(Px(lid + V(0, 0.3f * i)), TouchPhase.Moved));
			EngineHost.Frame();
		}
		EngineHost.RunSeconds(1.5f);
		Assert.True(dispenser.lid.IsOpen());
		Assert.InRange(InFlight(), 2, 3);
		Lift(lid + V(0, 3));
		EngineHost.RunSeconds(1.5f);
		// After release the lid closes by the time 1.5 s have passed.
		Assert.False(dispenser.lid.IsOpen());
		Assert.InRange(dispenser.lid.kitchenLidPivot.localEulerAngles.z, 0f, 1f);
	}

	[Fact]
	public void J34_TapWithTooFewToysInTheBoxOnlySpits()
	{
		// With only 8 extras the box is too short of toys. A tap is expected to play the particles
		// and the out-of-toys sound, with nothing shot and no achievement.
		BuildKitchen(8);
		StartKitchen();
		EngineHost.RunSeconds(0.1f);
		Tap(Px(_kitchen.toyDispenser.transform.position));
		EngineHost.RunSeconds(0.1f);
		Assert.Equal(0, InFlight());
		Assert.True(_kitchen.toyDispenser.particles.toyShootOutParticle.isPlaying);
		Assert.Equal(1, Playing(_hub.toyDispenserOutOfToys));
		Assert.False(Achievements.IsAchievementCompleted(Achievements.AchievementsList.toySpitt));
	}

	// ---- J35 toys ----

	[Fact]
	public void J35_ReleasedToysAreCountedByShapeForAnalytics()
	{
		VisitKitchen();
		// The drag ends in one straw release and the tap on the straw makes another, so the straw
		// counts 2, the apple 1 and an unused shape 0.
		Drag(Px(ActiveToy(ToyShapeEnum.Straw).transform.position), Px(V(2, 2)));
		Tap(Px(ActiveToy(ToyShapeEnum.Apple).transform.position));
		Tap(Px(ActiveToy(ToyShapeEnum.Straw).transform.position));
		LeaveKitchen();
		Assert.Equal(2, Counted("Straw"));
		Assert.Equal(1, Counted("Apple"));
		Assert.Equal(0, Counted("Banana"));
	}

	[Fact]
	public void J35_TapTogglesTheHingeMotorOfAHeldToyAndADoubleTapRipsItFree()
	{
		BuildKitchen();
		// Placed 1.2 above the sphere at (-3, 0), with hinge joints, so the sphere's tentacle
		// holds it on a motorised hinge.
		KitchenToy ukulele = Toy(ToyShapeEnum.Ukelele, V(-3, 1.2f), false);
		ukulele.jointType = JointType.HingeJoint;
		StartKitchen();
		EngineHost.RunSeconds(0.1f);
		KitchenNodeMonster sphere = Node(Shape.Sphere);
		sphere.LoadTentacleTo(ukulele);
		HingeJoint2D hinge = sphere.GetComponent<HingeJoint2D>();
		Assert.True(hinge.useMotor);
		ukulele._rigidbody.angularVelocity = 100;

		// A tap turns the motor off and halves the spin, from 100 to 50. After a 0.5 s gap the
		// next tap turns it back on. The third tap follows at once, so it counts as a double tap
		// and frees the toy.
		Tap(Px(ukulele.transform.position));
		Assert.False(hinge.useMotor);
		Assert.Equal(50f, ukulele._rigidbody.angularVelocity);
		EngineHost.RunSeconds(0.5f);
		Tap(Px(ukulele.transform.position));
		Assert.True(hinge.useMotor);
		Tap(Px(ukulele.transform.position));
		EngineHost.Frame();
		Assert.False(ukulele.IsGrabbed());
		Assert.Null(sphere.GetComponent<HingeJoint2D>());
	}

	[Fact]
	public void J35_CollisionSoundsAreCappedAt15PerSecond()
	{
		// 27 extras plus the straw make 28 loose toys. The box takes 11, so 17 remain active.
		BuildKitchen(27);
		StartKitchen();
		EngineHost.RunSeconds(0.2f);
		List<KitchenToy> toys = _kitchen.toyDispenser.GetActiveToys().ToList();
		Collider2D wall = GameObject.Find("Floor").GetComponent<Collider2D>();
		SAEffect[] sounds = toys.Select(t => t.collisionSoundEffect).ToArray();
		Assert.Equal(17, toys.Count);
		// Seventeen collisions in the same instant start only 15 sounds. After 1.1 s, run in 0.1 s
		// steps, a single new collision is expected to be the only sound playing.
		toys.ForEach(t => Collide(t, wall, new Vector2(0, 5)));
		Assert.Equal(15, Playing(sounds));
		EngineHost.RunSeconds(1.1f, 0.1f);
		Collide(toys[0], wall, new Vector2(0, 5));
		Assert.Equal(1, Playing(sounds));
	}

	[Fact]
	public void J35_TappedSodaBottleSpraysThenCoolsDownAndResets()
	{
		BuildKitchen();
		KitchenToySodaBottle soda = (KitchenToySodaBottle)Toy(ToyShapeEnum.SodaBottle, V(5, 2), false);
		StartKitchen();
		EngineHost.RunSeconds(0.1f);
		Tap(Px(soda.transform.position));
		// The spray has not started 0.5 s after the tap but is running by 1.1 s. Its upward push
		// makes the vertical velocity grow between frames.
		EngineHost.RunSeconds(0.5f);
		Assert.False(soda.slimeShootingParticles.isPlaying);
		EngineHost.RunSeconds(0.6f);
		Assert.True(soda.slimeShootingParticles.isPlaying);
		Assert.Equal(1, Playing(_hub.toySodaOpenEffect));
		float speed = soda._rigidbody.velocity.y;
		EngineHost.Frame();
		Assert.True(soda._rigidbody.velocity.y > speed);

		EngineHost.RunSeconds(8f, 0.25f);
		Assert.False(soda.slimeShootingParticles.isPlaying);
		// The engine's part: the bottle landed where it is tapped again.
		soda.transform.position = V(5, 2);
		// A tap during the cool-down sprays nothing for 1.5 s. The reset sound plays within the
		// next 6.5 s.
		Tap(Px(soda.transform.position));
		EngineHost.RunSeconds(1.5f, 0.25f);
		Assert.False(soda.slimeShootingParticles.isPlaying);
		EngineHost.RunSeconds(6.5f, 0.25f);
		Assert.Equal(1, Playing(_hub.toySodaResetEffect));
	}

	// ---- J36 hoses ----

	[Fact]
	public void J36_SuckedBlobIsStoredInTheBigMonsterAndBlownOutOfTheOtherHose()
	{
		VisitKitchen();
		KitchenVacuum suction = _kitchen.suctioningVacuum, blower = _kitchen.blowingVacuum;
		KitchenNodeMonster sphere = Node(Shape.Sphere);
		// The engine's part: the suction pulled the blob up to the nozzle.
		sphere.transform.position = suction.nozzleTip.position + suction.nozzleTip.forward * 0.8f;
		Press(suction.transform.position);
		EngineHost.RunSeconds(1.5f);
		Assert.True(suction.vacuumParticles.suctionParticles.isPlaying);
		Lift(suction.transform.position);
		// On release the sucked blob is expected in the big monster's store, with physics
		// simulation off and the hose off.
		Assert.True(sphere.IsAtBigMonster());
		Assert.Contains(sphere, _kitchen.bigMonster.nodes);
		Assert.False(sphere._rigidbody.simulated);
		Assert.False(suction.IsVacuumOn());

		Hold(blower.transform.position, 1.5f);
		Assert.False(sphere.IsAtBigMonster());
		Assert.Empty(_kitchen.bigMonster.nodes);
		Assert.True(sphere._rigidbody.simulated && sphere._collider.enabled);
		// Holding the blower brings the stored blob back out at about forward times
		// shootOutStrength. Each hose is counted once in the report.
		Near(blower.nozzleTip.forward * blower.shootOutStrength, sphere._rigidbody.velocity, 1f);
		Assert.True(CharacterData.Instance.GetBlobUsageData(Achievements.BlobType.M).isBlobSpitted);
		LeaveKitchen();
		Assert.Equal(1, Counted("Vacuum"));
		Assert.Equal(1, Counted("Blower"));
	}

	[Fact]
	public void J36_QuickTapOnTheBlowerRunsUntilOneStoredBlobIsOut()
	{
		VisitKitchen();
		KitchenVacuum blower = _kitchen.blowingVacuum;
		KitchenNodeMonster sphere = Node(Shape.Sphere);
		// The blob goes straight into the store. A quick tap then keeps the blower on until that
		// one blob is out, within 1.5 s.
		_kitchen.bigMonster.Add(sphere);
		Tap(Px(blower.transform.position));
		Assert.True(blower.IsVacuumOn());
		EngineHost.RunSeconds(1.5f);
		Assert.False(blower.IsVacuumOn());
		Assert.False(sphere.IsAtBigMonster());
	}

	[Fact]
	public void J36_ReleasingTheSuctionHoseLetsTheCloggedToyGo()
	{
		VisitKitchen();
		KitchenVacuum suction = _kitchen.suctioningVacuum;
		KitchenToy straw = ActiveToy(ToyShapeEnum.Straw);
		Vector3 scale = straw.transform.localScale;
		// At 0.5 along the nozzle the straw clogs the hose: its collider turns off and its scale
		// changes.
		straw.transform.position = suction.nozzleTip.position + suction.nozzleTip.forward * 0.5f;
		Press(suction.transform.position);
		EngineHost.RunSeconds(0.5f);
		Assert.True(suction.IsClogged());
		Assert.False(straw._collider.enabled);
		Assert.NotEqual(scale, straw.transform.localScale);

		// Releasing the hose is expected to restore the straw's collider, physics and scale, and
		// to throw it out along the nozzle while the hose itself stays still.
		Lift(suction.transform.position);
		Assert.False(suction.IsClogged());
		Assert.True(straw._collider.enabled && straw._rigidbody.simulated && !straw._rigidbody.isKinematic);
		Assert.Equal(scale, straw.transform.localScale);
		Near(suction.nozzleTip.forward * suction.shootOutStrength, straw._rigidbody.velocity, 1f);
		Assert.True(suction._rigidbody.velocity.magnitude < 0.01f);
	}

	// ---- J37 big monster ----

	/// <summary>A vertical swipe at x 0 between world heights, other fingers held; then the camera move.</summary>
	void Swipe(float fromY, float toY, params Touch[] held)
	{
		for (int i = 0; i <= 7; i++)
		{
			// Eight frames but lerp steps of i / 6. Mathf.Lerp clamps t to 1, so frames 6 and 7
			// both sit at toY. For -3 to 2, frame 3 is at y -0.5.
			Touch finger = Finger(Px(V(0, Mathf.Lerp(fromY, toY, i / 6f), 0)), i == 0 ? TouchPhase.Began : i == 7 ? TouchPhase.Ended : TouchPhase.Moved);
			// Held touches are sent again every frame so they stay down during the swipe.
			EngineHost.SetTouches(held.Append(finger).ToArray());
			EngineHost.Frame();
		}
		EngineHost.SetTouches(held);
		EngineHost.RunSeconds(1f);
	}

	[Fact]
	public void J37_PokingTheBigMonsterLeansItHoldsItAndItBurps()
	{
		VisitKitchen();
		// The swipe first moves the camera to the belly, so the monster can be seen and poked.
		Swipe(-3, 2);
		KitchenBigMonster monster = _kitchen.bigMonster;
		Transform body = monster.brain.segments[0].parent;
		Vector3 rest = body.position;
		// The press at +1.5 beside and 2 below the body is expected to lean the body right and
		// down. The nearer hold point, at +2, follows the finger.
		Vector3 finger = monster.transform.position + V(1.5f, -2);
		Press(finger);
		EngineHost.RunSeconds(0.3f);
		Assert.Equal(1, Playing(_hub.bigMonsterPoke));
		Assert.True(body.position.x > rest.x && body.position.y < rest.y);
		KithchenBigMonsterHoldPoints.HoldPoint held = monster.holdPoints.GetLatestUsedHoldPoint();
		Assert.Equal(2f, held.origPosition.x - monster.transform.position.x);
		Assert.True(held.targetJoint2D.enabled);
		Near(finger, held.targetJoint2D.target);
		Lift(finger);
		EngineHost.RunSeconds(1f);
		Assert.Null(monster.holdPoints.GetLatestUsedHoldPoint());
		// One second after the lift no hold point is in use and the body is back at rest.
		Near(rest, body.position);

		// The engine's part: the burp animation fires its event.
		monster.GetComponentInChildren<KitchenBigMonsterAnimationEvents>().BigMonsterBlurp();
		Assert.Equal(1, Playing(_hub.bigMonsterBlurp));
		Assert.True(Achievements.IsAchievementCompleted(Achievements.AchievementsList.burpIo));
		Assert.True(_cameraRig.IsScreenShaking());
	}

	[Fact]
	public void J37_PokingAnEyeCountsItAndReshapesTheStoredBlobs()
	{
		BuildKitchen();
		KitchenBigMonster monster = _kitchen.bigMonster;
		// Eye infos are set before StartKitchen, so the left eye maps to the Heavy shape from the
		// start.
		monster.eyes.eyeInfos = new[] { new KitchenBigMonsterEyes.EyeInfo { transform = monster.eyes.leftEyeTransform, shapeEnum = Shape.Heavy } };
		StartKitchen();
		EngineHost.RunSeconds(0.1f);
		KitchenNodeMonster sphere = Node(Shape.Sphere);
		monster.Add(sphere);
		Swipe(-3, 2);
		// The eye poke plays only the eye sound, not the body poke. Within 1.2 s the stored sphere
		// becomes Heavy with mass 4.
		Press(monster.eyes.leftEyeTransform.position);
		Assert.Equal(1, Playing(_hub.bigMonsterEyesPoke));
		Assert.Equal(0, Playing(_hub.bigMonsterPoke));
		EngineHost.RunSeconds(1.2f);
		Assert.Equal(Shape.Heavy, sphere.nodeShape);
		Assert.Equal(4f, sphere._rigidbody.mass);
		Assert.True(monster.physics.IsBlowActive());
		Lift(monster.eyes.leftEyeTransform.position);
		Assert.True(CharacterData.Instance.GetBlobUsageData(Achievements.BlobType.L).isEyePoked);
		LeaveKitchen();
		Assert.Equal(1, Counted("Blob Left Eye"));
		Assert.Equal(0, Counted("Blob Right Eye"));
	}

	// ---- J38 floors ----

	[Fact]
	public void J38_SwipingUpTakesTheCameraDownToTheBelly()
	{
		VisitKitchen();
		KitchenFloorIndicator lamps = Object.FindObjectOfType<KitchenFloorIndicator>();
		Assert.Same(lamps.selectedFloorMaterial, lamps.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial);
		// The upward swipe selects target 1 and lights the second lamp. The camera reaches (0,
		// -20, -10) within a second.
		Swipe(-3, 2);
		Assert.Equal(1, _cameraRig.GetCameraCurrentID());
		Near(V(0, -20, -10), _camera.transform.position, 0.5f);
		Assert.True(_kitchen.bigMonster.isVisible);
		Assert.Same(lamps.selectedFloorMaterial, lamps.transform.GetChild(1).GetComponent<Renderer>().sharedMaterial);
		Assert.Same(lamps.unselectedFloorMaterial, lamps.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial);
		Assert.Equal(1, Playing(_hub.bigMonsterBodyNoiseLoop));

		// Swiping from -18 to -24, in world coordinates near the belly, returns the camera to
		// target 0.
		Swipe(-18, -24);
		Assert.Equal(0, _cameraRig.GetCameraCurrentID());
		Near(V(0, 0, -10), _camera.transform.position, 0.5f);
	}

	[Theory]
	[InlineData(-3f, -2.8f, false)]
	[InlineData(2f, -3f, false)]
	[InlineData(-3f, 2f, true)]
	public void J38_ShortSwipesAndSwipesDuringADragKeepTheFloor(float fromY, float toY, bool dragging)
	{
		VisitKitchen();
		Vector3 blob = Node(Shape.Sphere).transform.position;
		if (dragging)
		{
			Press(blob, 1);
		}
		// The three cases are a 0.2-unit swipe, a downward swipe from the top floor, and an upward
		// swipe while finger 1 holds the sphere. None of them may change the floor.
		Swipe(fromY, toY, dragging ? new[] { Finger(Px(blob), TouchPhase.Stationary, 1) } : new Touch[0]);
		Assert.Equal(0, _cameraRig.GetCurrentTargetIndex());
		Near(V(0, 0, -10), _camera.transform.position, 0.5f);
	}
}
