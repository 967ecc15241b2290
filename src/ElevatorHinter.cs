/*
 * Nudges the player toward the elevator lever. It shakes the control box's lever after the box has
 * gone 20 seconds without input, or at once on an unused tap. Both paths reset the idle timer.
 */
using UnityEngine;

public class ElevatorHinter : MasterBehaviour {
    private ElevatorControllBox _controllBox;

    private const float SHAKE_TIMEOUT = 20f;
    /// <summary>
    /// Starting at −18 makes the first idle shake come once Time.time passes 2 seconds, not 20.
    /// </summary>
    private float _shakeTimestamp = -SHAKE_TIMEOUT + 2.0f;

    public override void Setup() {
        base.Setup();

        _controllBox = RootBehaviour<Game>.Instance.basementElevator.controllBox;

        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.MIN);
    }

    public override void Tick() {
        base.Tick();

        if (Mathf.Abs(_controllBox.GetBoxDir()) > 0f) {
            _shakeTimestamp = Time.time;
        }

        if (Time.time - _shakeTimestamp > SHAKE_TIMEOUT) {
            _controllBox.ShakeLever();
            _shakeTimestamp = Time.time;
        }
    }

    public void OnTouch(System.Collections.Generic.List<STTouch> touches) {
        for (int i = 0; i < touches.Count; i++) {
            STTouch touch = touches[i];
            // Taps already marked Used are ignored.
            if (touch.State == STTouchState.Release && touch.Tapped && !touch.Used) {
                _controllBox.ShakeLever();
                _shakeTimestamp = Time.time;
            }
        }
    }
}
