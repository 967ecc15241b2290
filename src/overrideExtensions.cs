/*
 * Adds AnimationCurve helpers for the last key time and the first and last key values. It also
 * wraps two or three curves into one evaluator for quaternions, Vector3 and Vector2. Each wrapper
 * can flip the sign of chosen axes through a sign argument, and can evaluate from a 0 to 1 time
 * scaled by the longest curve duration. ColliderExtensions adds a raycast against a sphere
 * collider with a 100 unit range.
 */
using UnityEngine;

public static class AnimationCurveExtensions {
	public static float Duration( this AnimationCurve curve ) {
		// Empty curves report 0 for duration and for both end values.
		if ( curve.length > 0 ) {
			// The last key's time counts as the duration, so a curve whose first key is after 0 is
			// still measured from 0.
			return curve[ curve.length - 1].time;
		}

		return 0.0f;
	}

	public static float EndValue( this AnimationCurve curve ) {
		if ( curve.length > 0 ) {
			return curve.keys[ curve.length - 1 ].value;
		}

		return 0.0f;
	}

	public static float StartValue( this AnimationCurve curve ) {
		if ( curve.length > 0 ) {
			return curve.keys[ 0 ].value;
		}

		return 0.0f;
	}
}

[System.Serializable]
public class QuaternionAnimationCurve {
	public AnimationCurve x;
	public bool alternateSignX;
	public AnimationCurve y;
	public bool alternateSignY;
	public AnimationCurve z;
	public bool alternateSignZ;

	private float _duration = -1.0f;

	/// <summary>
	/// An infinite t is mapped to twice the duration in its sign's direction, so the curve's wrap
	/// mode decides the value; the duration is computed first if it is not cached yet.
	/// </summary>
	public Quaternion Evaluate( float t, float sign = 1.0f ) {
		if ( t == float.PositiveInfinity || t == float.NegativeInfinity )
			t = Mathf.Sign( t ) * GetDuration() * 2f;

		// Only axes flagged for alternation take the sign. For example, sign -1 with only
		// alternateSignY set turns Euler (10, 20, 30) into (10, -20, 30).
		var signX = alternateSignX ? sign : 1.0f;
		var signY = alternateSignY ? sign : 1.0f;
		var signZ = alternateSignZ ? sign : 1.0f;

		// An empty axis curve contributes 0 degrees.
		float valX = x.length > 0 ? x.Evaluate( t ) : 0f;
		float valY = y.length > 0 ? y.Evaluate( t ) : 0f;
		float valZ = z.length > 0 ? z.Evaluate( t ) : 0f;

		return Quaternion.Euler( signX * valX, signY * valY, signZ * valZ );
	}

	public Quaternion EvaluateNormalized( float t, float sign = 1.0f ) {
		t = Mathf.Clamp01( t );
		// A value of -1 means the duration is not yet computed. After that it stays cached, so
		// later edits to the curves keep the old duration.
		if ( _duration == -1.0f ) {
			_duration = ComputeDuration();
		}

		// With curves ending at 2 and 3 seconds, t = 0.5 is evaluated at 1.5 seconds.
		return Evaluate( t * _duration, sign );
	}

	private float ComputeDuration() {
		return Mathf.Max(
			Mathf.Max( x.Duration(), y.Duration() ),
			z.Duration()
		);
	}

	public float GetDuration() {
		if ( _duration != -1f )
			return _duration;

		_duration = ComputeDuration();
		return _duration;
	}
}

[System.Serializable]
public class Vector3AnimationCurve {
	[Header( "Move sideways" )]
	public AnimationCurve x;
	public bool alternateSignX;
	[Header( "Move vertically" )]
	public AnimationCurve y;
	public bool alternateSignY;
	[Header( "Move forward" )]
	public AnimationCurve z;
	public bool alternateSignZ;

	private float _duration = -1.0f;

	public Vector3 Evaluate( float t, float sign = 1.0f ) {
		var signX = alternateSignX ? sign : 1.0f;
		var signY = alternateSignY ? sign : 1.0f;
		var signZ = alternateSignZ ? sign : 1.0f;

		return new Vector3( signX * x.Evaluate( t ), signY * y.Evaluate( t ), signZ * z.Evaluate( t ) );
	}

	public Vector3 EvaluateNormalized( float t, float sign = 1.0f ) {
		t = Mathf.Clamp01( t );
		if ( _duration == -1.0f ) {
			_duration = ComputeDuration();
		}

		return Evaluate( t * _duration, sign );
	}

	private float ComputeDuration() {
		return Mathf.Max(
			Mathf.Max( x.Duration(), y.Duration() ),
			z.Duration()
		);
	}

	/// <summary>
	/// Recomputes on every call rather than reading the value cached by EvaluateNormalized.
	/// </summary>
	public float Duration() {
		return ComputeDuration();
	}
}

[System.Serializable]
public class Vector2AnimationCurve {
	[Header( "Move sideways" )]
	public AnimationCurve x;
	public bool alternateSignX;
	[Header( "Move vertically" )]
	public AnimationCurve y;
	public bool alternateSignY;

	private float _duration = -1.0f;

	public Vector2 Evaluate( float t, float sign = 1.0f ) {
		var signX = alternateSignX ? sign : 1.0f;
		var signY = alternateSignY ? sign : 1.0f;

		return new Vector2( signX * x.Evaluate( t ), signY * y.Evaluate( t ) );
	}

	public Vector3 EvaluateXYX( float t, float sign = 1.0f ) {
		Vector3 ans = ( Vector3 )Evaluate( t, sign );
		// Copies x into z, so (2, 5) becomes (2, 5, 2).
		ans.z = ans.x;
		return ans;
	}

	public Vector2 EvaluateNormalized( float t, float sign = 1.0f ) {
		t = Mathf.Clamp01( t );
		if ( _duration == -1.0f ) {
			_duration = ComputeDuration();
		}

		return Evaluate( t * _duration, sign );
	}

	private float ComputeDuration() {
		return Mathf.Max(
			x.Duration(),
			y.Duration()
		);
	}

	public float Duration() {
		return ComputeDuration();
	}
}

public static class ColliderExtensions {
	public static bool Raycast( this SphereCollider collider, Ray ray ) {
		RaycastHit hit;
		// Hits farther than 100 units along the ray count as misses, and the hit details are
		// discarded.
		return collider.Raycast( ray, out hit, 100f );
	}
}
