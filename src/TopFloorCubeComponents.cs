/*
 * Holds two cube sequence subcomponents. The ending sequence re-enables the knock puzzle's base
 * object and puts food on the plates before the base activation runs. On reset, it stops the plate
 * manager waiting. The opening adds no behaviour.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorCubeEndingSequence : TopFloorEndingSequenciableSubComponent
{
    public override void OnActivated()
    {
        Game.Instance.topFloor.cube.knockCube.puzzleBase.gameObject.SetActive(true);
        Game.Instance.topFloor.cubeFoodManager.PutFoodOnPlates(true);
        base.OnActivated();
    }

    public override void OnResetMagicObject()
    {
        base.OnResetMagicObject();
        Game.Instance.topFloor.plateManager.SetWaitingForObjects(false);
    }
}

[Serializable]
public class TopFloorCubeOpening : TopFloorCubeSequenciableSubComponent
{
}
