using System.Collections.Generic;
using UnityEngine;

namespace PlaygroundSplines
{
	/// <summary>
	/// A chain of cubic bezier curves in local space. points holds node, handle, handle, node, …
	/// (3 per curve plus the last node); a looped spline repeats its first node as its last. Time
	/// runs 0..1 over the whole spline, each curve taking an equal share, and every result is in
	/// world space.
	/// </summary>
	public class PlaygroundSpline : MonoBehaviour
	{
		public List<Vector3> points = new List<Vector3>();
		// Added to every time passed in, so the whole spline can be scrolled.
		public float timeOffset;

		[SerializeField]
		private bool _loop;

		// Refinement rounds after the coarse pass of the closest point search, each halving the step.
		private const int REFINE_STEPS = 20;

		public bool Loop
		{
			get { return _loop; }
			set { _loop = value; }
		}

		public int NodeCount
		{
			get
			{
				if (points.Count == 0)
					return 0;
				// A looped spline's last node is its first one again.
				return _loop ? CurveCount : CurveCount + 1;
			}
		}

		/// <summary>
		/// A hash of the loop flag and the control points as evaluated, so a user can tell that the
		/// spline was edited.
		/// </summary>
		public int lastChangeHash
		{
			get
			{
				unchecked
				{
					int hash = _loop ? 1 : 0;
					for (int i = 0; i < points.Count; i++)
					{
						Vector3 p = ControlPoint(i);
						hash = ((hash * 31 + p.x.GetHashCode()) * 31 + p.y.GetHashCode()) * 31 + p.z.GetHashCode();
					}
					return hash;
				}
			}
		}

		private int CurveCount
		{
			get { return points.Count >= 4 ? (points.Count - 1) / 3 : 0; }
		}

		public Vector3 GetPoint(float t)
		{
			return transform.TransformPoint(LocalPoint(SplineTime(t)));
		}

		/// <summary>
		/// The world tangent at t: unit length, or the derivative over spline time when normalize is
		/// false.
		/// </summary>
		public Vector3 GetDirection(float t, bool normalize = true)
		{
			float s = SplineTime(t);
			Vector3 origin = LocalPoint(s);
			Vector3 velocity = transform.TransformPoint(origin + LocalVelocity(s)) - transform.TransformPoint(origin);
			return normalize ? velocity.normalized : velocity;
		}

		/// <summary>
		/// The unit vector to the left of the direction, level with the spline's up.
		/// </summary>
		public Vector3 GetNormal(float t)
		{
			return Vector3.Cross(GetDirection(t), transform.up).normalized;
		}

		public float ClosestTimeFromPoint(Vector3 point, int iterations = 16)
		{
			return ClosestSplinePositionAndTime(point, iterations).time;
		}

		public Vector3 ClosestPointFromPosition(Vector3 position)
		{
			return ClosestSplinePositionAndTime(position).position;
		}

		/// <summary>
		/// Samples iterations points per curve, then narrows in around the nearest one.
		/// </summary>
		public SplinePositionTime ClosestSplinePositionAndTime(Vector3 point, int iterations = 16)
		{
			int samples = Mathf.Max(1, iterations) * Mathf.Max(1, CurveCount);
			float best = 0f;
			float bestDistance = float.MaxValue;
			for (int i = 0; i <= samples; i++)
			{
				float s = (float)i / samples;
				float distance = (WorldPoint(s) - point).sqrMagnitude;
				if (distance < bestDistance)
				{
					best = s;
					bestDistance = distance;
				}
			}

			float step = 1f / samples;
			for (int i = 0; i < REFINE_STEPS; i++)
			{
				step *= 0.5f;
				float before = WrapOrClamp(best - step);
				float after = WrapOrClamp(best + step);
				float beforeDistance = (WorldPoint(before) - point).sqrMagnitude;
				float afterDistance = (WorldPoint(after) - point).sqrMagnitude;
				if (beforeDistance < bestDistance && beforeDistance <= afterDistance)
				{
					best = before;
					bestDistance = beforeDistance;
				}
				else if (afterDistance < bestDistance)
				{
					best = after;
					bestDistance = afterDistance;
				}
			}

			// Back to the caller's time, so that GetPoint of it gives the same point.
			float time = best - timeOffset;
			if (_loop)
				time -= Mathf.Floor(time);
			return new SplinePositionTime(WorldPoint(best), time);
		}

		private float SplineTime(float t)
		{
			return WrapOrClamp(t + timeOffset);
		}

		private float WrapOrClamp(float t)
		{
			return _loop ? t - Mathf.Floor(t) : Mathf.Clamp01(t);
		}

		private Vector3 WorldPoint(float s)
		{
			return transform.TransformPoint(LocalPoint(s));
		}

		/// <summary>
		/// Turns a spline time in 0..1 into the index of its curve's first point and the time within
		/// that curve.
		/// </summary>
		private int Curve(ref float s)
		{
			int curves = CurveCount;
			s *= curves;
			int curve = Mathf.Min((int)s, curves - 1);
			s -= curve;
			return curve * 3;
		}

		private Vector3 LocalPoint(float s)
		{
			if (points.Count == 0)
				return Vector3.zero;
			if (CurveCount == 0)
				return ControlPoint(0);

			int i = Curve(ref s);
			float u = 1f - s;
			return u * u * u * ControlPoint(i) +
				3f * u * u * s * ControlPoint(i + 1) +
				3f * u * s * s * ControlPoint(i + 2) +
				s * s * s * ControlPoint(i + 3);
		}

		/// <summary>
		/// Derivative over spline time. Where a handle lies on its node the derivative vanishes, and
		/// the curve's chord stands in for its direction.
		/// </summary>
		private Vector3 LocalVelocity(float s)
		{
			int curves = CurveCount;
			if (curves == 0)
				return Vector3.zero;

			int i = Curve(ref s);
			Vector3 p0 = ControlPoint(i);
			Vector3 p1 = ControlPoint(i + 1);
			Vector3 p2 = ControlPoint(i + 2);
			Vector3 p3 = ControlPoint(i + 3);
			float u = 1f - s;
			Vector3 velocity = 3f * u * u * (p1 - p0) + 6f * u * s * (p2 - p1) + 3f * s * s * (p3 - p2);
			if (velocity.sqrMagnitude < 1e-12f)
				velocity = p3 - p0;
			return velocity * curves;
		}

		private Vector3 ControlPoint(int index)
		{
			return points[index];
		}
	}
}
