/*
 * Holds the node monsters inside the big monster and fans node and touch events out to its
 * subcomponents. Init wires the subcomponents, and Setup collects those that are
 * KitchenBigMonsterSubComponent into a list. LateSetup adds the initial residents, which needs
 * that list and the node list Setup creates. Get hands nodes out in insertion order, and every add
 * or removal notifies each collected subcomponent.
 */
using System.Collections.Generic;
using UnityEngine;

public class KitchenBigMonster : Monster {
    private CameraController _cameraTarget;
    private KitchenNodeMonsterManager _nodesManager;

    [System.NonSerialized]
    public List<KitchenNodeMonster> nodes;

    protected List<KitchenBigMonsterSubComponent> _monsterSubComponents;

    [Header("Components")]
    public KitchenBigMonsterTouchController touchController;
    public KitchenBigMonsterPhysics physics;
    public KitchenBigMonsterRenderer monsterRenderer;
    public KithchenBigMonsterHoldPoints holdPoints;
    public KitchenBigMonsterBrain brain;
    public KitchenBigMonsterTentacles tentacles;
    public KitchenBigMonsterEyes eyes;
    public KitchenBigMonsterLookAt lookAt;
    public KitchenBigMonsterAnimator animator;

    [Header("Initial Residents")]
    public KitchenNodeMonster[] initialResidents;

    [System.NonSerialized]
    public bool isVisible;

    [System.NonSerialized]
    public NodeShapeEnum selectedShapeEnum;

    public override void Init() {
        InitSubComponent(ref touchController);
        InitSubComponent(ref physics);
        InitSubComponent(ref holdPoints);
        InitSubComponent(ref monsterRenderer);
        InitSubComponent(ref tentacles);
        InitSubComponent(ref eyes);
        InitSubComponent(ref lookAt);
        InitSubComponent(ref animator);
        InitSubComponent(ref brain);
    }

    public override void Setup() {
        base.Setup();

        _cameraTarget = RootBehaviour<Game>.Instance.currentRoom.cameraController;
        _nodesManager = RootBehaviour<Game>.Instance.kitchenRoom.nodesManager;

        nodes = new List<KitchenNodeMonster>();
        _monsterSubComponents = new List<KitchenBigMonsterSubComponent>();

        // Only entries of the inherited components list that are KitchenBigMonsterSubComponent
        // receive node and touch callbacks.
        for (int i = 0; i < components.Count; i++) {
            KitchenBigMonsterSubComponent monSubC = components[i] as KitchenBigMonsterSubComponent;
            if (monSubC != null) {
                _monsterSubComponents.Add(monSubC);
            }
        }
    }

    public override void LateSetup() {
        for (int i = 0; i < initialResidents.Length; i++) {
            Add(initialResidents[i]);
        }
    }

    public override void Tick() {
        // Counts as visible whenever the camera is on any target other than its start target.
        isVisible = _cameraTarget.GetCameraCurrentID() != _cameraTarget.GetCameraStartTargetID();
    }

    //Nodes Managment
    public void ChangeInsideNodesTo(NodeShapeEnum nodeShape) {
        for (int i = 0; i < nodes.Count; i++) {
            // Each node gets its own random value between 0.5 and 1.
            _nodesManager.ChangeShapeTo(nodes[i], nodeShape, UnityEngine.Random.Range(0.5f, 1f));
        }
    }

    /// <summary>
    /// Null is ignored. Duplicates are not checked, so adding a node twice lists it twice.
    /// </summary>
    public void Add(KitchenNodeMonster node) {
        if (node != null) {
            nodes.Add(node);

            node.DisablePhysics();
            node.gameObject.SetActive(true);

            // The offset is scaled to 1–2 units around the monster and then has z cleared, keeping
            // the node in the monster's XY plane.
            Vector3 randomDir = Utils.RandomDirection() * Random.Range(1.0f, 2.0f);
            randomDir.z = 0.0f;

            node.ResetAtPosition(trans.position + randomDir, true);

            for (int i = 0; i < _monsterSubComponents.Count; i++) {
                // A selected shape is applied to the new node before each subcomponent's
                // OnNodeAdd.
                if (selectedShapeEnum != NodeShapeEnum.None) {
                    _nodesManager.ChangeShapeTo(node, selectedShapeEnum);
                }

                _monsterSubComponents[i].OnNodeAdd(node);
            }
        }
    }

    /// <summary>
    /// Removes only the first matching entry; a null or absent node changes nothing.
    /// </summary>
    public void Remove(KitchenNodeMonster node) {
        if (node != null) {
            for (int i = 0; i < nodes.Count; i++) {
                if (node == nodes[i]) {
                    RemoveNodeAt(i);
                    return;
                }
            }
        }
    }

    private void RemoveNodeAt(int index) {
        KitchenNodeMonster removedNode = nodes[index];

        nodes.RemoveAt(index);

        for (int i = 0; i < _monsterSubComponents.Count; i++) {
            _monsterSubComponents[i].OnNodeRemove(removedNode);
        }
    }

    public bool HasNodes() {
        return nodes.Count > 0;
    }

    /// <summary>
    /// Takes the oldest node and notifies subcomponents as Remove does. Returns null when the list
    /// is empty.
    /// </summary>
    public KitchenNodeMonster Get() {
        KitchenNodeMonster eatableNode = null;
        if (nodes.Count > 0) {
            eatableNode = nodes[0];
            RemoveNodeAt(0);
        }

        return eatableNode;
    }

    //Touch Subsystem
    public void OnTouchStart(STTouch touch) {
        // Touches go to subcomponents in the order Setup collected them.
        for (int i = 0; i < _monsterSubComponents.Count; i++) {
            _monsterSubComponents[i].OnTouchStart(touch);
        }
    }

    public void OnTouchUpdate(STTouch touch) {
        for (int i = 0; i < _monsterSubComponents.Count; i++) {
            _monsterSubComponents[i].OnTouchUpdate(touch);
        }
    }

    public void OnTouchEnd(STTouch touch) {
        for (int i = 0; i < _monsterSubComponents.Count; i++) {
            _monsterSubComponents[i].OnTouchEnd(touch);
        }
    }
}
