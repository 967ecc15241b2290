// Stand-in for the Unity engine: the player loop behind EngineHost (registries, messages, coroutines, destruction).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		private sealed class PendingInvoke
		{
			public MonoBehaviour Owner;
			public MethodInfo Method;
			public double Due;
			public int Frame;
		}

		private struct PendingDestroy
		{
			public Object Target;
			public double Due;
		}

		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private const double TimeEpsilon = 1e-5;

		internal static readonly List<GameObject> GameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly List<PendingInvoke> _invokes = new List<PendingInvoke>();
		private static readonly List<PendingDestroy> _destroys = new List<PendingDestroy>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
		// Counts the phases of the frame, so a coroutine never resumes in the phase it yielded in.
		private static int _phase;

		internal static void Reset()
		{
			foreach (GameObject go in GameObjects)
			{
				go._destroyed = true;
				foreach (Component c in go._components)
				{
					c._destroyed = true;
				}
			}
			foreach (Coroutine c in _coroutines)
			{
				c._done = true;
			}
			GameObjects.Clear();
			Behaviours.Clear();
			_coroutines.Clear();
			_invokes.Clear();
			_destroys.Clear();
			_phase = 0;
		}

		// Searches the type chain (any access) for an instance method by name and parameter count.
		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			var key = (type, name, parameterCount);
			lock (_methods)
			{
				if (_methods.TryGetValue(key, out MethodInfo cached))
				{
					return cached;
				}
				MethodInfo found = null;
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(AnyInstance))
					{
						if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
						{
							found = m;
							break;
						}
					}
					if (found != null)
					{
						break;
					}
				}
				_methods[key] = found;
				return found;
			}
		}

		/// <summary>
		/// An exception from the message method leaves this call unwrapped and, when sent from
		/// Frame, cuts the rest of that frame short, unlike Unity, which logs an exception thrown
		/// by Awake, Update or another message and goes on with the next behaviour.
		/// </summary>
		internal static object Send(MonoBehaviour target, string message)
		{
			MethodInfo m = FindMethod(target.GetType(), message, 0);
			return m == null ? null : m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		internal static void Send(MonoBehaviour target, string message, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), message, 1);
			if (m != null)
			{
				m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, new object[] { arg }, null);
			}
		}

		// Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object and flag.
		internal static void UpdateState(MonoBehaviour mb)
		{
			if (mb._destroyed)
			{
				return;
			}
			GameObject go = mb._gameObject;
			if (!mb._awoken && go.IsLive)
			{
				mb._awoken = true;
				Send(mb, "Awake");
			}
			bool live = go.IsLive;
			bool shouldEnable = !mb._destroyed && mb._awoken && mb._enabled && live;
			if (shouldEnable != mb._enableCalled)
			{
				mb._enableCalled = shouldEnable;
				Send(mb, shouldEnable ? "OnEnable" : "OnDisable");
			}
			// Deactivating the object stops its coroutines; disabling the behaviour does not.
			if (!live && mb._coroutines.Count > 0)
			{
				StopAllCoroutines(mb);
			}
		}

		internal static void RefreshSubtree(GameObject root)
		{
			List<GameObject> subtree = new List<GameObject>();
			CollectSubtree(root, subtree);
			foreach (GameObject go in subtree)
			{
				if (go._destroyed)
				{
					continue;
				}
				foreach (Component c in go._components.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						UpdateState(mb);
					}
				}
			}
		}

		internal static void CollectSubtree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go._transform._children.ToArray())
			{
				CollectSubtree(child._gameObject, list);
			}
		}

		internal static void SendToAll(string message, object arg, bool withArg)
		{
			foreach (MonoBehaviour mb in Behaviours.ToArray())
			{
				if (mb._destroyed || mb._gameObject.IsAsset)
				{
					continue;
				}
				if (withArg)
				{
					Send(mb, message, arg);
				}
				else
				{
					Send(mb, message);
				}
			}
		}

		internal static List<Object> FindObjects(Type type, bool firstOnly)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObjects.ToArray())
			{
				if (go._destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				else
				{
					foreach (Component c in go._components)
					{
						if (type.IsInstanceOfType(c))
						{
							found.Add(c);
						}
					}
				}
				if (firstOnly && found.Count > 0)
				{
					break;
				}
			}
			return found;
		}

		// ---- the frame ----

		internal static void Frame(float deltaTime)
		{
			Time.Advance(deltaTime);
			Input.Latch();
			GameObjects.RemoveAll(g => g._destroyed);
			Behaviours.RemoveAll(b => b._destroyed);
			_coroutines.RemoveAll(c => c._done);

			RunStarts();
			Time._fixedAccumulator += Time._deltaTime;
			float step = Time.fixedDeltaTime;
			while (step > 0f && Time._fixedAccumulator + TimeEpsilon >= step)
			{
				Time._fixedAccumulator -= step;
				Time._inFixedUpdate = true;
				try
				{
					SendToRunning("FixedUpdate");
				}
				finally
				{
					Time._inFixedUpdate = false;
				}
			}
			RunStarts();
			SendToRunning("Update");
			ResumeCoroutines(false);
			RunInvokes();
			SendToRunning("LateUpdate");
			ResumeCoroutines(true);
			RunDestroys();
			SceneManagement.SceneManager.ProcessPending();
		}

		// Start once for every enabled behaviour on an active object, also for ones added meanwhile.
		private static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (MonoBehaviour mb in Behaviours.ToArray())
				{
					if (mb._started || !mb._enableCalled || mb._destroyed)
					{
						continue;
					}
					mb._started = true;
					any = true;
					if (Send(mb, "Start") is IEnumerator routine)
					{
						StartCoroutine(mb, routine, null);
					}
				}
			}
		}

		private static void SendToRunning(string message)
		{
			foreach (MonoBehaviour mb in Behaviours.ToArray())
			{
				if (mb._enableCalled && mb._started && !mb._destroyed)
				{
					Send(mb, message);
				}
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!owner._gameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, methodName);
			owner._coroutines.Add(c);
			_coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutine(Coroutine c)
		{
			c._done = true;
			c._owner._coroutines.Remove(c);
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in owner._coroutines)
			{
				c._done = true;
			}
			owner._coroutines.Clear();
		}

		// Runs the coroutine up to its next wait; nested IEnumerators run inside it.
		private static void Step(Coroutine c)
		{
			while (!c._done)
			{
				IEnumerator top = c._stack.Peek();
				bool moved;
				// An exception from the coroutine stops it and is rethrown to the code that
				// stepped it, such as StartCoroutine or Frame, unlike Unity, which logs the
				// exception and only ends that coroutine.
				try
				{
					moved = top.MoveNext();
				}
				catch
				{
					StopCoroutine(c);
					throw;
				}
				if (c._done)
				{
					return;
				}
				if (!moved)
				{
					c._stack.Pop();
					if (c._stack.Count == 0)
					{
						Finish(c);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					c._stack.Push(nested);
					continue;
				}
				if (current is Coroutine awaited && awaited._done)
				{
					continue;
				}
				c._wait = current;
				c._yieldFrame = Time.frameCount;
				c._yieldPhase = _phase;
				if (current is WaitForSeconds wait)
				{
					c._resumeTime = Time._time + wait._seconds;
				}
				return;
			}
		}

		// A finished coroutine resumes those that wait on it at once.
		private static void Finish(Coroutine c)
		{
			StopCoroutine(c);
			foreach (Coroutine waiter in _coroutines.ToArray())
			{
				if (!waiter._done && ReferenceEquals(waiter._wait, c))
				{
					waiter._wait = null;
					Step(waiter);
				}
			}
		}

		private static void ResumeCoroutines(bool endOfFrame)
		{
			_phase++;
			foreach (Coroutine c in _coroutines.ToArray())
			{
				if (c._done || c._yieldPhase >= _phase)
				{
					continue;
				}
				object wait = c._wait;
				bool ready;
				if (wait is WaitForEndOfFrame)
				{
					ready = endOfFrame;
				}
				else if (endOfFrame)
				{
					ready = false;
				}
				else if (wait is WaitForSeconds)
				{
					ready = Time.frameCount > c._yieldFrame && Time._time + TimeEpsilon >= c._resumeTime;
				}
				else if (wait is AsyncOperation operation)
				{
					ready = operation.isDone;
				}
				else if (wait is Coroutine awaited)
				{
					ready = awaited._done;
				}
				else
				{
					ready = Time.frameCount > c._yieldFrame;
				}
				if (ready)
				{
					Step(c);
				}
			}
		}

		// ---- Invoke ----

		internal static void ScheduleInvoke(MonoBehaviour owner, string methodName, float time)
		{
			MethodInfo m = FindMethod(owner.GetType(), methodName, 0);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			_invokes.Add(new PendingInvoke { Owner = owner, Method = m, Due = Time._time + time, Frame = Time.frameCount });
		}

		private static void RunInvokes()
		{
			PendingInvoke[] snapshot = _invokes.ToArray();
			foreach (PendingInvoke inv in snapshot)
			{
				if (Time.frameCount <= inv.Frame || Time._time + TimeEpsilon < inv.Due)
				{
					continue;
				}
				_invokes.Remove(inv);
				if (!inv.Owner._destroyed)
				{
					// An exception from the invoked method comes out of Frame and ends that frame
					// early, while Unity logs exceptions from Invoke and carries on.
					inv.Method.Invoke(inv.Owner, BindingFlags.DoNotWrapExceptions, null, null, null);
				}
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			_destroys.Add(new PendingDestroy { Target = obj, Due = Time._time + delay });
		}

		private static void RunDestroys()
		{
			while (true)
			{
				List<PendingDestroy> due = _destroys.FindAll(d => Time._time + TimeEpsilon >= d.Due);
				if (due.Count == 0)
				{
					return;
				}
				_destroys.RemoveAll(d => Time._time + TimeEpsilon >= d.Due);
				foreach (PendingDestroy d in due)
				{
					DestroyNow(d.Target);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj._destroyed)
			{
				return;
			}
			if (obj is GameObject go)
			{
				DestroyGameObject(go);
			}
			else if (obj is Transform t)
			{
				Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			}
			else if (obj is Component c)
			{
				DestroyComponent(c);
			}
			else
			{
				obj._destroyed = true;
			}
		}

		// OnDisable on the whole subtree, then OnDestroy, then gone.
		private static void DestroyGameObject(GameObject root)
		{
			if (root._destroying)
			{
				return;
			}
			List<GameObject> subtree = new List<GameObject>();
			CollectSubtree(root, subtree);
			foreach (GameObject go in subtree)
			{
				go._destroying = true;
			}
			foreach (GameObject go in subtree)
			{
				foreach (Component c in go._components.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						UpdateState(mb);
					}
				}
			}
			foreach (GameObject go in subtree)
			{
				foreach (Component c in go._components.ToArray())
				{
					if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed)
					{
						Send(mb, "OnDestroy");
					}
				}
			}
			root._transform.SetParentRaw(null);
			foreach (GameObject go in subtree)
			{
				foreach (Component c in go._components)
				{
					c._destroyed = true;
				}
				go._destroyed = true;
			}
		}

		private static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb._enableCalled)
				{
					mb._enableCalled = false;
					Send(mb, "OnDisable");
				}
				StopAllCoroutines(mb);
				if (mb._awoken)
				{
					Send(mb, "OnDestroy");
				}
			}
			c._gameObject._components.Remove(c);
			c._destroyed = true;
		}

		// Every live root not kept by DontDestroyOnLoad goes.
		internal static void UnloadScene()
		{
			foreach (GameObject go in GameObjects.ToArray())
			{
				if (!go._destroyed && go._transform._parent is null && !go._isAsset && !go._dontDestroyOnLoad)
				{
					DestroyGameObject(go);
				}
			}
		}
	}
}
