// Stand-in for the Unity engine (UnityEngine.Rect): position and size.
namespace UnityEngine
{
	public struct Rect
	{
		private float _x;
		private float _y;
		private float _width;
		private float _height;

		public Rect(float x, float y, float width, float height)
		{
			_x = x;
			_y = y;
			_width = width;
			_height = height;
		}

		public float x => _x;

		public float y => _y;

		public float width => _width;

		public float height => _height;
	}
}
