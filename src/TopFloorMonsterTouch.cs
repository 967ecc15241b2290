/*
 * Registers a touch handler at setup and makes the monster play its poke reaction on touch. This
 * happens only for a tap in the Press state that is not yet used and whose ray hits the monster's
 * own collider within 100 units.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopFloorMonsterTouch : MonsterSubComponent<TopFloorMonster>
{
    private Collider _collider;


    public override void Setup()
    {
        base.Setup();

        // The collider comes from the monster's own GameObject. If it is missing, every touch is
        // ignored.
        _collider = monster.GetComponent<Collider>();
        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.TOP_FLOOR_MONSTER);
    }

    public void OnTouch(List<STTouch> touches)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];
            if (touch.State == STTouchState.Press)
            {
                // Touches already marked used are skipped. This handler does not mark the touch
                // used itself.
                if (touch.Tapped && !touch.Used)
                {
                    if (IsIntrestedInTouch(touch))
                    {
                        monster.monsterAnimator.ReactionPoke();
                    }
                }
            }
        }
    }


    private bool IsIntrestedInTouch(STTouch touch)
    {
        if (_collider != null)
        {
            Ray ray = touch.ToRay();
            // Raycasts against this one collider only, so other objects in front of it do not
            // block the hit.
            if (_collider.Raycast(ray, out RaycastHit hitInfo, 100.0f))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else { return false; }
    }

}
