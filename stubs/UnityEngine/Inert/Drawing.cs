// Stand-in for the Unity engine (UnityEngine.Graphics, GL, Gizmos, GUI, GUIStyle): draw calls do nothing; set values are kept.
namespace UnityEngine
{
	/// <summary>
	/// Only the first of Unity's nine text anchors is declared, so alignments such as MiddleCenter
	/// cannot be named against this stub.
	/// </summary>
	public enum TextAnchor
	{
		UpperLeft = 0
	}

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
		}

		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
		{
		}
	}

	public static class GL
	{
		public const int QUADS = 7;

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void LoadPixelMatrix()
		{
		}

		public static void Viewport(Rect pixelRect)
		{
		}

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Vertex3(float x, float y, float z)
		{
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawIcon(Vector3 center, string name, bool allowScaling = true)
		{
		}
	}

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
	}
}
