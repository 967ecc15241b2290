/*
 * Sets up the kitchen room. In play mode it retunes global 2D physics and the fixed timestep,
 * using cheaper settings when the kitchenLowEnd filter passes. Two frames after LateSetup it loads
 * a node structure: the one saved on the last room exit, or else the next layout from a shuffled
 * list of starting structures. OnRoomExit saves the layout into a static field, so it outlives the
 * room instance, and a lobby visit discards it.
 */
using System.Collections;
using UnityEngine;

public class Kitchen : Room {
    [Header("Refs")]
    public KitchenToysManager toysManager;
    public KitchenTentaclesManager tentaclesManager;
    public KitchenNodeMonsterManager nodesManager;
    public KitchenBigMonster bigMonster;
    public KitchenVacuum suctioningVacuum;
    public KitchenVacuum blowingVacuum;
    public KitchenToyDispenser toyDispenser;
    public Collider wallCollider;
    public RoomCollidersController roomColliders;
    public StickyParticles stickyParticles;
    public ParticleSystem slimeSplatParticles;
    public ParticleSystem bigMonsterFlowStreamParticles;
    public ParticleSystem bigMonsterFlowCircularParticles;
    public AreaEffector2D[] blowAreaEffectors;
    public AudioMarkerData kitchenMusicAudioMarkerData;

    [System.NonSerialized]
    public KitchenAspectAssetGroup aspectAssetGroup;

    [Header("Starting Structures")]
    public StartingNodeStructures startingNodeStructures;

    public static SerializedKitchenNodeStructure.KitchenNodeStructure playerSavedNodeStructure = null;

    private SerializedKitchenNodeStructure _startingStructure;

    [System.Serializable]
    public class StartingNodeStructures {
        /// <summary>
        /// These fields are static, so the shuffle happens once and every instance shares the
        /// position in it.
        /// </summary>
        private static int[] _randomStartingNodesIndices;
        private static int _randomStructureIndex;
        public KitchenStartingNodeStructures structures;

        public SerializedKitchenNodeStructure.KitchenNodeStructure Get() {
            if (_randomStartingNodesIndices == null) {
                _randomStartingNodesIndices = Utils.PopulateIndexArray(structures.nodeStructures.Length);
                _randomStartingNodesIndices.ShuffleArray();
            }

            // Example: three structures shuffled to 2, 0, 1 give 2, 0, 1, 2 on successive calls.
            // With no structures, Get returns null and nothing is loaded.
            if (_randomStartingNodesIndices.Length > 0) {
                // Each fresh start takes the next layout of the shuffled order.
                return structures.nodeStructures[_randomStartingNodesIndices[_randomStructureIndex++ % _randomStartingNodesIndices.Length]].nodeStructure;
            }

            return null;
        }
    }

    public override void Setup() {
        base.Setup();

        if (Application.isPlaying) {
            // Gravity is five times standard, pointing down.
            Physics2D.gravity = Vector3.up * -5f * 9.81f;
            Physics2D.velocityThreshold = 2.0f;

            Physics2D.maxRotationSpeed = 15.0f;

            Time.fixedDeltaTime = 1 / 120.0f;

            if (SingleBehaviour<MysteryLockFilterManager>.Instance.kitchenLowEnd.Passed) {
                KitchenToysManager.shadowsEnabled = false;

                Time.fixedDeltaTime = 1 / 30.0f;

                KitchenToyDispenser.MAX_TOYS_IN_SCENE = 15;
            }
        }

        SingleBehaviour<MusicPlayer>.Instance.SetAudioMarkerData(kitchenMusicAudioMarkerData);
    }

    public override void LateSetup() {
        StartCoroutine(WaitForNextFrame());
    }

    IEnumerator WaitForNextFrame() {
        yield return null;
        yield return null;

        if (Lobby.hasVisitedLobby) {
            // After a lobby visit the saved layout is dropped, so a starting structure is loaded
            // instead.
            Lobby.hasVisitedLobby = false;

            playerSavedNodeStructure = null;
        }

        LoadNodeStructure();
    }

    void LoadNodeStructure() {
        SerializedKitchenNodeStructure.KitchenNodeStructure structure = playerSavedNodeStructure ?? startingNodeStructures.Get();

        if (structure != null && structure != null) {
            nodesManager.CleanPlayArea();
            toyDispenser.CleanPlayArea();
            SerializedKitchenNodeStructure.Load(this, structure);
        }
    }

    public override void OnRoomExit() {
        base.OnRoomExit();

        playerSavedNodeStructure = SerializedKitchenNodeStructure.Save(this);
    }
}
