/*
 * Jitters a set of transforms and plays a shaking loop in proportion to how far the elevator
 * control box is pushed. Setup records each part's rest position. Tick eases an intensity toward
 * the curve value of the input magnitude and offsets the parts randomly around their rest
 * positions. Once intensity reaches zero, the parts return to rest.
 */
using System;
using UnityEngine;

[Serializable]
public class ElevatorShaking : SubComponent {
    [Serializable]
    public class ElevatorShakingPart {
        public Transform transform;
        public float magnitude;
        [NonSerialized] public Vector3 origLocalPos;
    }

    public AnimationCurve elevatorSpeedToIntensity;
    public ElevatorShakingPart[] shakingParts;

    private float _currentIntensity;
    private float _targetIntensity;

    private SASource _shakingLoop;

    public override void Init() {
        base.Init();
    }

    public override void Setup() {
        base.Setup();

        for (int i = 0; i < shakingParts.Length; i++) {
            shakingParts[i].origLocalPos = shakingParts[i].transform.localPosition;
        }
    }

    public override void Tick() {
        base.Tick();

        float speed = Mathf.Abs(Game.Instance.basementElevator.controllBox.GetBoxDir());

        _targetIntensity = elevatorSpeedToIntensity.Evaluate(speed);

        // Eases at 10 per second, so going from 0 to 0.5 takes 0.05 seconds.
        _currentIntensity = Mathf.MoveTowards(_currentIntensity, _targetIntensity, Time.deltaTime * 10.0f);

        if (_currentIntensity > 0) {
            for (int i = 0; i < shakingParts.Length; i++) {
                // Each frame picks a fresh offset of up to intensity times the part's magnitude.
                // Offsets never accumulate because they start from the rest position.
                shakingParts[i].transform.localPosition = shakingParts[i].origLocalPos + UnityEngine.Random.insideUnitSphere * _currentIntensity * shakingParts[i].magnitude;
            }

            // Loop volume equals the current intensity.
            _shakingLoop = AudioManager.PlayLoop(AudioHub.basementElevator.elevatorShaking, _shakingLoop, 0, _currentIntensity, float.MinValue);
        } else {
            for (int i = 0; i < shakingParts.Length; i++) {
                shakingParts[i].transform.localPosition = shakingParts[i].origLocalPos;
            }
        }
    }
}
