/*
 * Fires designer-configured UnityEvents as the elevator's normalized height enters a range, moves
 * within it and leaves it. Each Tick works out the range status of the owning shaft's previous and
 * current normalized heights for every configured event. Each callback receives the current
 * normalized height.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ElevatorShaftEvents : SubComponent {
    [Serializable]
    public class ElevatorUnityEvent : UnityEvent<float> { }

    [Serializable]
    public struct ElevatorEvent {
        [Tooltip("Used for visual representation in the scene view")]
        public Color viewColor;

        [MinMaxRange(0f, 1f)]
        public Vector2 range;

        public ElevatorUnityEvent start;
        public ElevatorUnityEvent update;
        public ElevatorUnityEvent end;
    }

    public ElevatorEvent[] events;

    private ElevatorShaft _shaft = null;

    public override void Init() {
        base.Init();

        // Tick needs the owner to be an ElevatorShaft; the shaft's Init wires this subcomponent.
        _shaft = master as ElevatorShaft;
    }

    public override void Setup() {
        base.Setup();
    }

    public override void LateSetup() {
        base.LateSetup();
    }

    public override void Tick() {
        base.Tick();

        float normalizedHeightNow = _shaft.GetCurrentNormalizedHeight();
        float normalizedHeightPrev = _shaft.GetPreviusNormalizedHeight();

        for (int i = 0; i < events.Length; i++) {
            ElevatorEvent elevatorEvent = events[i];

            int prevRangeStatus = elevatorEvent.range.GetRangeStatus(normalizedHeightPrev);
            int currentRangeStatus = elevatorEvent.range.GetRangeStatus(normalizedHeightNow);

            // Start fires when the status goes from negative to non-negative, or from positive to
            // non-positive, and end mirrors this. Example: a jump from below the range to above it
            // in one frame fires start and end together, with no update.
            if (((prevRangeStatus < 0 && currentRangeStatus >= 0))
                || ((prevRangeStatus > 0 && currentRangeStatus <= 0))) {
                elevatorEvent.start.Invoke(normalizedHeightNow);
            }

            // Update fires only when both frames are inside the range.
            if (prevRangeStatus == 0 && currentRangeStatus == 0) {
                elevatorEvent.update.Invoke(normalizedHeightNow);
            }

            if (((prevRangeStatus <= 0 && currentRangeStatus > 0))
                || ((prevRangeStatus >= 0 && currentRangeStatus < 0))) {
                elevatorEvent.end.Invoke(normalizedHeightNow);
            }
        }
    }
}
