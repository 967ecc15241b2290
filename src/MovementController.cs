/*
 * Base class for character movement: virtual no-op hooks for look, lock and touch input, plus
 * shared lock fields that subclasses set. The fields are public but NonSerialized, so Unity
 * neither shows nor saves them.
 */
using UnityEngine;

public class MovementController : MasterBehaviour
{
  [System.NonSerialized]
  public bool _lockedInPuzzle;
  [System.NonSerialized]
  public Vector3 _lockInPuzzlePosition;
  [System.NonSerialized]
  public Quaternion _lockInPuzzleLookRotation;
  
  [System.NonSerialized]
  public bool _lockCharacter;
  

  public override void Setup ()
  {
    base.Setup();
  }


  public override void Tick ()
  {
    base.Tick();
  }


  public virtual void LookAt (Vector3 position)
  {
  }

  
  public virtual void LockToPosition (Vector3 position, Quaternion lookRotation)
  {
  }
  
  
  /// <summary>
  /// Reports _lockedInPuzzle. The base LockToPosition never sets it.
  /// </summary>
  public virtual bool IsLockedInPosition()
  {
    return _lockedInPuzzle;
  }
  
  
  public virtual void StartTouchFromElsewhere(STTouch touch)
  {
    
  }
}
