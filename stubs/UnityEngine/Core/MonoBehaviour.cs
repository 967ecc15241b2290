// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): coroutines and Invoke on top of the engine's lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _enableCalled;
		internal bool _started;
		internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Lifecycle.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo method = Lifecycle.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
			IEnumerator routine = (IEnumerator)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
			return Lifecycle.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine is not null && routine._owner == this)
			{
				Lifecycle.StopCoroutine(routine);
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in _coroutines.ToArray())
			{
				if (c._methodName == methodName)
				{
					Lifecycle.StopCoroutine(c);
				}
			}
		}

		public void StopAllCoroutines()
		{
			Lifecycle.StopAllCoroutines(this);
		}

		public void Invoke(string methodName, float time)
		{
			Lifecycle.ScheduleInvoke(this, methodName, time);
		}
	}
}
