// Stand-in for the Unity engine (UnityEngine.Debug): one line per message to EngineHost.LogWriter; drawing is a no-op.
using System;

namespace UnityEngine
{
	public class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, message == null ? "Null" : message.ToString(), "", "");
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message == null ? "Null" : message.ToString(), "", "Error: ");
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", "Exception: ");
		}

		/// <summary>
		/// These draw nothing here, unlike Unity, which draws the ray or line in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		private static void Write(LogType type, string condition, string stackTrace, string prefix)
		{
			EngineHost.LogWriter?.WriteLine(prefix + condition);
			Application.RaiseLog(condition, stackTrace, type);
		}
	}
}
