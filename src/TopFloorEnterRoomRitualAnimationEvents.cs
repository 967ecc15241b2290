/*
 * Receives events from the ritual animation clips and forwards them: a shape-change event to the
 * ritual, an appear sound, and plate landing or lifting calls. Plate numbers map 0 to Player, 1 to
 * RightTraveller and 2 to LeftTraveller, and any other number is ignored.
 */
using UnityEngine;

public class TopFloorEnterRoomRitualAnimationEvents : MonoBehaviour
{

  public void MagicObjectShapeChange()
  {
    Game.Instance.topFloor.enterRoomRitual.TransitionToSelectedMagicObject();

  }

  public void TriggerAppearSound()
  {
    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.selectorAppearEffect);
  }

  public void PlateLanding (int plateNumber)
  {
    var plateManager = Game.Instance.topFloor.plateManager;

    switch (plateNumber)
    {
      case 0:
        plateManager.PlateLanded(TopFloorPlateTarget.Player);
        break;

      case 1:
        plateManager.PlateLanded(TopFloorPlateTarget.RightTraveller);
        break;

      case 2:
        plateManager.PlateLanded(TopFloorPlateTarget.LeftTraveller);
        break;
    }

   
  }

  /// <summary>
  /// All plates share one lifting call, while PlateLifting handles a single plate by number.
  /// </summary>
  public void AllPlatesLifting()
  {
    var plateManager = Game.Instance.topFloor.plateManager;
    plateManager.PlatesLifting(false);
  }

  public void PlateLifting (int plateNumber)
  {
    var plateManager = Game.Instance.topFloor.plateManager;

    switch (plateNumber)
    {
      case 0:
        plateManager.PlateLifting(TopFloorPlateTarget.Player);
        break;

      case 1:
        plateManager.PlateLifting(TopFloorPlateTarget.RightTraveller);
        break;

      case 2:
        plateManager.PlateLifting(TopFloorPlateTarget.LeftTraveller);
        break;
    }
  }
}
