// Stand-in for the Unity engine: runtime state of a component that a copy made by Instantiate must not share.
using System;

namespace UnityEngine
{
	// Instantiate copies a component's fields one by one, so a copy first sees the original's slot; the slot
	// names its owner, and a component finding another owner's slot makes its own from the original's value.
	internal sealed class Owned<T>
	{
		private readonly object _owner;
		private readonly T _value;

		private Owned(object owner, T value)
		{
			_owner = owner;
			_value = value;
		}

		internal static T Get(ref Owned<T> slot, object owner, Func<T, T> makeOwn)
		{
			if (slot == null || !ReferenceEquals(slot._owner, owner))
			{
				slot = new Owned<T>(owner, makeOwn(slot == null ? default(T) : slot._value));
			}
			return slot._value;
		}

		internal static void Set(ref Owned<T> slot, object owner, T value)
		{
			slot = new Owned<T>(owner, value);
		}
	}
}
