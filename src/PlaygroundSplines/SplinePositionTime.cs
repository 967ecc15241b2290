using UnityEngine;

namespace PlaygroundSplines
{
	/// <summary>
	/// A world position on a spline and the spline time it lies at.
	/// </summary>
	public struct SplinePositionTime
	{
		public Vector3 position;
		public float time;

		public SplinePositionTime(Vector3 position, float time)
		{
			this.position = position;
			this.time = time;
		}
	}
}
