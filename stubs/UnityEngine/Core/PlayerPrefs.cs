// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): kept in memory for the process.
using System.Collections.Generic;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		private static readonly Dictionary<string, int> _ints = new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue = 0)
		{
			return _ints.TryGetValue(key, out int value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			_ints[key] = value;
		}

		public static void DeleteAll()
		{
			_ints.Clear();
		}
	}
}
