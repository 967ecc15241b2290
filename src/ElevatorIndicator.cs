/*
 * Swings a floor-indicator arm toward the value reported by a source component, using a damped
 * spring plus a random shake. LateSetup finds the source and snaps the arm to its current value.
 * Tick then follows the source each frame. Without a source, the target stays at 0.5.
 */
using UnityEngine;

public class ElevatorIndicator : MasterBehaviour
{
	[Header("Refs")]
	public Transform armPivot;

	[Header("Source")]
	public GameObject elevatorIndicator;

	private IElevatorIndicatorSource _elevatorIndicator;

	[Header("Animation")]
	public AnimationCurve indicatorPosition;

	public AnimationCurve shakeStrenght;

	[Header("Spring")]
	public float springSpeed = 10f;

	public float springDamping = 10f;

	private float _springVelocity;

	private float _targetIndication = 0.5f;

	private float _currentIndication = 0.5f;

	private const float ARM_ANGLE_MAX = 66f;

	private const float ARM_SHAKE_MAX_ANGLE = 8f;

	public override void LateSetup()
	{
		base.LateSetup();
		_elevatorIndicator = elevatorIndicator.GetComponent<IElevatorIndicatorSource>();
		if (_elevatorIndicator != null)
		{
			// Current and target are both set, so the spring starts at rest with no swing on the
			// first frame.
			_currentIndication = (_targetIndication = _elevatorIndicator.GetFloorIndicatorValue());
			float z = Mathf.LerpUnclamped(-ARM_ANGLE_MAX, ARM_ANGLE_MAX, _currentIndication);
			armPivot.localRotation = Quaternion.Euler(0f, 0f, z);
		}
		else
		{
			_currentIndication = (_targetIndication = 0.5f);
		}
	}

	public override void Tick()
	{
		base.Tick();
		if (_elevatorIndicator != null)
		{
			_targetIndication = _elevatorIndicator.GetFloorIndicatorValue();
		}
		float indicationDelta = _targetIndication - _currentIndication;
		_springVelocity -= _springVelocity * springDamping * Time.deltaTime;
		_springVelocity += indicationDelta * springSpeed * Time.deltaTime;
		_currentIndication += _springVelocity * Time.deltaTime;
		// Value 0 maps to +66 degrees and value 1 to -66. This is reversed from the snap in
		// LateSetup. The shake adds only positive angles, up to 8 degrees times the curve's
		// strength.
		float z = Mathf.LerpUnclamped(ARM_ANGLE_MAX, -ARM_ANGLE_MAX, indicatorPosition.Evaluate(_currentIndication)) + Random.value * shakeStrenght.Evaluate(_currentIndication) * ARM_SHAKE_MAX_ANGLE;
		armPivot.localRotation = Quaternion.Euler(0f, 0f, z);
	}
}
