// Stand-in for the Unity engine (UnityEngine.Object): identity, destroyed-as-null, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		internal static int _lastInstanceId;

		private readonly int _instanceId;
		private string _name = "";
		internal bool _destroyed;

		public Object()
		{
			_instanceId = Interlocked.Increment(ref _lastInstanceId);
		}

		/// <summary>
		/// Reading or setting the name of a destroyed object still works here, unlike Unity, which
		/// throws for a destroyed object.
		/// </summary>
		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return _instanceId;
		}

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o._destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Cloning.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return Cloning.Instantiate(original, parent, true, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Cloning.Instantiate(original, null, false, true, position, rotation);
		}

		// Marks now; removed at the end of the frame once the delay has passed.
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj))
			{
				return;
			}
			Lifecycle.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			Lifecycle.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (ReferenceEquals(go, null) && target is Component component)
			{
				go = component._gameObject;
			}
			if (!IsNull(go))
			{
				go.Root._dontDestroyOnLoad = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = Lifecycle.FindObjects(type, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = Lifecycle.FindObjects(typeof(T), false);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
			{
				result[i] = (T)found[i];
			}
			return result;
		}
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideAndDontSave = 61
	}
}
