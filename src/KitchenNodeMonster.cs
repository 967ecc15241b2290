/*
 * Runs one slime node creature in a 2D physics kitchen and the group record that clusters several
 * nodes together. Each node caches its components in Init, then Setup builds its state, takes a
 * tentacle and registers with the node manager, and LateSetup applies its shape. Tick scans nearby
 * toys, points the active tentacle at the best one, and tracks suction and pulling, with the
 * vacuum calling Suction every frame. Suction, pull and grab events are broadcast to the
 * sub-components, and SuctionInfo and PulledInfo are the mutable records handed to them.
 * Collisions drive the face, the particles, camera shake and impact sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Nodes joined into one cluster. Members get a back-reference through SetGroup, and the group
/// keeps a running mass total.
/// </summary>
[Serializable]
public class KitchenNodeMonsterGroup
{
	/// <summary>
	/// Sum of the masses of members whose gravity scale was above zero at the time they were added
	/// or removed. Light nodes read it every tick to scale their gravity.
	/// </summary>
	[NonSerialized]
	public float liftingWeight;

	/// <summary>
	/// Compared against Unity instance IDs in ShouldHaveHighlight.
	/// </summary>
	[NonSerialized]
	public int highlightedNodeID;

	public List<KitchenNodeMonster> monsterNodes = new List<KitchenNodeMonster>();

	/// <summary>
	/// Duplicates are ignored, so the mass is counted once per node. SetGroup also passes the group
	/// on to the node's toy and tentacles.
	/// </summary>
	public void Add(KitchenNodeMonster monsterNode)
	{
		if (!monsterNodes.Contains(monsterNode))
		{
			monsterNodes.Add(monsterNode);
			monsterNode.SetGroup(this);
			if (monsterNode._rigidbody != null && monsterNode._rigidbody.gravityScale > 0f)
			{
				liftingWeight += monsterNode._rigidbody.mass;
			}
		}
	}

	public void Remove(KitchenNodeMonster monsterNode)
	{
		if (monsterNodes.Contains(monsterNode))
		{
			monsterNodes.Remove(monsterNode);
			if (monsterNode._rigidbody.gravityScale > 0f)
			{
				liftingWeight -= monsterNode._rigidbody.mass;
			}
		}
	}

	/// <summary>
	/// True as soon as any member reports touch, whether it is dragged or has a touched tentacle.
	/// An empty group gives false.
	/// </summary>
	public bool HasTouch()
	{
		for (int i = 0; i < monsterNodes.Count; i++)
		{
			if (monsterNodes[i].HasTouch())
			{
				return true;
			}
		}
		return false;
	}

	public bool Contains(KitchenNodeMonster node)
	{
		for (int i = 0; i < monsterNodes.Count; i++)
		{
			if (monsterNodes[i] == node)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A group of exactly one node always highlights it. Any other size, including empty,
	/// highlights only the node whose instance ID matches highlightedNodeID.
	/// </summary>
	public bool ShouldHaveHighlight(KitchenNodeMonster node)
	{
		if (monsterNodes.Count != 1)
		{
			return node.GetInstanceID() == highlightedNodeID;
		}
		return true;
	}
}
/// <summary>
/// The call order Init, Setup, LateSetup matters: Setup reads body, voice and the rigidbody that
/// Init caches, and LateSetup needs the tentacles Setup creates.
/// </summary>
public class KitchenNodeMonster : Monster, IInterestedInTouch, IDraggable, IDraggableExtraControl, ISuctionable
{
	public enum NodePersonality
	{
		Normal,
		Sad,
		SuperHappy,
		Thoughtful,
		Sleepy
	}

	/// <summary>
	/// Static counter shared by every node and advanced once per Setup. It only feeds nodeNoteID.
	/// </summary>
	public static int nodeId = -1;

	[NonSerialized]
	[Header("Refs")]
	public Rigidbody2D _rigidbody;

	[NonSerialized]
	public Collider2D _collider;

	[NonSerialized]
	public TargetJoint2D _dragJoint;

	[NonSerialized]
	public FrictionJoint2D _stickyJoint;

	[NonSerialized]
	public ShadowManager.Shadow shadow;

	[NonSerialized]
	public KitchenNodeMonsterGroup group;

	public bool ignoreOutsideRendering;

	public NodeShapeEnum nodeShape;

	private KitchenTentaclesManager _tentaclesManager;

	private KitchenNodeMonsterManager _nodeManager;

	private KitchenToysManager _toyManager;

	private KitchenToy _targetToy;

	private bool _toyHasTouch;

	private KitchenToy _toy;

	private KitchenMonsterTentacle _activeTentacle;

	private KitchenMonsterTentacle _pulledTentacle;

	private float _pullingTime;

	private Renderer[] _renderers;

	private StickyParticles _stickyParticles;

	private ParticleSystem _splatParticleSystem;

	/// <summary>
	/// Stays null until Setup fills it from the base components list, which is why most broadcast
	/// methods check for null.
	/// </summary>
	[Header("Components")]
	private List<KitchenMonsterSubComponent> _monsterSubcomponents;

	public KitchenMonsterAnimator faceAnimator;

	public KitchenMonsterBody body;

	public KitchenMonsterVoice voice;

	public KitchenMonsterLookAt lookAt;

	public KitchenMonsterDrag dragger;

	public KitchenMonsterSticker sticker;

	public KitchenMonsterRenderer monsterRenderer;

	public KitchenNodeMonsterShapeChanger shapeChanger;

	[Header("Config")]
	public Color color;

	public Color lightColor;

	public AnimationCurve liftingWeightCurve;

	public AnimationCurve beadingCurve;

	public float beadedFactor { get; private set; }

	[Header("Personality")]
	public NodePersonality nodePersonality;

	public bool hasLineEyes;

	public bool isOneEyed;

	public bool isMouthless;

	[Header("Sounds")]
	public AnimationCurve velocityToSound;

	public float[] velocityToSoundThresholds;

	[NonSerialized]
	public int nodeNoteID;

	[NonSerialized]
	public List<KitchenMonsterTentacle> tentacles;

	[NonSerialized]
	private KitchenMonsterVoiceCharacteristic _voiceCharacteristic;

	private const float MAX_TENTACLES = 5f;

	private float _tentacleOffset;

	/// <summary>
	/// One overlap buffer shared by all nodes. Physics2D.OverlapCircle writes at most 20 hits into
	/// it, and any further hits are dropped.
	/// </summary>
	private static Collider2D[] _nearbyObjects;

	private static ContactFilter2D _contactFilter;

	private SuctionInfo _suctionInfo;

	/// <summary>
	/// Set by Suction and cleared at the end of each Tick's grab update, so it only stays true
	/// while Suction keeps being called each frame.
	/// </summary>
	private bool _isSuctioning;

	private float _suctionDuration;

	private PulledInfo _pulledInfo;

	private bool _isPulling;

	private float _pullDuration;

	private float _originalGravityScale;

	/// <summary>
	/// A value of -1 means the beading animation is idle. Values from 0 up to 1 are progress,
	/// started by a collision and advanced in Tick.
	/// </summary>
	private float _beadingAnimationLerp = -1f;

	/// <summary>
	/// Holds a single element, so GetContacts fills it with only the first contact point of a
	/// collision.
	/// </summary>
	private ContactPoint2D[] _collisionContacts = new ContactPoint2D[1];

	private bool _isAtBigMonster;

	/// <summary>
	/// Re-registers with the manager when the node is re-enabled. _nodeManager is only set in
	/// Setup, so this does nothing before Setup has run.
	/// </summary>
	public void OnEnable()
	{
		if (_nodeManager != null && !ignoreOutsideRendering)
		{
			_nodeManager.Add(this);
		}
	}

	/// <summary>
	/// Only caches components and sub-components. Setup depends on body, voice and _rigidbody being
	/// set here.
	/// </summary>
	public override void Init()
	{
		_collider = GetComponentInChildren<Collider2D>();
		_rigidbody = GetComponentInChildren<Rigidbody2D>();
		_dragJoint = GetComponentInChildren<TargetJoint2D>();
		_stickyJoint = GetComponent<FrictionJoint2D>();
		InitSubComponent(ref body);
		InitSubComponent(ref voice);
		InitSubComponent(ref lookAt);
		InitSubComponent(ref dragger);
		InitSubComponent(ref sticker);
		InitSubComponent(ref monsterRenderer);
		InitSubComponent(ref shapeChanger);
		InitSubComponent(ref faceAnimator);
	}

	public override void Setup()
	{
		_suctionInfo = new SuctionInfo();
		_suctionDuration = body.suctionSizeCurve.Duration();
		_pulledInfo = new PulledInfo();
		// Seconds a tentacle must be pulled past 1.3 before its toy is torn free in Tick.
		_pullDuration = 0.5f;
		_originalGravityScale = _rigidbody.gravityScale;
		_voiceCharacteristic = AudioHub.kitchen.GetVoiceOfType(voice.voiceType);
		_monsterSubcomponents = new List<KitchenMonsterSubComponent>();
		for (int i = 0; i < components.Count; i++)
		{
			KitchenMonsterSubComponent kitchenMonsterSubComponent = components[i] as KitchenMonsterSubComponent;
			if (kitchenMonsterSubComponent != null)
			{
				_monsterSubcomponents.Add(kitchenMonsterSubComponent);
			}
		}
		// Nodes cycle through four notes in Setup order: the first node gets 0 % 4 = 0 and the
		// sixth gets 5 % 4 = 1. Heavy and Light shapes override this with -2 and 8, which shift
		// the pitch of drag and impact sounds.
		nodeId++;
		nodeNoteID = nodeId % 4;
		if (nodeShape == NodeShapeEnum.Heavy)
		{
			nodeNoteID = -2;
		}
		else if (nodeShape == NodeShapeEnum.Light)
		{
			nodeNoteID = 8;
		}
		_renderers = GetComponentsInChildren<Renderer>();
		SetShadow();
		Kitchen kitchenRoom = RootBehaviour<Game>.Instance.kitchenRoom;
		_stickyParticles = kitchenRoom.stickyParticles;
		_splatParticleSystem = kitchenRoom.slimeSplatParticles;
		_tentaclesManager = kitchenRoom.tentaclesManager;
		tentacles = new List<KitchenMonsterTentacle>();
		_tentacleOffset = UnityEngine.Random.Range(0f, 360f);
		monsterRenderer.RegisterRenderers(base.transform);
		AddTentacle();
		_nodeManager = kitchenRoom.nodesManager;
		// The buffer is static, so only the first node to run Setup allocates it.
		if (_nearbyObjects == null || _nearbyObjects.Length == 0)
		{
			_nearbyObjects = new Collider2D[20];
		}
		_toyManager = RootBehaviour<Game>.Instance.kitchenRoom.toysManager;
		_toy = GetComponent<KitchenToy>();
		_toy.node = this;
		if (!ignoreOutsideRendering)
		{
			_nodeManager.Add(this);
		}
		// Also static, so every Setup rebuilds the same filter from the draggable layer mask.
		_contactFilter = default(ContactFilter2D);
		_contactFilter.SetLayerMask(kitchenRoom.touchController.draggableLayerMask);
	}

	public override void LateSetup()
	{
		OnShapeChange();
	}

	/// <summary>
	/// Runs again after a shape change, because the shape can change the rigidbody's gravity scale.
	/// The current value is taken as the new base for the Light-shape scaling in Tick.
	/// </summary>
	public void OnShapeChange()
	{
		_originalGravityScale = _rigidbody.gravityScale;
		body.OnShapeChange();
		faceAnimator.OnShapeChange();
		monsterRenderer.SetColor(color, lightColor);
		for (int i = 0; i < tentacles.Count; i++)
		{
			tentacles[i].SetMaterial(_tentaclesManager.GetSharedMaterial(nodeShape));
		}
		if (_toy != null)
		{
			_toy.OnShapeChange();
		}
	}

	/// <summary>
	/// Keeps the group reference the same on the node, its toy and every tentacle. tentacles is
	/// null before Setup, hence the check.
	/// </summary>
	public void SetGroup(KitchenNodeMonsterGroup group)
	{
		this.group = group;
		_toy.group = group;
		if (tentacles != null)
		{
			for (int i = 0; i < tentacles.Count; i++)
			{
				tentacles[i].SetGroup(group);
			}
		}
	}

	/// <summary>
	/// Reuses the first tentacle that is not holding anything. Only when all of them are busy does
	/// it take a new one from the manager, parent it under the body renderer's parent and set it
	/// 0.1 lower on z.
	/// </summary>
	public void AddTentacle()
	{
		_activeTentacle = null;
		for (int i = 0; i < tentacles.Count; i++)
		{
			if (!tentacles[i].IsGrabbingObject())
			{
				_activeTentacle = tentacles[i];
				break;
			}
		}
		if (_activeTentacle == null)
		{
			KitchenMonsterTentacle tentacle = _tentaclesManager.GetTentacle();
			tentacle.node = this;
			tentacle.SetMaterial(_tentaclesManager.GetSharedMaterial(nodeShape));
			Transform tentacleTransform = tentacle.transform;
			tentacles.Add(tentacle);
			Transform parent = body.targetRenderer.transform.parent;
			tentacleTransform.transform.parent = parent;
			Vector3 position = parent.position;
			position.z -= 0.1f;
			// The new tentacles spread by 72 degrees each around a random start angle: the first
			// (Count 1) is at offset + 0, the second at offset + 72, the third at offset + 144.
			Quaternion rotation = Quaternion.AngleAxis(90f, Vector3.up) * tentacleTransform.rotation * Quaternion.AngleAxis(_tentacleOffset + Mathf.LerpUnclamped(0f, 360f, (tentacles.Count - 1f) / 5f), Vector3.right);
			tentacleTransform.SetPositionAndRotation(position, rotation);
			tentacleTransform.localScale = Vector3.one;
			_activeTentacle = tentacle;
		}
	}

	public void LoadTentacleTo(KitchenToy toy)
	{
		ConnectNodeToToy(toy, false);
	}

	private void ConnectNodeToToy(KitchenToy toy, bool animate = true)
	{
		_nodeManager.Combine(this, toy, animate);
	}

	public KitchenMonsterTentacle GetTentacle()
	{
		return _activeTentacle;
	}

	public KitchenToy GetToy()
	{
		return _toy;
	}

	public KitchenMonsterTentacle GetTentacle(KitchenToy toy)
	{
		Transform toyTransform = toy.transform;
		for (int i = 0; i < tentacles.Count; i++)
		{
			if (tentacles[i].IsGrabbingObject(toyTransform))
			{
				return tentacles[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Rejects null, this node's own toy, a node toy that is being touched, and anything the node
	/// manager refuses. Everything left must also report that it can be grabbed.
	/// </summary>
	private bool IsValidToy(KitchenToy toy)
	{
		if (toy == null || toy.gameObject.GetInstanceID() == base.gameObject.GetInstanceID() || (toy.IsNode() && toy.HasTouch()) || !_nodeManager.CanGrabToy(toy))
		{
			return false;
		}
		return toy.IsGrabbable();
	}

	/// <summary>
	/// A node outside any group never counts as touching. Inside a group, either the toy being
	/// touched or this node being dragged is enough.
	/// </summary>
	private bool IsTouchingToy(KitchenToy toy)
	{
		if (group != null)
		{
			bool isDragging = dragger.IsDragging();
			return toy.HasTouch() || isDragging;
		}
		return false;
	}

	public bool ShouldUpdateGrabInfo()
	{
		if (!_isAtBigMonster)
		{
			return _nodeManager.ShouldUpdateGrabInfo();
		}
		return false;
	}

	/// <summary>
	/// Light nodes first rescale their gravity. The grab scan, tentacle reach, suction and pulling
	/// then run only when the manager allows it and the node is not at the big monster. The Heavy
	/// beading animation advances every tick.
	/// </summary>
	public override void Tick()
	{
		if (nodeShape == NodeShapeEnum.Light && _rigidbody.simulated)
		{
			_rigidbody.gravityScale = _originalGravityScale * liftingWeightCurve.Evaluate(group.liftingWeight);
		}
		if (ShouldUpdateGrabInfo())
		{
			Vector3 position = trans.position;
			// Looks for draggable-layer colliders within 1.5 units, skipping any that a tentacle
			// of this node already holds.
			int nearbyCount = Physics2D.OverlapCircle(position, 1.5f, _contactFilter, _nearbyObjects);
			float bestSqrDistance = float.MaxValue;
			KitchenToy bestToy = null;
			for (int i = 0; i < nearbyCount; i++)
			{
				Collider2D nearbyCollider = _nearbyObjects[i];
				Vector3 nearbyPosition = nearbyCollider.transform.position;
				Vector3 offset = nearbyPosition - position;
				float sqrDistance = Vector2.SqrMagnitude(offset);
				if (IsGrabbingObject(_nearbyObjects[i].transform))
				{
					continue;
				}
				KitchenToy toy = _toyManager.GetToy(nearbyCollider);
				if (!IsValidToy(toy))
				{
					continue;
				}
				// Touched toys get a negative distance, so they beat any untouched toy. For
				// example, a touched toy at 4 becomes -4 and wins over an untouched toy at 0.25.
				// Among touched toys the farthest wins, since -4 is below -1.
				if (toy.HasTouch() || toy == _targetToy && _toyHasTouch)
				{
					sqrDistance *= -1f;
				}
				else
				{
					sqrDistance = Mathf.Max(0f, sqrDistance);
				}
				if (sqrDistance < bestSqrDistance)
				{
					bestToy = toy;
					bestSqrDistance = sqrDistance;
				}
			}
			Transform targetTransform = null;
			Collider2D targetCollider = null;
			bool isNode = false;
			if (bestToy != null)
			{
				// When the best toy is not being touched, a toy the active tentacle already holds
				// fully is combined into the node (animated) before the target is cleared.
				if (!IsTouchingToy(bestToy))
				{
					targetTransform = null;
					if (_activeTentacle.IsGrabbingObjectFully() && _targetToy != null && _targetToy == bestToy)
					{
						ConnectNodeToToy(_targetToy);
					}
					_targetToy = null;
				}
				else
				{
					_toyHasTouch = bestToy.HasTouch();
					_targetToy = bestToy;
					targetTransform = _targetToy.transform;
					targetCollider = _targetToy._collider;
					isNode = _targetToy.IsNode();
					// Each toy is notified about the other every tick while it is targeted.
					_targetToy.GrabTick(_toy);
					_toy.GrabTick(_targetToy);
				}
			}
			// A touched group makes the reach half magnetic. Otherwise the weight is 0.
			float magnetWeight = ((group != null && group.HasTouch()) ? 0.5f : 0f);
			_activeTentacle.Reach(targetCollider, isNode, magnetWeight);
			// Suction ends either when it reaches the curve's duration, after which the node lets
			// go of everything and leaves the manager, or when Suction was not called since the
			// last tick. Setting suctionTime to -1 marks it idle so the next Suction call starts
			// over.
			bool suctionCompleted = _suctionInfo.suctionTime >= _suctionDuration;
			if ((!_isSuctioning && _suctionInfo.suctionTime > 0f) || suctionCompleted)
			{
				OnSuctionEnd();
				_suctionInfo.suctionTime = -1f;
				if (suctionCompleted)
				{
					DoubleTap();
					_nodeManager.Remove(this);
				}
			}
			_isSuctioning = false;
			if (dragger.IsDragging())
			{
				// Starting the maximum at 1 means only tentacles pulled past a factor of 1 are
				// counted. Changing which tentacle is pulled hardens the joint of the one before.
				float maxPullingFactor = 1f;
				KitchenMonsterTentacle mostPulledTentacle = null;
				for (int j = 0; j < tentacles.Count; j++)
				{
					KitchenMonsterTentacle tentacle = tentacles[j];
					if (!tentacle.IsPulled())
					{
						continue;
					}
					float pullingFactor = tentacle.PullingFactor();
					if (pullingFactor > maxPullingFactor)
					{
						maxPullingFactor = pullingFactor;
						mostPulledTentacle = tentacle;
					}
				}
				if (mostPulledTentacle != null)
				{
					if (mostPulledTentacle != _pulledTentacle && _pulledTentacle != null)
					{
						_pulledTentacle.HardenJoint();
					}
					_pulledTentacle = mostPulledTentacle;
					// The pull time only grows while the factor is above 1.3. For example, 0.25 s
					// gives a normalizedPulledTime of 0.5, and passing 0.5 s releases the toy.
					// After that, mostPulledTentacle is null, so no pull events fire that frame.
					if (maxPullingFactor > 1.3f)
					{
						_pullingTime += Time.deltaTime;
						if (_pullingTime > _pullDuration)
						{
							mostPulledTentacle.GetGrabbedToy().ReleaseFromJoint(this, mostPulledTentacle, true);
							mostPulledTentacle = null;
						}
					}
					else
					{
						_pullingTime = 0f;
					}
					_pulledInfo.normalizedPulledTime = _pullingTime / _pullDuration;
					_pulledInfo.pulledStrength = maxPullingFactor;
					if (mostPulledTentacle != null)
					{
						_pulledInfo.pulledToy = mostPulledTentacle.GetGrabbedToy();
						if (!_pulledInfo.isPulling)
						{
							_pulledInfo.isPulling = true;
							_pulledInfo.normalizedPulledTime = 0f;
							OnPullStart();
						}
						else
						{
							OnPullUpdate();
							voice.PulledApart(_pulledInfo);
						}
						mostPulledTentacle.SoftenJoint(Time.deltaTime);
					}
				}
				else
				{
					// No tentacle is pulled past 1, so the timer resets, the last joint is
					// hardened, and a running pull is closed with OnPullEnd.
					_pullingTime = 0f;
					if (_pulledTentacle != null)
					{
						_pulledTentacle.HardenJoint();
						_pulledTentacle = null;
					}
					if (_pulledInfo.isPulling)
					{
						_pulledInfo.isPulling = false;
						OnPullEnd();
						if (_pulledTentacle == null || _pulledInfo.pulledToy == _pulledTentacle.GetGrabbedToy())
						{
							_pulledInfo.pulledToy = null;
						}
						_pulledInfo.normalizedPulledTime = 0f;
					}
				}
			}
		}
		// The value eases toward 1 by a factor of deltaTime*10 each tick. At 60 fps that is about
		// 1/6 of the remaining gap, so it passes 0.999 after roughly 38 frames and then goes back
		// to idle.
		if (nodeShape == NodeShapeEnum.Heavy && _beadingAnimationLerp >= 0f)
		{
			_beadingAnimationLerp = Mathf.Lerp(_beadingAnimationLerp, 1f, Time.deltaTime * 10f);
			if (_beadingAnimationLerp > 0.999f)
			{
				_beadingAnimationLerp = -1f;
			}
			beadedFactor = beadingCurve.Evaluate(_beadingAnimationLerp);
		}
	}

	/// <summary>
	/// Being dragged counts as touch, and so does any tentacle that reports touch.
	/// </summary>
	public bool HasTouch()
	{
		if (dragger.IsDragging())
		{
			return true;
		}
		for (int i = 0; i < tentacles.Count; i++)
		{
			if (tentacles[i].HasTouch())
			{
				return true;
			}
		}
		return false;
	}

	private bool IsGrabbingObject(Transform transform)
	{
		for (int i = 0; i < tentacles.Count; i++)
		{
			if (tentacles[i].IsGrabbingObject(transform))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Detaches the node's own toy from its joints and releases every toy its tentacles hold.
	/// </summary>
	public void DoubleTap()
	{
		_toy.DisconnectFromJoints();
		_toy.group = group;
		for (int i = 0; i < tentacles.Count; i++)
		{
			KitchenToy grabbedToy = tentacles[i].GetGrabbedToy();
			if (grabbedToy != null)
			{
				grabbedToy.ReleaseFromJoint(this, tentacles[i], false);
			}
		}
	}

	/// <summary>
	/// All the thresholds use the squared relative speed: above 2.5 sets the deformation direction,
	/// above 0.5 plays the hit reaction, above 50 adds slime, and above 100 plays the voice.
	/// </summary>
	public void OnCollisionEnter2D(Collision2D collision)
	{
		float sqrMagnitude = collision.relativeVelocity.sqrMagnitude;
		if (sqrMagnitude > 2.5f && collision.gameObject.layer != base.gameObject.layer)
		{
			monsterRenderer.SetCollisionDirection(collision.relativeVelocity.normalized);
		}
		if (nodeShape == NodeShapeEnum.Heavy)
		{
			Rigidbody2D attachedRigidbody = collision.collider.attachedRigidbody;
			if (attachedRigidbody == null)
			{
				// A Heavy node hitting a body with no rigidbody shakes the camera. Lerp clamps the
				// factor, so a squared speed of 100 gives half strength and 200 or more gives full
				// strength.
				Vector3 direction = collision.relativeVelocity.normalized * Mathf.Lerp(0f, 1f, sqrMagnitude / 200f);
				RootBehaviour<Game>.Instance.kitchenRoom.cameraController.AnimateImpact(direction);
			}
		}
		if (sqrMagnitude > 0.5f)
		{
			// The hit amount is the squared speed over 200, capped at 1. For example, 60 gives
			// 0.3.
			float amount = Mathf.Min(sqrMagnitude / 200f, 1f);
			faceAnimator.Hit();
			if (_rigidbody.simulated && nodeShape == NodeShapeEnum.Sphere)
			{
				sticker.Hit(collision);
			}
			monsterRenderer.Hit(amount);
			body.ApplyForce(-collision.relativeVelocity * 0.005f);
		}
		// The mask is unchanged by OR-ing in the layer's bit only when that bit is already set, so
		// this tests whether the hit layer is part of stickyParticleCollisionLayer.
		if (sqrMagnitude > 50f && _nodeManager.stickyParticleCollisionLayer == (_nodeManager.stickyParticleCollisionLayer | (1 << collision.gameObject.layer)))
		{
			float force = 0.6f;
			if (nodeShape == NodeShapeEnum.Heavy)
			{
				force = 0.8f;
			}
			collision.GetContacts(_collisionContacts);
			for (int i = 0; i < _collisionContacts.Length; i++)
			{
				ContactPoint2D contact = _collisionContacts[i];
				_stickyParticles.Emit(contact.point + contact.normal * 0.1f, contact.normal, collision.transform, collision.gameObject.layer, force);
				ParticleSystem.EmitParams emitParams = default(ParticleSystem.EmitParams);
				// The integer Random.Range excludes its upper bound, so each hit spawns 4 or 5
				// splats. Their speed along the normal is 2% of the squared speed, capped at 5:
				// 100 gives 2.
				int splatCount = UnityEngine.Random.Range(4, 6);
				for (int j = 0; j < splatCount; j++)
				{
					emitParams.position = contact.point + new Vector2(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f));
					float splatSpeed = Mathf.Min(collision.relativeVelocity.sqrMagnitude * 0.02f, 5f);
					emitParams.velocity = contact.normal * splatSpeed + new Vector2(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f));
					_splatParticleSystem.Emit(emitParams, 1);
				}
			}
		}
		if (sqrMagnitude > 100f)
		{
			voice.Hit(sqrMagnitude);
		}
		// Any collision starts the beading animation when it is idle, but Tick only advances it
		// for Heavy nodes.
		if (_beadingAnimationLerp < 0f)
		{
			_beadingAnimationLerp = 0f;
		}
		PlayCollisionSound(collision);
	}

	public bool IsInterestedInTouch(STTouch touch)
	{
		return dragger.IsInterestedInTouch(touch);
	}

	public bool IsAtBigMonster()
	{
		return _isAtBigMonster;
	}

	public void OnDragStart(Vector3 dragPosition, ObjectDragger objectDragger)
	{
		dragger.OnDragStart(dragPosition, objectDragger);
		// Pickup is pitched two notes above release, both offset by this node's note.
		AudioManager.PlayEffect(AudioHub.kitchen.slimeBabyPickup, 0f, -1f, Utils.ComputeNotePitch(3 + nodeNoteID));
		AudioManager.PlayEffect(_voiceCharacteristic.SlimeVoiceRandom, 0f, -1f, -1f);
	}

	public void OnDragUpdate(Vector3 dragPosition, ObjectDragger objectDragger)
	{
		dragger.OnDragUpdate(dragPosition, objectDragger);
	}

	public void OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger)
	{
		dragger.OnDragEnd(dragPosition, objectDragger);
		AudioManager.PlayEffect(AudioHub.kitchen.slimeBabyRelease, 0f, -1f, Utils.ComputeNotePitch(1 + nodeNoteID));
		faceAnimator._thisOneTalkedEnough = false;
	}

	public void OnGrabStart(KitchenToy toy)
	{
		if (_monsterSubcomponents != null)
		{
			for (int i = 0; i < _monsterSubcomponents.Count; i++)
			{
				_monsterSubcomponents[i].OnGrabStart(toy);
			}
		}
	}

	public void OnGrabUpdate(KitchenToy toy)
	{
		if (_monsterSubcomponents != null)
		{
			for (int i = 0; i < _monsterSubcomponents.Count; i++)
			{
				_monsterSubcomponents[i].OnGrabUpdate(toy);
			}
		}
	}

	public void OnGrabEnd(KitchenToy toy)
	{
		if (_monsterSubcomponents != null)
		{
			for (int i = 0; i < _monsterSubcomponents.Count; i++)
			{
				_monsterSubcomponents[i].OnGrabEnd(toy);
			}
		}
	}

	public Vector3 LimitDraggerPosition(Vector3 dragPosition)
	{
		return dragger.LimitDraggerPosition(dragPosition);
	}

	/// <summary>
	/// Must be called every frame to keep suction going. The first call only marks the start, and
	/// later calls add deltaTime and the normalized progress for the sub-components.
	/// </summary>
	public void Suction(Vector3 position, Vector3 direction)
	{
		_isSuctioning = true;
		_suctionInfo.position = position;
		_suctionInfo.direction = direction;
		if (_suctionInfo.suctionTime < 0f)
		{
			_suctionInfo.suctionTime = 0f;
			OnSuctionStart();
		}
		else
		{
			_suctionInfo.suctionTime += Time.deltaTime;
			_suctionInfo.normalizedSuctionTime = _suctionInfo.suctionTime / _suctionDuration;
			OnSuctionUpdate();
		}
	}

	/// <summary>
	/// Unlike OnSuctionEnd there is no null check, so this relies on Setup having filled the list.
	/// </summary>
	private void OnSuctionStart()
	{
		for (int i = 0; i < _monsterSubcomponents.Count; i++)
		{
			_monsterSubcomponents[i].OnSuctionStart(_suctionInfo);
		}
		if (tentacles != null)
		{
			for (int j = 0; j < tentacles.Count; j++)
			{
				tentacles[j].OnSuctionStart(_suctionInfo);
			}
		}
	}

	private void OnSuctionUpdate()
	{
		for (int i = 0; i < _monsterSubcomponents.Count; i++)
		{
			_monsterSubcomponents[i].OnSuctionUpdate(_suctionInfo);
		}
	}

	private void OnSuctionEnd()
	{
		if (_monsterSubcomponents != null)
		{
			for (int i = 0; i < _monsterSubcomponents.Count; i++)
			{
				_monsterSubcomponents[i].OnSuctionEnd(_suctionInfo);
			}
		}
		if (tentacles != null)
		{
			for (int j = 0; j < tentacles.Count; j++)
			{
				tentacles[j].OnSuctionEnd(_suctionInfo);
			}
		}
	}

	private void OnPullStart()
	{
		if (_monsterSubcomponents != null)
		{
			for (int i = 0; i < _monsterSubcomponents.Count; i++)
			{
				_monsterSubcomponents[i].OnPullStart(_pulledInfo);
			}
		}
	}

	private void OnPullUpdate()
	{
		if (_monsterSubcomponents != null)
		{
			for (int i = 0; i < _monsterSubcomponents.Count; i++)
			{
				_monsterSubcomponents[i].OnPullUpdate(_pulledInfo);
			}
		}
	}

	private void OnPullEnd()
	{
		if (_monsterSubcomponents != null)
		{
			for (int i = 0; i < _monsterSubcomponents.Count; i++)
			{
				_monsterSubcomponents[i].OnPullEnd(_pulledInfo);
			}
		}
	}

	/// <summary>
	/// Moving the node sets whether it sits at the big monster, which turns off the grab scan in
	/// Tick. Each sub-component is told which case applies.
	/// </summary>
	public void ResetAtPosition(Vector3 position, bool atBigMonster = false)
	{
		trans.position = position;
		_isAtBigMonster = atBigMonster;
		if (_monsterSubcomponents != null)
		{
			for (int i = 0; i < _monsterSubcomponents.Count; i++)
			{
				_monsterSubcomponents[i].Reset(atBigMonster);
			}
		}
	}

	/// <summary>
	/// Every tentacle flies into the vacuum nozzle tip and the list is cleared. A fresh tentacle is
	/// then added so that _activeTentacle is not null when Tick next calls Reach.
	/// </summary>
	public void DisablePhysics()
	{
		_rigidbody.simulated = false;
		_stickyJoint.enabled = false;
		shadow.DestroyWithAnimation();
		for (int i = 0; i < tentacles.Count; i++)
		{
			tentacles[i].Disappear(RootBehaviour<Game>.Instance.kitchenRoom.suctioningVacuum.nozzleTip);
		}
		tentacles.Clear();
		_activeTentacle = null;
		AddTentacle();
	}

	/// <summary>
	/// The shadow is created again here because DisablePhysics destroyed it, and forcing a shape
	/// change reapplies the shape settings.
	/// </summary>
	public void EnablePhysics()
	{
		_rigidbody.simulated = true;
		_rigidbody.bodyType = RigidbodyType2D.Dynamic;
		_collider.enabled = true;
		shapeChanger.ForceShapeChange();
		SetShadow();
	}

	public List<KitchenMonsterTentacle> GetGrabbingTentacles()
	{
		return _toy.connectedTentacles;
	}

	private void SetShadow()
	{
		shadow = ShadowManager.DoShadowFor(base.gameObject, Vector3.one, 0.01f, ShadowShapeEnum.None);
		shadow.FollowRendererBounds(_renderers);
		shadow.LockShadowPlane(0.01f, false);
	}

	/// <summary>
	/// Collisions with a KitchenVacuum stay silent. velocityToSoundThresholds needs at least two
	/// entries, [0] for medium and [1] for heavy, compared against the plain (not squared) speed.
	/// </summary>
	private void PlayCollisionSound(Collision2D collision)
	{
		if (collision.collider.gameObject.GetComponent<KitchenVacuum>() != null)
		{
			return;
		}
		SAEffect impactEffect;
		float magnitude = collision.relativeVelocity.magnitude;
		if (magnitude > velocityToSoundThresholds[1])
		{
			impactEffect = AudioHub.kitchen.slimeBabyImpactHeavy;
		}
		else if (magnitude > velocityToSoundThresholds[0])
		{
			impactEffect = AudioHub.kitchen.slimeBabyImpactMedium;
		}
		else
		{
			impactEffect = AudioHub.kitchen.slimeBabyImpactLight;
		}
		if (impactEffect != null)
		{
			// The curve, the effect's own volume and a factor of 2 are multiplied together. A
			// result of zero or less plays nothing, and the pitch follows nodeNoteID.
			float volume = velocityToSound.Evaluate(magnitude) * impactEffect.GetVolume() * 2f;
			if (volume > 0f)
			{
				AudioManager.PlayEffect(impactEffect, 0f, volume, Utils.ComputeNotePitch(nodeNoteID));
			}
		}
	}
}
/// <summary>
/// Shared mutable record of the current suction, filled by Suction and passed to the sub-components
/// and tentacles.
/// </summary>
public class SuctionInfo
{
	public Vector3 position;

	public Vector3 direction;

	/// <summary>
	/// A value of -1 means no suction is running. Suction resets it to 0 on the first call, and
	/// Tick sets it back to -1 when suction ends.
	/// </summary>
	public float suctionTime = -1f;

	public float normalizedSuctionTime;

	public bool isSuctioning;
}
/// <summary>
/// Current pull state, written in Tick and passed to the sub-components and voice. pulledStrength
/// is the largest pulling factor, always above 1 while a pull is counted.
/// </summary>
public class PulledInfo
{
	public bool isPulling;

	public float normalizedPulledTime;

	public float pulledStrength;

	public KitchenToy pulledToy;
}
