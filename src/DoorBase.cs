/*
 * Abstract base for doors. On top of the open/close interaction it adds a door type that picks
 * sounds, a linked level loader and a first-step direction. Open and Close set the wish flag and
 * clear all drag and touch state.
 */
using UnityEngine;

public abstract class DoorBase : OpenCloseInteractible
{
    public enum DoorType
    {
        LEVELDOOR,
        FRIDGEDOOR,
        ENTRANCEDOOR
    }

    [Header("Level Loader")]
    public LevelLoaderCollider connectedLevelLoader;
    [Header("Door Type")]
    public DoorType                                     doorType;

    public FirstStepMoveDirection firstStepMoveDirection;
    public abstract void            SetAsOpenAndClose(float openAmount = 0.5f, float waitBeforeClose = 0f);

    public virtual bool IsOpen()
    {
        // By default, any positive curve value counts as open; Door overrides this with an angle
        // threshold.
        return openingCurve.Evaluate(_smoothedOpenT) > 0f;
    }

    public virtual bool IsClosed()
    {
        return Mathf.Approximately(openingCurve.Evaluate(_smoothedOpenT), 0f);
    }

    public virtual void Open()
    {
        // Drops the current touch and every drag flag, leaving only _playerWantsOpen set.
        _playerWantsOpen = true;
        _playerTouchCollider = false;
        _playerDidDrag = false;
        _playerDragging = false;
        _touch = null;
    }

    public virtual void Close()
    {
        _playerWantsOpen = false;
        _playerTouchCollider = false;
        _playerDidDrag = false;
        _playerDragging = false;
        _touch = null;
    }
}
