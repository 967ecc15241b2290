// Stand-in for the Unity engine (UnityEngine.AudioSource, AudioClip): keeps the play state on Time.time, makes no sound.
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioDataLoadState
	{
		Unloaded = 0,
		Loaded = 2
	}

	public enum AudioRolloffMode
	{
		Logarithmic = 0
	}

	public class AudioClip : Object
	{
		public float length { get; set; }

		// Clips start loaded, as clips set to preload their data do.
		public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

		public bool LoadAudioData()
		{
			loadState = AudioDataLoadState.Loaded;
			return true;
		}

		public bool UnloadAudioData()
		{
			loadState = AudioDataLoadState.Unloaded;
			return true;
		}
	}

	public class AudioSource : Behaviour
	{
		// Stand-in rate for turning seconds into timeSamples.
		private const int SampleRate = 44100;

		private bool _playing;
		private float _playStartTime;
		private float _startOffset;
		private float _stoppedTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float panStereo { get; set; }
		public float spatialBlend { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool isPlaying
		{
			get
			{
				Refresh();
				return _playing;
			}
		}

		public float time
		{
			get
			{
				Refresh();
				if (!_playing)
				{
					return _stoppedTime;
				}
				float position = Position();
				float length = ClipLength();
				return loop && length > 0f ? position % length : position;
			}
			set
			{
				Refresh();
				if (_playing)
				{
					_startOffset = value;
					_playStartTime = Time.time;
				}
				else
				{
					_stoppedTime = value;
				}
			}
		}

		public int timeSamples
		{
			get { return (int)(time * SampleRate); }
		}

		// Starts from the time set while stopped, or from the beginning when already playing.
		public void Play()
		{
			Refresh();
			_startOffset = _playing ? 0f : _stoppedTime;
			_stoppedTime = 0f;
			_playStartTime = Time.time;
			_playing = true;
		}

		public void Stop()
		{
			_playing = false;
			_stoppedTime = 0f;
		}

		private float ClipLength()
		{
			return clip != null ? clip.length : 0f;
		}

		private float Position()
		{
			return _startOffset + (Time.time - _playStartTime);
		}

		private void Refresh()
		{
			if (_playing && !loop && Position() >= ClipLength())
			{
				_playing = false;
				_stoppedTime = 0f;
			}
		}
	}
}
