/*
 * Pairs an instrument track with a replacement clip and marker data: Switch assigns both to the
 * track, while Preload and Unload load or free the clip's audio data.
 */
using UnityEngine;

[CreateAssetMenu]
public class TrackSwitcherObject : ScriptableObject 
{
    public InstrumentTrackObject trackObject;
    public AudioClip switchClip;
    public AudioMarkerData audioMarkerData;

    public void Preload()
    {
        switchClip.LoadAudioData();
    }

    public void Unload()
    {
        switchClip.UnloadAudioData();
    }

    public void Switch()
    {
        trackObject.audioSource.clip = switchClip;
        trackObject.audioMarkerData = audioMarkerData;
    }
}
