// Stand-in for the Unity engine (UnityEngine.Screen): the screen size the host sets.
namespace UnityEngine
{
	public class Screen
	{
		internal static int _width = 1920;
		internal static int _height = 1080;

		public static int width
		{
			get { return _width; }
		}

		public static int height
		{
			get { return _height; }
		}

		public static float dpi
		{
			get { return 0f; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			_width = width;
			_height = height;
		}
	}
}
