/*
 * Forwards audio marker calls to an optional marker asset and does nothing when no marker data is
 * assigned. AudioMarkerUpdate reads the playback sample from the source held by musicLoopRef, so
 * that reference has to be set before marker updates run.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu]
public class TopFloorInstrument : ScriptableObject
{

    [EnumFlags]
	public TopFloorInstrumentType trackType;
    public AudioClip clip;
    public AudioMarkerData audioMarkerData;

    [NonSerialized]
    public MusicLoop musicLoopRef = null;
    [NonSerialized]
    public float targetVolume;

    public void SetAudioMarkersToAudioSample(int currentSample)
    {
        if (audioMarkerData == null) return;

        audioMarkerData.SetAudioMarkersToAudioSample(currentSample);
    }

    public void AudioMarkerUpdate()
    {
        if (audioMarkerData == null)  return;

        audioMarkerData.AudioMarkerUpdate(musicLoopRef.source.timeSamples);
    }

    public void AudioMarkerResetTriggers()
    {
        if (audioMarkerData == null)
        {
            return;
        }
        audioMarkerData.ResetTriggers();
    }
}
