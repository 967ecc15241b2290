/*
 * Exercises the basement level through simulated touches. BuildBasement builds, under an inactive
 * root, everything the scene would hold and wires it together; StartBasement wakes it. Each test
 * then touches the monster and checks mixer values, playing clips, transforms, achievements or
 * analytics counts. Touch input goes through _fingers, a map from finger id to screen point. Step
 * reports every finger in it once per 1/30 s frame, so Finger, Slide, Lift and Poke count time in
 * frames, while Run counts it in seconds. Most tests call WakeUp before touching face parts, and
 * Count reads the feature report only after Back has left the level.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PlaygroundSplines;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

public class BasementTests : GameTest
{
	/// <summary>
	/// One frame's length, used by every helper that steps frames, so n frames last n/30 s (8
	/// frames = 0.267 s).
	/// </summary>
	const float Dt = 1f / 30f;

	/// <summary>
	/// Set as the engine's log writer in BuildBasement; Count parses the analytics report out of
	/// it.
	/// </summary>
	readonly StringWriter _log = new StringWriter();
	/// <summary>
	/// Finger id to current screen point for each finger that is down. Every Step reports all of
	/// them, so a finger not moved this frame still counts as held.
	/// </summary>
	readonly Dictionary<int, Vector2> _fingers = new Dictionary<int, Vector2>();
	/// <summary>
	/// Rig transforms in creation order. Index 0 is the "none" placeholder, and a bone's enum value
	/// is its index here, so this order is the order of boneArray.
	/// </summary>
	readonly List<Transform> _bones = new List<Transform>();
	/// <summary>
	/// Filled while building and handed over as arrays at the end of BuildBasement; entries added
	/// after that are never seen by the manager or the animation.
	/// </summary>
	readonly List<BoneControllerObject> _controllers = new List<BoneControllerObject>();
	readonly List<AnimationReactionObject> _reactions = new List<AnimationReactionObject>();

	/// <summary>
	/// References kept for the tests to reach into; all stay null until BuildBasement runs.
	/// </summary>
	GameObject _scene;
	Camera _cam;
	Basement _room;
	BasementMonster _monster;
	Animation _anim;
	Transform _rig;
	BasementSongSequencer _seq;
	BasementSpriteManager _sprites;
	BasementAudioHub _hub;
	AudioMixer _mixer;
	InstrumentTrackObject _beatTrack, _eyesTrack, _transitionTrack, _masterTrack;
	TrackSwitcherBundle[] _bundles;
	IntereactionInstrumentEye _leftEye, _rightEye;
	InteractionInstrumentDrag _leftEar, _rightEar;
	InteractionInstrumentNose _nose;
	InteractionInstrumentBlendShape _topLip, _bottomLip, _leftMouth, _rightMouth;
	InteractionInstrumentTopHead _topHead;
	InteractionInstrumentSpin _brain;
	InteractionInstrumentTouch _pad;
	TeethPlayer _teeth;
	BasementMonsterStartTeeth _startTeeth;

	// ---- serialized defaults: what a scene or asset holds for fields nobody set ----

	/// <summary>A component on its own object under parent, with its serialized defaults.</summary>
	static T Part<T>(Transform parent, string name = null, Vector3 position = default) where T : Component
	{
		T part = ChildAt(parent, name ?? typeof(T).Name, position).AddComponent<T>();
		Fill(part);
		return part;
	}

	AnimationReactionObject Reaction(string name)
	{
		// A reaction is an asset whose clip is registered on the monster's Animation under the
		// given name. It is collected so that all reactions reach the monster at once.
		AnimationReactionObject reaction = Asset<AnimationReactionObject>();
		reaction.clip = Clip(_anim, name);
		_reactions.Add(reaction);
		return reaction;
	}

	/// <summary>A rig bone; its value is its index in the bone hookup's array.</summary>
	BoneHookupEnum Bone(string name, Vector3 position, float scale = 1)
	{
		Transform bone = ChildAt(_rig, name, position).transform;
		bone.localScale = Vector3.one * scale;
		_bones.Add(bone);
		// Count - 1 after the add, so the first bone made here gets 1 (the placeholder holds 0):
		// m_main02_JNT is 1, m_jawRoot_JNT 2, m_face_GEO 3.
		return (BoneHookupEnum)(_bones.Count - 1);
	}

	BoneControllerObject Controller(string bone, Vector3 position, BoneControllerObject.BoneType type = BoneControllerObject.BoneType.BonePositioning)
	{
		BoneControllerObject controller = Asset<BoneControllerObject>();
		// Each controller gets a fresh bone of its own, placed at the part's position.
		controller.mainBoneHookup = Bone(bone, position);
		controller.boneType = type;
		_controllers.Add(controller);
		return controller;
	}

	/// <summary>A face part on the monster, touched through its own box; parts take touches by hit only.</summary>
	T Instrument<T>(string name, Vector3 position, Vector3 size, Tracking.FeatureTouches bodyPart, BoneControllerObject.BoneType type = BoneControllerObject.BoneType.BonePositioning) where T : InteractionInstrument
	{
		T instrument = Part<T>(_monster.transform, name);
		instrument.boneController = Controller(name + "_JNT", position, type);
		instrument.gameObject.AddComponent<BoxCollider>().size = size;
		// Distance pickup is off, so only a hit on the box selects the part; the ear theory turns
		// it back on for the left ear.
		instrument.receiveTouchByDistance = false;
		// None by default; callers set a real value type only on the parts whose mixer values or
		// volumes the tests read.
		instrument.valueType = InteractionInstrument.InstrumentValueType.None;
		instrument.bodyPart = bodyPart;
		return instrument;
	}

	InstrumentTrackObject Track(InstrumentTrackObject.InstrumentType type, AudioMixerGroup group)
	{
		InstrumentTrackObject track = Asset<InstrumentTrackObject>();
		track.instrumentType = type;
		// All four tracks share the one group built in BuildBasement, so every value Mixer reads
		// comes from _mixer.
		track.mixerGroup = group;
		return track;
	}

	TrackSwitcherObject Switch(InstrumentTrackObject track, AudioClip clip)
	{
		TrackSwitcherObject switcher = Asset<TrackSwitcherObject>();
		switcher.trackObject = track;
		switcher.switchClip = clip;
		switcher.audioMarkerData = Asset<AudioMarkerData>();
		return switcher;
	}

	T SpritePrefab<T>(string name) where T : TouchSprite
	{
		GameObject prefab = EngineHost.NewPrefab(name);
		T sprite = prefab.AddComponent<T>();
		Fill(sprite);
		// The renderer and box collider sit on a Body child with a Face renderer below it; J43
		// touches the sprite at its body's position.
		Transform body = ChildAt(prefab.transform, "Body", Vector3.zero).transform;
		sprite.spriteBodyRef = body.gameObject.AddComponent<SpriteRenderer>();
		sprite.spriteColliderRef = body.gameObject.AddComponent<BoxCollider>();
		sprite.spriteFaceRef = ChildAt(body, "Face", Vector3.zero).AddComponent<SpriteRenderer>();
		return sprite;
	}

	// ---- the basement scene ----

	/// <summary>
	/// The basement as its scene holds it, seen by a camera 10 units in front of the monster: the
	/// room with its audio hub, bone rig, face parts, teeth, song sequencer with three track bundles,
	/// background and sprites, plus the level manager, GUI and touch/audio services.
	/// </summary>
	void BuildBasement()
	{
		// The log is captured before anything starts, so the analytics line written on leaving
		// lands in _log.
		EngineHost.LogWriter = _log;
		// Registered before anything wakes, so the prefab is available under that name from the
		// first frame.
		EngineHost.RegisterResource("MysteryLockFilterManager", EngineHost.NewPrefab("MysteryLockFilterManager"));
		// Built inactive so that no component starts until StartBasement wakes it, after every
		// reference below has been wired.
		_scene = Inactive("Scene");
		Transform s = _scene.transform;

		_cam = Part<Camera>(s, "Main Camera");
		BasementCamera basementCamera = _cam.gameObject.AddComponent<BasementCamera>();
		Fill(basementCamera);
		// The camera goes from z = -12 to z = -10; J39 sees it between -11.5 and -10.5 half way
		// and exactly at (0, 0, -10) afterwards.
		basementCamera.startingPosition = ChildAt(s, "Point", new Vector3(0, 0, -12)).transform;
		basementCamera.endingPosition = ChildAt(s, "Point", new Vector3(0, 0, -10)).transform;
		Part<SimplyTouch>(s);
		Part<SimplyAudio>(s);

		LevelData elevator = Asset<LevelData>();
		elevator.levelName = "BasementElevator";
		elevator.levelType = LevelType.Corridor;
		elevator.levelIndex = 99;
		LevelData level = Asset<LevelData>();
		level.levelName = "Basement";
		// Taken from the active scene, so this entry describes the scene that is loaded.
		level.levelIndex = SceneManager.GetActiveScene().buildIndex;
		level.connectedPreviousLevel = elevator;
		level.backButtonType = BackButtonType.Hidden;
		Part<LevelManager>(s).levels = new[] { level };
		SceneGUI gui = Part<SceneGUI>(s);
		gui.guiCamera = _cam;
		gui.overlayGui = Part<OverlayGUI>(gui.transform);
		gui.overlayGui.gameObject.AddComponent<MeshRenderer>();
		gui.backButton = Part<UiAnimationCurveButton>(gui.transform, "Back", new Vector3(-9, 5, 0));
		gui.backButton.buttonTransform = gui.backButton.transform;
		gui.backButton.gameObject.AddComponent<BoxCollider>();
		gui.backButton.gameObject.AddComponent<MeshRenderer>();

		_room = Part<Basement>(s);
		_room.playMusicAutomatically = false;
		_room.audioHub = _hub = _room.gameObject.AddComponent<BasementAudioHub>();
		Fill(_hub);
		_room.basementCamera = basementCamera;
		_room.touchMusicalParticles = Part<ParticleSystem>(_room.transform);
		_room.teethMusicalParticles = Part<ParticleSystem>(_room.transform);
		_room.brainMukusParticles = Part<ParticleSystem>(_room.transform);

		_mixer = new AudioMixer();
		// One mixer and one group for all tracks.
		AudioMixerGroup group = new AudioMixerGroup { audioMixer = _mixer };
		_beatTrack = Track(InstrumentTrackObject.InstrumentType.Instrument, group);
		_eyesTrack = Track(InstrumentTrackObject.InstrumentType.Instrument, group);
		_transitionTrack = Track(InstrumentTrackObject.InstrumentType.Instrument, group);
		_masterTrack = Track(InstrumentTrackObject.InstrumentType.Effect, group);

		// Bones are set up before the monster, the sequencer before the sprites that hear its beat.
		_room.boneControlManager = Part<BoneControlManager>(_room.transform);
		_room.songSequencer = _seq = Part<BasementSongSequencer>(_room.transform);
		_room.basementMonster = _monster = Part<BasementMonster>(_room.transform);
		// A 12 by 12 box around the monster (x and y from -6 to 6). The wake-up poke at (3, -1)
		// lands inside it but on no face part, while the miss at (9, 5) falls outside, since 9 >
		// 6.
		_monster.gameObject.AddComponent<BoxCollider>().size = new Vector3(12, 12, 1);
		_rig = ChildAt(_monster.transform, "Rig", Vector3.zero).transform;
		_anim = Part<Animation>(_monster.transform);
		// The placeholder fills index 0, so enum value 0 names no real bone.
		_bones.Add(ChildAt(_rig, "none", Vector3.zero).transform);
		Bone("m_main02_JNT", Vector3.zero);
		Bone("m_jawRoot_JNT", new Vector3(0, -2, 0));
		Bone("m_face_GEO", Vector3.zero);
		// _bones[3] is m_face_GEO (placeholder 0, main 1, jaw 2, face 3); its skinned renderer is
		// the face whose blend-shape weight the lip test reads.
		SkinnedMeshRenderer face = _bones[3].gameObject.AddComponent<SkinnedMeshRenderer>();
		_room.boneControlManager.faceRenderer = face;

		// BuildFace comes first because the monster, sequencer and sprites all take its
		// instruments. BuildTeeth runs before BuildMonster, which hands _teeth and _startTeeth on.
		BuildFace();
		BuildTeeth();
		BuildMonster();
		BuildSequencer(group);
		BuildSprites();

		BasementBackground background = _room.backgroundManager = Part<BasementBackground>(_room.transform);
		background.beatInstrument = _beatTrack;
		background.pitchInstrument = _masterTrack;
		background.leftEarInstrument = _leftEar;
		background.rightEarInstrument = _rightEar;
		background.beatAnimation = Part<Animation>(background.transform, "Beat");
		background.trackSwitchAnimation = Part<Animation>(background.transform, "Switch");
		background.shakeClip = Clip(background.beatAnimation, "shake");
		background.switchTrackClip = Clip(background.trackSwitchAnimation, "switch");
		// Reads _bundles, so it can only run after BuildSequencer.
		background.songEffectStars01 = _bundles[0].starPattern01;

		// These arrays are taken last: every Bone, Controller and Reaction call above must already
		// have run, or its entry is missing.
		_monster.monsterBoneHookup.boneArray = _bones.ToArray();
		_room.boneControlManager.boneControllers = _controllers.ToArray();
		_monster.monsterAnimation.animationReactions = _reactions.ToArray();
	}

	void BuildFace()
	{
		_leftEye = Eye("LeftEye", -2);
		// Only the left eye gets a track and a value type. The right eye keeps None and drives no
		// track volume that the tests read.
		_leftEye.trackObject = _eyesTrack;
		_leftEye.valueType = InteractionInstrument.InstrumentValueType.Volume;
		_rightEye = Eye("RightEye", 2);
		_leftEar = Instrument<InteractionInstrumentDrag>("LeftEar", new Vector3(-4, 1, 0), Vector3.one, Tracking.FeatureTouches.Ears);
		_rightEar = Instrument<InteractionInstrumentDrag>("RightEar", new Vector3(4, 1, 0), Vector3.one, Tracking.FeatureTouches.Ears);
		_nose = Instrument<InteractionInstrumentNose>("Nose", new Vector3(0, 0.5f, 0), Vector3.one, Tracking.FeatureTouches.Nose);
		_nose.trackObject = _masterTrack;
		_nose.valueType = InteractionInstrument.InstrumentValueType.FlangeDepth;
		// The head bone is found by its rig name, as older controller assets do.
		_nose.headRotationController = Asset<BoneControllerObject>();
		_nose.headRotationController.mainBoneName = "m_main02_JNT";
		_nose.headRotationController.setPositionFromTouch = false;
		_nose.headRotationController.setRotationFromTouch = true;
		// Added by hand because it was made with Asset rather than Controller, and only the list
		// reaches the bone control manager.
		_controllers.Add(_nose.headRotationController);
		// Each lip drives its own blend shape; the lip test reads the top lip's weight at index
		// (int)MouthPucker.
		_topLip = Lip("TopLip", new Vector3(0, -1, 0), new Vector3(2, 0.4f, 1), BoneControllerObject.BlendShapeType.MouthPucker);
		// Only the top lip has the mouth loop, which the lip test expects to be sounding during
		// its drag.
		_topLip.touchLoopSound = InteractionInstrument.TouchLoopSound.MouthMove;
		_bottomLip = Lip("BottomLip", new Vector3(0, -2.8f, 0), new Vector3(2, 0.4f, 1), BoneControllerObject.BlendShapeType.RightCheekIn);
		_leftMouth = Lip("LeftMouth", new Vector3(-1.5f, -1.9f, 0), new Vector3(0.4f, 1, 1), BoneControllerObject.BlendShapeType.LeftCheekIn);
		_rightMouth = Lip("RightMouth", new Vector3(1.5f, -1.9f, 0), new Vector3(0.4f, 1, 1), BoneControllerObject.BlendShapeType.RightCheekUp);

		_brain = Instrument<InteractionInstrumentSpin>("Brain", new Vector3(0, 5, 0), new Vector3(1.5f, 1, 1), Tracking.FeatureTouches.Tophead);
		_brain.trackObject = _masterTrack;
		_brain.valueType = InteractionInstrument.InstrumentValueType.MasterPitch;
		_brain.curveValue = Line(-1, 0.5f, 1, 1.5f);
		_brain.spinCurve = Line(0, 0, 1, 360);
		_brain.spinTimeLength = 0.25f;
		// Turns about the up axis with smoothing 20, and this behaviour sets the brain's
		// instrument value.
		InteractionInstrumentSpin.RotationBehaviour spin = new InteractionInstrumentSpin.RotationBehaviour { rotationAxis = Vector3.up, smoothing = 20, setsInstrumentValue = true };
		Fill(spin);
		_brain.rotationBehaviours = new[] { spin };

		_topHead = Instrument<InteractionInstrumentTopHead>("TopHead", new Vector3(0, 3.8f, 0), new Vector3(2, 1, 1), Tracking.FeatureTouches.Eyebrows);
		_topHead.brainInstrument = _brain;
		_topHead.knotBase.boneController = Controller("knot_JNT", new Vector3(0, 4.4f, 0));
		_topHead.forehead.boneController = Controller("forehead_JNT", new Vector3(0, 3.4f, 0));
		_topHead.scalp.boneController = Controller("scalp_JNT", new Vector3(0, 4.2f, 0));
		// Shares the brain instrument's controller object rather than getting a bone of its own.
		_topHead.brain.boneController = _brain.boneController;
		_topHead.eyes = new[] { _leftEye, _rightEye };
		_topHead.snapBackAnimation = Clip(_anim, "headSnapBack");

		_pad = Instrument<InteractionInstrumentTouch>("Pad", new Vector3(-3.5f, -3, 0), Vector3.one, Tracking.FeatureTouches.Mouth);
		_pad.trackObject = _masterTrack;
		_pad.valueType = InteractionInstrument.InstrumentValueType.MasterLowpass;
		// Half a second. The pad test holds for 17 frames (0.57 s) before expecting the full
		// 22000, then waits 0.6 s for the value to fall back to 0.
		_pad.timeLength = 0.5f;
	}

	IntereactionInstrumentEye Eye(string name, float x)
	{
		IntereactionInstrumentEye eye = Instrument<IntereactionInstrumentEye>(name, new Vector3(x, 2, 0), Vector3.one, Tracking.FeatureTouches.Eyes);
		// Socket, string root and lid all sit at the eye's position, the lid 0.5 higher. J40 reads
		// the lid bone through eyeLidContent[0] to see it hidden while the eye is out.
		eye.eyeSocketController = Controller(name + "Socket_JNT", new Vector3(x, 2, 0));
		eye.eyeStringRootBone = Bone(name + "String_JNT", new Vector3(x, 2, 0));
		eye.eyeLidContent = new[] { Bone(name + "Lid_GEO", new Vector3(x, 2.5f, 0)) };
		return eye;
	}

	InteractionInstrumentBlendShape Lip(string name, Vector3 position, Vector3 size, BoneControllerObject.BlendShapeType shape)
	{
		InteractionInstrumentBlendShape lip = Instrument<InteractionInstrumentBlendShape>(name, position, size, Tracking.FeatureTouches.Mouth, BoneControllerObject.BoneType.BlendShape);
		lip.boneController.blendShapeType = shape;
		lip.movementClamp = new Vector2(-1, 1);
		return lip;
	}

	/// <summary>Two upper and two lower teeth between the lips, each a bone of its own with a note.</summary>
	void BuildTeeth()
	{
		_teeth = Part<TeethPlayer>(_monster.transform, "Teeth");
		_teeth.upperTeethParent = ChildAt(_teeth.transform, "Upper", Vector3.zero).transform;
		_teeth.lowerTeethParent = ChildAt(_teeth.transform, "Lower", Vector3.zero).transform;
		_teeth.upperGumRenderer = Part<SkinnedMeshRenderer>(_teeth.transform);
		_teeth.lowerGumRenderer = Part<SkinnedMeshRenderer>(_teeth.transform);
		_teeth.innerMouthRenderer = Part<SkinnedMeshRenderer>(_teeth.transform);
		// Two upper teeth at y -1.55 and two lower at y -2.25, between the top lip box (y -1.2 to
		// -0.8) and the bottom lip box (y -3.0 to -2.6). At x ±0.4 they also miss the mouth-side
		// boxes at x ±1.3 to ±1.7.
		_teeth.upperTeethCount = 2;
		_teeth.lowerTeethCount = 2;
		_teeth.pressRotationCurve = Line(0, 0, 1, 20);
		// Each tooth is a half-scale bone with a 2-second clip named note0 to note3. J41 finds the
		// note sources by that prefix and relies on them coming in this order.
		_teeth.playableTeeth = new[] { new Vector3(-0.4f, -1.55f, 0), new Vector3(0.4f, -1.55f, 0), new Vector3(-0.4f, -2.25f, 0), new Vector3(0.4f, -2.25f, 0) }
			.Select((position, i) => new TeethPlayer.PlayableTooth { toothHookup = Bone("tooth" + i, position, 0.5f), toothNote = new AudioClip { name = "note" + i, length = 2 } })
			.ToArray();
		_startTeeth = Part<BasementMonsterStartTeeth>(_monster.transform, "StartTeeth");
		_startTeeth.gameObject.AddComponent<Animator>();
		_startTeeth.teethPlayer = _teeth;
	}

	void BuildMonster()
	{
		// These sub-objects come from the monster itself; only their references are filled in
		// here.
		BasementMonsterAnimation animation = _monster.monsterAnimation;
		animation.monsterAnimator = _anim;
		animation.startTeeth = _startTeeth;
		animation.idleStart = Clip(_anim, "idleStart");
		animation.bounceSmall = Clip(_anim, "bounceSmall");
		animation.bounceMedium = Clip(_anim, "bounceMedium");
		animation.bounceLarge = Clip(_anim, "bounceLarge");
		animation.wakeupReaction = Clip(_anim, "wakeup");
		animation.pokeGeneralReaction = Clip(_anim, "poke");
		animation.brainSpinReaction = Clip(_anim, "brainSpin");
		animation.dragLeftEyeReaction = Reaction("dragLeftEye");
		animation.dragRightEyeReaction = Reaction("dragRightEye");
		animation.dragBothEyesReaction = Reaction("dragBothEyes");
		animation.dragLeftEarReaction = Reaction("dragLeftEar");
		animation.dragRightEarReaction = Reaction("dragRightEar");
		animation.playTeethReaction = Reaction("playTeeth");
		animation.bounceSmallBreaker = Reaction("breakSmall");
		animation.bounceMediumBreaker = Reaction("breakMedium");
		animation.bounceLargeBreaker = Reaction("breakLarge");
		animation.eyeBlink = Reaction("blink");
		animation.eyeBlinkSpecial = Reaction("blinkSpecial");
		animation.leftEyeInstrument = _leftEye;
		animation.rightEyeInstrument = _rightEye;
		animation.leftEarInstrument = _leftEar;
		animation.rightEarInstrument = _rightEar;
		animation.noseInstrument = _nose;
		animation.topLip = _topLip;
		animation.bottomLip = _bottomLip;
		animation.leftMouthSide = _leftMouth;
		animation.rightMouthSide = _rightMouth;
		animation.audioPitchObject = _masterTrack;

		_monster.monsterInteraction.teethPlayer = _teeth;

		BasementMonsterRendering rendering = _monster.monsterRendering;
		Transform m = _monster.transform;
		rendering.headShadow.shadowTransform = ChildAt(m, "Point", Vector3.zero).transform;
		// _bones[1] is m_main02_JNT, the same bone whose rotation the nose test checks.
		rendering.headShadow.followJoint = rendering.headShadow.scaleJoint = _bones[1];
		foreach (BasementMonsterRendering.EarShadow ear in new[] { rendering.leftEarShadow, rendering.rightEarShadow })
		{
			// Each ear shadow gets new points of its own, unrelated to the ear parts' bones.
			ear.shadowTransform = ChildAt(m, "Point", Vector3.zero).transform;
			ear.followJoint = ear.followJointTop = ear.followJointLow = ChildAt(m, "Point", Vector3.zero).transform;
		}
	}

	/// <summary>
	/// Beat, eye and transition tracks with sources, a master effect track on the mixer, and three
	/// bundles; the first two share their eye clip, all three the transition clip.
	/// </summary>
	void BuildSequencer(AudioMixerGroup group)
	{
		// The track order is beat, eyes, transition, master. The master effect track has a
		// sequencer slot but no switcher in any bundle.
		_seq.tracks = new[] { _beatTrack, _eyesTrack, _transitionTrack, _masterTrack }
			.Select(track => new BasementSongSequencer.InstrumentTrack { trackObject = track })
			.ToArray();
		// One clip object shared by bundles 0 and 1, not two equal copies. J42 relies on this when
		// it expects the eye clip to stay loaded after switching from bundle 0 to bundle 1, while
		// beat0 is unloaded.
		AudioClip sharedEyes = new AudioClip { name = "eyes01", length = 8 };
		AudioClip transition = new AudioClip { name = "transition", length = 8 };
		_bundles = Enumerable.Range(0, 3).Select(i =>
		{
			TrackSwitcherBundle bundle = Asset<TrackSwitcherBundle>();
			bundle.trackSwitcherObjects = new[]
			{
				Switch(_beatTrack, new AudioClip { name = "beat" + i, length = 8 }),
				Switch(_eyesTrack, i < 2 ? sharedEyes : new AudioClip { name = "eyes2", length = 8 }),
				Switch(_transitionTrack, transition),
			};
			bundle.starPattern01 = Asset<SongProgressionEffectObject>();
			bundle.starPattern01.progressionEffectPatterns = new[] { new BeatProgressionEffect() };
			Fill(bundle.starPattern01.progressionEffectPatterns[0]);
			return bundle;
		}).ToArray();

		BasementSongSequencer.TrackSwitcher switcher = _seq.trackSwitcher;
		switcher.trackBundles = _bundles;
		switcher.audioMixer = _mixer;
		// Its ends are the values J39 checks on MasterLowpass: 500 before waking, 22000 a second
		// after.
		switcher.introLowpassCurve = Line(0, 500, 1, 22000);
		// The brain instrument is the one that switches bundles, and its spin length (0.25 s) sets
		// how long a switch takes.
		switcher.spinSwitch = _brain;
		switcher.transitionTrackObject = _transitionTrack;
	}

	/// <summary>Two cave holes, one ghost and two foreground dancers along a line below the monster.</summary>
	void BuildSprites()
	{
		_sprites = _room.spriteManager = Part<BasementSpriteManager>(_room.transform);
		_sprites.caveHoleSingerPrefab = SpritePrefab<TouchSpriteCave>("Singer");
		_sprites.ghostPrefab = SpritePrefab<TouchSpriteGhost>("Ghost");
		_sprites.foregroundSquarePrefab = SpritePrefab<TouchSpriteForegroundSquare>("Dancer");
		_sprites.foregroundSquarePrefab02 = SpritePrefab<TouchSpriteForegroundSquare>("Dancer02");
		_sprites.caveHoles = new[] { -8f, 8f }.Select((x, i) =>
		{
			// The holes sit at (-8, -4) and (8, -4), where J43 expects each singer to show. Their
			// hidden target is at y -20, and before the eye is held the test finds the singer
			// below y -10.
			CaveHole hole = Part<CaveHole>(_sprites.transform, "Hole", new Vector3(x, -4, 0));
			hole.transformRef = hole.transform;
			hole.hiddenTargetPosition = new Vector3(0, -20, 0);
			hole.startVariationIndex = i;
			return hole;
		}).ToArray();
		GhostSpawnPosition ghost = Part<GhostSpawnPosition>(_sprites.transform, "GhostSpawn", new Vector3(-8, 4, 0));
		ghost.transformRef = ghost.transform;
		_sprites.ghostSpawns = new[] { ghost };
		PlaygroundSpline line = Part<PlaygroundSpline>(_sprites.transform, "Line");
		// Four points on y = -5 from x = -6 to 6, below the monster box. Ghosts and dancers share
		// this one line.
		line.points = new List<Vector3> { new Vector3(-6, -5, 0), new Vector3(-2, -5, 0), new Vector3(2, -5, 0), new Vector3(6, -5, 0) };
		_sprites.ghostSpawnSpline = _sprites.foregroundSquaresSpawnSpline = line;
		_sprites.foregroundSquareCount = 2;
		// One curve array is reused for every animation-curve field of the manager.
		AnimationCurve[] one = { Line(0, 0, 1, 1) };
		_sprites.caveSingerAppearAnimationCurve = _sprites.beatAnimationCurves = _sprites.caveSingerDisappearAnimationCurves = one;
		_sprites.caveSingerAppearScaleAnimationCurves = _sprites.caveSingerAppearRotationAnimationCurves = _sprites.ghostFlyAnimationCurves = one;
		_sprites.caveSingersAppearTime = _sprites.caveSingersDisappearTime = new Vector2(0.2f, 0.2f);
		_sprites.caveSingerBodyVariations = new[] { SpriteBodyVariation.SpriteVoiceVariation.Voice01, SpriteBodyVariation.SpriteVoiceVariation.Voice02 }
			.Select(voice => new SpriteBodyVariation { voiceVariation = voice }).ToArray();

		SpriteMusicController music = _sprites.spriteMusicController;
		music.beatInstrument = _beatTrack;
		music.pitchInstrument = _masterTrack;
		// The left eye calls the cave singers (J43 holds it at (-2, 2)), the right eye the ghosts,
		// and the ears the two dancers. The rainbow test drags both eyes and then both ears.
		music.caveElfInstrument = _leftEye;
		music.ghostInstrument = _rightEye;
		music.foregroundDancerInstrument = _leftEar;
		music.foregroundDancerInstrument02 = _rightEar;
		music.caveElfBoneController = _leftEye.boneController;
		music.ghostBoneController = _rightEye.boneController;
		music.foregroundDancerBoneController = _leftEar.boneController;
		music.foregroundDancerBoneController02 = _rightEar.boneController;
		music.foregroundDancerSplineTime = Part<AutoIncrementSplineTime>(_sprites.transform);
		music.ghostSplineTime = Part<AutoIncrementSplineTime>(_sprites.transform);
		music.foregroundDancerSplineTime.spline = music.ghostSplineTime.spline = line;
	}

	/// <summary>Wakes the scene and the game root that holds the room, then runs the level's fade-in.</summary>
	void StartBasement()
	{
		Wake(_scene, _room, _cam, _scene.GetComponentInChildren<SceneGUI>(true));
		Run(0.6f);
	}

	// ---- fingers ----

	static void Run(float seconds)
	{
		EngineHost.RunSeconds(seconds, Dt);
	}

	Vector2 ScreenOf(Vector3 world)
	{
		// Tests give world points and the camera converts them, so a point's screen position
		// depends on where the camera is. While the wake-up camera move runs, the same world point
		// maps elsewhere.
		return _cam.WorldToScreenPoint(world);
	}

	/// <summary>One frame with every finger that is down; the lifted one, if any, ends there.</summary>
	void Step(int lifted = -1)
	{
		// No Began phase is ever sent: a new finger first appears as Moved. The lifted finger gets
		// exactly one Ended frame, and fingers absent from the map send nothing.
		EngineHost.SetTouches(_fingers.Select(f => Finger(f.Value, f.Key == lifted ? TouchPhase.Ended : TouchPhase.Moved, f.Key)).ToArray());
		EngineHost.Frame(Dt);
	}

	/// <summary>Puts a finger down (or moves it) at a world point; it stays down until lifted.</summary>
	void Finger(int id, Vector3 world, int frames = 1)
	{
		// Moving an id that is already down only changes its point; the finger is not lifted in
		// between.
		_fingers[id] = ScreenOf(world);
		for (int i = 0; i < frames; i++)
		{
			Step();
		}
	}

	/// <summary>Lifts a finger where it is, or after a last move to a world point (a flick).</summary>
	void Lift(int id, Vector3? at = null)
	{
		// With at, the Ended frame also jumps to the new point, which gives the sudden last move a
		// flick needs. Without it, the point stays as it was.
		_fingers[id] = at.HasValue ? ScreenOf(at.Value) : _fingers[id];
		Step(id);
		// Removed only after its Ended frame has been sent.
		_fingers.Remove(id);
	}

	/// <summary>Moves a finger that is down to a world point over the given frames.</summary>
	void Slide(int id, Vector3 to, int frames = 6)
	{
		Vector2 from = _fingers[id];
		Vector2 end = ScreenOf(to);
		for (int i = 1; i <= frames; i++)
		{
			// Straight steps in screen space that reach the end on the last frame; with 6 frames
			// the finger covers a sixth of the way each frame.
			_fingers[id] = Vector2.Lerp(from, end, i / (float)frames);
			Step();
		}
	}

	/// <summary>Press, hold for the given frames, lift.</summary>
	void Poke(Vector3 world, int holdFrames = 2, int id = 0)
	{
		// Down for 1 + holdFrames frames, then one Ended frame: Poke(p, 2) holds for 3 frames and
		// ends on the 4th.
		Finger(id, world, 1 + holdFrames);
		Lift(id);
	}

	/// <summary>Pokes the monster beside its face parts and waits for the camera move to end.</summary>
	void WakeUp()
	{
		// (3, -1) is inside the monster box but outside every face part's box (the right ear spans
		// x 3.5 to 4.5, the right mouth side x 1.3 to 1.7).
		Poke(new Vector3(3, -1, 0), 1);
		// Covers the one-second camera, tint and lowpass moves that J39 times.
		Run(1.2f);
	}

	/// <summary>Presses the device's back key for one frame.</summary>
	static void Back()
	{
		// Pressed for one frame and then released, so later frames do not press again.
		EngineHost.SetKey(KeyCode.Escape, true);
		EngineHost.Frame(Dt);
		EngineHost.SetKey(KeyCode.Escape, false);
	}

	/// <summary>Opens the top of the head with finger 0 and puts finger 1 on the brain.</summary>
	void OpenHeadAndHoldBrain()
	{
		Finger(0, new Vector3(0, 3.8f, 0), 2);
		// Finger 0 opens the head by sliding from the top head (y 3.8) up to the brain at y 5, and
		// stays down afterwards.
		Slide(0, new Vector3(0, 5, 0));
		Finger(1, new Vector3(0, 5, 0), 2);
	}

	/// <summary>A count from the basement's feature report sent on leaving.</summary>
	int Count(string feature)
	{
		// Single fails unless exactly one report line exists, so leaving twice or never breaks
		// Count. The pattern needs a space before the name, so "Mouth=2" in " Nose=1 Mouth=2"
		// gives 2, and a missing name makes int.Parse throw.
		string report = _log.ToString().Split('\n').Single(line => line.StartsWith("[Analytics] Basemenet Features"));
		return int.Parse(Regex.Match(report, " " + feature + "=(\\d+)").Groups[1].Value);
	}

	bool Sounding(SABase sound)
	{
		// Matches on the sound's first clip only, across every AudioSource in the scene.
		return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip == sound.Clips[0]);
	}

	float Mixer(string name)
	{
		_mixer.GetFloat(name, out float value);
		return value;
	}

	[Fact]
	public void J39_PokingTheSleepingMonsterWakesItUp()
	{
		BuildBasement();
		StartBasement();
		Material skin = _monster.monsterRendering.skinMaterialVertex;
		int progress = Shader.PropertyToID("_Progress");
		// Before waking, the lowpass sits at the start of the intro curve.
		Assert.Equal(500f, Mixer("MasterLowpass"));

		// Beside the monster: its wake-up collider is missed.
		Poke(new Vector3(9, 5, 0));
		Assert.False(_monster.monsterInteraction.instrumentsAreActive);

		// Held for two frames: the wake-up is checked before the lift.
		Finger(0, new Vector3(3, -1, 0), 2);
		Assert.True(_monster.monsterInteraction.instrumentsAreActive);
		Assert.Equal(1, Tracking.OnMonsterWakeUp);
		Assert.True(Sounding(_hub.wakeupScream));
		Lift(0);
		// Camera move, tint fade and lowpass sweep each take a second.
		Run(0.5f);
		// Half way through the -12 to -10 move, so z is near -11.
		Assert.InRange(_cam.transform.position.z, -11.5f, -10.5f);
		Assert.InRange(skin.GetFloat(progress), 0.3f, 0.7f);
		Assert.InRange(Mixer("MasterLowpass"), 6000f, 16000f);
		// This brings the total past one second, so every move has ended.
		Run(0.6f);
		Assert.Equal(new Vector3(0, 0, -10), _cam.transform.position);
		Assert.Equal(0f, skin.GetFloat(progress));
		Assert.Equal(22000f, Mixer("MasterLowpass"));
	}

	[Fact]
	public void J40_PullingAnEyeOutPlaysItsTrackAndReleasingSnapsItBack()
	{
		BuildBasement();
		StartBasement();
		WakeUp();
		// The lid bone is found through its enum value, which is its index in _bones.
		GameObject lid = _bones[(int)_leftEye.eyeLidContent[0]].gameObject;
		Finger(0, new Vector3(-2, 2, 0), 2);
		// A drag 1.5 units left of the socket over 8 frames pops the eye out. The left eye's
		// volume value then drives the eye track.
		Slide(0, new Vector3(-3.5f, 2, 0), 8);
		Assert.True(_leftEye.HasPoppedOut());
		Assert.True(Sounding(_hub.eyePopOut));
		Assert.False(lid.activeSelf);
		Assert.InRange(_eyesTrack.audioSource.volume, 0.8f, 1f);

		// Released, it is pulled back inside its clamp and snaps into the socket.
		Lift(0);
		Run(0.5f);
		Assert.False(_leftEye.HasPoppedOut());
		Assert.True(Sounding(_hub.eyeSnapBack));
		Assert.True(lid.activeSelf);
		Assert.True(Achievements.IsAchievementCompleted(Achievements.AchievementsList.eyballSound));
		// Leaving writes the feature report; one pop counts once.
		Back();
		Assert.Equal(1, Count("Eyes"));
	}

	[Fact]
	public void NosePadAndLipDriveTheirMixerValuesAndFace()
	{
		BuildBasement();
		StartBasement();
		WakeUp();
		// Nose: flange fades in while held, plus a little for the drag; it drops on release.
		Finger(0, new Vector3(0, 0.5f, 0), 10);
		Slide(0, new Vector3(1, 1.5f, 0));
		Assert.InRange(Mixer("FlangeDepth"), 0.9f, 1.2f);
		Assert.True(Quaternion.Angle(Quaternion.identity, _bones[1].localRotation) > 0.1f);
		Lift(0);
		// One frame after the lift, the flange is already back at 0.
		EngineHost.Frame(Dt);
		Assert.Equal(0f, Mixer("FlangeDepth"));
		Assert.True(Sounding(_hub.noseSnapBack));

		// Touch pad: the lowpass track fades in over its half second and back out.
		Finger(0, new Vector3(-3.5f, -3, 0), 17);
		Assert.Equal(22000f, Mixer("MasterLowpassAdvanced"));
		Lift(0);
		Run(0.6f);
		Assert.Equal(0f, Mixer("MasterLowpassAdvanced"));

		// Top lip: the drag bends its blend shape and plays the mouth loop.
		Finger(0, new Vector3(0, -1, 0), 2);
		Slide(0, new Vector3(0.8f, -1, 0));
		Assert.InRange(_room.boneControlManager.faceRenderer.GetBlendShapeWeight((int)BoneControllerObject.BlendShapeType.MouthPucker), 10f, 100f);
		Assert.True(Sounding(_hub.mouthDraggingLoop));
		Lift(0);
		Back();
		Assert.Equal(1, Count("Nose"));
		// The pad and the lip both count as mouth touches.
		Assert.Equal(2, Count("Mouth"));
	}

	/// <summary>Beside the ear; nearer a tooth than the ear; too far from the ear.</summary>
	[Theory]
	[InlineData(-3f, 1f, true)]
	[InlineData(-2f, -0.5f, false)]
	[InlineData(-9f, 1f, false)]
	public void APartTakingTouchesNearbyYieldsToCloserTeethAndFarTouches(float x, float y, bool taken)
	{
		BuildBasement();
		// Set before StartBasement, so the ear starts with distance pickup on.
		_leftEar.receiveTouchByDistance = true;
		_monster.monsterInteraction.maxTouchDistance = 0.2f;
		StartBasement();
		WakeUp();
		Finger(0, new Vector3(x, y, 0), 2);
		Assert.Equal(taken, _leftEar.touch != null);
	}

	[Fact]
	public void J41_HoldingAToothPlaysItsNote()
	{
		BuildBasement();
		StartBasement();
		WakeUp();
		AudioSource[] notes = _seq.GetComponents<AudioSource>().Where(a => a.clip != null && a.clip.name.StartsWith("note")).ToArray();
		Vector3 tooth0 = new Vector3(-0.4f, -1.55f, 0);
		// Before SwitchTeeth the teeth are not yet playable, so a poke sounds no note.
		Poke(tooth0, 3);
		Assert.DoesNotContain(notes, note => note.isPlaying);

		// The event of the wake-up animation that shows the playable teeth.
		_startTeeth.SwitchTeeth();
		Finger(0, tooth0, 6);
		Assert.True(notes[0].isPlaying);
		Assert.Equal(1f, notes[0].volume);
		Assert.True(Quaternion.Angle(Quaternion.identity, _teeth.playableTeeth[0].toothTransform.localRotation) > 5f);
		Assert.True(_room.teethMusicalParticles.isPlaying);

		// Sliding on to the next tooth plays it; the first fades out in a quarter second.
		Slide(0, new Vector3(0.4f, -1.55f, 0), 3);
		Run(0.3f);
		Assert.False(notes[0].isPlaying);
		Assert.True(notes[1].isPlaying);
		Lift(0);
		Run(0.5f);
		Assert.False(notes[1].isPlaying);
		// Compared to 2 decimal places: the tooth has rotated back to rest.
		Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, _teeth.playableTeeth[1].toothTransform.localRotation), 2);
		Back();
		// A held tooth is counted once, not every frame.
		Assert.Equal(1, Count("Teeth"));
	}

	[Fact]
	public void J42_FlickingTheBrainSwitchesToTheNextTrackBundle()
	{
		BuildBasement();
		StartBasement();
		WakeUp();
		// With the head closed the brain takes no touch.
		Poke(new Vector3(0, 5, 0), 2, 1);
		Assert.False(_brain.IsSpinning());

		OpenHeadAndHoldBrain();
		// Turning the brain slows the song; a flick to the left spins it towards the next bundle.
		Slide(1, new Vector3(1, 5, 0), 4);
		Assert.InRange(Mixer("MasterPitch"), 0.8f, 0.95f);
		// From x = 1 to x = -1 on the Ended frame: a two-unit jump to the left is the flick.
		Lift(1, new Vector3(-1, 5, 0));
		Lift(0);
		Assert.True(_brain.IsSpinning());
		Assert.True(_transitionTrack.audioVolume > 0f);
		Assert.Equal("beat0", _beatTrack.audioSource.clip.name);

		// 0.3 s is past the brain's 0.25 s spinTimeLength, so the switch has finished.
		Run(0.3f);
		Assert.Equal(1, _seq.GetCurrentTrack());
		Assert.Equal("beat1", _beatTrack.audioSource.clip.name);
		Assert.True(_beatTrack.audioSource.isPlaying);
		// The old beat clip is unloaded; the eye clip both bundles use stays.
		Assert.Equal(AudioDataLoadState.Unloaded, _bundles[0].trackSwitcherObjects[0].switchClip.loadState);
		Assert.Equal(AudioDataLoadState.Loaded, _bundles[0].trackSwitcherObjects[1].switchClip.loadState);
		Assert.True(Achievements.IsAchievementCompleted(Achievements.AchievementsList.trackSwitch));
		Assert.True(_brain.canSpin);
		// The transition clip has faded out by now.
		Run(1f);
		Assert.Equal(0f, _transitionTrack.audioVolume, 3);
		Back();
		Assert.Equal(1, Count("Brain Switch"));
		Assert.Equal(1, Count("Brain Music Speed"));
	}

	[Theory]
	[InlineData(0f, 1)]
	[InlineData(1f, 2)]
	public void ATapSpinsForwardAndAFlickToTheRightBackwardsAroundTheBundles(float flickX, int bundle)
	{
		BuildBasement();
		StartBasement();
		WakeUp();
		OpenHeadAndHoldBrain();
		// With flickX 0 the finger ends where it was pressed, which is a tap, and moves forward to
		// bundle 1. With 1 it moves right, backwards from bundle 0, and wraps to the last of the
		// three, bundle 2.
		Lift(1, new Vector3(flickX, 5, 0));
		Lift(0);
		Run(0.5f);
		Assert.Equal(bundle, _seq.GetCurrentTrack());
		Assert.Equal("beat" + bundle, _beatTrack.audioSource.clip.name);
	}

	[Fact]
	public void TheSongTakesOverWhereTheMusicPlayerWas()
	{
		// The song of the level before, still playing on the persistent music player.
		MusicPlayer player = Part<MusicPlayer>(null);
		// The player gets a mixer of its own, apart from the basement's _mixer.
		player.audioMixer = new AudioMixer();
		EngineHost.Frame(Dt);
		player.SetMusicTrack(new AudioClip { name = "elevator", length = 20 }, true);
		Run(3f);
		BuildBasement();
		StartBasement();
		Assert.False(player.IsPlaying());
		// The tracks start at the player's 3 s, plus up to 0.7 s for StartBasement's 0.6 s run.
		Assert.InRange(_beatTrack.audioSource.time, 3f, 3.7f);
		Assert.InRange(_eyesTrack.audioSource.time, 3f, 3.7f);
	}

	[Fact]
	public void ASpinEndingDuringTheLevelFadeDoesNotSwitchTheSong()
	{
		BuildBasement();
		StartBasement();
		WakeUp();
		OpenHeadAndHoldBrain();
		// Lifted without a move, which is a tap, so the brain starts spinning.
		Lift(1);
		Assert.True(_brain.IsSpinning());
		// The spin stops while the level fades out, before the next level loads.
		Back();
		// 8 frames (0.27 s), longer than the 0.25 s spin.
		EngineHost.RunSeconds(8 * Dt, Dt);
		Assert.False(_brain.IsSpinning());
		Assert.Equal("beat0", _beatTrack.audioSource.clip.name);
		Assert.False(Achievements.IsAchievementCompleted(Achievements.AchievementsList.trackSwitch));
	}

	[Fact]
	public void J43_HoldingAnEyeCallsTheCaveSingersAndATapPokesOneAway()
	{
		BuildBasement();
		StartBasement();
		WakeUp();
		TouchSpriteCave tapped = _sprites.caveHoleTouchSprites[0];
		TouchSpriteCave held = _sprites.caveHoleTouchSprites[1];
		Assert.True(tapped.spriteBodyRef.transform.position.y < -10f);
		Finger(0, new Vector3(-2, 2, 0), 2);
		// 0.4 s brings the first singer up to its hole.
		Run(0.4f);
		Assert.Equal(new Vector3(-8, -4, 0), tapped.spriteBodyRef.transform.position);

		// A short tap sings and pokes the singer back into its hole; a long hold leaves it.
		Finger(1, tapped.spriteBodyRef.transform.position, 2);
		Assert.NotNull(tapped.touchRef);
		Assert.True(Sounding(_hub.caveSpriteVoiceFemale));
		Lift(1);
		Run(0.1f);
		Assert.True(tapped.spriteBodyRef.transform.position.y < -4.5f);

		Finger(1, held.spriteBodyRef.transform.position, 12);
		Lift(1);
		Run(0.1f);
		Assert.Equal(new Vector3(8, -4, 0), held.spriteBodyRef.transform.position);
	}

	[Fact]
	public void GhostRainbowNeedsBothEyesAndThenBothEarsDragged()
	{
		BuildBasement();
		StartBasement();
		WakeUp();
		Material ghosts = _sprites.spriteMusicController.ghostMatInstance;
		int alpha = Shader.PropertyToID("_Alpha");
		// Two fingers pop both eyes at once, and the ghosts' alpha rises.
		Finger(0, new Vector3(-2, 2, 0), 2);
		Finger(1, new Vector3(2, 2, 0), 2);
		Slide(0, new Vector3(-3.5f, 2, 0));
		Slide(1, new Vector3(3.5f, 2, 0));
		Assert.True(ghosts.GetFloat(alpha) > 0f);
		Lift(0);
		Lift(1);
		Assert.False(Achievements.IsAchievementCompleted(Achievements.AchievementsList.ghostRainbow));

		// One ear alone is not enough.
		Finger(0, new Vector3(-4, 1, 0), 2);
		Slide(0, new Vector3(-5.5f, 1, 0));
		Lift(0);
		Assert.False(Achievements.IsAchievementCompleted(Achievements.AchievementsList.ghostRainbow));
		Finger(0, new Vector3(-4, 1, 0), 2);
		// Both ears are dragged outward together with two fingers.
		Finger(1, new Vector3(4, 1, 0), 2);
		Slide(0, new Vector3(-5.5f, 1, 0));
		Slide(1, new Vector3(5.5f, 1, 0));
		Assert.True(Achievements.IsAchievementCompleted(Achievements.AchievementsList.ghostRainbow));
	}

	[Fact]
	public void J44_LeavingHaltsTheSongAndFadesTheTintBack()
	{
		BuildBasement();
		StartBasement();
		WakeUp();
		Material skin = _monster.monsterRendering.skinMaterialVertex;
		// A second press during the fade-out is ignored; the values move for eight frames.
		Back();
		Back();
		EngineHost.RunSeconds(6 * Dt, Dt);
		// Two Back frames and 6 more make 8 frames, 0.267 s. Progress is 0.267 / 0.5 = 0.533,
		// volume is -0.1 - 80 × 0.267 = -21.43, lowpass is 22000 - 66000 × 0.267 = 4400, and pitch
		// is 1 - 0.267 = 0.733.
		Assert.Equal(8 * Dt / 0.5f, skin.GetFloat(Shader.PropertyToID("_Progress")), 3);
		Assert.Equal(-0.1f - 80f * 8 * Dt, Mixer("MasterVolume"), 3);
		Assert.Equal(22000f - 66000f * 8 * Dt, Mixer("MasterLowpass"), 1);
		Assert.Equal(1f - 8 * Dt, Mixer("MasterPitch"), 3);
		Assert.Equal(1, Count("Monster Wakes Up"));
	}
}
