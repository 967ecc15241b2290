/*
 * Feeds values sampled from spline curves to the rail movement controller each tick. It reads the
 * player's spline time and evaluates whichever curves are assigned. The results go into the stairs
 * and speed setters.
 */
using UnityEngine;

public class SplineValuesToCharacter : MasterBehaviour
{
  [Header("Character")]
  public MovementControllerRail characterMovement;
  
  [Header("Spline Values")]
  public SplineExtensionValueCurve stairsValue;
  public SplineExtensionValueCurve movementSpeedValue;

  /// <summary>
  /// With no controller assigned in the inspector, it falls back to the game character's movement
  /// cast to MovementControllerRail. That cast gives null if the movement is another type.
  /// </summary>
  public override void Setup()
  {
    if (characterMovement == null)
    {
      characterMovement = Game.Instance.character.movement as MovementControllerRail;
    }
  }

  
  /// <summary>
  /// Either curve may be left unassigned, and its value is then simply not sent.
  /// </summary>
  public override void Tick ()
  {
    float splineTime = characterMovement.GetPlayerSplineTime();

    if (stairsValue != null)
    {
      characterMovement.SetWalkingStairsValue (stairsValue.Evaluate(splineTime));
    }

    if (movementSpeedValue != null)
    {
      characterMovement.SetMovementSpeedValue (movementSpeedValue.Evaluate(splineTime));
    }
  }
}
