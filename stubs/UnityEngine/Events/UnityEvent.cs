// Stand-in for the Unity engine (UnityEngine.Events): events with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			_listeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in _listeners.ToArray())
			{
				call(arg0);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1>
	{
		private readonly List<UnityAction<T0, T1>> _listeners = new List<UnityAction<T0, T1>>();

		public void AddListener(UnityAction<T0, T1> call)
		{
			_listeners.Add(call);
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (UnityAction<T0, T1> call in _listeners.ToArray())
			{
				call(arg0, arg1);
			}
		}
	}
}
