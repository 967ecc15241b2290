/*
 * Top floor room that holds inspector references to its managers, magic objects, travellers and
 * helpers, and registers a touch handler in Setup. When a press's ray from the GUI camera crosses
 * the debug button's collider bounds, the selected magic object moves on to its next sequence.
 */
using System.Collections.Generic;
using UnityEngine;

/*================================================================================================*/
public class TopFloor : Room
{
	/*============================================================================================*/
	// Inspector properties

	[Header("Top Floor")]
	public Transform tableTransform;
	public TopFloorPlateManager plateManager;
	public TopFloorGlassManager glassManager;
	public TopFloorFruitManager fruitManager;
	public TopFloorCubeFoodManager cubeFoodManager;
	public TopFloorOrbitManager orbitManager;
	public TopFloorFruitPotObjectManager fruitPotObjectManager;
	public topFloorBackgroundColor backgroundColor;
	public TopFloorWindow window;
	public Transform sceneTransform;
	public TopFloorEnterRoomRitual enterRoomRitual;

	[Header("Magic objects")]
	public TopFloorMagicObjectSelector magicObjectSelector;
	public TopFloorEndOfSequenceManager endOfSequenceManager;
	public TopFloorTeaMachine teaMachine;
	public TopFloorFruitPot fruitPot;
	public TopFloorCube cube;

	[Header("Travellers")]
	public TopFloorMonsterManager travellersManager;
	public TopFloorMonster[] travellers;

	[Header("Particles")]
	public TopFloorParticlesHub particlesHub;

	[Header("Save data")]
	public TopFloorSaveDataController saveDataController;

	[Header("Music Sequencer")]
	public TopFloorMusicSequencer musicSequencer;

	[Header("Debug")]
	public UiAnimationCurveButton uiButton;
	public Camera guiCamera;

	/*============================================================================================*/
	// Initialization, setup, destruction

	public override void Init()
    {
        base.Init();
    }

    public override void Setup()
    {
        base.Setup();

		// Registered at MAX priority; the handler reacts only to presses.
		SimplyTouch.Instance.AddTouchDelegate(HandleOnTouchDelegate, STTouchPriority.MAX);
    }
	
	/*============================================================================================*/
	// Touch handling

	private void HandleOnTouchDelegate(List<STTouch> touches)
	{
		STTouch touch = SimplyTouch.FilterTouch(touches, STTouchState.Press, false);

		if(touch != null)
		{
			Vector3 touchPos = touch.Position;
			Ray touchRay = guiCamera.ScreenPointToRay(touchPos);
			// Tests the ray against the collider's axis-aligned bounding box rather than its exact
			// shape, and does not mark the touch Used.
			if (uiButton.ccCollider.bounds.IntersectRay(touchRay))
			{
				TopFloorMagicObject magicObject = magicObjectSelector.GetSelectedObject();
				// Nothing happens when no magic object is selected.
				if (magicObject != null)
				{
					magicObject.NextSequence();
				}
			}
		}
	}
}
