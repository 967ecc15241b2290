// Stand-in for the Unity engine (UnityEngine.Resources, AsyncOperation, ResourceRequest): assets the host registered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Resources
	{
		internal static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path)
		{
			return Load<Object>(path);
		}

		public static T Load<T>(string path) where T : Object
		{
			if (!_assets.TryGetValue(path, out Object asset) || asset == null)
			{
				return null;
			}
			if (asset is T found)
			{
				return found;
			}
			// A component type loads from a prefab's root object.
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)))
			{
				return go.GetComponent<T>();
			}
			return null;
		}

		/// <summary>
		/// The request is done with its asset when returned, unlike Unity, where an asynchronous
		/// load may finish on a later frame.
		/// </summary>
		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			ResourceRequest request = new ResourceRequest();
			request._asset = Load<T>(path);
			request._progress = 1f;
			request._isDone = true;
			return request;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool _isDone;
		internal float _progress;

		public bool isDone
		{
			get { return _isDone; }
		}

		public float progress
		{
			get { return _progress; }
		}

		public bool allowSceneActivation { get; set; } = true;
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object _asset;

		public Object asset
		{
			get { return _asset; }
		}
	}
}
