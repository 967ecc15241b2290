// Stand-in for the Unity engine (UnityEngine.Animation, AnimationClip, AnimationState): clip states keep their time, advanced lazily from Time.time; no curves are sampled.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2
	}

	public enum AnimationBlendMode
	{
		Blend = 0
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	// Every state plays once: it stops when its time reaches the clip length and keeps that time.
	public class AnimationState
	{
		private readonly Animation _owner;
		private float _weight = 1f;
		private float _speed = 1f;
		private int _layer;
		private AnimationBlendMode _blendMode;

		internal readonly AnimationClip clip;
		internal readonly string stateName;
		internal bool playing;
		internal float currentTime;
		internal PlayMode queuedPlayMode;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			_owner = owner;
			this.clip = clip;
			stateName = name;
		}

		public string name
		{
			get { return stateName; }
		}

		public float length
		{
			get { return clip.length; }
		}

		public bool enabled
		{
			get
			{
				_owner.Advance();
				return playing;
			}
			set
			{
				_owner.Advance();
				if (value && !playing && currentTime >= clip.length)
				{
					currentTime = 0f;
				}
				playing = value;
			}
		}

		public float time
		{
			get
			{
				_owner.Advance();
				return currentTime;
			}
			set
			{
				_owner.Advance();
				currentTime = value;
			}
		}

		// A zero-length clip counts as always at its end.
		public float normalizedTime
		{
			get
			{
				_owner.Advance();
				return clip.length > 0f ? currentTime / clip.length : 1f;
			}
			set
			{
				_owner.Advance();
				currentTime = value * clip.length;
			}
		}

		public float speed
		{
			get
			{
				_owner.Advance();
				return _speed;
			}
			set
			{
				_owner.Advance();
				_speed = value;
			}
		}

		internal float rawSpeed
		{
			get { return _speed; }
		}

		public float weight
		{
			get { return _weight; }
			set { _weight = value; }
		}

		public int layer
		{
			get { return _layer; }
			set { _layer = value; }
		}

		public AnimationBlendMode blendMode
		{
			get { return _blendMode; }
			set { _blendMode = value; }
		}

		/// <summary>
		/// Does nothing here; in Unity it limits the state to that transform and, if recursive, its
		/// children.
		/// </summary>
		public void AddMixingTransform(Transform mix, bool recursive = true)
		{
		}

		internal AnimationState CloneForQueue(PlayMode mode)
		{
			AnimationState copy = new AnimationState(_owner, clip, stateName);
			copy._speed = _speed;
			copy._weight = _weight;
			copy._layer = _layer;
			copy._blendMode = _blendMode;
			copy.queuedPlayMode = mode;
			return copy;
		}
	}

	public class Animation : Behaviour
	{
		// The clips added by name; the default `clip` is found by its own name.
		private readonly List<KeyValuePair<string, AnimationClip>> _clips = new List<KeyValuePair<string, AnimationClip>>();
		private Owned<Playback> _playback;

		/// <summary>
		/// Always null here, as nothing sets it, so Play() and Play(mode) return false; in Unity
		/// this default clip can be set.
		/// </summary>
		public AnimationClip clip { get; }

		public AnimationState this[string name]
		{
			get
			{
				Advance();
				return GetState(name);
			}
		}

		public bool isPlaying
		{
			get
			{
				Advance();
				return AnyPlaying();
			}
		}

		public bool IsPlaying(string name)
		{
			Advance();
			foreach (AnimationState state in AllStates())
			{
				if (state.playing && state.stateName == name)
				{
					return true;
				}
			}
			return false;
		}

		public AnimationClip GetClip(string name)
		{
			foreach (KeyValuePair<string, AnimationClip> entry in _clips)
			{
				if (entry.Key == name)
				{
					return entry.Value;
				}
			}
			if (clip != null && clip.name == name)
			{
				return clip;
			}
			return null;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			Advance();
			_clips.RemoveAll(entry => entry.Key == newName);
			_clips.Add(new KeyValuePair<string, AnimationClip>(newName, clip));
			Runtime().states.Remove(newName);
		}

		public bool Play()
		{
			return Play(PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode)
		{
			return clip != null && Play(clip.name, mode);
		}

		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			Advance();
			AnimationState state = GetState(animation);
			if (state == null)
			{
				return false;
			}
			Start(state, mode);
			return true;
		}

		// Cross-fades are instant: the target starts at once and the others stop.
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
		{
			Play(animation, mode);
		}

		/// <summary>
		/// The weight is set at once and fadeLength is ignored, while Unity fades the weight over
		/// fadeLength seconds.
		/// </summary>
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
		{
			Advance();
			AnimationState state = GetState(animation);
			if (state == null)
			{
				return;
			}
			state.weight = targetWeight;
			if (targetWeight > 0f && !state.playing)
			{
				if (state.currentTime >= state.length)
				{
					state.currentTime = 0f;
				}
				state.playing = true;
			}
		}

		public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
		{
			Advance();
			AnimationState source = GetState(animation);
			if (source == null)
			{
				return null;
			}
			AnimationState queued = source.CloneForQueue(mode);
			if (queue == QueueMode.PlayNow || !AnyPlaying())
			{
				StartQueued(queued);
			}
			else
			{
				Runtime().queue.Add(queued);
			}
			return queued;
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
		{
			return PlayQueued(animation, queue, mode);
		}

		public void Stop()
		{
			Advance();
			foreach (AnimationState state in AllStates())
			{
				StopState(state);
			}
			Runtime().clones.Clear();
			Runtime().queue.Clear();
		}

		public void Rewind(string name)
		{
			Advance();
			foreach (AnimationState state in AllStates())
			{
				if (state.stateName == name)
				{
					state.currentTime = 0f;
				}
			}
		}

		public void Sample()
		{
			Advance();
		}

		// Brings every playing state up to Time.time: states that reach their end stop there, and queued
		// clips start as soon as nothing else plays, taking the rest of the elapsed time.
		internal void Advance()
		{
			float now = Time.time;
			float elapsed = now - Runtime().lastTime;
			Runtime().lastTime = now;
			if (elapsed < 0f)
			{
				elapsed = 0f;
			}
			while (true)
			{
				if (Runtime().queue.Count > 0 && !AnyPlaying())
				{
					AnimationState next = Runtime().queue[0];
					Runtime().queue.RemoveAt(0);
					StartQueued(next);
				}
				float step = elapsed;
				foreach (AnimationState state in AllStates())
				{
					if (state.playing && state.rawSpeed > 0f)
					{
						step = Mathf.Min(step, Mathf.Max(0f, (state.length - state.currentTime) / state.rawSpeed));
					}
				}
				elapsed -= step;
				bool ended = false;
				foreach (AnimationState state in AllStates())
				{
					if (!state.playing)
					{
						continue;
					}
					state.currentTime += step * state.rawSpeed;
					if (state.rawSpeed > 0f && state.currentTime >= state.length - 1e-6f)
					{
						state.currentTime = state.length;
						state.playing = false;
						ended = true;
					}
				}
				Runtime().clones.RemoveAll(state => !state.playing);
				if (!ended)
				{
					break;
				}
			}
		}

		// The states are this component's own: a copy made by Instantiate starts with none playing.
		private sealed class Playback
		{
			internal readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
			internal readonly List<AnimationState> clones = new List<AnimationState>();
			internal readonly List<AnimationState> queue = new List<AnimationState>();
			internal float lastTime;
		}

		private Playback Runtime()
		{
			return Owned<Playback>.Get(ref _playback, this, original => new Playback());
		}

		private AnimationState GetState(string name)
		{
			AnimationState state;
			if (Runtime().states.TryGetValue(name, out state))
			{
				return state;
			}
			AnimationClip found = GetClip(name);
			if (found == null)
			{
				return null;
			}
			state = new AnimationState(this, found, name);
			Runtime().states.Add(name, state);
			return state;
		}

		private List<AnimationState> AllStates()
		{
			List<AnimationState> all = new List<AnimationState>(Runtime().states.Values);
			all.AddRange(Runtime().clones);
			return all;
		}

		private bool AnyPlaying()
		{
			foreach (AnimationState state in AllStates())
			{
				if (state.playing)
				{
					return true;
				}
			}
			return false;
		}

		private void Start(AnimationState target, PlayMode mode)
		{
			foreach (AnimationState state in AllStates())
			{
				if (state != target && (mode == PlayMode.StopAll || state.layer == target.layer))
				{
					StopState(state);
				}
			}
			if (!target.playing)
			{
				target.currentTime = 0f;
			}
			target.weight = 1f;
			target.playing = true;
			Runtime().clones.RemoveAll(state => !state.playing);
		}

		private void StartQueued(AnimationState queued)
		{
			Runtime().clones.Add(queued);
			Start(queued, queued.queuedPlayMode);
		}

		// Stopping rewinds a playing state; one that already ended keeps its end time.
		private static void StopState(AnimationState state)
		{
			if (state.playing)
			{
				state.playing = false;
				state.currentTime = 0f;
			}
		}
	}
}
