// Stand-in for the Unity engine (UnityEngine.Audio.AudioMixer, AudioMixerGroup): exposed parameters are stored and read back.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			_values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return _values.TryGetValue(name, out value);
		}
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; set; }
	}
}
