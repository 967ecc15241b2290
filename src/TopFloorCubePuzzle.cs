/*
 * Connects a sequence step to its TopFloorCubePuzzleBase. Lifecycle callbacks are passed on to the
 * base's underscore-prefixed wrappers. Each active tick polls IsCompleted and moves the step to
 * Completed. Touch start and update are forwarded only in the Active state.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorCubePuzzle : TopFloorCubeSequenciableSubComponent
{
    public TopFloorCubePuzzleBase puzzleBase;

    public override void Init()
    {
        base.Init();
        // Gives the puzzle base its back-link to this step; the link is skipped when no base is
        // assigned.
        if (puzzleBase != null)
            puzzleBase.sequence = this;
    }

    public override void OnActivated()
    {
        // Hides the shared cube graphics while the puzzle shows its own;
        // TopFloorCube.OnShowMagicObject brings them back.
        cube.graphicsPivot.gameObject.SetActive(false);

        puzzleBase._OnActivated();
    }

    public override void ActiveTick()
    {
        puzzleBase.ActiveTick();

        if (puzzleBase.IsCompleted())
            SetState(TopFloorSequenceState.Completed);
    }

    public override void OnCompleted()
    {
        puzzleBase._OnCompleted();
    }

    public override void OnResetMagicObject()
    {
        puzzleBase._OnReset();
    }

    public override void OnTouchStart(STTouch touch)
    {
        if (state == TopFloorSequenceState.Active)
            puzzleBase.OnTouchStart(touch);
    }

    public override void OnTouchUpdate(STTouch touch)
    {
        if (state == TopFloorSequenceState.Active)
            puzzleBase.OnTouchUpdate(touch);
    }

    public override void OnTouchEnd(STTouch touch)
    {
        // Touch end is forwarded in every state, so a puzzle holding a touch can release it after
        // the step has left Active.
        puzzleBase.OnTouchEnd(touch);
    }
}
