/*
 * Holds a sound effect's clips and playback settings as an asset and computes each play's pitch,
 * volume and clip. GetPitch and GetVolume return either a random value within their range or a
 * fixed base value. GetRandomClip draws clips without repeats until every clip has been used,
 * working from a list of remaining clips that refills from Clips when empty. SALoop adds the
 * fade-in and fade-out times read during loop playback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SABase : ScriptableObject
{
    #region FOLDER Clips

    public AudioClip[] Clips;

    private List<AudioClip> UnusedClips; //Unused List - Useful for when the oder is set to shuffle

    [Range(-10f, 10f)]
    public float PitchOffset = 0f;

    public bool RandomPitch = false;

    [MinMaxRange(0, 10f)]
    public Vector2 PitchRange = new Vector2(1, 1);

    public bool RandomVolume = false;

    [MinMaxRange(0f, 1f)]
    public Vector2 VolumeRange = new Vector2();

    [Range(0, 1f)]
    public float BaseVolume = 1; // This is the base line volume for all sources that play this sound.

    [Range(-1f, 1f)]
    public float Pan = 0f;

    [Range(1, 255)]
    public int Priority = 128;

    [Range(0f, 5f)]
    public float DopplerLevel = 1f;

    public bool Is3dSound = false;
    public AudioRolloffMode VolumeRooloffMode;
    [MinMaxRange(0, 1000)]
    public Vector2 Distance = new Vector2(1, 500);
    [Range(0, 360f)]
    public float Spread = 0f;
    [Range(0, 1f)]
    public float SpatialBlend = 1f;


    [InspectorNote("Audio Mixer", "")]
    public bool b6;

    public AudioMixerGroup mixerGroup;

    #endregion

    void Awake()
    {
        UnusedClips = new List<AudioClip>(Clips);
    }

    public float GetPitch()
    {
        if (RandomPitch)
            return UnityEngine.Random.Range(this.PitchRange.x, this.PitchRange.y) + this.PitchOffset;
        // Without randomness pitch is 1 plus the offset, e.g. offset 0.5 gives 1.5; with range
        // (0.8, 1.2) and that offset the result lies between 1.3 and 1.7.
        return 1 + this.PitchOffset;
    }

    public float GetVolume()
    {
        if (RandomVolume)
            return UnityEngine.Random.Range(this.VolumeRange.x, this.VolumeRange.y);
        return this.BaseVolume;
    }

    internal AudioClip GetRandomClip()
    {
        // No clips gives null, and a single clip is returned without touching the remaining-clips
        // list.
        if (this.Clips.Length == 0)
            return null;
        if (this.Clips.Length == 1)
            return this.Clips[0];

        // With three clips, three calls return each one once in random order, and the fourth call
        // refills the list; null is also handled in case Awake has not filled it.
        if (UnusedClips == null || UnusedClips.Count == 0)
            UnusedClips = new List<AudioClip>(this.Clips);

        var c = UnusedClips[UnityEngine.Random.Range(0, UnusedClips.Count)];
        UnusedClips.Remove(c);
        return c;

    }

    internal AudioClip GetClipByIndex(int index)
    {
        if (this.Clips.Length == 0)
            return null;
        // With only one clip, that clip is returned for any index.
        if (this.Clips.Length == 1)
            return this.Clips[0];

        var c = this.Clips[index];
        return c;
    }

}

[System.Serializable]
public class SALoop : SABase
{
    public bool ContinueFromLastPosition;
    [Range(0.001f, 10f)]
    public float LoopFallOff = 0.2f; //seconds to reach zero volume after not updating
    [Range(0.001f, 10f)]
    public float LoopFallIn = 0.2f; // the seconds the sound will take to reach full volume

}
