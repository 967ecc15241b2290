// Stand-in for the Unity engine (UnityEngine.Resolution): a screen size.
namespace UnityEngine
{
	public struct Resolution
	{
		private int _width;
		private int _height;

		public int width
		{
			get { return _width; }
			set { _width = value; }
		}

		public int height
		{
			get { return _height; }
			set { _height = value; }
		}
	}
}
