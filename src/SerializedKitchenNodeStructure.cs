/*
 * Captures and restores the layout of toys and node monsters in the kitchen play area. Save
 * numbers dispenser toys first, then each node outside the big monster, in one shared index
 * sequence, and records each grabbed toy as a reference to the matching saved item. Load reuses
 * existing nodes matched by personality and face traits and takes toys from the dispenser by
 * shape. It places them and then relinks tentacles by the saved indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SerializedKitchenNodeStructure : ScriptableObject {
	
	public KitchenNodeStructure nodeStructure;
	
	public static KitchenNodeStructure Save(Kitchen kitchen) {
		KitchenNodeStructure structure = new KitchenNodeStructure();

		// Shared counter: toys get 0 to toys.Count-1 and nodes continue from there, so 3 toys and
		// 2 nodes get 0,1,2 and 3,4.
		int index = 0;

		// Mirrors that numbering, with dispenser toys first and then each saved node's own toy, so
		// a position here maps to structure.toys or structure.nodes.
		List<KitchenToy> allToys = new List<KitchenToy>();

		List<KitchenToy> toys = kitchen.toyDispenser.GetActiveToys();
		structure.toys = new KitchenNodeStructureToyInfo[toys.Count];
		for(int i = 0; i < toys.Count; i++) {
			KitchenToy toy = toys[i];

			allToys.Add(toy);
			structure.toys[i] = new KitchenNodeStructureToyInfo {
				toyShape = toy.toyShape,
				position = toy.transform.position,
				rotation = toy.transform.rotation,
				index = index++
			};
		}

		KitchenNodeMonsterManager nodeManager = kitchen.nodesManager;

		List<KitchenNodeMonster> nodes = new List<KitchenNodeMonster>();
		for(int i = 0; i < nodeManager.nodes.Count; i++) {
			KitchenNodeMonster nodeMonster = nodeManager.nodes[i];
			// Nodes sitting at the big monster are left out of the layout.
			if(!nodeMonster.IsAtBigMonster()) {
				allToys.Add(nodeMonster.GetToy());
				nodes.Add(nodeMonster);
			}
		}

		structure.nodes = new KitchenNodeStructureNodeInfo[nodes.Count];
		for(int i = 0; i < nodes.Count; i++) {
			KitchenNodeMonster nodeMonster = nodes[i];
			structure.nodes[i] = new KitchenNodeStructureNodeInfo {
				nodeShape = nodeMonster.nodeShape,
				nodePersonality = nodeMonster.nodePersonality,
				isOnEyed = nodeMonster.isOneEyed,
				isMouthless = nodeMonster.isMouthless,
				position = nodeMonster.transform.position,
				rotation = nodeMonster.transform.rotation,
				index = index++
			};
		}

		for(int i = 0; i < nodes.Count; i++) {
			KitchenNodeStructureNodeInfo nodeInfo = structure.nodes[i];
			KitchenNodeMonster nodeMonster = nodes[i];
			List<KitchenNodeStructureItem> connections = new List<KitchenNodeStructureItem>();
			for(int j = 0; j < nodeMonster.tentacles.Count; j++) {
				KitchenMonsterTentacle tentacle = nodeMonster.tentacles[j];
				KitchenToy toy = tentacle.GetGrabbedToy();
				if(toy != null) {
					// A grabbed toy that is not in the layout gives -1, and that connection is
					// dropped.
					int toyIndex = allToys.IndexOf(toy);
					if(toyIndex >= 0) {
						KitchenNodeStructureItem connectedInfo;
						if(toyIndex < toys.Count) {
							connectedInfo = structure.toys[toyIndex];
						} else {
							// A node's own toy stands for the node: with 3 toys, index 4 resolves
							// to structure.nodes[1].
							connectedInfo = structure.nodes[toyIndex - toys.Count];
						}
						connections.Add(connectedInfo);
					}
				}
			}
			// Load reads only the index of each connection.
			nodeInfo.tentacleConnections = connections.ToArray();
		}

		return structure;
	}

	public static void Load(Kitchen kitchen, KitchenNodeStructure nodeStructure) {
		List<KitchenNodeMonster> allNodes = new List<KitchenNodeMonster>(nodeStructure.nodes.Length);
		List<KitchenToy> allToys = new List<KitchenToy>(nodeStructure.toys.Length);

		// Copy of the manager's node list; matched nodes are removed from it, so no node is used
		// twice.
		List<KitchenNodeMonster> kitchenNodes = new List<KitchenNodeMonster>(kitchen.nodesManager.nodes);

		for(int i = 0; i < nodeStructure.nodes.Length; i++) {
			KitchenNodeStructureNodeInfo info = nodeStructure.nodes[i];
			int index = IndexOf(kitchenNodes, info);
			if(index < 0) { allNodes.Add(null); continue; } // Couldn't find the needed type

			KitchenNodeMonster nodeMonster = kitchenNodes[index];
			kitchenNodes.RemoveAt(index);

			// The shape is applied immediately, before the node is placed.
			nodeMonster.shapeChanger.ChangeShapeTo(info.nodeShape);
			kitchen.nodesManager.PrepareForPlayArea(nodeMonster, info.position, info.rotation);
			allNodes.Add(nodeMonster);
		}

		for(int i = 0; i < nodeStructure.toys.Length; i++) {
			KitchenNodeStructureToyInfo info = nodeStructure.toys[i];
			KitchenToy toy = kitchen.toyDispenser.GetToy(info.toyShape);
			if(toy == null) { allToys.Add(null); continue; } // Toy Box is empty

			toy.transform.SetPositionAndRotation(info.position, info.rotation);
			allToys.Add(toy);
		}

		for(int i = 0; i < nodeStructure.nodes.Length; i++) {
			KitchenNodeStructureNodeInfo info = nodeStructure.nodes[i];
			// A skipped toy or node keeps a null entry, so allToys.Count equals the saved toy count
			// and the saved indices still line up.
			KitchenNodeMonster nodeMonster = allNodes[info.index - allToys.Count];
			if(nodeMonster == null) continue;
			for(int j = 0; j < info.tentacleConnections.Length; j++) {
				KitchenNodeStructureItem connectedInfo = info.tentacleConnections[j];
				// Indices below the toy count point at toys; the rest point at nodes, whose own
				// toy is grabbed.
				if(connectedInfo.index < allToys.Count) {
					if(allToys[connectedInfo.index] != null) nodeMonster.LoadTentacleTo(allToys[connectedInfo.index]);
				} else {
					KitchenNodeMonster connectedNode = allNodes[connectedInfo.index - allToys.Count];
					if(connectedNode != null) nodeMonster.LoadTentacleTo(connectedNode.GetToy());
				}
			}
		}
	}

	/// <summary>
	/// Returns the first node whose personality, one-eye and mouthless flags match; shape is not
	/// compared because Load changes it afterwards.
	/// </summary>
	private static int IndexOf(List<KitchenNodeMonster> kitchenNodes, KitchenNodeStructureNodeInfo nodeInfo) {
		for(int i = 0; i < kitchenNodes.Count; i++) {
			KitchenNodeMonster node = kitchenNodes[i];

			if(node.nodePersonality == nodeInfo.nodePersonality && node.isOneEyed == nodeInfo.isOnEyed && node.isMouthless == nodeInfo.isMouthless) {
				return i;
			}
		}
		return -1;
	}

	[Serializable]
	public class KitchenNodeStructure {
		public KitchenNodeStructureNodeInfo[] nodes;
		public KitchenNodeStructureToyInfo[] toys;
	}

	/// <summary>
	/// Base for saved entries; index is the shared number used by tentacle links.
	/// </summary>
	[Serializable]
	public class KitchenNodeStructureItem {
		public int index;
		public Vector3 position;
		public Quaternion rotation;
	}

	[Serializable]
	public class KitchenNodeStructureNodeInfo : KitchenNodeStructureItem {
		public NodeShapeEnum nodeShape;
		public KitchenNodeMonster.NodePersonality nodePersonality;
		public bool isOnEyed;
		public bool isMouthless;
		public KitchenNodeStructureItem[] tentacleConnections;
	}

	[Serializable]
	public class KitchenNodeStructureToyInfo : KitchenNodeStructureItem {
		public ToyShapeEnum toyShape;
	}
}
