/*
 * Root component of the laboratory monster: Init initialises its renderer, transformer, animator,
 * attachments, mover, look-at and touch sub-components in a fixed order, and Tick keeps the body
 * turned toward the room's main camera. Setup has to run before Tick, because Tick reads the
 * camera that Setup caches.
 */
using UnityEngine;

public class LabMonster : Monster
{
	public LabMonsterReferences monsterReferences;
	public LabMonsterRenderer monsterRenderer;
	public LabMonsterTransformer monsterTransformer;
	public LabMonsterAnimator monsterAnimator;
	public LabMonsterAttachments monsterAttachments;
	public LabMonsterMover monsterMover;
    public LabMonsterLookAt monsterLookAt;
    public MonsterToucher<LabMonster> monsterToucher;
	
	private Camera _camera;
	
	//----------------------------------------------------------------------------------------
	public override void Init()
    {
        InitSubComponent(ref monsterReferences);
        InitSubComponent(ref monsterRenderer);
		InitSubComponent(ref monsterTransformer);
        InitSubComponent(ref monsterAnimator);
        InitSubComponent(ref monsterAttachments);
        InitSubComponent(ref monsterMover);
        InitSubComponent(ref monsterLookAt);
        InitSubComponent(ref monsterToucher);
    }

	//----------------------------------------------------------------------------------------
	public override void Setup()
	{
		// Taken from the room that is current when Setup runs.
		_camera = RootBehaviour<Game>.Instance.currentRoom.cameraController.mainCamera;
	}

	//----------------------------------------------------------------------------------------
	public override void Tick()
	{
		// Zeroing the vertical offset makes the monster turn only around the up axis, so it stays
		// upright however high the camera is.
		Vector3 diff = _camera.transform.position - trans.position;
		diff.y = 0;
		trans.rotation = Quaternion.LookRotation(diff, Vector3.up);
	}
}
