// Stand-in for the Unity engine (UnityEngine.Plane): plain math.
namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 _normal;
		private float _distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			_normal = inNormal.normalized;
			_distance = -Vector3.Dot(_normal, inPoint);
		}

		public Vector3 normal => _normal;

		// Signed: positive on the side the normal points to.
		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(_normal, point) + _distance;
		}

		public Vector3 ClosestPointOnPlane(Vector3 point)
		{
			return point - _normal * GetDistanceToPoint(point);
		}

		// False when the ray runs parallel or the hit lies behind the origin (enter is then 0 or negative).
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, _normal);
			float toPlane = -Vector3.Dot(ray.origin, _normal) - _distance;
			if (Mathf.Approximately(along, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = toPlane / along;
			return enter > 0f;
		}
	}
}
