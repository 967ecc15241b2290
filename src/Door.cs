/*
 * Hinged door that turns its open amount into a rotation about hingeAxis, and plays open, close
 * and squeak sounds as that amount changes. The base class supplies _currentOpenT, _smoothedOpenT
 * and the opening curve. Tick maps the smoothed value through the curve to an angle of up to
 * maxOpenAngle, and compares the raw value with last frame's to tell the direction of movement.
 * SetAsOpenAndClose jumps straight to a given amount.
 */
using UnityEngine;

public class Door : DoorBase
{
    [Header("Door References")]
    public Transform hingeTransform;
    [Header("Door Config")]
    public float maxOpenAngle = 160f;
    public Vector3 hingeAxis = Vector3.up;
    [MinMaxRange(0f, 1f)]
    public Vector2 dragMinMax = new Vector2(0.15f, 0.85f);
    public bool invertDrag = true;
    private float _currentOpenAngle;
    private Quaternion _hingeInitRot;
    private float lastDoorPosition;
    private bool _hasPlayedOpen;
    private float _velocity;

    public override void Setup()
    {
        base.Setup();
        _hingeInitRot = hingeTransform.localRotation;
        // Copies the inspector drag settings into the base class fields.
        _dragMinMax = dragMinMax;
        _invertDrag = invertDrag;
    }

    public override void Tick()
    {
        base.Tick();
        if (SingleBehaviour<LevelManager>.Instance.IsLoadingScene())
        {
            return;
        }
        // The angle follows the smoothed value, while the sound checks below use the raw
        // _currentOpenT.
        _currentOpenAngle = openingCurve.Evaluate(_smoothedOpenT) * maxOpenAngle;
        hingeTransform.localRotation = _hingeInitRot * Quaternion.AngleAxis(_currentOpenAngle, hingeAxis);
        if (_currentOpenT != lastDoorPosition)
        {
            // The open sound plays once per opening, only while opening and still below half. For
            // example, moving 0 → 0.1 plays it, and 0.1 → 0.3 does not, because _hasPlayedOpen is
            // already set.
            if (lastDoorPosition < _currentOpenT && _currentOpenT < 0.5f && !_hasPlayedOpen)
            {
                switch (doorType)
                {
                    case DoorType.LEVELDOOR:
                        // Level and entrance doors pan the sound from the touch; the fridge plays
                        // centred.
                        AudioManager.PlayEffect(AudioHub.generalHub.doorOpenInit, _touch, -1f, -1f);
                        break;
                    case DoorType.FRIDGEDOOR:
                        AudioManager.PlayEffect(AudioHub.kitchenCorridor.fridgeOpen, 0f, -1f, -1f);
                        break;
                    case DoorType.ENTRANCEDOOR:
                        AudioManager.PlayEffect(AudioHub.generalHub.doorOpenInit, _touch, -1f, -1f);
                        break;
                }
                _hasPlayedOpen = true;
            }
            else if (lastDoorPosition > _currentOpenT && _currentOpenT == 0 && _hasPlayedOpen)
            {
                switch (doorType)
                {
                    case DoorType.LEVELDOOR:
                        AudioManager.PlayEffect(AudioHub.generalHub.doorClose, 0f, -1f, -1f);
                        break;
                    case DoorType.FRIDGEDOOR:
                        AudioManager.PlayEffect(AudioHub.kitchenCorridor.fridgeClose, 0f, -1f, -1f);
                        break;
                    case DoorType.ENTRANCEDOOR:
                        AudioManager.PlayEffect(AudioHub.generalHub.doorClose, 0f, -1f, -1f);
                        break;
                }
                _hasPlayedOpen = false;
            }
        }
        if (doorType == DoorType.LEVELDOOR || doorType == DoorType.ENTRANCEDOOR)
        {
            if (!Mathf.Approximately(_currentOpenT, lastDoorPosition))
            {
                // Only level and entrance doors squeak, and they are fed this frame's change along
                // with the current amount.
                SingleBehaviour<DoorSqueaking>.Instance.SqueakUpdate(_currentOpenT - lastDoorPosition, _currentOpenT);
            }
        }
        _velocity = _currentOpenT - lastDoorPosition;
        lastDoorPosition = _currentOpenT;
        // The curve-shaped amount, as a fraction of the maximum angle.
        _visualOpenAmount = _currentOpenAngle / maxOpenAngle;
    }

    public float GetVelocity()
    {
        return _velocity;
    }

    public override void OnTouchUpdate(STTouch touch)
    {
        base.OnTouchUpdate(touch);
    }

    public override bool IsOpen()
    {
        // The door counts as open above 20% of the maximum angle, which is 32 degrees with the
        // default 160. IsClosed instead checks the raw amount against 0.
        return (_currentOpenAngle / maxOpenAngle) > 0.2f;
    }

    public override bool IsClosed()
    {
        return Mathf.Approximately(_currentOpenT, 0f);
    }

    public override void SetAsOpenAndClose(float openAmount = 0.5f, float waitBeforeClose = 0f)
    {
        // Raw and smoothed amounts are both set, so there is no easing and the hinge turns at
        // once. _hasPlayedOpen is set so that a later return to 0 plays the close sound.
        _currentOpenT = openAmount;
        _smoothedOpenT = openAmount;
        _currentOpenAngle = openingCurve.Evaluate(_currentOpenT) * maxOpenAngle;
        hingeTransform.localRotation = _hingeInitRot * Quaternion.AngleAxis(_currentOpenAngle, hingeAxis);
        _playerWantsOpen = false;
        _hasPlayedOpen = true;
        _waitBeforeClose = waitBeforeClose;
        SingleBehaviour<DoorSqueaking>.Instance.SqueakReset();
    }
}
