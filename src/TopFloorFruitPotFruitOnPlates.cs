/*
 * A sequence step that completes once the plate manager reports its plates ready. If the step is
 * completed some other way first, OnCompleted makes the fruit manager put food on the plates.
 */
using UnityEngine;

public class TopFloorFruitPotFruitOnPlates : TopFloorFruitPotSequenciableSubComponent
{
    bool _hasClosedMachine;
    bool _arePlatesReady;

    TopFloorPlateManager _plateManager;

    public override void Setup()
    {
        _plateManager = Game.Instance.topFloor.plateManager;
    }

    public override void OnActivated()
    {
        _arePlatesReady = false;
    }

    public override void OnCompleted()
    {
        if (!_arePlatesReady)
        {
            Game.Instance.topFloor.fruitManager.PutFoodOnPlates(true);
            _arePlatesReady = true;
        }
    }


    /// <summary>
    /// Stops the plate manager from waiting for objects.
    /// </summary>
    public override void OnResetMagicObject()
    {
        _plateManager.SetWaitingForObjects(false);
    }

    public override void ActiveTick()
    {
        if (_plateManager.ArePlatesReady())
        {
            _arePlatesReady = true;
            SetState(TopFloorSequenceState.Completed);
        }
    }
}
