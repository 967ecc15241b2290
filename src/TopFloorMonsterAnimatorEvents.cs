/*
 * Receives an animation event and makes the assigned monster's eyes pop out.
 */
using UnityEngine;

public class TopFloorMonsterAnimatorEvents : MonoBehaviour
{
    public TopFloorMonster topFloorMonster;

    void PopEyesOut()
    {
        topFloorMonster.eyes.PopEyesOut();
    }

}
