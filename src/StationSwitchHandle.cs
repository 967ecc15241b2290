/*
 * Registers a player-priority touch handler that claims an unused press, follows that one touch
 * through hold and release, and clears it on release.
 */
using System.Collections.Generic;
using UnityEngine;

public class StationSwitchHandle : MasterBehaviour
{
    private enum SwitchState
    {
        Idle = 0,
        Left = 1,
        Right = 2
    }

    public Transform switchTransform;
    private Quaternion _initialRotation;

    private STTouch _touch;
    private SwitchState _switchState = SwitchState.Idle;

    public override void Setup()
    {
        SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER);
    }

    private void OnTouch(List<STTouch> touches)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];

            // A new unused press replaces any touch already being tracked.
            if (touch.State == STTouchState.Press && !touch.Used)
            {
                _touch = touch;
                _touch.Used = true;
                TouchStart();
            }

            // Hold and release are matched by reference to the claimed touch, so other touches are
            // ignored here.
            if (touch == _touch && touch.State == STTouchState.Hold)
            {
                TouchUpdate();
            }

            if (touch == _touch && touch.State == STTouchState.Release)
            {
                TouchEnd();
            }
        }
    }

    public override void Tick()
    {
        
    }

    private void Switch()
    {

    }

    private void TouchStart()
    {
        
    }

    private void TouchUpdate()
    {
        
    }

    private void TouchEnd()
    {
        _touch = null;
    }
}
