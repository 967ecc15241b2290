// Stand-in for the Unity engine (UnityEngine.Vector2Int): plain math.
namespace UnityEngine
{
	public struct Vector2Int
	{
		public int x;
		public int y;
	}
}
