/*
 * Tracks one touch pulling an ingredient from a container's starting position. Set marks the
 * puller in use, takes that position's current ingredient, switches it to Pulling and calls
 * OnTouchStart, which by default asks the container to finish the pull at once. Tick sends the
 * held touch to OnTouchEnd on release and to OnTouchUpdate otherwise, so Set must come first.
 * Unset clears the touch and ingredient.
 */
using System;
using UnityEngine;

[Serializable]
public class LabContainerIngredientPuller<T> where T : LabIngredient
{
    public bool isUsed;
    public LabIngredientContainer<T> container;
    public LabIngredient ingredient;
    public STTouch touch;
    public IngredientStartingPosition startingPosition;

    public void Tick()
    {
        if (touch.State == STTouchState.Release)
        {
            OnTouchEnd(touch);
        }
        else
        {
            OnTouchUpdate(touch);
        }
    }

    public void Set(STTouch touch, IngredientStartingPosition startingPosition)
    {
        isUsed = true;
        this.startingPosition = startingPosition;
        ingredient = startingPosition.currentIngredient;
        this.touch = touch;
        ingredient.SetState(LabIngredient.StateEnum.Pulling);
        OnTouchStart(touch);
    }

    public void Unset()
    {
        touch = null;
        ingredient = null;
        isUsed = false;
    }


    public virtual void OnTouchStart(STTouch touch)
    {
        container.FinishPull(this, true);
    }


    public virtual void OnTouchUpdate(STTouch touch)
    {
    }


    public virtual void OnTouchEnd(STTouch touch)
    {
    }
}
