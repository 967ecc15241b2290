// Stand-in for the Unity engine (UnityEngine.Animator): parameters are stored and read back; no state machine runs.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int tagHash { get; internal set; }
		public int shortNameHash { get; internal set; }
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	public class Animator : Behaviour
	{
		// Parameters are this component's own: a copy made by Instantiate starts with defaults.
		private sealed class Parameters
		{
			internal readonly HashSet<int> triggers = new HashSet<int>();
			internal readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
			internal readonly Dictionary<int, int> integers = new Dictionary<int, int>();
			internal readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
			internal readonly Dictionary<int, int> states = new Dictionary<int, int>();
		}

		private Owned<Parameters> _parameters;

		public int layerCount { get; set; } = 1;

		// A hash of the name's characters (FNV-1a), the same in every run.
		public static int StringToHash(string name)
		{
			unchecked
			{
				uint hash = 2166136261;
				foreach (char c in name)
				{
					hash = (hash ^ c) * 16777619;
				}
				return (int)hash;
			}
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		public void SetTrigger(int id)
		{
			Params().triggers.Add(id);
		}

		public void ResetTrigger(string name)
		{
			ResetTrigger(StringToHash(name));
		}

		public void ResetTrigger(int id)
		{
			Params().triggers.Remove(id);
		}

		public void SetBool(string name, bool value)
		{
			SetBool(StringToHash(name), value);
		}

		public void SetBool(int id, bool value)
		{
			Params().bools[id] = value;
		}

		public bool GetBool(string name)
		{
			return GetBool(StringToHash(name));
		}

		// A trigger that is set reads as true, as in the engine.
		public bool GetBool(int id)
		{
			bool value;
			return (Params().bools.TryGetValue(id, out value) && value) || Params().triggers.Contains(id);
		}

		public void SetInteger(string name, int value)
		{
			SetInteger(StringToHash(name), value);
		}

		public void SetInteger(int id, int value)
		{
			Params().integers[id] = value;
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			Params().layerWeights[layerIndex] = weight;
		}

		// No controller runs, so a layer stays in the state last played on it (none at first). With no
		// controller to hold tags, a state reads as tagged with its own name.
		public void Play(string stateName, int layer = -1)
		{
			Params().states[Mathf.Max(layer, 0)] = StringToHash(stateName);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			int state;
			Params().states.TryGetValue(layerIndex, out state);
			return new AnimatorStateInfo { shortNameHash = state, tagHash = state };
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return default(AnimatorStateInfo);
		}

		private Parameters Params()
		{
			return Owned<Parameters>.Get(ref _parameters, this, original => new Parameters());
		}
	}
}
