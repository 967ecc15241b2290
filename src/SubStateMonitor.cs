/*
 * Sets a named animator bool true on entering the state this behaviour sits on and false on
 * leaving it. The name is hashed in OnEnable, so a later change to boolName is ignored until the
 * next enable.
 */
using UnityEngine;

public class SubStateMonitor : StateMachineBehaviour
{
  public string boolName;
  private int   _boolNameID;

  void OnEnable()
  {
    _boolNameID = Animator.StringToHash(boolName);
  }

  override public void OnStateEnter(Animator thisAnimator,
                                    AnimatorStateInfo stateInfo,
                                    int layerIndex)
  {
    thisAnimator.SetBool(_boolNameID, true);
  }

  override public void OnStateExit(Animator thisAnimator,
                                   AnimatorStateInfo stateInfo,
                                   int layerIndex)
  {
    thisAnimator.SetBool(_boolNameID, false);
  }
} // class SubStateMonitor
