// Stand-in for the Unity engine (UnityEngine.Ray2D): origin and unit direction in 2D.
namespace UnityEngine
{
	public struct Ray2D
	{
		private Vector2 _origin;
		private Vector2 _direction;

		public Ray2D(Vector2 origin, Vector2 direction)
		{
			_origin = origin;
			_direction = direction.normalized;
		}

		public Vector2 origin => _origin;

		public Vector2 direction => _direction;
	}
}
