// Stand-in for the Unity engine (UnityEngine.YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame): what a coroutine can wait on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds)
		{
			_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly string _methodName;
		// Nested IEnumerators run on top of the routine that yielded them.
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal bool _done;
		internal object _wait;
		internal int _yieldFrame;
		internal int _yieldPhase;
		internal double _resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			_owner = owner;
			_methodName = methodName;
			_stack.Push(routine);
		}
	}
}
