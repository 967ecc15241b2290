// Stand-in for the Unity engine (UnityEngine.GameObject): components, activation and hierarchy lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		internal bool _isAsset;
		internal bool _dontDestroyOnLoad;
		internal bool _destroying;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, typeof(Transform))
		{
		}

		internal GameObject(string name, Type transformType)
		{
			this.name = name;
			Transform t = (Transform)Activator.CreateInstance(transformType, true);
			t._gameObject = this;
			_transform = t;
			_components.Add(t);
			Lifecycle.GameObjects.Add(this);
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Stores any value; Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		// Prefab assets are never active in a hierarchy.
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _transform; t is not null; t = t._parent)
				{
					GameObject go = t._gameObject;
					if (!go._activeSelf)
					{
						return false;
					}
					if (t._parent is null && go._isAsset)
					{
						return false;
					}
				}
				return true;
			}
		}

		internal GameObject Root
		{
			get
			{
				Transform t = _transform;
				while (t._parent is not null)
				{
					t = t._parent;
				}
				return t._gameObject;
			}
		}

		internal bool IsAsset
		{
			get { return Root._isAsset; }
		}

		// Active in the hierarchy, live and not being torn down: lifecycle messages go to it.
		internal bool IsLive
		{
			get { return !_destroyed && !_destroying && activeInHierarchy; }
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
			{
				return;
			}
			_activeSelf = value;
			Lifecycle.RefreshSubtree(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				return ReplaceTransform(componentType);
			}
			// The component is created directly: unlike Unity, RequireComponent adds nothing here
			// and DisallowMultipleComponent blocks nothing.
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			c.OnAttached();
			if (c is MonoBehaviour mb)
			{
				Lifecycle.UpdateState(mb);
			}
			return c;
		}

		internal void Attach(Component c)
		{
			c._gameObject = this;
			_components.Add(c);
			if (c is MonoBehaviour mb)
			{
				Lifecycle.Behaviours.Add(mb);
			}
		}

		// A RectTransform added to a GameObject takes the place of its Transform, keeping the hierarchy.
		private Component ReplaceTransform(Type transformType)
		{
			Transform old = _transform;
			if (old.GetType() == transformType)
			{
				return old;
			}
			Transform t = (Transform)Activator.CreateInstance(transformType, true);
			t._gameObject = this;
			t.CopyLocalFrom(old);
			t._parent = old._parent;
			if (old._parent is not null)
			{
				old._parent._children[old._parent._children.IndexOf(old)] = t;
			}
			foreach (Transform child in old._children)
			{
				child._parent = t;
				t._children.Add(child);
			}
			old._children.Clear();
			old._destroyed = true;
			_components[0] = t;
			_transform = t;
			return t;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components)
			{
				if (c is T t)
				{
					return t;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in _components)
			{
				if (c is T t)
				{
					list.Add(t);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			if (includeInactive || ActiveChain)
			{
				Collect(type, includeInactive, list, true);
			}
			return list.Count > 0 ? list[0] : null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			if (includeInactive || ActiveChain)
			{
				Collect(typeof(T), includeInactive, list, false);
			}
			T[] result = new T[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				result[i] = (T)(object)list[i];
			}
			return result;
		}

		// activeSelf up the chain; unlike activeInHierarchy it holds inside a prefab asset too.
		private bool ActiveChain
		{
			get
			{
				for (Transform t = _transform; t is not null; t = t._parent)
				{
					if (!t._gameObject._activeSelf)
					{
						return false;
					}
				}
				return true;
			}
		}

		// Depth first, this object first; inactive objects only when asked.
		private bool Collect(Type type, bool includeInactive, List<Component> list, bool firstOnly)
		{
			if (!includeInactive && !_activeSelf)
			{
				return false;
			}
			foreach (Component c in _components)
			{
				if (type.IsInstanceOfType(c))
				{
					list.Add(c);
					if (firstOnly)
					{
						return true;
					}
				}
			}
			foreach (Transform child in _transform._children)
			{
				if (child._gameObject.Collect(type, includeInactive, list, firstOnly) && firstOnly)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches the whole name only; Unity also takes a path of parent and child names joined by
		/// slashes.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Lifecycle.GameObjects)
			{
				if (!go._destroyed && go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}
	}
}
