/*
 * Front for the player character that forwards movement and camera requests to its
 * MovementController and CharacterCamera. A small state enum selects a per-frame update. LookAt
 * switches it to SolvePuzzle, and no shown code switches it back.
 */
using UnityEngine;


public class Character : MonoBehaviour
{
  public MovementController movement;
  public CharacterCamera characterCamera;
  
  State _state;
  enum State
  {
    ExploreWorld,
    SolvePuzzle
  }
  

  void Start ()
  {
  }
  
  
  // Update is called once per frame
  void Update ()
  {
    switch (_state)
    {
      case State.ExploreWorld:
        ExploreWorldUpdate();
      break;
      
      case State.SolvePuzzle:
        SolvePuzzleUpdate();
      break;
    }
  }


  void ExploreWorldUpdate()
  {
  }
  
  
  void SolvePuzzleUpdate()
  {
  }


  /// <summary>
  /// Places the transform directly, then forwards the same values. movement must be a
  /// MovementControllerRail; otherwise the `as` cast yields null and the call throws.
  /// </summary>
  public void SetRailMovementInfo (float time, Vector3 position, Quaternion rotation)
  {
    transform.position = position;
    transform.rotation = rotation;
    
    (movement as MovementControllerRail).SetRailMovementInfo(time, position, rotation);
  }
  
  
  /// <summary>
  /// Needs movement to be a MovementControllerRail, as in SetRailMovementInfo.
  /// </summary>
  public void SetFirstStepMovement(FirstStepMoveDirection moveDir)
  {
    (movement as MovementControllerRail).SetFirstStepMovement(moveDir);
  }
  
  
  public void LookAt (Vector3 position)
  {
    characterCamera.LookAt(position);

    _state = State.SolvePuzzle;
  }
  
  
  /// <summary>
  /// Only releases the camera's view lock. _state stays SolvePuzzle.
  /// </summary>
  public void StopLookAt ()
  {
    characterCamera.StopLookAt();
  }

  
  public void LockToPosition(Vector3 position, Quaternion lookRotation)
  {
    movement.LockToPosition(position, lookRotation);
  }
  
  public bool IsLockedInPosition()
  {
    return movement.IsLockedInPosition();
  }
}
