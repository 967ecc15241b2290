// Stand-in for the Unity engine (UnityEngine.Application, LogType): player state and the log event.
namespace UnityEngine
{
	public class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceivedThreaded;

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// A per-process temporary folder here unless the host sets one, unlike Unity's fixed
		/// per-application folder.
		/// </summary>
		public static string persistentDataPath
		{
			get { return EngineHost.PersistentDataPath; }
		}

		public static void Quit()
		{
			EngineHost.QuitRequested = true;
			Lifecycle.SendToAll("OnApplicationQuit", null, false);
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
		}

		internal static void Reset()
		{
			logMessageReceivedThreaded = null;
			targetFrameRate = -1;
		}
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}
}
