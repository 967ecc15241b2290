using UnityEngine;

/// <summary>
/// Drives the seed and ring pivots each tick: spin speeds ramp toward a maximum when untouched, and
/// the rocking tilt narrows while the orbit is touched.
/// </summary>
public class TopFloorPlanetRotation : MasterBehaviour
{
	// Serialised fields
	[Header("Planet Seed Rotation")]
	public Transform						seedPivot;
	public Transform						ringPivot;
	public AnimationCurve					ringRockAngle;
	public AnimationCurve					seedRockAngle;
	public AnimationCurve					seedHoverPosition;
	
	// Private fields
	TopFloorFruitPotAstronomicalBody		_orbitObject;
	
	float									_ringRotationSpeed;
	float									_seedRotationSpeed;

	float									_ringRotation;
	float									_seedRotation;

	float _seedNormalRotationMax;
	float _ringNormalRotationMax;

	float _seedRockingRadius;
	float _ringRockingRadius;

	// Private constants
	const float 							ROTATION_ACCELERATION = 90.0f;
	const float 							ROTATION_DECELERATION = 180.0f;

	const float 							SEED_ROTATION_MAX_SPEED = 90.0f;
	const float 							RING_ROTATION_MAX_SPEED = 90.0f;

	const float 							SEED_ROCKING_SPEED = 0.5f;
	const float 							RING_ROCKING_SPEED = 0.5f;

	const float								SEED_ROCK_RADIUS_MIN = 0.1f;
	const float 							SEED_ROCK_RADIUS_MAX = 0.15f;

	const float								RING_ROCK_RADIUS_MIN = 0.1f;
	const float 							RING_ROCK_RADIUS_MAX = 0.5f;

	const float 							RING_HOVER_HEIGHT = 0.05f;
	const float 							RING_HOVER_SPEED = 0.2f;

	// MasterBehaviour functions
	public override void Setup()
	{
		base.Setup();

		// Tick depends on this component being on the same object; without it the first Tick
		// throws.
		_orbitObject = GetComponent<TopFloorFruitPotAstronomicalBody>();
	}

	public override void Tick()
	{
		base.Tick();

		bool isTouched = _orbitObject.orbit.IsTouched();

		// check if the seed is rotating (if not touched) and accelerate if so
		if(!isTouched && _seedRotationSpeed < SEED_ROTATION_MAX_SPEED)
		{
			// Speeds up by SEED_ROTATION_MAX_SPEED per second and clamps at that speed, e.g. 0 to
			// 90 degrees per second in one second.
			_seedRotationSpeed = Mathf.Min(_seedRotationSpeed + SEED_ROTATION_MAX_SPEED * Time.deltaTime, SEED_ROTATION_MAX_SPEED);
		}
		// otherwise decelerate
		else if(isTouched)
		{
			// At 180 degrees per second of deceleration, full speed stops in half a second;
			// clamped at zero so it never spins backwards.
			_seedRotationSpeed = Mathf.Max(_seedRotationSpeed - ROTATION_DECELERATION * Time.deltaTime, 0.0f);
		}

		// calculate the desired seed rotation and keep it within 360 degrees
		_seedRotation = (_seedRotation + _seedRotationSpeed * Time.deltaTime) % 360.0f;

		// Moving at one unit per second, the radius moves between 0.15 and 0.1 in 0.05 seconds.
		_seedRockingRadius = Mathf.MoveTowards(_seedRockingRadius, isTouched ? SEED_ROCK_RADIUS_MIN : SEED_ROCK_RADIUS_MAX, Time.deltaTime);

		// calculate the desired seed world rocking position
		float rockAngle = -seedRockAngle.Evaluate(Time.time * SEED_ROCKING_SPEED) * Mathf.Deg2Rad;
		// The y of 1 keeps the tilt small: with radius 0.15 the axis leans roughly 8.5 degrees
		// from vertical.
		Vector3 rockVector = new Vector3(Mathf.Cos(rockAngle) * _seedRockingRadius, 1.0f, Mathf.Sin(rockAngle) * _seedRockingRadius);

		// then rotate the seed by the normal rotation
		seedPivot.rotation = Quaternion.FromToRotation(Vector3.up, rockVector) * Quaternion.AngleAxis(_seedRotation, Vector3.up);

		// hovering with local position, seed body double child
		seedPivot.localPosition = new Vector3(0f, seedHoverPosition.Evaluate(Time.time * RING_HOVER_SPEED) * RING_HOVER_HEIGHT, 0f);
	

		// rotate the ring if not touched
		if(!isTouched && _ringRotationSpeed < RING_ROTATION_MAX_SPEED)
		{
			// Unlike the seed, the ring never slows when touched; it only stops gaining speed,
			// keeping its current spin.
			_ringRotationSpeed = Mathf.Min(_ringRotationSpeed + RING_ROTATION_MAX_SPEED * Time.deltaTime, RING_ROTATION_MAX_SPEED);
		}

		// calculate the desired ring rotation
		_ringRotation = (_ringRotation + _ringRotationSpeed * Time.deltaTime) % 360.0f;

		// Ring radius can reach 0.5, so its lean (about 26.6 degrees) is much larger than the
		// seed's.
		_ringRockingRadius = Mathf.MoveTowards(_ringRockingRadius, isTouched ? RING_ROCK_RADIUS_MIN : RING_ROCK_RADIUS_MAX, Time.deltaTime);

		// calculate the desired ring world rocking position
		rockAngle = ringRockAngle.Evaluate(Time.time * RING_ROCKING_SPEED) * Mathf.Deg2Rad;
		rockVector = new Vector3(Mathf.Cos(rockAngle) * _ringRockingRadius, 1.0f, Mathf.Sin(rockAngle) * _ringRockingRadius);

		// calculate ring rotation in world space (start with rocking and rotate to our normal rotation)
		ringPivot.rotation = Quaternion.FromToRotation(Vector3.up, rockVector) * Quaternion.AngleAxis(-_ringRotation, Vector3.up);
	}
}
