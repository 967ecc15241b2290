/*
 * Asset for one audio track: its type and mixer group plus runtime audio source, marker data and
 * effect parameters. Each Set method stores the value and raises a matching dirty flag so other
 * code can apply only changed values; nothing here clears the flags. The marker methods forward to
 * audioMarkerData and do nothing when it is null.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;

[CreateAssetMenu]
public class InstrumentTrackObject : ScriptableObject
{
	public enum InstrumentType
	{
		Instrument,
		Effect,
		None
	};

	public InstrumentType instrumentType;
	public AudioMixerGroup mixerGroup;

	/// <summary>
	/// Runtime-only fields are NonSerialized, so they are not saved with the asset and start from
	/// their initializers: 1 for volume, pitch, lowpass, muffle and clip pitch, 0 for highpass and
	/// flange.
	/// </summary>
	[NonSerialized]
	public AudioSource audioSource;

	[NonSerialized]
	public AudioMarkerData audioMarkerData;
	
	[NonSerialized]
	public float audioVolume = 1f;

	[NonSerialized]
	public float masterPitch = 1f;

	[NonSerialized]
	public float masterHighpass;

	[NonSerialized]
	public float masterLowpass = 1f;

	[NonSerialized]
	public float flangeDepth;

	[NonSerialized]
	public float muffleBass = 1f;

	[NonSerialized]
	public float clipPitch = 1f;

	/// <summary>
	/// Dirty flags are public so the code that applies the parameters can read and clear them.
	/// </summary>
	[NonSerialized]
	public bool _audioVolumeIsDirty;

	[NonSerialized]
	public bool _masterPitchIsDirty;

	[NonSerialized]
	public bool _masterHigpassIsDirty;

	[NonSerialized]
	public bool _masterLowpassIsDirty;

	[NonSerialized]
	public bool _flangeDepthIsDirty;

	[NonSerialized]
	public bool _muffleBassIsDirty;

	[NonSerialized]
	public bool _clipPitchIsDirty;

	public void SetAudioVolume(float val)
	{
		audioVolume = val;
		_audioVolumeIsDirty = true;
	}

	public void SetMasterPitch(float val)
	{
		masterPitch = val;
		_masterPitchIsDirty = true;
	}

	public void SetMasterHighpass(float val)
	{
		masterHighpass = val;
		_masterHigpassIsDirty = true;
	}

	public void SetMasterLowpass(float val)
	{
		masterLowpass = val;
		_masterLowpassIsDirty = true;
	}

	public void SetFlangeDepth(float val)
	{
		flangeDepth = val;
		_flangeDepthIsDirty = true;
	}

	public void SetMuffleBass(float val)
	{
		muffleBass = val;
		_muffleBassIsDirty = true;
	}

	public void SetClipPitch(float val)
	{
		clipPitch = val;
		_clipPitchIsDirty = true;
	}

	public void SetAudioMarkersToAudioSample(int currentSample)
	{
		if(audioMarkerData == null)
			return;

		audioMarkerData.SetAudioMarkersToAudioSample(currentSample);
	}

	public void AudioMarkerUpdate()
	{
		if(audioMarkerData == null)
			return;

		// Passes the source's playback position in samples, so audioSource must be set whenever
		// marker data is.
		audioMarkerData.AudioMarkerUpdate(audioSource.timeSamples);
	}

	public void AudioMarkerResetTriggers()
	{
		if(audioMarkerData == null)
			return;

		audioMarkerData.ResetTriggers();
	}
}
