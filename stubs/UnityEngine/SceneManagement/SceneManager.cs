// Stand-in for the Unity engine (UnityEngine.SceneManagement): scene loads at the end of the frame; no scene files, the host fills scenes on sceneLoaded.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		private readonly int _buildIndex;
		private readonly string _name;

		internal Scene(int buildIndex, string name)
		{
			_buildIndex = buildIndex;
			_name = name;
		}

		public int buildIndex
		{
			get { return _buildIndex; }
		}

		public string name
		{
			get { return _name ?? ""; }
		}
	}

	/// <summary>
	/// Only Single here; Unity also has Additive.
	/// </summary>
	public enum LoadSceneMode
	{
		Single = 0
	}

	public class SceneManager
	{
		private sealed class PendingLoad
		{
			public AsyncOperation Operation;
			public Scene Scene;
		}

		private static Scene _activeScene = new Scene(0, "");
		// Names learned from loads by name; a name not seen before gets the next index.
		private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
		private static readonly List<PendingLoad> _pending = new List<PendingLoad>();

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene()
		{
			return _activeScene;
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			LoadSceneAsync(sceneBuildIndex);
		}

		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			_names.TryGetValue(sceneBuildIndex, out string name);
			return Queue(new Scene(sceneBuildIndex, name ?? ""));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			int index = -1;
			int highest = _activeScene.buildIndex;
			foreach (KeyValuePair<int, string> pair in _names)
			{
				if (pair.Value == sceneName)
				{
					index = pair.Key;
				}
				if (pair.Key > highest)
				{
					highest = pair.Key;
				}
			}
			// A name not seen before gets a new index and loads. Unity refuses a scene that is
			// missing from the build settings.
			if (index < 0)
			{
				index = highest + 1;
				_names[index] = sceneName;
			}
			return Queue(new Scene(index, sceneName));
		}

		private static AsyncOperation Queue(Scene scene)
		{
			AsyncOperation op = new AsyncOperation();
			_pending.Add(new PendingLoad { Operation = op, Scene = scene });
			return op;
		}

		// End of frame: loads reach 0.9, then activate in order while activation is allowed.
		internal static void ProcessPending()
		{
			while (_pending.Count > 0)
			{
				PendingLoad load = _pending[0];
				if (load.Operation._progress < 0.9f)
				{
					load.Operation._progress = 0.9f;
				}
				if (!load.Operation.allowSceneActivation)
				{
					return;
				}
				_pending.RemoveAt(0);
				Lifecycle.UnloadScene();
				_activeScene = load.Scene;
				Time._timeSinceLevelLoad = 0;
				load.Operation._progress = 1f;
				load.Operation._isDone = true;
				sceneLoaded?.Invoke(load.Scene, LoadSceneMode.Single);
			}
		}

		internal static void Reset()
		{
			_activeScene = new Scene(0, "");
			_names.Clear();
			_pending.Clear();
			sceneLoaded = null;
		}
	}
}
