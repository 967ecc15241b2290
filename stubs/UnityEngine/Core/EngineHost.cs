// Stand-in for the Unity engine: the host's entry (frames, input, screen, resources, prefabs, reset).
using System;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		private static string _persistentDataPath;

		public static bool QuitRequested { get; internal set; }

		// Where Debug writes; null = silent.
		public static TextWriter LogWriter { get; set; } = Console.Out;

		internal static string PersistentDataPath
		{
			get
			{
				if (_persistentDataPath == null)
				{
					_persistentDataPath = Path.Combine(Path.GetTempPath(), "engine-standin-" + Environment.ProcessId, "persistent");
					Directory.CreateDirectory(_persistentDataPath);
				}
				return _persistentDataPath;
			}
		}

		// Leaves everything as a fresh process would.
		public static void Reset()
		{
			Lifecycle.Reset();
			Object._lastInstanceId = 0;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.DeleteAll();
			Resources._assets.Clear();
			Screen._width = 1920;
			Screen._height = 1080;
			Application.Reset();
			SceneManagement.SceneManager.Reset();
			// A fixed seed makes each reset repeat the same random sequence; Unity seeds its
			// generator differently on each launch.
			Random.Seed(12345);
			Physics.gravity = new Vector3(0f, -9.81f, 0f);
			Physics2D.gravity = new Vector2(0f, -9.81f);
			Physics2D.maxRotationSpeed = 360f;
			Physics2D.velocityThreshold = 1f;
			QuitRequested = false;
			LogWriter = Console.Out;
			_persistentDataPath = null;
		}

		public static void Frame(float deltaTime = 1f / 60f)
		{
			Lifecycle.Frame(deltaTime);
		}

		public static void RunSeconds(float seconds, float deltaTime = 1f / 60f)
		{
			int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
			for (int i = 0; i < frames; i++)
			{
				Lifecycle.Frame(deltaTime);
			}
		}

		public static void SetTouches(params Touch[] touches)
		{
			Input.SetTouches(touches);
		}

		public static void SetMouse(Vector3 position, bool leftButton)
		{
			Input.SetMouse(position, leftButton);
		}

		public static void SetKey(KeyCode key, bool held)
		{
			Input.SetKey(key, held);
		}

		public static void SetScreenSize(int width, int height)
		{
			Screen._width = width;
			Screen._height = height;
		}

		public static void RegisterResource(string path, Object asset)
		{
			Resources._assets[path] = asset;
		}

		// An asset: no lifecycle calls, not found by Find*, kept across scene loads.
		public static GameObject NewPrefab(string name)
		{
			GameObject go = new GameObject(name);
			go._isAsset = true;
			return go;
		}

		public static void SetPersistentDataPath(string path)
		{
			_persistentDataPath = path;
		}

		public static void Pause(bool paused)
		{
			Lifecycle.SendToAll("OnApplicationPause", paused, true);
		}

		public static void Quit()
		{
			Lifecycle.SendToAll("OnApplicationQuit", null, false);
		}
	}
}
