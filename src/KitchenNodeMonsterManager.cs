/*
 * Keeps the kitchen's small node monsters organised into groups of physically linked nodes and
 * toys, and creates the joints that link them. Combine adds a joint and a tentacle grab between a
 * node and a toy and merges their groups. UpdateGroup splits a group back into its connected parts
 * by walking tentacle links. Each Tick picks a highlighted sphere node per group and sums the
 * weight each group lifts. Setup must run before CanGrabToy, since it caches the vacuum
 * references; the class also moves nodes between the play area and the big monster and answers
 * singing-time queries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KitchenNodeMonsterManager : MasterBehaviour {

	public KitchenNodeMonsterManagerTouchController touchController;
	
	[Header("Animation")]
	public AnimationCurve onTouchEndBlobSizeCurve;
	public AnimationCurve onTouchStartBlobSizeCurve;
	public AnimationCurve onCollisionBlobSizeCurve;
	public AnimationCurve onSuctionBlobSizeCurve;
	public AnimationCurve shapeChangeLoopSizeCurve;
	public AnimationCurve shapeChangeLoopSizeTimeSpeedCurve;
	public AnimationCurve shapeChangeOverallSizeCurve;
	public AnimationCurve onShapeChangeSizeCurve;
	
	/// <summary>
	/// Filled in Setup from each curve's Duration(), so they are not serialized.
	/// </summary>
	[System.NonSerialized]
	public float onTouchEndBlobSizeCurveDuration;
	[System.NonSerialized]
	public float onTouchStartBlobSizeCurveDuration;

	public LayerMask stickyParticleCollisionLayer;

	[Header("Singing animations")]
	public AnimationCurve armWiggleCurve;
	public AnimationCurve faceRotationBobbingCurve;
	public AnimationCurve faceOffsetBobbingCurve;

	[Header("Singing configuration")]
	public AnimationCurve musicTimeToSingingNormalizedTimeCurve;

	[Header("Configuration")]
	public AnimationCurve weightToFrequencyMultiplierCurve;
	
	[Header("Node types")]
	public KitchenNodeTypeInfo[] typeInfos;

	[Header("Vars")]
	public List<KitchenNodeMonsterGroup> monsterGroups;
	
	/// <summary>
	/// Nodes registered through Add; Remove moves a node from here to _poolNodes and deactivates
	/// it.
	/// </summary>
	[System.NonSerialized]
	public List<KitchenNodeMonster> nodes = new List<KitchenNodeMonster>();
	[System.NonSerialized]
	public List<KitchenNodeMonster> _poolNodes = new List<KitchenNodeMonster>();

	/// <summary>
	/// Reused every Tick to hold instance IDs of toys already weighed in the current group, so a
	/// toy reached from several nodes is counted once; preallocated for 30 entries.
	/// </summary>
	private List<int> _countedToys = new List<int>(30);

	/// <summary>
	/// Cached in Setup from the kitchen; CanGrabToy reads both.
	/// </summary>
	private KitchenVacuum _blowingVaccum;
	private KitchenVacuum _suctioningVaccum;
	
	/// <summary>
	/// Touch time copied from the kitchen's touch controller while the big monster is off screen;
	/// ShouldUpdateGrabInfo measures against it.
	/// </summary>
	private float _lastTouchInBottomView;

	public override void Init() {
		InitSubComponent(ref touchController);
	}

	public override void Setup() {
		onTouchEndBlobSizeCurveDuration = onTouchEndBlobSizeCurve.Duration();
		onTouchStartBlobSizeCurveDuration = onTouchStartBlobSizeCurve.Duration();
		Kitchen kitchen = Game.Instance.kitchenRoom;
		_blowingVaccum = kitchen.blowingVacuum;
		_suctioningVaccum = kitchen.suctioningVacuum;
	}

	/// <summary>
	/// Registers a node once, ignoring duplicates; its group is the existing group that holds it,
	/// or a new one created by GetGroup.
	/// </summary>
	public void Add(KitchenNodeMonster node) {
		if(!nodes.Contains(node)) {
			node.SetGroup(GetGroup(node));
			nodes.Add(node);
		}
	}
	
	public void Remove(KitchenNodeMonster node) {
		nodes.Remove(node);
		_poolNodes.Add(node);
		node.gameObject.SetActive(false);
	}

	/// <summary>
	/// Splits a group into its connected parts. The old group is dropped from monsterGroups, and a
	/// breadth-first walk from each unvisited node builds a fresh group per part. The walk follows
	/// tentacle links to other nodes, nodes grabbed by tentacles, and the owners of tentacles
	/// holding the current node.
	/// </summary>
	public void UpdateGroup(KitchenNodeMonsterGroup group) {
		monsterGroups.Remove(group);

		// Parallel to group.monsterNodes: -1 means unvisited, otherwise the number of the part the
		// node went to. A node is marked when queued, so it is queued at most once.
		int[] visitedNodes = new int[group.monsterNodes.Count];

		for(int i = 0; i < visitedNodes.Length; i++) {
			visitedNodes[i] = -1;
		}

		int groupCount = -1;
		List<KitchenNodeMonster> queue = new List<KitchenNodeMonster>();

		for(int i = 0; i < visitedNodes.Length; i++) {
			if(visitedNodes[i] == -1) {
				groupCount++;
				// With no node, GetGroup always creates a new empty group and appends it to
				// monsterGroups.
				KitchenNodeMonsterGroup newGroup = GetGroup();

				KitchenNodeMonster current = group.monsterNodes[i];
				visitedNodes[i] = groupCount;
				queue.Add(current);

				while(queue.Count > 0) {
					KitchenNodeMonster connectedNode = queue[0];
					queue.RemoveAt(0);

					newGroup.Add(connectedNode);

					for(int j = 0; j < connectedNode.tentacles.Count; j++) {
						List<KitchenNodeMonster> connectedNodes = connectedNode.tentacles[j].GetConnectedNodes();
						if(connectedNodes != null)
							for(int k = 0; k < connectedNodes.Count; k++) {
								KitchenNodeMonster linkedNode = connectedNodes[k];
								if(linkedNode != connectedNode && !HasNodeBeenVisitedAlready(linkedNode, ref visitedNodes, group, groupCount)) {
									queue.Add(linkedNode);
								}
							}

						// Handle normal connection
						KitchenNodeMonster grabbedNode = connectedNode.tentacles[j].GetConnectedNode();
						// A node outside the group, or none, is reported as visited, so it is
						// never queued.
						if(!HasNodeBeenVisitedAlready(grabbedNode, ref visitedNodes, group, groupCount)) {
							queue.Add(grabbedNode);
						}
					}

					// Handle holding toys
					List<KitchenMonsterTentacle> grabbingTentacles = connectedNode.GetGrabbingTentacles();
					if(grabbingTentacles != null)
						for(int i2 = 0; i2 < grabbingTentacles.Count; i2++) {
							KitchenNodeMonster grabbingNode = grabbingTentacles[i2].node;
							if(grabbingNode != connectedNode && !HasNodeBeenVisitedAlready(grabbingNode, ref visitedNodes, group, groupCount)) {
								queue.Add(grabbingNode);
							}
						}

				}
			}
		}
	}

	/// <summary>
	/// Marks a node of the group with the current part number and returns false the first time it
	/// is seen. Returns true if the node was already marked or is not in the group at all. The
	/// search is linear, so a split costs about the square of the group size.
	/// </summary>
	public bool HasNodeBeenVisitedAlready(KitchenNodeMonster node, ref int[] visitedNodes, KitchenNodeMonsterGroup group, int groupCount) {
		for(int i = 0; i < group.monsterNodes.Count; i++) {
			if(group.monsterNodes[i] == node) {
				if(visitedNodes[i] == -1) {
					visitedNodes[i] = groupCount;
					return false;
				}
				return true;
			}
		}
		return true;
	}

	public override void Tick() {
		// While the big monster is not visible, the latest touch time is copied; this leaves the
		// time of the last touch made while the view was away from it.
		if(!Game.Instance.kitchenRoom.bigMonster.monsterRenderer.IsVisible()) {
			_lastTouchInBottomView = Game.Instance.kitchenRoom.touchController.lastTouchTime;
		}

		for(int i = 0; i < monsterGroups.Count; i++) {
			KitchenNodeMonsterGroup group = monsterGroups[i];

			// The starting value is never compared, because the first sphere always wins while
			// bestMonsterID is -1.
			Vector2 bestPosition = new Vector2(-1, -42);
			int bestMonsterID = -1;

			for(int j = 0; j < group.monsterNodes.Count; j++) {
				KitchenNodeMonster node = group.monsterNodes[j];
				if(node.nodeShape != NodeShapeEnum.Sphere) continue;

				Vector2 position = node._rigidbody.position;
				// A later sphere replaces the best one if it is higher and lies no more than 0.5
				// units to its left. For example, with the best at (0,1), (-0.3,2) wins and
				// (-0.6,3) does not, so the result depends on list order.
				if(bestMonsterID == -1 || (position.y > bestPosition.y && position.x - bestPosition.x > -0.5f)) {
					bestPosition = position;
					bestMonsterID = node.GetInstanceID();
				}
			}

			// -1 when the group has no sphere node.
			group.highlightedNodeID = bestMonsterID;
		}
		
		for(int i = 0; i < monsterGroups.Count; i++) {
			KitchenNodeMonsterGroup group = monsterGroups[i];

			_countedToys.Clear();

			// Sum of masses of distinct toys with a positive gravity scale: each node's own toy
			// plus every toy its tentacles grab. Two nodes holding the same 2 kg toy add 2, not 4.
			float liftingWeight = 0;
			for(int j = 0; j < group.monsterNodes.Count; j++) {
				KitchenNodeMonster node = group.monsterNodes[j];

				KitchenToy toy = node.GetToy();
				int instanceID = toy.GetInstanceID();
				if(!_countedToys.Contains(instanceID)) {
					_countedToys.Add(instanceID);
					if(toy._rigidbody.gravityScale > 0) {
						liftingWeight += toy._rigidbody.mass;
					}
				}
				for(int k = 0; k < node.tentacles.Count; k++) {
					toy = node.tentacles[k].GetGrabbedToy();
					if(toy != null) {
						instanceID = toy.GetInstanceID();
						if(!_countedToys.Contains(instanceID)) {
							_countedToys.Add(instanceID);
							if(toy._rigidbody.gravityScale > 0) {
								liftingWeight += toy._rigidbody.mass;
							}
						}
					}
				}
			}

			group.liftingWeight = liftingWeight;
		}
	}

	/// <summary>
	/// Returns the group already holding the monster. Otherwise it creates a group, puts the
	/// monster in it if one is given, and appends it to monsterGroups.
	/// </summary>
	public KitchenNodeMonsterGroup GetGroup(KitchenNodeMonster monster = null) {
		if(monster != null) {
			for(int i = 0; i < monsterGroups.Count; i++) {
				KitchenNodeMonsterGroup group = monsterGroups[i];
				if(group.Contains(monster)) {
					return group;
				}
			}
		}
		KitchenNodeMonsterGroup newGroup = new KitchenNodeMonsterGroup();
		if(monster != null) {
			newGroup.Add(monster);
		}
		monsterGroups.Add(newGroup);
		return newGroup;
	}

	/// <summary>
	/// Links a toy to a node: a joint on the node's GameObject is tied to the toy's rigidbody, the
	/// two groups are merged, and a tentacle of the node is hooked to the toy. The joint must exist
	/// first because ConnectToJoint and Grab both receive it.
	/// </summary>
	public void Combine(KitchenNodeMonster node, KitchenToy toy, bool animate = true) {
		Joint2D joint = CreateJoint(node, toy);
		joint.connectedBody = toy._rigidbody;

		// The node's group survives; the toy's group is absorbed into it.
		toy.group = Combine(node.group, toy.group);

		KitchenMonsterTentacle tentacle = node.GetTentacle();
		toy.ConnectToJoint(joint, node, tentacle);
		tentacle.Grab(toy, joint, animate);

		node.AddTentacle();
	}
	
	/// <summary>
	/// Takes the node off the big monster and re-enables its physics if needed, then places it at
	/// the given position and rotation.
	/// </summary>
	public void PrepareForPlayArea(KitchenNodeMonster nodeMonster, Vector3 position, Quaternion rotation) {
		if(nodeMonster.IsAtBigMonster()) {
			Game.Instance.kitchenRoom.bigMonster.Remove(nodeMonster);
			nodeMonster.EnablePhysics();
		}
		nodeMonster.ResetAtPosition(position, false);
		nodeMonster.transform.rotation = rotation;
	}

	/// <summary>
	/// Sends every node that is not at the big monster back to it.
	/// </summary>
	public void CleanPlayArea() {
		for(int i = 0; i < nodes.Count; i++) {
			KitchenNodeMonster nodeMonster = nodes[i];
			if(!nodeMonster.IsAtBigMonster()) {
				Game.Instance.kitchenRoom.bigMonster.Add(nodeMonster);
			}
		}
	}

	/// <summary>
	/// Singing while the curve maps the current music time into [0,1]; values outside that range
	/// mean not singing.
	/// </summary>
	public bool IsSinging() {
		float normalizedTime = GetNormalizedSingingTime();
		return normalizedTime >= 0f && normalizedTime <= 1f;
	}

	public float GetNormalizedSingingTime() {
		return musicTimeToSingingNormalizedTimeCurve.Evaluate(MusicPlayer.Instance.GetMusicTime());
	}

	/// <summary>
	/// Moves every node of groupB into groupA, adds B's lifting weight, points the moved nodes at A
	/// and drops B from the list. If both are the same group, or B is null, groupA is returned
	/// unchanged.
	/// </summary>
	private KitchenNodeMonsterGroup Combine(KitchenNodeMonsterGroup groupA, KitchenNodeMonsterGroup groupB) {
		if(groupA != groupB && groupB != null) {
			groupA.monsterNodes.AddRange(groupB.monsterNodes);
			groupA.liftingWeight += groupB.liftingWeight;
			for(int i = 0; i < groupB.monsterNodes.Count; i++) {
				groupB.monsterNodes[i].SetGroup(groupA);
			}
			monsterGroups.Remove(groupB);
		}
		return groupA;
	}

	private Joint2D CreateJoint(KitchenNodeMonster node, KitchenToy toy) {
		Joint2D joint;

		// A spring joint requested for a Heavy node matches none of the later branches, so it ends
		// up as a FixedJoint.
		if(toy.jointType == JointType.SpringJoint && node.nodeShape != NodeShapeEnum.Heavy) {
			SpringJoint2D springJoint = node.gameObject.AddComponent<SpringJoint2D>();
			springJoint.frequency = 5f;
			springJoint.autoConfigureDistance = false;
			// Rest length is 80% of the current gap, so 2 units apart gives 1.6 and the spring
			// pulls the two slightly together.
			springJoint.distance = (Vector2.Distance(toy.transform.position, node.transform.position) * 0.8f);
			joint = springJoint;
		} else if(toy.jointType == JointType.SliderJoint) {
			SliderJoint2D sliderJoint = node.gameObject.AddComponent<SliderJoint2D>();
			sliderJoint.useLimits = true;
			float baseLength = Vector2.Distance(toy.transform.position, node.transform.position);
			// The toy may slide between 70% and 120% of the current gap; a 2-unit gap gives limits
			// of 1.4 to 2.4.
			sliderJoint.limits = new JointTranslationLimits2D {
				min = baseLength * 0.7f,
				max = baseLength * 1.2f
			};
			joint = sliderJoint;
		} else if(toy.jointType == JointType.RelativeJoint) {
			RelativeJoint2D relativeJoint = node.gameObject.AddComponent<RelativeJoint2D>();
			relativeJoint.autoConfigureOffset = true;
			joint = relativeJoint;
		} else if(toy.jointType == JointType.WheelJoint) {
			WheelJoint2D wheelJoint = node.gameObject.AddComponent<WheelJoint2D>();
			wheelJoint.autoConfigureConnectedAnchor = false;
			wheelJoint.connectedAnchor = Vector2.zero;
			// The anchor sits at the toy's current position in node-local space and the connected
			// anchor at the toy's origin, so the axle is at the toy's centre.
			wheelJoint.anchor = node.transform.InverseTransformPoint(toy.transform.position);
			wheelJoint.useMotor = true;
			// JointMotor2D is a struct, so it is copied, edited and assigned back for the change
			// to take effect.
			JointMotor2D motor = wheelJoint.motor;
			motor.motorSpeed = 1000;
			wheelJoint.motor = motor;
			joint = wheelJoint;
		} else if(toy.jointType == JointType.HingeJoint) {
			HingeJoint2D hingeJoint = node.gameObject.AddComponent<HingeJoint2D>();
			hingeJoint.autoConfigureConnectedAnchor = false;
			hingeJoint.connectedAnchor = Vector2.zero;
			hingeJoint.anchor = node.transform.InverseTransformPoint(toy.transform.position);
			hingeJoint.useMotor = true;
			JointMotor2D motor = hingeJoint.motor;
			// The spin direction depends on which side the node is on: speed is positive when the
			// node is right of the toy, and Mathf.Sign also returns 1 for 0.
			motor.motorSpeed = 2000 * Mathf.Sign(node.transform.position.x - toy.transform.position.x);
			hingeJoint.motor = motor;
			joint = hingeJoint;
		} else {
			FixedJoint2D fixedJoint = node.gameObject.AddComponent<FixedJoint2D>();
			joint = fixedJoint;
		}

		return joint;
	}
	
	/// <summary>
	/// False only when the toy is the one held by a vacuum that is switched on, for either vacuum;
	/// a null toy returns true.
	/// </summary>
	public bool CanGrabToy(KitchenToy toy) {
		if(toy != null && (((toy.GetInstanceID() == _blowingVaccum.GetToyInstanceID()) && _blowingVaccum.IsVacuumOn()) || (toy.GetInstanceID() == _suctioningVaccum.GetToyInstanceID()) && _suctioningVaccum.IsVacuumOn())) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Looks up the target shape's prefab info and passes it to the node's shape changer together
	/// with the delay.
	/// </summary>
	public void ChangeShapeTo(KitchenNodeMonster nodeMonster, NodeShapeEnum shapeEnum, float timer = -1) {
		KitchenNodeTypeInfo info = GetNodeTypeInfo(shapeEnum);
		nodeMonster.shapeChanger.ChangeShapeTo(info, timer);
	}

	/// <summary>
	/// Returns the first entry whose prefab has the shape, or null when none does.
	/// </summary>
	public KitchenNodeTypeInfo GetNodeTypeInfo(NodeShapeEnum shapeEnum) {
		for(int i = 0; i < typeInfos.Length; i++) {
			KitchenNodeTypeInfo prefabPair = typeInfos[i];
			if(prefabPair.nodePrefab.nodeShape == shapeEnum) {
				return prefabPair;
			}
		}
		return null;
	}

	/// <summary>
	/// True for two seconds after _lastTouchInBottomView.
	/// </summary>
	public bool ShouldUpdateGrabInfo() {
		return Time.time - _lastTouchInBottomView < 2f;
	}

	/// <summary>
	/// Only nodePrefab is read: its nodeShape is the lookup key, and its components are the source
	/// copied during a shape change.
	/// </summary>
	[Serializable]
	public class KitchenNodeTypeInfo {
		public KitchenNodeMonster nodePrefab;
	}
}
