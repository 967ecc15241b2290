/*
 * Knocks the elevator pivot sideways and rolls it along curves after an impact. The motion is
 * measured from the pose saved in Setup and ends when the offset curve runs out. Only one impact
 * plays at a time. ImpactElevatorRandom adds chance-based hits only while the shaft's normalized
 * velocity is above 0.1.
 */
using System;
using UnityEngine;

[Serializable]
public class ElevatorImpact : SubComponent
{
	public enum Direction
	{
		Left,
		Right,
		Random
	}

	public Transform elevatorPivot;

	public AnimationCurve impactOffset;

	public AnimationCurve impactRotation;

	private Direction _currentDir;

	private Vector3 _origPos;

	private Quaternion _origRotation;

	/// <summary>
	/// A negative value means idle. Values of 0 or more are the elapsed time of the current impact.
	/// </summary>
	private float _impactTime = -1f;

	private float _impactRandomTime;

	private float _impactRandomTimeout;

	private const float SHAKE_OFFSET_MAGNITUDE = 1.5f;

	private const float SHAKE_ROTATION_MAGNITUDE = 2f;

	private readonly Vector2 _impactRandomTimeoutRange = new Vector2(0.5f, 2f);

	/// <summary>
	/// Left maps to -1 and Right to +1, flipping the offset and roll. Random gives 0, but
	/// ImpactElevator always replaces Random with a side.
	/// </summary>
	private float _currentDirValue
	{
		get
		{
			if (_currentDir == Direction.Left)
			{
				return -1f;
			}
			if (_currentDir == Direction.Right)
			{
				return 1f;
			}
			return 0f;
		}
	}

	public bool ImpactInProgress()
	{
		return _impactTime >= 0f;
	}

	public override void Setup()
	{
		_origPos = elevatorPivot.position;
		_origRotation = elevatorPivot.rotation;
	}

	public override void Tick()
	{
		if (_impactTime >= 0f && _impactTime < impactOffset.Duration())
		{
			_impactTime += Time.deltaTime;
			// The offset is along world right. For example, a curve value of 0.5 moving Right
			// gives 0.75 units.
			Vector3 offset = Vector3.right * (_currentDirValue * impactOffset.Evaluate(_impactTime) * SHAKE_OFFSET_MAGNITUDE);
			elevatorPivot.position = _origPos + offset;
			Quaternion rotation = Quaternion.Euler(0f, 0f, _currentDirValue * impactRotation.Evaluate(_impactTime) * SHAKE_ROTATION_MAGNITUDE);
			elevatorPivot.rotation = _origRotation * rotation;
		}
		else if (_impactTime > 0f)
		{
			_impactTime = -1f;
			// Only the position is restored here. The rotation keeps the last value it was given.
			elevatorPivot.position = _origPos;
		}
	}

	public void ImpactElevator(Direction dir = Direction.Random)
	{
		// Calls during an impact are ignored, so a hit never restarts mid-motion.
		if (!(_impactTime >= 0f))
		{
			_currentDir = dir;
			if (_currentDir == Direction.Random)
			{
				_currentDir = (UnityEngine.Random.value >= 0.5f) ? Direction.Left : Direction.Right;
			}
			_impactTime = 0f;
			AudioManager.PlayEffect(AudioHub.basementElevator.elevatorHitObjectMidMovement, 0f);
		}
	}

	public void ImpactElevatorRandom()
	{
		// Each check that passes the gates restarts the timer. It is a coin flip whether a hit
		// happens. A hit pushes the next check 5 s away. Otherwise the timeout is drawn from the
		// range 0.5 to 2.
		if (!ImpactInProgress() && Time.time - _impactRandomTime > _impactRandomTimeout && RootBehaviour<Game>.Instance.basementElevator.shaft.GetCurrentVelocityNormalized() > 0.1f)
		{
			_impactRandomTime = Time.time;
			_impactRandomTimeout = _impactRandomTimeoutRange.Random();
			if (UnityEngine.Random.value >= 0.5f)
			{
				ImpactElevator(Direction.Random);
				_impactRandomTimeout = 5f;
			}
		}
	}
}
