// Stand-in for the Unity engine (UnityEngine.Texture, Texture2D, Sprite): sizes are kept, no pixel data is loaded.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		// No image is loaded, so every pixel reads as default.
		public Color[] GetPixels()
		{
			return new Color[width * height];
		}
	}

	public class Sprite : Object
	{
	}
}
