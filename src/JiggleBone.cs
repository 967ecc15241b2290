using UnityEngine;

/// <summary>
/// Spring simulation that swings a bone toward a point along its rest axis, with optional squash
/// and stretch.
/// </summary>
public class JiggleBone : MonoBehaviour {
	//Target position: updated in FixedUpdate
	private Vector3 targetPos = new Vector3();
	//Dynamic position: updated in LateUpdate
	private Vector3 dynamicPos = new Vector3();
	//This is the bone rest axis, e.g. (0, -1, 0) for a short tail, (0, -1, -1) for a long tail, (0, 0, -1) for an horizontal pony tail
	public Vector3 boneAxis = new Vector3( 0, 1, 0 );
	//This is mostly used by the script, better to temporarily debugMode = true to see how it affects your bone
	public Vector3 boneLookAxis = new Vector3( 0, 0, -1 );
	//Fix bone rotation to adjust all in one
	public Vector3 boneFixRotation = new Vector3( 90, 0, 0 );
	//How far is the target from the bone (bone length)
	public float targetDistance = 2f;
	//When stiffness is set to 0 the bone behaves like a fixed length pendulum
	public Vector3 axisStiffness = new Vector3( 0.2f, 0.2f, 0.2f );

	//Standard simulation parameters, I suggest to leave them be
	public float bMass = 0.9f;
	public float bDamping = 0.75f;
	public float bGravity = 0.75f;

	private bool _enabled = true;

	//Force affecting the bone, calculated from mass, damping and stiffness
	private Vector3 force = new Vector3();
	private Vector3 acc = new Vector3();
	private Vector3 vel = new Vector3();

	private void Awake() {
		targetPos = transform.position + transform.TransformDirection(
			new Vector3( boneAxis.x * targetDistance, boneAxis.y * targetDistance, boneAxis.z * targetDistance ) );
		dynamicPos = targetPos;

		// Stiffness is clamped to 0 to 1 once here; values set later are not clamped.
		axisStiffness.x = Mathf.Clamp( axisStiffness.x, 0f, 1f );
		axisStiffness.y = Mathf.Clamp( axisStiffness.y, 0f, 1f );
		axisStiffness.z = Mathf.Clamp( axisStiffness.z, 0f, 1f );

		// The rest rotation is kept to return to when jiggling is switched off.
		_originalRotation = transform.localRotation;
		_rotation = transform.rotation;
	}

	public bool SquashAndStretch = false;
	public float sideStretch = 0.15f;
	public float frontStretch = 0.2f;
	private Quaternion _originalRotation;
	private Quaternion _rotation;

	private Vector3 _originalScale;

	/// <summary>
	/// Turning off does not stop at once: LateUpdate eases back to the given scale and rest
	/// rotation, then disables the component.
	/// </summary>
	public void SetEnabled( bool enabled, Vector3 originalScale ) {
		_originalScale = originalScale;
		_enabled = enabled;

		// Enabling the component again is needed since it disables itself after easing back.
		if ( enabled && !this.enabled )
			this.enabled = true;
	}

	/// <summary>
	/// Resets the rotation and places the spring point at rest, so the bone does not snap from old
	/// motion.
	/// </summary>
	public void ResetJiggleValues() {
		transform.localRotation = _originalRotation;
		_rotation = transform.rotation;

		dynamicPos = transform.position + transform.TransformDirection(
			new Vector3( boneAxis.x * targetDistance, boneAxis.y * targetDistance, boneAxis.z * targetDistance ) );
	}

	private void LateUpdate() {
		if ( !_enabled ) {
			// Scale moves 10 units per second and rotation 10 degrees per second toward rest.
			Vector3 scale = Vector3.MoveTowards( transform.localScale, _originalScale, Time.deltaTime * 10f );
			transform.localScale = scale;
			// This rotation is applied and then compared, so the stop check waits until the bone
			// has reached the rest rotation.
			Quaternion rotation = Quaternion.RotateTowards( transform.localRotation, _originalRotation, Time.deltaTime * 10f );
			transform.localRotation = rotation;

			if ( scale == _originalScale && rotation == _originalRotation )
				this.enabled = false;
		} else {
			//Copy parent rotation in local space
			Quaternion parentRotation = transform.rotation;
			// Rotation is cleared so the target offset below is taken in world axes.
			transform.rotation = new Quaternion();

			//Debug target
			Vector3 trans = transform.TransformDirection(
				new Vector3( boneAxis.x * targetDistance, boneAxis.y * targetDistance, boneAxis.z * targetDistance ) );
			Vector3 targetPos = transform.position + trans;

			//Calculate force
			force = Vector3.Scale( ( targetPos - dynamicPos ), axisStiffness );

			//Calculate the resulting acceleration from the force by dividing it by the mass
			acc = force / bMass;

			//Damp velocity with slow transition
			vel += acc * ( 1 - bDamping );

			//Rotate dynamic position
			dynamicPos += vel + force;

			//Rotate bone towards dynamicPos
			transform.LookAt( dynamicPos, transform.parent.rotation * boneLookAxis );

			var targetRotation = transform.rotation * Quaternion.Euler( boneFixRotation );
			// Smoothing at 20 per second, so the result depends on the frame rate; at 60 fps each
			// frame moves about a third of the way.
			_rotation = Quaternion.Slerp( _rotation, targetRotation, Time.deltaTime * 20f );
			transform.rotation = _rotation;
			_rotation = transform.rotation;

			if ( SquashAndStretch ) {
				var fwdDist = dynamicPos - targetPos;
				float d = fwdDist.magnitude;
				float sidesScale;
				// Axes off the bone axis shrink and the bone axis grows as the spring lags; a lag
				// of 1 with defaults gives side scale 0.85 and length 1.2.
				if ( boneAxis.x == 0f ) {
					sidesScale = 1f + -d * sideStretch;
				} else {
					sidesScale = 1f + d * frontStretch;
				}
				float topScale;
				if ( boneAxis.y == 0f ) {
					topScale = 1f + -d * sideStretch;
				} else {
					topScale = 1f + d * frontStretch;
				}
				float frontScale;
				if ( boneAxis.z == 0f ) {
					frontScale = 1f + -d * sideStretch;
				} else {
					frontScale = 1f + d * frontStretch;
				}
				transform.localScale = new Vector3( sidesScale, topScale, frontScale );
			}

			if ( debugMode ) {
				Debug.DrawRay( transform.position, trans, Color.blue );
				Debug.DrawRay( transform.position, boneLookAxis, Color.green );
				Debug.DrawRay( targetPos, Vector3.up * 0.2f, Color.yellow );
				Debug.DrawRay( dynamicPos, Vector3.up * 0.2f, Color.red );
			}
		}
	}

	//Enable debug
	public bool debugMode = true;
}
