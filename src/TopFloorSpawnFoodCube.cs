/*
 * Puzzle step that counts as completed as soon as it is activated, and on completion asks the food
 * manager to put food on the plates.
 */
using UnityEngine;

public class TopFloorSpawnFoodCube : TopFloorCubePuzzleBase
{
    private bool _isCompleted;

    public override void OnActivated()
    {
        // Completion is immediate; OnReset clears it again.
        _isCompleted = true;
    }

    public override void OnCompleted()
    {
        SpawnFoodOnPlates();
    }

    private void SpawnFoodOnPlates()
    {
        Game.Instance.topFloor.cubeFoodManager.PutFoodOnPlates(false);
    }

    public override void OnReset()
    {
        _isCompleted = false;
    }

    public override bool IsCompleted()
    {
        return _isCompleted;
    }
}
