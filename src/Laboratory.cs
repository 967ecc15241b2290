/*
 * Room for the laboratory scene that holds its controllers and scene objects. Init initializes
 * three sub-components. Setup places the touch interaction plane just in front of the main flask
 * and fetches the room's LabSaveData. LoadData then uses that save data to restore the monster's
 * last applied mix, the balloons on the rail and the flask contents, and starts the table
 * introduction when the tutorial flag is set. UpdateSaveData collects the same three pieces and
 * writes them back.
 */
using UnityEngine;
using System;

public class Laboratory : Room {
    [Header("Laboratory")]
    public LabMixingController mixingController;
    public LabFlaskReactionController flaskReactionController;
    public TouchControllerShootableLiquid touchControllerBalloons;
	public LabLightingController labLightingController;
	public CameraTargetController labCCameraTargetController;
	public LabMonsterColorSetController labMonsterColorSetController;
    public LaboratoryIntroductionController labIntroductionController;
    public LabThrowingAreaController throwingAreaController;
    public LabTableAreaController tableAreaController;

	[Header("Refs")]
	public LabMonster labMonster;
	public TrailEffectGroup trailEffects;
	public ParticleEffectGroup particleEffects;
	public LaboratoryParticlesHub labParticlesHub;
	public LabFlaskReactionController labFlaskReactionController;

	public Flask mainFlask;
	public MixPanel mixPanel;
	public AppearLocations appearLocations;
	public Flask [] vials;
	public LiquidTubeConnector liquidTube;
	public SuctionTube suctionTube;
	public MixingButton deleteLiquidButton;
	public MixingButton mixLiquidButton;
	public Transform tableTransform;
    public Transform floorTransform;
    public Transform floorLevelPivotTransform;
    public Collider vialHolderCillider;
    /// <summary>
    /// Filled in Setup rather than from the inspector; LoadData relies on it being set.
    /// </summary>
    [NonSerialized]
    public LabSaveData labSaveData;

	public override void Init()
	{
		base.Init();
        // Init passes only these three controllers through InitSubComponent, by reference.
        InitSubComponent(ref labIntroductionController);
        InitSubComponent(ref throwingAreaController);
        InitSubComponent(ref tableAreaController);
	}

	public override void Setup()
    {
        base.Setup();

		// The interaction plane sits 0.2 units along world forward from the main flask.
		touchController.interactionPlanePosition = mainFlask.transform.position + Vector3.forward*0.2f;

        labSaveData = Game.Instance.applicationDataManager.GetRoomSaveData<LabSaveData>();
    }

    protected override void LoadData()
    {
        LabMix lastAppliedMix = labSaveData.GetLastAppliedMix();

        mixingController.LoadMixOnMonster(lastAppliedMix);
        touchControllerBalloons.shootablePool.SetBalloonsOnRail(labSaveData.GetSavedMixes());
        mainFlask.LoadLabMix(labSaveData.GetFlaskMix());

        if (labSaveData.IsDoingTableTutorial())
        {
            labIntroductionController.DoIntroduction();
        }
	}

    public override void UpdateSaveData()
    {
	    var balloonMixes = touchControllerBalloons.shootablePool.GetOnRailBalloonMixes();


        // This fetches the save data again instead of using the labSaveData field.
        Game.Instance.applicationDataManager.GetRoomSaveData<LabSaveData>().UpdateMixesInfo(mixingController.GetLastAppliedMix(),mainFlask.labMix,balloonMixes);
    }
}
