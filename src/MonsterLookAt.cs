/*
 * Turns a monster's spine, head and eye joints toward a target transform or point. The LookAt
 * methods store a target and a time budget. Each LateTick turns that target into horizontal and
 * vertical angles in the monster's local space, dividing by 90 so 90 degrees becomes 1, and eases
 * the current amounts toward them at turnSpeed. TurnMonster then feeds the amounts through each
 * joint's curves into extra rotation, blended by the look-at weight. The rotations are multiplied
 * onto whatever rotation each joint already has that frame.
 */
using UnityEngine;

[System.Serializable]
public class MonsterLookAt : MonsterSubComponent<Monster>
{
	// Declare variables ---------------------------------------------------------------------------
	[Header( "Monster Position" )]
	public Transform MonsterHeadPosition;

	/// <summary>
	/// Curves receive the angle divided by 90. A target 45 degrees to the side gives 0.5, one
	/// behind can reach ±2, and vertical stays within ±1.
	/// </summary>
	[Tooltip( "All joints combine is assumed to ammount to 90 degrees" )]
	public LookAtJoint[] LookAtJoints;
	/// <summary>
	/// This is a Lerp factor per second. At 60 fps a value of 5 closes about 8% of the remaining
	/// gap each frame.
	/// </summary>
	public float turnSpeed = 5.0f;

	private float _targetTurnAmountHorizontal;
	private float _targetTurnAmontVertical;
	private float _currentTurnAmountHorizontal;
	private float _currentTurnAmountVertical;
	private LookAtStatus _lookAtStatus;
	private Vector3 _lookAtPosition;
	private Transform _lookAtTransform;
	private Vector3 _lookAtTransformOffset;
	/// <summary>
	/// The last resolved target, reused when the target transform is gone or inactive.
	/// </summary>
	private Vector3 _previusLookAtPosition;
	private float _lookAtTime;
	/// <summary>
	/// SetLookAtWeight clamps this to 0..1. At 0, LateTick does nothing and the current amounts
	/// stay frozen.
	/// </summary>
	private float _lookAtWeight = 1.0f;
	private bool _lookAtIndefinetly;
	private bool _isLookingAt;

	// Declare enums -------------------------------------------------------------------------------
	private enum LookAtStatus
	{
		None,
		Transform,
		Position
	}

	[System.Serializable]
	public enum JointType
	{
		Spine,
		Head,
		EyeLeft,
		EyeRight
	}

	[System.Serializable]
	public struct LookAtJoint
	{
		public Transform joint;
		public AnimationCurve horizontalTurnCurve;
		public AnimationCurve verticalTurnCurve;
		public bool ignoreJoint;
		public JointType jointType;
	}

	// Monobehaviour methods -----------------------------------------------------------------------
	public override void LateTick()
	{
		if( _lookAtWeight > 0.0f )
		{
			CalculateTargetAngles( out _targetTurnAmountHorizontal, out _targetTurnAmontVertical );

			// Interpolate the target position
			_currentTurnAmountHorizontal = Mathf.Lerp( _currentTurnAmountHorizontal, _targetTurnAmountHorizontal, Time.deltaTime * turnSpeed );
			_currentTurnAmountVertical = Mathf.Lerp( _currentTurnAmountVertical, _targetTurnAmontVertical, Time.deltaTime * turnSpeed );

			// Actually turn the joints of the monster
			TurnMonster( _currentTurnAmountHorizontal, _currentTurnAmountVertical );
		}
	}

	// Public methods ------------------------------------------------------------------------------
	public bool IsLookingAt()
	{
		return( _isLookingAt );
	}

	public void LookAtTransform( Transform transform, float lookAtTime = 0.1f, bool lookAtIndefinetly = false )
	{
		LookAtTransform( transform, Vector3.zero, lookAtTime, lookAtIndefinetly );
	}

	/// <summary>
	/// Replaces any earlier target. The saved previous position only updates on the next LateTick.
	/// </summary>
	public void LookAtTransform( Transform transform, Vector3 offset, float lookAtTime = 0.1f, bool lookAtIndefinetly = false )
	{
		_lookAtStatus = LookAtStatus.Transform;
		_lookAtTransform = transform;
		_lookAtTime = lookAtTime;
		_lookAtIndefinetly = lookAtIndefinetly;
		_lookAtTransformOffset = offset;
	}

	public void LookAtPosition( Vector3 position, float lookAtTime = 0.1f, bool lookAtIndefinetly = false )
	{
		_lookAtStatus = LookAtStatus.Position;
		_lookAtPosition = position;
		_lookAtTime = lookAtTime;
		_lookAtIndefinetly = lookAtIndefinetly;
	}

	public void SetLookAtWeight( float lookAtWeight )
	{
		_lookAtWeight = Mathf.Clamp01( lookAtWeight );
	}

	// Private methods -----------------------------------------------------------------------------
	private void CalculateTargetAngles( out float targetTurnAmountHorizontal, out float targetTurnAmountVertical )
	{
		// With no time left, both targets become 0, so the joints ease back toward the curves'
		// value at 0.
		if( _lookAtTime > 0 )
		{
			Vector3 lookAtPosition;

			// If we should be looking at a transform
			if( _lookAtStatus == LookAtStatus.Transform && _lookAtTransform != null && _lookAtTransform.gameObject != null && _lookAtTransform.gameObject.activeSelf )
			{
				// Set the position of the transform + offset, and save as last.
				lookAtPosition = _lookAtTransform.position + _lookAtTransformOffset;
				// Saving the resolved point lets the fallback branch keep looking there if the
				// transform is later destroyed or deactivated.
				_previusLookAtPosition = _lookAtTransform.position + _lookAtTransformOffset;

				// Deduct the time, if we're not looking at indefinetly
				if( !_lookAtIndefinetly )
				{
					_lookAtTime = Mathf.Max( 0.0f, _lookAtTime - Time.deltaTime );
				}
			}
			// If we're looking at a position
			else if( _lookAtStatus == LookAtStatus.Position )
			{
				// Set the position and deduct the time
				lookAtPosition = _lookAtPosition;
				_previusLookAtPosition = _lookAtPosition;
				if( !_lookAtIndefinetly )
				{
					_lookAtTime = Mathf.Max( 0.0f, _lookAtTime - Time.deltaTime );
				}
			}
			// Otherwise, handle the current destroyed transform instance
			else
			{
				// A missing target, or status None, looks at the last point. Time counts down here
				// even for indefinite looks, so the gaze releases.
				lookAtPosition = _previusLookAtPosition;
				_lookAtTime = Mathf.Max( 0.0f, _lookAtTime - Time.deltaTime );
			}

			Vector3 difference = lookAtPosition - MonsterHeadPosition.position;

			// Local space makes the angles relative to the monster's facing, with z forward, x
			// right and y up.
			Vector3 localDifference = monster.transform.InverseTransformDirection( difference );
			// For example, local (1,0,1) gives 45 degrees and an amount of 0.5.
			float horizontalAngle = Mathf.Rad2Deg * Mathf.Atan2( localDifference.x, localDifference.z );
			// The pitch is measured against the horizontal distance, so it stays within ±90
			// degrees.
			float verticalAngle = Mathf.Rad2Deg * Mathf.Atan2( localDifference.y, new Vector2( localDifference.x, localDifference.z ).magnitude );

			targetTurnAmountHorizontal = horizontalAngle / 90.0f;
			// The sign is negated, so a target above gives a negative amount: local (0,1,1) yields
			// -0.5.
			targetTurnAmountVertical = verticalAngle / -90.0f;

			_isLookingAt = true;
		}
		else
		{
			targetTurnAmountHorizontal = 0.0f;
			targetTurnAmountVertical = 0.0f;

			_isLookingAt = false;
		}
	}

	private void TurnMonster( float horizontalAmount, float verticalAmount )
	{
		for( var i = 0; i < LookAtJoints.Length; i++ )
		{
			var joint = LookAtJoints[ i ];
			if( !joint.ignoreJoint )
			{
				var horizontalJointAmount = joint.horizontalTurnCurve.Evaluate( horizontalAmount );
				var verticalJointAmount = joint.verticalTurnCurve.Evaluate( verticalAmount );

				switch( joint.jointType )
				{
				case JointType.EyeLeft:
					// The left eye takes pitch negated on X and yaw on Z. Lerp from identity
					// scales the rotation by the weight.
					joint.joint.rotation *= Quaternion.Lerp( Quaternion.identity, Quaternion.Euler( -verticalJointAmount, 0, horizontalJointAmount ), _lookAtWeight );
					break;
				case JointType.EyeRight:
					// The right eye mirrors the left, with both signs flipped.
					joint.joint.rotation *= Quaternion.Lerp( Quaternion.identity, Quaternion.Euler( verticalJointAmount, 0, -horizontalJointAmount ), _lookAtWeight );
					break;
				case JointType.Spine:
				case JointType.Head:
				default:
					// Spine, head and any other type take pitch on X and yaw on Y. A weight of 0.5
					// applies half of the curve's rotation.
					joint.joint.rotation *= Quaternion.Slerp( Quaternion.identity, Quaternion.Euler( verticalJointAmount, horizontalJointAmount, 0 ), _lookAtWeight );
					break;
				}
			}
		}
	}
}
