// Stand-in for the Unity engine (UnityEngine.Events.UnityEvent without arguments): a plain listener list.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			_listeners.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in _listeners.ToArray())
			{
				call();
			}
		}
	}
}
