using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays SAEffects and SALoops through a pool of SASources kept on child objects. One-shots go
/// back to the pool when their clip has played; loops go back when their caller stops
/// refreshing them (see SASource.Update).
/// </summary>
public class SimplyAudio : SingleBehaviour<SimplyAudio>
{
	private struct PlayingEffect
	{
		public SASource source;
		public float startTime;
		public float endTime;
	}

	/// <summary>
	/// Voice limit. When every source is busy, the oldest one-shot whose effect is not
	/// DontOverride is cut for the new sound; loops are never cut.
	/// </summary>
	public int maxSources = 32;

	private readonly List<SASource> _freeSources = new List<SASource>();
	private readonly List<PlayingEffect> _playingEffects = new List<PlayingEffect>();
	private int _sourceCount;
	private int _lastPlayID;

	/// <summary>
	/// Volume 0 or below means the effect's own volume; pitch -1 or float.MinValue means the
	/// effect's own pitch.
	/// </summary>
	public static void ConfigSource(AudioSource src, SABase effect, bool loop, float volume, float pitch)
	{
		src.clip = effect.GetRandomClip();
		src.loop = loop;
		src.playOnAwake = false;
		src.volume = volume > 0f ? volume : effect.GetVolume();
		src.pitch = IsDefaultPitch(pitch) ? effect.GetPitch() : pitch;
		src.panStereo = effect.Pan;
		src.spatialBlend = effect.Is3dSound ? effect.SpatialBlend : 0f;
		src.outputAudioMixerGroup = effect.mixerGroup;
	}

	public SASource PlayEffect(SAEffect effect, float volume = -1f, float pitch = -1f)
	{
		return StartEffect(effect, volume, pitch);
	}

	public SASource PlayEffect(SAEffect effect, Vector3 position)
	{
		SASource source = StartEffect(effect, -1f, -1f);
		if (source != null)
		{
			source.Trans.position = position;
		}
		return source;
	}

	public SASource PlayEffectSetPan(SAEffect effect, float volume, float pan, float pitch)
	{
		SASource source = StartEffect(effect, volume, pitch);
		if (source != null)
		{
			source.Source.panStereo = pan;
		}
		return source;
	}

	public SASource PlayLoop(SALoop effect, SASource source)
	{
		return PlayLoop(effect, source, 1f, float.MinValue);
	}

	/// <summary>
	/// Pass back the returned source every tick: the same source keeps playing with the new
	/// volume and pitch. A null source, or one that has since gone back to the pool or plays
	/// another loop, is replaced by a new source that fades in. A default pitch (-1 or
	/// float.MinValue) leaves a running loop's pitch as it is.
	/// </summary>
	public SASource PlayLoop(SALoop effect, SASource source, float volumeMultiplier, float pitch)
	{
		if (effect == null)
		{
			return source;
		}
		float now = Time.time;
		if (source == null || !source.PlayingLoop || source.CurrentLoop != effect)
		{
			source = TakeSource(effect);
			if (source == null)
			{
				return null;
			}
			ConfigSource(source.Source, effect, true, -1f, pitch);
			source.PlayID = ++_lastPlayID;
			source.DontOverride = false;
			source.CurrentLoop = effect;
			source.ContinueFromLastPosition = effect.ContinueFromLastPosition;
			source.LoopBaseVolume = source.Source.volume;
			source.FirstLoopTime = now;
			source.PlayingLoop = true;
			source.Play();
		}
		else if (!IsDefaultPitch(pitch))
		{
			source.Source.pitch = pitch;
		}
		source.LastLoopTime = now;
		source.VolumeMultiplier = volumeMultiplier;
		// Same level SASource.Update sets: full refresh, fade-in still rising.
		source.Source.volume = source.LoopBaseVolume * volumeMultiplier * Mathf.Clamp01((now - source.FirstLoopTime) / effect.LoopFallIn);
		return source;
	}

	/// <summary>
	/// Stops at once with fadeTime 0 or below; otherwise fades out and goes back to the pool
	/// once the fade has ended.
	/// </summary>
	public void StopSource(SASource source, float fadeTime)
	{
		if (_freeSources.Contains(source))
		{
			return;
		}
		if (fadeTime <= 0f)
		{
			RemovePlayingEffect(source);
			Release(source);
			return;
		}
		// A fading loop no longer follows its refreshes; it is reclaimed like a one-shot.
		source.PlayingLoop = false;
		RemovePlayingEffect(source);
		_playingEffects.Add(new PlayingEffect { source = source, startTime = Time.time, endTime = Time.time + fadeTime });
		source.FadeOut(fadeTime);
	}

	/// <summary>
	/// Called by a loop source that has not been refreshed for its loop's fall-off time.
	/// </summary>
	public void ReturnLoopSource(SASource source)
	{
		Release(source);
	}

	void Update()
	{
		float now = Time.time;
		for (int i = _playingEffects.Count - 1; i >= 0; i--)
		{
			PlayingEffect playing = _playingEffects[i];
			if (now >= playing.endTime || (now >= playing.startTime && playing.source.IsDone()))
			{
				_playingEffects.RemoveAt(i);
				Release(playing.source);
			}
		}
	}

	private static bool IsDefaultPitch(float pitch)
	{
		return pitch == -1f || pitch == float.MinValue;
	}

	private SASource StartEffect(SAEffect effect, float volume, float pitch)
	{
		if (effect == null)
		{
			return null;
		}
		SASource source = TakeSource(null);
		if (source == null)
		{
			return null;
		}
		ConfigSource(source.Source, effect, false, volume, pitch);
		AudioClip clip = source.Source.clip;
		if (clip == null)
		{
			Release(source);
			return null;
		}
		source.PlayID = ++_lastPlayID;
		source.DontOverride = effect.DontOverride;
		source.CurrentLoop = null;
		source.ContinueFromLastPosition = false;
		source.Trans.localPosition = Vector3.zero;

		float startTime = Time.time + Mathf.Max(effect.Delay, 0f);
		// Backstop for when the source cannot tell it has finished: the clip's length at this pitch.
		float duration = clip.length / Mathf.Max(Mathf.Abs(source.Source.pitch), 0.01f);
		_playingEffects.Add(new PlayingEffect { source = source, startTime = startTime, endTime = startTime + duration });
		if (effect.Delay > 0f)
		{
			source.PlayDelayed(effect.Delay);
		}
		else
		{
			source.Play();
		}
		return source;
	}

	/// <summary>
	/// A free source that last played the same loop is preferred, so ContinueFromLastPosition
	/// resumes where that loop stopped.
	/// </summary>
	private SASource TakeSource(SALoop loop)
	{
		int index = -1;
		for (int i = 0; i < _freeSources.Count; i++)
		{
			if (_freeSources[i].CurrentLoop == loop)
			{
				index = i;
				break;
			}
		}
		if (index < 0 && _freeSources.Count > 0)
		{
			index = 0;
		}
		if (index >= 0)
		{
			SASource free = _freeSources[index];
			_freeSources.RemoveAt(index);
			return free;
		}
		if (_sourceCount < maxSources)
		{
			return CreateSource();
		}
		return StealEffectSource();
	}

	private SASource CreateSource()
	{
		GameObject go = new GameObject("SASource");
		go.transform.SetParent(transform, false);
		SASource source = go.AddComponent<SASource>();
		// Start adds the AudioSource; called now so the source can play this frame.
		source.Start();
		_sourceCount++;
		return source;
	}

	private SASource StealEffectSource()
	{
		int oldest = -1;
		for (int i = 0; i < _playingEffects.Count; i++)
		{
			SASource candidate = _playingEffects[i].source;
			if (!candidate.DontOverride && (oldest < 0 || candidate.PlayID < _playingEffects[oldest].source.PlayID))
			{
				oldest = i;
			}
		}
		if (oldest < 0)
		{
			return null;
		}
		SASource source = _playingEffects[oldest].source;
		_playingEffects.RemoveAt(oldest);
		source.Stop();
		source.Source.Stop();
		return source;
	}

	private void RemovePlayingEffect(SASource source)
	{
		for (int i = _playingEffects.Count - 1; i >= 0; i--)
		{
			if (_playingEffects[i].source == source)
			{
				_playingEffects.RemoveAt(i);
			}
		}
	}

	private void Release(SASource source)
	{
		if (_freeSources.Contains(source))
		{
			return;
		}
		source.PlayingLoop = false;
		source.Stop();
		source.Source.Stop();
		_freeSources.Add(source);
	}
}
