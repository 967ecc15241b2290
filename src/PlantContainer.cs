/*
 * Plays a separate clip for each slot, so pulling from slot i plays startingPositionTouchClips[i].
 */
using UnityEngine;

public class PlantContainer : LabIngredientContainer<LabIngredient>
{
    public AnimationClip[] startingPositionTouchClips;

    protected override string GetPullAnimation(int startingPositionIndex)
    {
        return startingPositionTouchClips[startingPositionIndex].name;
    }
}
