/*
 * Three AnimationCurves evaluated at the same time to give a Vector3.
 */
using System;
using UnityEngine;

[Serializable]
public class VectorCurve3D
{
	public AnimationCurve x;
	public AnimationCurve y;
	public AnimationCurve z;

	/// <summary>
	/// Each axis defaults to a curve from 0 at time 0 to 1 at time 1, so Evaluate(0.5) gives (0.5,
	/// 0.5, 0.5).
	/// </summary>
	public VectorCurve3D() {
		x = new AnimationCurve (new Keyframe[] {
			new Keyframe(0f, 0f),
			new Keyframe(1f, 1f)
		});

		y = new AnimationCurve (new Keyframe[] {
			new Keyframe(0f, 0f),
			new Keyframe(1f, 1f)
		});

		z = new AnimationCurve (new Keyframe[] {
			new Keyframe(0f, 0f),
			new Keyframe(1f, 1f)
		});
	}

	public Vector3 Evaluate(float time) {
		return new Vector3(x.Evaluate(time), y.Evaluate(time), z.Evaluate(time));
	}
}
