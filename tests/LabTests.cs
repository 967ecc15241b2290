/*
 * Builds a complete laboratory scene from plain GameObjects and test assets, then drives it with
 * simulated touches, frames and collision messages to check how the lab behaves for the player. A
 * typical test writes a save block first, calls BuildLab and lets the engine settle. It then acts
 * through helpers such as Tap, Hold, Swipe, Take and Land. It reads results back through public
 * getters, private fields found by reflection, playing audio clips and the analytics lines
 * captured in the log. The fields hold references that BuildLab fills and that the helpers and
 * assertions read, so BuildLab must run before any helper that uses them. Collide and
 * ReactionClipApplies deliver collision and animation-event messages by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PlaygroundSplines;
using UnityEngine;
using Xunit;
using static LabFluidComponentType;

/// <summary>
/// Tests that need saved state call Save (or set a save flag) before BuildLab, because the save is
/// read during BuildLab's closing frames; writing it afterwards would not reach the scene.
/// </summary>
public class LabTests : GameTest
{
	// ---- scene: the table (screen 0) around x = 0, the throwing area (screen 1) around x = 10, camera looking along +z ----

	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>
	/// Inactive parent of every object that Go creates; it is switched on only at the end of
	/// BuildLab, so all children wake in the same activation.
	/// </summary>
	GameObject _root;
	Laboratory _lab;
	Camera _camera;
	CameraTargetController _cameraController;
	SimplyAudio _audio;
	/// <summary>
	/// The main flask that ingredients, vials and both buttons work on; VialObject and Button read
	/// it, so it must be assigned before they run.
	/// </summary>
	Flask _flask;
	JarContainer _jar;
	SkullContainer _skull;
	VialSpawner _spawner;
	/// <summary>
	/// The delete button drains the flask through the suction tube, and the mix button drains it
	/// through the liquid tube into a balloon.
	/// </summary>
	MixingButton _deleteButton;
	MixingButton _mixButton;
	/// <summary>
	/// Holds the balloon rail; the liquid tube and the balloon touch controller both point at this
	/// pool.
	/// </summary>
	ShootablePool _pool;
	LabMonster _monster;
	/// <summary>
	/// Receives everything EngineHost logs once BuildLab installs it. Sent counts analytics lines
	/// in it, so a count covers only what happened since the latest BuildLab.
	/// </summary>
	StringWriter _log;

	/// <summary>A component of T on go, with the deserializer's own defaults only.</summary>
	static T Add<T>(GameObject go) where T : Component
	{
		return Fill(go.AddComponent<T>(), authoring: Authoring.None);
	}

	GameObject Go(string name, Vector3 position = default)
	{
		// Every object made here hangs under _root, so it stays inactive until BuildLab activates
		// the root; _root must exist before the first call.
		return Child(_root, name, position);
	}

	/// <summary>
	/// Int-typed MutableValue, used below for colour set changes and the monster's animation
	/// values.
	/// </summary>
	static MutableValue Int(int value)
	{
		return new MutableValue { valueType = MutableValueType.Int, intValue = value };
	}

	static Mesh Box()
	{
		// The two corner vertices span a unit cube centred on the origin, from -0.5 to 0.5 on each
		// axis; no triangles are set.
		return new Mesh { vertices = new[] { new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f) } };
	}

	static Material Mat()
	{
		// Each call returns a new material with a null shader, so renderers built with Visual
		// never share one.
		return new Material((Shader)null);
	}

	/// <summary>A renderer with a unit box mesh and its own material.</summary>
	static T Visual<T>(GameObject go) where T : Renderer
	{
		go.AddComponent<MeshFilter>().sharedMesh = Box();
		T renderer = go.AddComponent<T>();
		renderer.sharedMaterial = Mat();
		return renderer;
	}

	static ParticleSystem Particles(GameObject go, Material material = null)
	{
		ParticleSystem ps = go.AddComponent<ParticleSystem>();
		// Falls back to a new material when none is given; the flask reaction passes its own
		// materials so its particle systems share them with the reaction controller.
		go.AddComponent<ParticleSystemRenderer>().sharedMaterial = material ?? Mat();
		return ps;
	}

	/// <summary>
	/// The lab scene from the save block as it stands. Objects wake together under one root, as a
	/// scene load does, the Game first; after two frames late setup has loaded the save.
	/// </summary>
	void BuildLab()
	{
		// The writer is installed before anything wakes, so analytics lines sent during setup are
		// captured as well.
		_log = new StringWriter();
		EngineHost.LogWriter = _log;
		EngineHost.RegisterResource("MysteryLockFilterManager", EngineHost.NewPrefab("MysteryLockFilterManager"));
		// Inactive root: components added under it do not wake while their fields are being filled
		// in.
		_root = Inactive("Scene");

		GameObject gameGo = Go("Game");
		Game game = Add<Game>(gameGo);
		Add<SimplyTouch>(Go("SimplyTouch"));
		_audio = Add<SimplyAudio>(Go("SimplyAudio"));
		// The single level is named "Laboratory"; the analytics lines the tests count contain
		// "Location Name=Laboratory".
		LevelData level = ScriptableObject.CreateInstance<LevelData>();
		level.levelName = level.name = "Laboratory";
		level.backButtonType = BackButtonType.Hidden;
		Add<LevelManager>(Go("LevelManager")).levels = new[] { level };

		// The GUI sits at (100, 100, 0), away from both the table and the throwing area.
		GameObject gui = Go("SceneGUI", new Vector3(100f, 100f, 0f));
		SceneGUI sceneGui = Add<SceneGUI>(gui);
		GameObject overlay = Child(gui, "Overlay");
		Visual<MeshRenderer>(overlay);
		sceneGui.overlayGui = Add<OverlayGUI>(overlay);
		GameObject back = Child(gui, "Back");
		Visual<MeshRenderer>(back);
		back.AddComponent<BoxCollider>();
		sceneGui.backButton = Add<UiAnimationCurveButton>(back);
		sceneGui.backButton.buttonTransform = back.transform;
		game.sceneGui = sceneGui;

		GameObject shadowPrefab = EngineHost.NewPrefab("Shadow");
		Visual<MeshRenderer>(shadowPrefab);
		ShadowManager shadows = Add<ShadowManager>(Go("ShadowManager"));
		shadows.shadowPrefab = shadowPrefab;
		// One material fills all three shadow material slots.
		shadows.defaultShadowMaterial = shadows.shadowColorOnlyMaterial = shadows.stencilShadowMaterial = Mat();
		GameObject flashGo = Go("Flash");
		Visual<MeshRenderer>(flashGo);
		Add<Flash>(flashGo).lightingAnimations = new[] { Linear() };

		// Camera and its two screens.
		GameObject cameraGo = Go("Camera", new Vector3(0f, 1f, -5f));
		// The camera starts at Screen0's position (0, 1, -5), so target index 0, the table, is in
		// view when the scene wakes.
		_camera = cameraGo.AddComponent<Camera>();
		_cameraController = Add<CameraTargetController>(cameraGo);
		_cameraController.mainCamera = _camera;
		_cameraController.targets = new[]
		{
			new CameraTarget { transform = Go("Screen0", new Vector3(0f, 1f, -5f)).transform, location = LaboratoryLocation.Table },
			new CameraTarget { transform = Go("Screen1", new Vector3(10f, 1f, -5f)).transform, location = LaboratoryLocation.BalloonThrowing },
		};
		// One linear curve fills three slots, and the drag curve is a constant 1.
		_cameraController.moveTimeCurve = _cameraController.tutorialPanCurve = _cameraController.cameraFovCurve = Linear();
		_cameraController.cameraDragCurve = Constant(1f);
		_cameraController.tutorialPanTimeDuration = 1f;
		// With this flag set, the tests expect a leftward swipe to move from index 0 to index 1
		// (the throwing area) and a rightward swipe at index 0 to leave the camera where it is.
		_cameraController.hasInvertedNextPrevious = true;
		game.mainCamera = _camera;

		// Audio: every lab sound gets a clip named after it.
		LabAudioHub sounds = Add<LabAudioHub>(Go("AudioHub"));
		// Reflection fills every public field whose type derives from SABase; Played later finds a
		// sound by its clip name, e.g. the clip of the vialBreak field is looked up as
		// "vialBreak".
		foreach (FieldInfo f in typeof(LabAudioHub).GetFields())
		{
			if (typeof(SABase).IsAssignableFrom(f.FieldType))
			{
				f.SetValue(sounds, Sound(f.FieldType, 5f, f.Name));
			}
		}

		_lab = Add<Laboratory>(Go("Laboratory"));
		_lab.audioHub = sounds;
		// Music stays off, so the only clips playing are the ones the tests trigger.
		_lab.playMusicAutomatically = false;
		// The same controller fills both camera controller slots of the Laboratory.
		_lab.cameraController = _lab.labCCameraTargetController = _cameraController;
		game.currentRoom = _lab;
		_lab.touchController = Add<TouchController3D>(Go("TouchController"));
		_lab.tableTransform = Go("Table", new Vector3(0f, -0.5f, 0f)).transform;
		_lab.tableTransform.gameObject.AddComponent<BoxCollider>();
		_lab.floorTransform = _lab.floorLevelPivotTransform = Go("Floor", new Vector3(0f, -1f, 0f)).transform;
		// The vial holder collider sits right of the table, at (3, -0.5, 0).
		_lab.vialHolderCillider = Go("VialHolder", new Vector3(3f, -0.5f, 0f)).AddComponent<BoxCollider>();

		// Mixing data: one fluid per component, each with its own colour set.
		GameObject mixingGo = Go("Mixing");
		_lab.mixingController = Add<LabMixingController>(mixingGo);
		LabFluidDataHub hub = Asset<LabFluidDataHub>(Authoring.None);
		hub.defaultFluidDataValues = Asset<LabFluidData>(Authoring.None);
		// Six fluids, one per component type, each with its own colour set change.
		foreach (LabFluidComponentType type in new[] { Pink, Yellow, Cyan, Salt, Flower, Eye })
		{
			LabFluidData data = Asset<LabFluidData>(Authoring.None);
			data.labFluidComponentType = type;
			data.labMixResult.renderingModification.applyColorSet = true;
			// The colour set is the base-2 log of the enum value plus one: a component whose value
			// is 8 gets 3 + 1 = 4, and one whose value is 32 gets 5 + 1 = 6.
			data.labMixResult.renderingModification.colorSetChange = Int((int)Mathf.Log((int)type, 2) + 1);
			hub.GetBlueprints().Add(data);
		}
		_lab.mixingController.labFluidHub = hub;
		MixingValues values = Asset<MixingValues>(Authoring.None);
		values.renderValues.textures = new[] { new RenderModificationValuesInfo.TextureInfo(), new RenderModificationValuesInfo.TextureInfo() };
		_lab.mixingController.mixingValues = values;
		_lab.labMonsterColorSetController = Add<LabMonsterColorSetController>(mixingGo);
		// The controller's colour set texture is a 16 × 16 texture.
		_lab.labMonsterColorSetController.colorSetTexture = new Texture2D { width = 16, height = 16 };
		_lab.labLightingController = Add<LabLightingController>(mixingGo);
		_lab.appearLocations = Add<AppearLocations>(mixingGo);
		_lab.labParticlesHub = Asset<LaboratoryParticlesHub>(Authoring.None);
		GameObject breakPrefab = EngineHost.NewPrefab("VialBreak");
		BreakVialParticles breakParticles = Add<BreakVialParticles>(breakPrefab);
		// One particle system fills both the main and the colour slots of the break effect.
		breakParticles.main = breakParticles.colorParticles = Particles(breakPrefab);
		_lab.labParticlesHub.vialBreakParticleSystem = breakParticles;

		// Main flask on the table, with its opening on top.
		GameObject flaskGo = Go("MainFlask");
		flaskGo.layer = 12;
		flaskGo.AddComponent<BoxCollider>();
		flaskGo.AddComponent<Rigidbody>();
		_flask = Add<Flask>(flaskGo);
		// With top = 0.5 the opening sits 0.5 above the flask's pivot, the minimum level marker at
		// -0.5 and the maximum at 0.5 × 0.8 = 0.4.
		FlaskParts(_flask, 0.5f);
		// Capacity 1 lets levels read as fractions: the tests expect 0.2 per landed ingredient, so
		// a flask with two saved items reads 0.4.
		_flask.liquidCapacity = 1f;
		_flask.liquid.color = Color.white;
		Add<MixingFlask>(flaskGo).toneCurveToFillAmmount = Constant(1f);
		_lab.mainFlask = _flask;

		GameObject reactionGo = Go("FlaskReaction");
		LabFlaskReactionController reaction = Add<LabFlaskReactionController>(reactionGo);
		_lab.flaskReactionController = _lab.labFlaskReactionController = reaction;
		// The reaction controller works on the main flask, the same object that holds the
		// MixingFlask component.
		reaction.mixingFlask = _flask;
		Material flaskMaterial = Mat(), throwMaterial = Mat();
		// Two material infos, one per MaterialType, each with a new material; the bubble and smoke
		// particle systems below reuse these two materials.
		reaction.materialInfos = new[]
		{
			new LabFlaskReactionController.MaterialInfo { materialType = LabFlaskReactionController.MaterialType.Flask, sharedMaterial = flaskMaterial },
			new LabFlaskReactionController.MaterialInfo { materialType = LabFlaskReactionController.MaterialType.Throw, sharedMaterial = throwMaterial },
		};
		reaction.particleController.flaskParticles = new[]
		{
			Fill(new LabFlaskParticleSystem { particleSystem = Particles(Child(reactionGo, "Bubbles"), flaskMaterial), reactionType = (LabFlaskParticleReaction)(-1) }, authoring: Authoring.None),
			Fill(new LabFlaskParticleSystem { particleSystem = Particles(Child(reactionGo, "Smoke"), throwMaterial) }, authoring: Authoring.None),
		};

		// Mix panel above the table.
		GameObject panelGo = Go("MixPanel", new Vector3(0f, 2.5f, 1f));
		MixPanel panel = Add<MixPanel>(panelGo);
		_lab.mixPanel = panel;
		panel.symbolPrefab = SpritePrefab("Symbol");
		panel.plusPrefab = SpritePrefab("Plus");
		panel.removePrefab = SpritePrefab("Remove");
		panel.initSymbolPosition = Child(panelGo, "First").transform;
		panel.balloonSymbolRenderer = Child(panelGo, "Balloon").AddComponent<SpriteRenderer>();
		panel.newIngredientRenderer = Child(panelGo, "New").AddComponent<SpriteRenderer>();
		panel.lightBulb = Child(panelGo, "Bulb").AddComponent<SpriteRenderer>();
		panel.lightHalo = Child(panelGo, "Halo").AddComponent<SpriteRenderer>();
		panel.appearCurve = panel.disappearTrashCurve = panel.plusAppearCurve = Linear();
		// Only four symbols exist: Eye, Salt, Flower and Cyan. Assertions read their sprite names,
		// such as "EyeSymbol", from newIngredientRenderer.
		panel.symbols = new[] { Eye, Salt, Flower, Cyan }.Select(t => new MixPanel.MixSymbol { componentType = t, spriteSymbol = new Sprite { name = t + "Symbol" } }).ToArray();

		// Ingredient containers on the left of the table.
		_jar = Container<JarContainer>("Jar", new Vector3(-2f, 0f, 0f), Eye);
		// The jar sits at x = -2 and the skull at x = -3.5, both left of the flask at x = 0, so a
		// throw toward the flask has a positive x velocity, as J25 checks.
		_skull = Container<SkullContainer>("Skull", new Vector3(-3.5f, 0f, 0f), Salt);

		// A cyan vial spawner on the right of the table.
		GameObject vialManagerGo = Go("VialManager");
		// The vial prefab is built with VialObject, which reads _flask, so this block depends on
		// the main flask set up above.
		VialManager vialManager = Add<VialManager>(vialManagerGo);
		vialManager.vialPrefab = VialObject(EngineHost.NewPrefab("Vial"), Cyan);
		GameObject spillerPrefab = EngineHost.NewPrefab("Spiller");
		Add<VialSpiller>(spillerPrefab).streamParticles = Particles(spillerPrefab);
		vialManager.vialSpillerPrefab = spillerPrefab.GetComponent<VialSpiller>();
		// The scene's template vial at (2, 0, 0) is the Laboratory's only vial entry, and the
		// spawner's tube support follows its transform.
		Vial template = VialObject(Go("CyanVial", new Vector3(2f, 0f, 0f)), Cyan);
		_lab.vials = new[] { template.GetComponent<Flask>() };
		GameObject spawnerGo = Go("CyanSpawner", new Vector3(2f, 1f, 0f));
		_spawner = Add<VialSpawner>(spawnerGo);
		_spawner.vialToSpawn = Cyan;
		_spawner.joint = spawnerGo.AddComponent<HingeJoint>();
		_spawner.inOutCurve = Linear(0.5f);
		_spawner.door = Child(spawnerGo, "Door").transform;
		GameObject arm = Child(spawnerGo, "Arm");
		_spawner.tubeSupport = arm.AddComponent<TubeSupport>();
		_spawner.tubeSupport.endPivot = Child(arm, "End", new Vector3(0f, -0.5f, 0f)).transform;
		_spawner.tubeSupport.scalableTransform = Child(arm, "Scale").transform;
		_spawner.tubeSupport.objectToFollow = template.transform;

		// Buttons, suction tube and the tube to the balloons.
		_deleteButton = Button("DeleteButton", new Vector3(1.5f, -0.5f, -1f), MixingButton.ButtonType.LABCLEARMIX);
		// The delete button alone gets a case; J27 reads its private _isCaseOpen flag.
		_deleteButton.caseTransform = Child(_deleteButton.gameObject, "Case").transform;
		_deleteButton.liquidDisappearDirection = LiquidContainer.DisappearDirectionEnum.Upwards;
		_mixButton = Button("MixButton", new Vector3(2.5f, -0.5f, -1f), MixingButton.ButtonType.LABMIXER);
		_lab.deleteLiquidButton = _deleteButton;
		_lab.mixLiquidButton = _mixButton;
		// The mix button is both the Laboratory's mix button and the one the panel uses to send
		// the mix to a balloon.
		panel.mixingToBalloonButton = _mixButton;
		GameObject suctionGo = Go("SuctionTube", new Vector3(0f, 2f, 0f));
		_lab.suctionTube = Add<SuctionTube>(suctionGo);
		_lab.suctionTube.suctionPivot = Child(suctionGo, "Pivot").transform;
		_lab.suctionTube.suctionTargetPivot = Child(suctionGo, "Target", new Vector3(0f, -1.5f, 0f)).transform;
		_lab.suctionTube.suctionPivot.gameObject.AddComponent<Rigidbody>();
		// Delete drains into the suction tube; further down, mix drains into the liquid tube.
		_deleteButton.targetToFill = _lab.suctionTube;
		GameObject tubeGo = Go("LiquidTube", new Vector3(5f, 1f, 0f));
		LiquidTubeConnector tube = Add<LiquidTubeConnector>(tubeGo);
		_lab.liquidTube = tube;
		tube.endJoint = Child(tubeGo, "End", new Vector3(0f, -0.5f, 0f)).AddComponent<HingeJoint>();
		// The tube to the balloons draws from the main flask and feeds the pool's balloons.
		tube.liquidContainer = _flask;
		tube.insideLiquidRenderer = Visual<MeshRenderer>(Child(tubeGo, "Inside"));
		tube.FillSoundCurve = Constant(1f);
		_mixButton.targetToFill = tube;

		// Effects.
		GameObject effectsGo = Go("Effects", new Vector3(0f, -10f, 0f));
		_lab.particleEffects = Add<ParticleEffectGroup>(effectsGo);
		// Two pooled "PotionHit" effects and two pooled "Balloon" trails, each taken from a child
		// object.
		_lab.particleEffects.particleEffects = new[] { new ParticleEffectPooled { effectName = "PotionHit", poolAmount = 2, particleReference = Particles(Child(effectsGo, "PotionHit")) } };
		_lab.trailEffects = Add<TrailEffectGroup>(effectsGo);
		_lab.trailEffects.trailEffects = new[] { new TrailEffectPooled { effectName = "Balloon", poolAmount = 2, trailReference = Visual<TrailRenderer>(Child(effectsGo, "Trail")) } };

		// Balloon rail in the throwing area: it runs from x = 6 to x = 12, balloons queue back from its end.
		GameObject poolGo = Go("Balloons", new Vector3(10f, 0f, 0f));
		_pool = Add<ShootablePool>(poolGo);
		tube.shootablePool = _pool;
		_pool.shootablePrefab = BalloonPrefab();
		_pool.jiggleBonePrefab = EngineHost.NewPrefab("JiggleBone");
		Add<JiggleBone>(_pool.jiggleBonePrefab);
		// Balloons are 0.8 wide, which sets how far apart they queue on the rail.
		_pool.ballWidth = 0.8f;
		_pool.introductionSpeedCurve = Linear();
		_pool.dropOnCancelCurve = Linear();
		_pool.laneStackingRollCurve = _pool.laneStackingInteruptionCurve = Linear();
		_pool.bounceReminderInterval = Constant(100f);
		_pool.bounceSequenceCurves = new[] { Linear() };
		_pool.splinePath = Add<PlaygroundSpline>(Child(poolGo, "Rail"));
		// Four points at local x = -4, -2, 0 and 2, two units apart; J28 expects a new balloon to
		// stop at the end, x = 12.
		for (int i = 0; i < 4; i++)
		{
			_pool.splinePath.points.Add(new Vector3(-4f + 2f * i, 0f, 0f));
		}
		Add<MonsterShootTarget>(Child(poolGo, "ShootTarget"));
		// The balloon touch controller lives on the pool object and works on the same pool.
		_lab.touchControllerBalloons = Add<TouchControllerShootableLiquid>(poolGo);
		_lab.touchControllerBalloons.shootablePool = _pool;

		// The monster behind the throwing area.
		GameObject monsterGo = Go("Monster", new Vector3(10f, 0f, 4f));
		_monster = Add<LabMonster>(monsterGo);
		_lab.labMonster = _monster;
		Animator animator = monsterGo.AddComponent<Animator>();
		// The monster's Animator has three layers; the line below starts it in the entry state.
		animator.layerCount = 3;
		// The controller's entry state.
		animator.Play("Standing Idle");
		Add<LabMonsterAnimationEvents>(monsterGo);
		GameObject geo = Child(monsterGo, "geo_GRP", new Vector3(0f, 1f, 0f));
		// The monster's visual body sits 1 unit up and is scaled to 2 on each axis.
		Visual<MeshRenderer>(geo).transform.localScale = new Vector3(2f, 2f, 2f);
		_monster.monsterRenderer.rendererGroupTransform = geo.transform;
		_monster.monsterRenderer.colorSetsInfo.colorSetTexture = new Texture2D { width = 16, height = 16 };
		// Head at height 2, arms at x = -1 and x = 1; J30 pokes one unit above the monster's
		// pivot.
		_monster.monsterReferences.headReference = Child(monsterGo, "Head", new Vector3(0f, 2f, 0f)).transform;
		_monster.monsterReferences.leftArmReference = Child(monsterGo, "LeftArm", new Vector3(-1f, 1f, 0f)).transform;
		_monster.monsterReferences.rightArmReference = Child(monsterGo, "RightArm", new Vector3(1f, 1f, 0f)).transform;
		_monster.monsterLookAt.MonsterHeadPosition = _monster.monsterReferences.headReference;
		// A single look-at joint, the head; J30 checks its look-at target through the private
		// _lookAtTransform field.
		_monster.monsterLookAt.LookAtJoints = new[] { new MonsterLookAt.LookAtJoint { joint = _monster.monsterReferences.headReference, horizontalTurnCurve = Linear(), verticalTurnCurve = Linear(), jointType = MonsterLookAt.JointType.Head } };
		_monster.monsterTransformer.transformationCurve = Linear();
		_monster.monsterTransformer.scaleNormalizedAnimationCurve = new Vector2AnimationCurve { x = Constant(1f), y = Constant(1f) };
		_monster.monsterAnimator.rootTransform = monsterGo.transform;
		_monster.monsterAnimator.hitAnimations = new[] { new LabMonsterAnimator.AnimationHitInfo { reactionType = LabMixAnimationModification.LabMonsterAnimationHitEnum.GeneralA, value = Int(1) } };
		_monster.monsterAnimator.reactionAnimations = new[] { new LabMonsterAnimator.AnimationReactionInfo { reactionType = LabMixAnimationModification.LabMonsterAnimationReactionEnum.Happy, value = Int(2) } };
		_monster.monsterAnimator.tableReactionAnimations = new[] { new LabMonsterAnimator.TableAnimationReactionInfo { value = new MutableValue() } };
		_monster.monsterMover.moverEnabled = true;
		// Table spot (-1, 0, 4) and throwing spot (10, 0, 4); J23 expects the monster to end near
		// the spot of whichever screen the camera settles on.
		_lab.appearLocations.appearLocations = new[]
		{
			Appear(LaboratoryLocation.Table, AppearLocations.AppearLocationEnum.Table, new Vector3(-1f, 0f, 4f)),
			Appear(LaboratoryLocation.BalloonThrowing, AppearLocations.AppearLocationEnum.Throwing, new Vector3(10f, 0f, 4f)),
		};

		// Jar first, then skull; J24 expects the intros to play in this order.
		_lab.labIntroductionController.containers = new LabBaseIngredientContainer[] { _jar, _skull };
		_lab.labIntroductionController.animationTriggerCurve = Linear(1f, 0f, 1.1f);

		// Switching the root on wakes every object together; the two frames that follow give late
		// setup its turn.
		_root.SetActive(true);
		EngineHost.Frame();
		EngineHost.Frame();
	}


	AppearLocations.RoomAppearLocations Appear(LaboratoryLocation room, AppearLocations.AppearLocationEnum spot, Vector3 position)
	{
		// Fill supplies defaults; each spot uses the whole monster (MonsterPartEnum.All) as its
		// reference part.
		AppearLocations.AppearLocation location = Fill(new AppearLocations.AppearLocation { appearLocation = spot, referencePart = MonsterPartEnum.All }, authoring: Authoring.None);
		// The spot object is named after the enum, e.g. "TableSpot", and placed at the given world
		// position.
		location.transform = Go(spot + "Spot", position).transform;
		return new AppearLocations.RoomAppearLocations { location = room, appearLocations = new[] { location } };
	}

	static GameObject SpritePrefab(string name)
	{
		GameObject prefab = EngineHost.NewPrefab(name);
		// Each sprite prefab gets a SpriteRenderer with its own material.
		prefab.AddComponent<SpriteRenderer>().sharedMaterial = Mat();
		return prefab;
	}

	/// <summary>Liquid, stencil, level markers and opening of a flask, its opening at height top.</summary>
	static void FlaskParts(Flask flask, float top)
	{
		GameObject go = flask.gameObject;
		flask.liquidRenderer = Visual<MeshRenderer>(Child(go, "Liquid"));
		flask.liquidStencilRenderer = Visual<MeshRenderer>(Child(go, "Stencil"));
		// With top = 1, as vials use, the minimum marker sits at -1, the maximum at 0.8 and the
		// opening at 1.
		flask.minLiquidAmount = Child(go, "Min", new Vector3(0f, -top, 0f)).transform;
		flask.maxLiquidAmount = Child(go, "Max", new Vector3(0f, top * 0.8f, 0f)).transform;
		flask.waterLevelTransform = Child(go, "WaterLevel", new Vector3(0f, 0.1f, 0f)).transform;
		flask.opening = new FlaskOpening { openingTransform = Child(go, "Opening", new Vector3(0f, top, 0f)).transform, openingRadius = 0.5f };
		flask.emptyAnimationCurve = Linear();
	}

	T Container<T>(string name, Vector3 position, LabFluidComponentType type) where T : LabIngredientContainer<LabIngredient>
	{
		GameObject go = Go(name, position);
		// The container and its collider sit on the same object at the given position.
		T container = Add<T>(go);
		container.interactionCollider = go.AddComponent<BoxCollider>();
		container.animation = go.AddComponent<Animation>();
		// The intro clip is named after the container, e.g. "JarIntro", the name J24 checks with
		// IsPlaying, and is added under that name.
		container.introductionClip = new AnimationClip { name = name + "Intro", length = 1f };
		container.animation.AddClip(container.introductionClip, container.introductionClip.name);
		container.animation.AddClip(new AnimationClip { name = "isTouched", length = 0.5f }, "isTouched");
		// One starting slot, 0.8 up and 0.6 toward the camera; Take reads the ingredient currently
		// in it.
		container.startingPositions = new[] { new IngredientStartingPosition { transforms = new[] { Child(go, "Slot", new Vector3(0f, 0.8f, -0.6f)).transform }, transformsToCopy = new Transform[0] } };
		// Each container gets its own ingredient prefab with a rigidbody and a 0.2-radius sphere
		// collider.
		GameObject prefab = EngineHost.NewPrefab(name + "Ingredient");
		prefab.layer = 12;
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<SphereCollider>().radius = 0.2f;
		Visual<MeshRenderer>(Child(prefab, "Mesh"));
		LabIngredient ingredient = Add<LabIngredient>(prefab);
		ingredient.meshVariants = new[] { Box() };
		// The component type decides which item the ingredient adds to the flask's mix when it
		// lands.
		ingredient.mixItem.componentType = type;
		ingredient.velocityToSound = Constant(1f);
		container.ingredientPrefab = ingredient;
		return container;
	}

	Vial VialObject(GameObject go, LabFluidComponentType type)
	{
		// Used both for the spawner's prefab and for the template vial in the scene.
		go.layer = 12;
		go.AddComponent<Rigidbody>();
		go.AddComponent<CapsuleCollider>();
		Flask flask = Add<Flask>(go);
		FlaskParts(flask, 1f);
		flask.liquidCapacity = 1f;
		// Starting liquid equal to capacity makes every vial start full; J26 expects a freshly
		// spawned vial to read 1.
		flask.startingLiquid = 1f;
		flask.liquid.componentType = type;
		flask.liquid.color = Color.cyan;
		Vial vial = Add<Vial>(go);
		// The vial pours from its opening, which sits 1 unit above its pivot.
		vial.spillPivot = flask.opening.openingTransform;
		// Pours go into the main flask, so _flask must already exist.
		vial.targetFlask = _flask;
		vial.velocityToSound = Constant(1f);
		return vial;
	}

	MixingButton Button(string name, Vector3 position, MixingButton.ButtonType type)
	{
		GameObject go = Go(name, position);
		MixingButton button = Add<MixingButton>(go);
		button.buttonType = type;
		button.buttonTransform = Child(go, "Top").transform;
		button.buttonCollider = go.AddComponent<BoxCollider>();
		// Both buttons act on the main flask.
		button.flask = _flask;
		button.mixerJoint = Child(go, "Mixer").AddComponent<HingeJoint>();
		button.doMixingFeedback = false;
		// Press and release share one curve, and opening and closing the case share another.
		button.pressCurve = button.releaseCurve = Linear(0.2f);
		button.caseOpenCurve = button.caseCloseCurve = Linear(0.3f);
		button.emptyFlaskCurve = Constant(0.5f);
		return button;
	}

	GameObject BalloonPrefab()
	{
		GameObject prefab = EngineHost.NewPrefab("Balloon");
		// Balloons use the "Shootable" layer, looked up by name.
		prefab.layer = LayerMask.NameToLayer("Shootable");
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<SphereCollider>().radius = 0.3f;
		LiquidBalloon balloon = Add<LiquidBalloon>(prefab);
		balloon.renderer = Visual<MeshRenderer>(Child(prefab, "Inside"));
		balloon.bubbleRenderer = Visual<MeshRenderer>(Child(prefab, "Bubble"));
		balloon.scaleBasedOnLiquidCurve = Constant(1f);
		balloon.emptyBalloonConfig = Mat();
		// The shootable part gets a "Rotation" child to rotate.
		Add<ShootableLiquidObject>(prefab).rotationTransform = Child(prefab, "Rotation").transform;
		return prefab;
	}

	// ---- what the player and the engine do ----

	Vector2 OnScreen(Vector3 world)
	{
		// Screen point of a world position with its depth dropped; touch helpers take these
		// points.
		Vector3 p = _camera.WorldToScreenPoint(world);
		return new Vector2(p.x, p.y);
	}

	static void Settle(float seconds = 1f)
	{
		EngineHost.RunSeconds(seconds, 0.1f);
	}

	/// <summary>Presses at a point for the given time and lifts.</summary>
	static void Hold(Vector2 at, float seconds)
	{
		// A Began touch is set, the engine runs for the given time, then the finger ends over one
		// 0.1 s frame and all touches are cleared so later frames see no finger.
		EngineHost.SetTouches(Finger(at, TouchPhase.Began));
		Settle(seconds);
		EngineHost.SetTouches(Finger(at, TouchPhase.Ended));
		EngineHost.Frame(0.1f);
		EngineHost.SetTouches();
	}

	static void Swipe(float screenWidths)
	{
		// Drags horizontally from (1400, 1000) by screenWidths × 1920 pixels; -0.4 ends at 1400 -
		// 768 = 632.
		Drag(new Vector2(1400f, 1000f), new Vector2(1400f + screenWidths * 1920f, 1000f));
	}

	/// <summary>Taps the ingredient in the container's slot: the pull hands it to the dragger, the release throws it.</summary>
	LabIngredient Take<T>(LabIngredientContainer<T> container) where T : LabIngredient
	{
		// The slot's ingredient is read before the tap, because J25 expects the slot to hold a
		// different one afterwards.
		LabIngredient ingredient = container.startingPositions[0].currentIngredient;
		Tap(OnScreen(ingredient.transform.position));
		return ingredient;
	}

	/// <summary>The engine's part: the body reaches the collider and the physics step sends it this message.</summary>
	static void Collide(Component body, Collider other, Vector3 relativeVelocity)
	{
		// The collision has one contact at the body's current position and carries the given
		// relative velocity.
		Collision collision = new Collision { collider = other, relativeVelocity = relativeVelocity, contacts = new[] { new ContactPoint { point = body.transform.position } } };
		foreach (MonoBehaviour behaviour in body.GetComponents<MonoBehaviour>())
		{
			// Every MonoBehaviour on the body with an OnCollisionEnter of any visibility receives
			// the collision; those without one are skipped by the null-conditional call.
			behaviour.GetType().GetMethod("OnCollisionEnter", Any)?.Invoke(behaviour, new object[] { collision });
		}
	}

	/// <summary>The thrown ingredient's flight ends in the flask's opening.</summary>
	void Land(LabIngredient ingredient)
	{
		// The ingredient is moved into the opening first, then hit with the flask's own collider
		// at 3 units per second downward.
		ingredient.transform.position = _flask.opening.openingTransform.position;
		Collide(ingredient, _flask.GetComponent<Collider>(), Vector3.down * 3f);
	}

	/// <summary>The other end of the animation event that the reaction clip fires.</summary>
	void ReactionClipApplies()
	{
		// Called with an empty string; J29 expects pending transformations to drop from 1 to 0,
		// and a second call with nothing queued to change nothing.
		_monster.GetComponent<LabMonsterAnimationEvents>().ApplyMixResultOnMonsterEvent("");
	}

	static LabSaveData Saved()
	{
		// The lab's save block held by the ApplicationDataManager singleton; J31 clears that
		// singleton so the next access reads the save file.
		return ApplicationDataManager.Instance.GetRoomSaveData<LabSaveData>();
	}

	/// <summary>The save block as a visit leaves it: the monster's last mix, the flask's mix and the rail's mixes.</summary>
	static void Save(LabMix flask, params LabMix[] rail)
	{
		// The monster's last mix is always Cyan, Cyan here. The flask mix comes next and the rail
		// follows in order, oldest first, as J28's dropped Pink shows.
		Saved().UpdateMixesInfo(Mix(Cyan, Cyan), flask, rail.ToList());
	}

	string Rail()
	{
		// Rail mixes joined with " | ", e.g. "Flower | Eye, Salt".
		return string.Join(" | ", _pool.GetOnRailBalloonMixes());
	}

	ShootableLiquidObject Balloon(string mix)
	{
		// Single throws if no balloon, or more than one, carries that mix.
		return _pool.GetComponentsInChildren<ShootableLiquidObject>().Single(b => b.HasLabMix() && b.GetLabMix().ToString() == mix);
	}

	bool Played(string sound)
	{
		// True only when some AudioSource under the audio object plays a clip with that name at
		// the time of the call.
		return _audio.GetComponentsInChildren<AudioSource>().Any(s => s.clip != null && s.clip.name == sound && s.isPlaying);
	}

	int Sent(string analyticsEvent)
	{
		// Counts exact line matches, so "Potion Ingredient=" with nothing after it matches only an
		// event sent for an empty mix.
		return _log.ToString().Split(Environment.NewLine).Count(line => line == "[Analytics] " + analyticsEvent);
	}

	static object Get(object target, string field)
	{
		// Walks up the type chain because private fields declared on a base class are not found
		// through the derived type; each level is searched with DeclaredOnly, and an
		// ArgumentException names the field if no level has it.
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, Any | BindingFlags.DeclaredOnly);
			if (f != null)
			{
				return f.GetValue(target);
			}
		}
		throw new ArgumentException(field);
	}

	// ---- tests ----

	[Fact]
	public void J23_SwipingLeftTakesTheCameraToTheThrowingArea()
	{
		// Settling first lets the monster reach the table spot. A -0.4 swipe (768 pixels left)
		// selects index 1 at once, while touch input stays off until the move ends.
		BuildLab();
		Settle();
		Near(new Vector3(-1f, 0f, 4f), _monster.transform.position, 0.05f);
		Swipe(-0.4f);
		Assert.Equal(1, _cameraController.GetCurrentTargetIndex());
		Assert.Equal(1, Tracking.CurrentScreen);
		// No touch is taken while the camera moves.
		Assert.False((bool)Get(SimplyTouch.Instance, "_isActive"));
		Settle();
		Assert.True((bool)Get(SimplyTouch.Instance, "_isActive"));
		// After settling, the camera stands at Screen1's x = 10, to one decimal place.
		Assert.Equal(10f, _camera.transform.position.x, 1);
		Near(new Vector3(10f, 0f, 4f), _monster.transform.position, 0.05f);
	}

	/// <summary>
	/// Cases: -0.1 moves only 192 pixels in total; 0.4 swipes right from index 0; -0.4 swipes while
	/// finger 1 holds the flask. Each expects the camera to stay at index 0, x = 0.
	/// </summary>
	[Theory]
	[InlineData(-0.1f, false)]
	[InlineData(0.4f, false)]
	[InlineData(-0.4f, true)]
	public void J23_AShortSwipeASwipeTowardNoScreenOrASwipeWhileDraggingStays(float screenWidths, bool holdFlask)
	{
		BuildLab();
		Settle();
		Vector2 flask = OnScreen(_flask.transform.position);
		if (holdFlask)
		{
			EngineHost.SetTouches(Finger(flask, TouchPhase.Began, 1));
			EngineHost.Frame();
		}
		for (int i = 0; i <= 10; i++)
		{
			// Eleven frames, each moving a tenth of the distance; at i = 10 the finger reaches
			// 1400 + screenWidths × 1920, the same end point as Swipe.
			Touch swipe = Finger(new Vector2(1400f + screenWidths * 192f * i, 1000f), i == 0 ? TouchPhase.Began : TouchPhase.Moved);
			// When holding, finger 1 stays on the flask as a Moved touch each frame while finger 0
			// swipes.
			EngineHost.SetTouches(holdFlask ? new[] { swipe, Finger(flask, TouchPhase.Moved, 1) } : new[] { swipe });
			EngineHost.Frame();
		}
		EngineHost.SetTouches();
		Settle();
		Assert.Equal(0, _cameraController.GetCurrentTargetIndex());
		Assert.Equal(0f, _camera.transform.position.x, 1);
	}

	[Fact]
	public void J24_AfterTheOpeningPanTheContainersShowThemselvesInTurnAndTheMonsterWaves()
	{
		// No Settle here: the timeline starts right after BuildLab. By 0.4 s nothing has played;
		// by 1.1 s the jar's intro and the wave have started; by 1.9 s the skull's intro plays and
		// the table introduction is over.
		BuildLab();
		Animator animator = _monster.GetComponent<Animator>();
		// The state machine takes the wave that the first idle frame asks for.
		animator.ResetTrigger("Wave");
		EngineHost.RunSeconds(0.4f);
		Assert.False(_jar.animation.IsPlaying("JarIntro"));
		Assert.False(animator.GetBool("Wave"));
		EngineHost.RunSeconds(0.7f);
		Assert.True(_jar.animation.IsPlaying("JarIntro"));
		Assert.False(_skull.animation.IsPlaying("SkullIntro"));
		Assert.True(animator.GetBool("Wave"));
		EngineHost.RunSeconds(0.8f);
		Assert.True(_skull.animation.IsPlaying("SkullIntro"));
		Assert.False(_lab.labIntroductionController.IsDoingTableIntroduction());
	}

	/// <summary>
	/// With the throwing tutorial on, mixing a potion moves the camera to screen 1; with it off the
	/// camera stays at screen 0.
	/// </summary>
	[Theory]
	[InlineData(true, 1)]
	[InlineData(false, 0)]
	public void J24_ThePotionMadeDuringTheThrowingTutorialPansTheCameraToTheMonster(bool tutorial, int screen)
	{
		// The saved flask holds Eye and Salt, so holding the mix button fills a balloon.
		Save(Mix(Eye, Salt));
		Saved().IsDoingThrowingTutorial(tutorial);
		BuildLab();
		Settle();
		Hold(OnScreen(_mixButton.transform.position), 1f);
		Settle(2f);
		Assert.Equal(screen, _cameraController.GetCurrentTargetIndex());
	}

	[Fact]
	public void J25_AnEyeAndASaltThrownFromTheirContainersSinkIntoTheFlask()
	{
		// Default save: both containers and an empty flask.
		BuildLab();
		Settle();
		LabIngredient eye = Take(_jar);
		Assert.Null(eye.transform.parent);
		Assert.NotSame(eye, _jar.startingPositions[0].currentIngredient);
		// The tap's release throws the eye toward +x, where the flask is.
		Assert.True(eye.GetRigidbody().velocity.x > 0f);
		Land(eye);
		Settle();
		Assert.False(eye.gameObject.activeSelf);
		Assert.Equal(new[] { Eye }, _flask.labMix.mix);
		// One ingredient in a capacity-1 flask reads 0.2, and the second brings it to 0.4.
		Assert.Equal(0.2f, _flask.GetNormalizedLiquidLevel(), 3);
		Assert.Equal("EyeSymbol", _lab.mixPanel.newIngredientRenderer.sprite.name);
		Land(Take(_skull));
		Settle();
		Assert.Equal(new[] { Eye, Salt }, _flask.labMix.mix);
		Assert.Equal(0.4f, _flask.GetNormalizedLiquidLevel(), 3);
		Assert.Equal("SaltSymbol", _lab.mixPanel.newIngredientRenderer.sprite.name);
	}

	/// <summary>
	/// Cases: the eye hits the table, another eye waiting in the jar's slot, or a flask being
	/// drained. The test expects it to vanish only after the table hit, and the flask's Salt to
	/// stay alone in every case.
	/// </summary>
	[Theory]
	[InlineData("table", false)]
	[InlineData("eye", true)]
	[InlineData("drained flask", true)]
	public void J25_AFallingIngredientBurstsOnAnotherKindAndADrainedFlaskBouncesIt(string hit, bool staysOut)
	{
		Save(Mix(Salt));
		BuildLab();
		Settle();
		LabIngredient eye = Take(_jar);
		if (hit == "drained flask")
		{
			// The first tap opens the lid; pressing for 0.2 s then starts the suction before the
			// eye lands.
			Vector2 delete = OnScreen(_deleteButton.transform.position);
			Tap(delete);
			EngineHost.SetTouches(Finger(delete, TouchPhase.Began));
			Settle(0.2f);
			Land(eye);
		}
		else
		{
			// Without draining, the eye hits either the table collider or the collider of the
			// jar's next eye.
			Collide(eye, hit == "table" ? _lab.tableTransform.GetComponent<Collider>() : _jar.startingPositions[0].currentIngredient.GetCollider(), Vector3.down * 3f);
		}
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(staysOut, eye.gameObject.activeSelf);
		Assert.Equal(new[] { Salt }, _flask.labMix.mix);
	}

	[Fact]
	public void J26_ACyanVialTippedOverTheFlaskPoursIntoItAndTheSpawnerReloads()
	{
		BuildLab();
		Settle();
		// The spawner's joint holds the current vial; a Began touch on the vial takes it off the
		// joint.
		Vial vial = _spawner.joint.connectedBody.GetComponent<Vial>();
		Vector2 at = OnScreen(vial.transform.position);
		EngineHost.SetTouches(Finger(at, TouchPhase.Began));
		EngineHost.Frame();
		Assert.Null(_spawner.joint.connectedBody);
		// The engine's part: the dragger's spring holds the vial upside down over the opening.
		vial.transform.SetPositionAndRotation(new Vector3(0f, 2f, 0f), Quaternion.Euler(0f, 0f, 180f));
		// One Moved frame with the vial tipped, then 0.1 s, is enough for pouring to start.
		EngineHost.SetTouches(Finger(at, TouchPhase.Moved));
		EngineHost.RunSeconds(0.1f);
		Assert.True(vial.GetFlask().GetNormalizedLiquidLevel() < 1f);
		Assert.Equal("CyanSymbol", _lab.mixPanel.newIngredientRenderer.sprite.name);
		Assert.True(((VialSpiller)Get(vial, "_vialSpiller")).gameObject.activeSelf);
		EngineHost.SetTouches();
		Settle();
		// Once it has begun to pour, the vial empties, into the flask, which takes one item per pour.
		Assert.True(vial.GetFlask().IsEmpty());
		// The full vial empties into the flask, which is then full but holds a single Cyan item.
		Assert.True(_flask.IsFull());
		Assert.Equal(new[] { Cyan }, _flask.labMix.mix);
		// The spawner has loaded a new full Cyan vial on its joint.
		Vial next = _spawner.joint.connectedBody.GetComponent<Vial>();
		Assert.NotSame(vial, next);
		Assert.Equal(1f, next.GetFlask().GetNormalizedLiquidLevel());
		Assert.Equal(Cyan, next.GetFlask().liquid.componentType);
	}

	/// <summary>
	/// Cases: a freed vial hit at 6 breaks; a freed vial hit at 2 does not; a vial still on the
	/// spawner hit at 6 does not. A break also plays vialBreak.
	/// </summary>
	[Theory]
	[InlineData(6f, false, true)]
	[InlineData(2f, false, false)]
	[InlineData(6f, true, false)]
	public void J26_AFreeVialBreaksOnAHardHitOnly(float speed, bool onSpawner, bool breaks)
	{
		BuildLab();
		Settle();
		Vial vial = _spawner.joint.connectedBody.GetComponent<Vial>();
		if (!onSpawner)
		{
			// A tap and 0.6 s free the vial from the spawner before the hit.
			Tap(OnScreen(vial.transform.position));
			EngineHost.RunSeconds(0.6f);
		}
		// The table hits the vial moving downward at the given speed.
		Collide(vial, _lab.tableTransform.GetComponent<Collider>(), Vector3.down * speed);
		Assert.Equal(breaks, !vial.gameObject.activeSelf);
		Assert.Equal(breaks, Played("vialBreak"));
	}

	[Fact]
	public void J27_TheFirstPressOpensTheLidAndHoldingTheDeleteButtonEmptiesTheFlask()
	{
		// Two saved items put the flask at 0.4.
		Save(Mix(Eye, Salt));
		BuildLab();
		Settle();
		Vector2 at = OnScreen(_deleteButton.transform.position);
		// The first tap only opens the lid: the lid sound plays, the button is not pressed and the
		// level stays at 0.4.
		Tap(at);
		Assert.True(Played("buttonEmptyFlaskLidOpen"));
		Assert.False(_deleteButton.IsPressed());
		Assert.Equal(0.4f, _flask.GetNormalizedLiquidLevel(), 3);
		// Holding for 0.3 s presses the button, starts suction and drops the level below 0.3.
		EngineHost.SetTouches(Finger(at, TouchPhase.Began));
		Settle(0.3f);
		Assert.True(_deleteButton.IsPressed());
		Assert.True(_lab.suctionTube.IsSucking());
		Assert.True(_flask.GetNormalizedLiquidLevel() < 0.3f);
		// Let go early: the button stays down until the flask is empty.
		EngineHost.SetTouches(Finger(at, TouchPhase.Ended));
		EngineHost.Frame(0.1f);
		EngineHost.SetTouches();
		Assert.True(_deleteButton.IsPressed());
		Assert.Equal(new[] { Eye, Salt }, _flask.labMix.mix);
		Settle();
		Assert.False(_deleteButton.IsPressed());
		Assert.False(_lab.suctionTube.IsSucking());
		Assert.Empty(_flask.labMix.mix);
		Assert.False((bool)Get(_deleteButton, "_isCaseOpen"));
		// While one button is down the other takes no touch.
		Tap(at);
		EngineHost.SetTouches(Finger(at, TouchPhase.Began));
		EngineHost.Frame();
		// Finger 0 keeps holding delete while finger 1 begins on the mix button.
		EngineHost.SetTouches(Finger(at, TouchPhase.Moved), Finger(OnScreen(_mixButton.transform.position), TouchPhase.Began, 1));
		Settle(0.3f);
		Assert.True(_deleteButton.IsPressed());
		Assert.False(_mixButton.IsPressed());
	}

	[Fact]
	public void J28_HoldingTheMixButtonDrainsTheFlaskIntoABalloonThatJoinsTheRail()
	{
		Save(Mix(Eye, Salt));
		BuildLab();
		Settle();
		// The balloon hanging at the tube's end before mixing is the one that will be filled.
		LiquidContainer hanging = _lab.liquidTube.GetCurrentContrainerToFill();
		Hold(OnScreen(_mixButton.transform.position), 1f);
		// One second of holding drains the whole flask into the hanging balloon.
		Assert.True(_flask.IsEmpty());
		Assert.Equal(new[] { Eye, Salt }, hanging.labMix.mix);
		Settle(2f);
		Assert.Equal("Eye, Salt", Rail());
		ShootableLiquidObject balloon = hanging.GetComponent<ShootableLiquidObject>();
		Assert.True(balloon.canGrab);
		// The new balloon can be grabbed and rests at the rail's end, x = 12; a new container then
		// hangs on the tube.
		Near(new Vector3(12f, 0f, 0f), balloon.transform.position, 0.05f);
		Assert.NotSame(hanging, _lab.liquidTube.GetCurrentContrainerToFill());
		// Exactly one analytics line is sent for the potion.
		Assert.Equal(1, Sent("User Created Potion Ball Location Name=Laboratory Potion Ingredient=Eye, Salt"));
	}

	[Fact]
	public void J28_AFullRailDropsItsOldestBalloonAndAnEmptyFlaskMakesNoPotion()
	{
		// The flask holds Eye; the rail holds Pink, Yellow, Salt and Flower, oldest first.
		Save(Mix(Eye), Mix(Pink), Mix(Yellow), Mix(Salt), Mix(Flower));
		Saved().IsDoingThrowingTutorial(false);
		BuildLab();
		Settle();
		Vector2 at = OnScreen(_mixButton.transform.position);
		Hold(at, 1f);
		Settle(2f);
		// Pink, the oldest, is dropped, and the flask's Eye is added at the end.
		Assert.Equal("Yellow | Salt | Flower | Eye", Rail());
		// The flask is empty now, so the next hold has no potion to make.
		LiquidContainer hanging = _lab.liquidTube.GetCurrentContrainerToFill();
		Hold(at, 1f);
		Settle(4f);
		// The balloon without a potion flew off and went back to the pool.
		Assert.False(hanging.gameObject.activeSelf);
		Assert.Equal(0, Sent("User Created Potion Ball Location Name=Laboratory Potion Ingredient="));
		// Loading Cyan straight into the flask shows that a non-empty flask sends the event again.
		_flask.LoadLabMix(Mix(Cyan));
		Hold(at, 1f);
		Settle(2f);
		Assert.Equal(1, Sent("User Created Potion Ball Location Name=Laboratory Potion Ingredient=Cyan"));
	}

	[Fact]
	public void J29_ABalloonThrownAtTheMonsterTransformsIt()
	{
		// An empty flask and a rail of two balloons; the Eye, Salt balloon is the one thrown.
		Save(new LabMix(), Mix(Flower, Flower), Mix(Eye, Salt));
		BuildLab();
		Settle();
		Swipe(-0.4f);
		Settle();
		ShootableLiquidObject balloon = Balloon("Eye, Salt");
		Tap(OnScreen(balloon.transform.position));
		// A tap throws it at once and turns the throwing tutorial off.
		Assert.True(balloon.IsShooting());
		Assert.False(Saved().IsDoingThrowingTutorial());
		Settle();
		Assert.False(balloon.gameObject.activeSelf);
		// The thrown balloon leaves the pool's rail and the other balloon stays.
		Assert.Equal("Flower, Flower", Rail());
		// The transformation waits in the queue until the reaction clip's event applies it.
		Assert.Equal(1, _lab.mixingController.GetPendingTransformations());
		ReactionClipApplies();
		Assert.Equal(0, _lab.mixingController.GetPendingTransformations());
		Assert.Equal(1, Sent("User Throwed Potion At Monster Location Name=Laboratory Potion Ingredient=Eye, Salt"));
		Assert.Equal("Eye, Salt", Saved().GetLastAppliedMix().ToString());
		// The eye's fluid is mixed in last, so its colour set wins.
		Assert.Equal(6, _monster.monsterRenderer.colorSet);
		// The character's transformation count rises to 1 and the flash animates.
		Assert.Equal(1, CharacterData.Instance.FrancisTransformations);
		Assert.True(SingleBehaviour<Flash>.Instance.IsAnimating());
		// An event with nothing queued changes nothing.
		ReactionClipApplies();
		Assert.Equal(1, CharacterData.Instance.FrancisTransformations);
	}

	/// <summary>
	/// Cases: five Flowers complete francisTiny; four different items complete potionFive; three
	/// complete none; one transformation after a starting count of 20 completes francisTwenty.
	/// </summary>
	[Theory]
	[InlineData(0, "francisTiny", Flower, Flower, Flower, Flower, Flower)]
	[InlineData(0, "potionFive", Eye, Salt, Flower, Cyan)]
	[InlineData(0, null, Eye, Salt, Flower)]
	[InlineData(20, "francisTwenty", Eye)]
	public void J29_TransformationsCompleteTheLabAchievements(int transformations, string achievement, params LabFluidComponentType[] items)
	{
		// The transformation counter is set before BuildLab.
		ApplicationDataManager.Instance.GetCharacterData().FrancisTransformations = transformations;
		BuildLab();
		// The mix is queued directly and then applied through the event, without a throw.
		_lab.mixingController.PrepareMixResultOnMonster(Mix(items));
		ReactionClipApplies();
		foreach (Achievements.AchievementsList lab in new[] { Achievements.AchievementsList.francisTiny, Achievements.AchievementsList.potionFive, Achievements.AchievementsList.francisTwenty })
		{
			// Each of the three lab achievements must be completed exactly when it is the expected
			// one; null expects none.
			Assert.Equal(lab.ToString() == achievement, Achievements.IsAchievementCompleted(lab));
		}
	}

	[Fact]
	public void J29_ABalloonHeldStillAndLetGoLowDropsBackOntoTheRail()
	{
		Save(new LabMix(), Mix(Eye));
		BuildLab();
		Settle();
		Swipe(-0.4f);
		Settle();
		ShootableLiquidObject balloon = Balloon("Eye");
		Vector3 rest = balloon.transform.position;
		// Holding the balloon for 0.5 s without moving and letting go at the same point does not
		// throw it.
		Hold(OnScreen(rest), 0.5f);
		Assert.False(balloon.IsShooting());
		Settle();
		Assert.Equal(0, _lab.mixingController.GetPendingTransformations());
		// The tutorial flag stays set, nothing is queued, and the balloon returns to within 0.05
		// of where it rested.
		Assert.True(Saved().IsDoingThrowingTutorial());
		Near(rest, balloon.transform.position, 0.05f);
	}

	[Fact]
	public void J30_TheFlaskRingsOrWobblesTheMonsterWatchesTheFlaskAndFeelsPokes()
	{
		Save(Mix(Eye, Salt));
		BuildLab();
		Settle();
		Vector2 flask = OnScreen(_flask.transform.position);
		// A tap on the flask plays the tapped sound but not the wobble.
		Tap(flask);
		Assert.True(Played("mixFlaskTapped"));
		Assert.False(Played("mixFlaskWobbelingeffect"));
		// A 100-pixel drag across the flask in 30 steps plays the wobble.
		Drag(flask, flask + new Vector2(100f, 0f), 30);
		Assert.True(Played("mixFlaskWobbelingeffect"));
		Land(Take(_jar));
		Settle();
		// After an ingredient lands, the monster looks at the flask's transform.
		Assert.True(_monster.monsterLookAt.IsLookingAt());
		Assert.Same(_flask.transform, Get(_monster.monsterLookAt, "_lookAtTransform"));
		Swipe(-0.4f);
		Settle();
		Animator animator = _monster.GetComponent<Animator>();
		Assert.False(animator.GetBool("IsPoking"));
		// The poke lands one unit above the monster's pivot, on the throwing screen.
		EngineHost.SetTouches(Finger(OnScreen(_monster.transform.position + Vector3.up), TouchPhase.Began));
		EngineHost.Frame();
		EngineHost.SetTouches();
		EngineHost.Frame();
		// The toucher's last touch time matches the current Time.time to one decimal place.
		Assert.Equal(Time.time, _monster.monsterToucher.GetLastTouchTime(), 1);
		Assert.True(animator.GetBool("IsPoking"));
		Settle(0.5f);
		// IsPoking clears again within half a second.
		Assert.False(animator.GetBool("IsPoking"));
	}

	[Fact]
	public void J31_TheMonstersLookTheRailAndTheFlaskComeBackOnTheNextVisit()
	{
		// The saved flask holds Eye; the rail holds Flower, then Eye, Salt.
		Save(Mix(Eye), Mix(Flower), Mix(Eye, Salt));
		BuildLab();
		Settle();
		Assert.Equal("Flower | Eye, Salt", Rail());
		Assert.Equal(0.2f, _flask.GetNormalizedLiquidLevel(), 3);
		// Adding the skull's Salt gives the flask Eye, Salt at 0.4.
		Land(Take(_skull));
		// Applying Salt, Salt gives the monster colour set 4, which the next visit must restore.
		_lab.mixingController.PrepareMixResultOnMonster(Mix(Salt, Salt));
		ReactionClipApplies();
		Settle();
		// Leaving the level makes the scene write its state to the save file.
		LevelManager.Instance.LoadLevelWithTransition(ScriptableObject.CreateInstance<LevelData>(), Vector3.zero);

		// The next visit, after the game was closed: the save file is all that is left.
		EngineHost.Reset();
		// Reset clears the host, so the test data path is set again for the file to be found.
		EngineHost.SetPersistentDataPath(dataPath);
		// Clearing the private static singleton makes the next access load the save from the file
		// instead of memory.
		typeof(ApplicationDataManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		BuildLab();
		Settle();
		Assert.Equal("Salt, Salt", _lab.mixingController.GetLastAppliedMix().ToString());
		Assert.Equal(4, _monster.monsterRenderer.colorSet);
		Assert.Equal("Flower | Eye, Salt", Rail());
		// The flask, its level and the last symbol shown are all restored from the save.
		Assert.Equal(new[] { Eye, Salt }, _flask.labMix.mix);
		Assert.Equal(0.4f, _flask.GetNormalizedLiquidLevel(), 3);
		Assert.Equal("SaltSymbol", _lab.mixPanel.newIngredientRenderer.sprite.name);
		// The table tutorial plays on every visit.
		Assert.True(_lab.labIntroductionController.IsDoingTableIntroduction());
	}
}
