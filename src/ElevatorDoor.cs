/*
 * Drives a two-leaf sliding door. The base door supplies an open amount, and Tick maps it through
 * the opening curve to a slide value. The left leaf moves along +x and the right along −x from
 * their cached starting positions, and a sound plays when the open amount starts rising or
 * falling. Setup must run before Tick because it records those starting positions. IsOpen and
 * IsClosed read the slide value that Tick last computed.
 */
using UnityEngine;

public class ElevatorDoor : DoorBase {
    [Header("Sliding References")]
    public Transform leftDoorTransform;
    public Transform rightDoorTransform;

    public bool invertDrag;

    [Header("Sliding Config")]
    public float slideMax = 1.0f;
    [MinMaxRange(0f, 1f)]
    public Vector2 dragMinMax = new Vector2(0f, 1f);
    public float slideDistance = 2.0f;

    private float _currentSlideVal = 0.0f;

    //Transform animated
    protected Vector3 _initLocalPositionLeft;
    protected Vector3 _initLocalPositionRight;

    private float lastDoorPosition;
    private bool _hasPlayedOpen;

    [Header("Basement Refs")]
    public Transform doorPivot;

    public override void Setup() {
        base.Setup();

        // Leaves are always placed relative to these cached positions, so repeated Ticks never
        // accumulate drift.
        _initLocalPositionLeft = leftDoorTransform.localPosition;
        _initLocalPositionRight = rightDoorTransform.localPosition;

        _dragMinMax = dragMinMax;
        _invertDrag = invertDrag;

        if (doorPivot != null) {
            transform.parent = doorPivot;
            transform.localPosition = Vector3.zero;
        }
    }

    public override void Tick() {
        base.Tick();

        // Example: slideMax 1, slideDistance 2 and a curve value of 0.5 give a slide of 0.5, which
        // moves each leaf 1 unit.
        _currentSlideVal = openingCurve.Evaluate(_smoothedOpenT) * slideMax;

        leftDoorTransform.localPosition = _initLocalPositionLeft + Vector3.right * (_currentSlideVal * slideDistance);
        rightDoorTransform.localPosition = _initLocalPositionRight + Vector3.left * (_currentSlideVal * slideDistance);

        // Dividing by slideMax gives back the raw curve value.
        _visualOpenAmount = _currentSlideVal / slideMax;


        if (_currentOpenT != lastDoorPosition) {
            // The open sound fires once per opening, and only while the open amount rises below
            // 0.5 with no touch holding the door. _hasPlayedOpen then arms the close sound, which
            // fires on the first decrease.
            if (lastDoorPosition < _currentOpenT && _currentOpenT < 0.5f && !_hasPlayedOpen && _touch == null) {
                SAEffect effect = LevelManager.Instance.GetCurrentLevel().levelType == LevelType.Hub ? AudioHub.generalHub.elevatorDoorOpen : AudioHub.generalHub.elevatorDoorOpenInElevator;

                AudioManager.PlayEffect(effect, transform.position);
                _hasPlayedOpen = true;
            } else if (lastDoorPosition > _currentOpenT && _hasPlayedOpen && _touch == null) {
                SAEffect effect = LevelManager.Instance.GetCurrentLevel().levelType == LevelType.Hub ? AudioHub.generalHub.elevatorDoorClose : AudioHub.generalHub.elevatorDoorCloseInElevator;

                AudioManager.PlayEffect(effect, transform.position);
                _hasPlayedOpen = false;
            }
        }

        lastDoorPosition = _currentOpenT;
    }

    public override bool IsOpen() {
        // Open means more than 20 percent of the slide range.
        return (_currentSlideVal / slideMax) > 0.2f;
    }

    public override bool IsClosed() {
        return Mathf.Approximately(_currentSlideVal, 0);
    }

    public override void SetAsOpenAndClose(float openAmount = 0.5f, float waitBeforeClose = 0) {
        _currentOpenT = openAmount;
        _smoothedOpenT = openAmount;
        _playerWantsOpen = false;
        // Marking the open sound as played suppresses it for this jump and lets a later closing
        // movement play the close sound.
        _hasPlayedOpen = true;
    }

    public override bool IsInterestedInTouch(STTouch touch) {
        // A touch already holding the door stays accepted without a raycast.
        if (touch == _touch) {
            return true;
        }

        RaycastHit hit;
        for (int i = 0; i < interactionColliders.Length; ++i) {
            // Any other touch must hit one of the interaction colliders within 100 units.
            if (interactionColliders[i].Raycast(touch.ToRay(), out hit, 100f)) {
                return true;
            }
        }
        return false;
    }
}
