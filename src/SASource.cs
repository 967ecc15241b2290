/*
 * Wraps an AudioSource added at Start, acting as an audio voice for one-shots or a loop. While
 * PlayingLoop is set, Update fades the volume in over LoopFallIn from FirstLoopTime and out over
 * LoopFallOff from LastLoopTime, so a loop stays audible only while LastLoopTime keeps being
 * refreshed. Once LoopFallOff has passed, the position is saved and the source is handed back to
 * SimplyAudio. Play can resume from that saved position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SASource : MonoBehaviour
{
    public AudioSource Source;
    public Transform Trans;
    public bool PlayingLoop = false;
    public float FirstLoopTime; //I will use this for fade in 
    public float LastLoopTime; //LoopEndTime
    public bool KeepPlaying = false;
    public bool DontOverride = false;
    public bool ContinueFromLastPosition = false;
    public SALoop CurrentLoop;
    public float LoopBaseVolume = 1;

    bool started;
    [HideInInspector]
    public float VolumeMultiplier = 1;

    public int PlayID = -1;

    float _lastEndingPosition;

    public void Start()
    {
        VolumeMultiplier = 1;
        // The started flag keeps repeated Start calls from adding a second AudioSource, while
        // VolumeMultiplier is still reset on each call.
        if (started)
            return;
        started = true;
        Source = this.gameObject.AddComponent<AudioSource>();
        Trans = this.transform;
    }

    void Update()
    {
        if (PlayingLoop)
        {
            float now = Time.time;
            // Fade-out times fade-in, e.g. both 0.2 s, 0.1 s after the first and 0.05 s after the
            // last refresh: (1 - 0.25) * 0.5 = 0.375.
            float factor = (1 - (now - LastLoopTime) / CurrentLoop.LoopFallOff) * Mathf.Clamp01((now - FirstLoopTime) / CurrentLoop.LoopFallIn);
            Source.volume = LoopBaseVolume * factor * VolumeMultiplier;
            if (now - LastLoopTime > CurrentLoop.LoopFallOff)
            {
                _lastEndingPosition = Source.time;
                SimplyAudio.Instance.ReturnLoopSource(this);
            }
        }
    }

    public void Play()
    {
        this.StopAllCoroutines();
        if (ContinueFromLastPosition)
            Source.time = _lastEndingPosition % Source.clip.length;
        else
            Source.time = 0;
        Source.Play();
    }

    public void Stop()
    {
        this.StopAllCoroutines();
        Source.volume = 0;
        _lastEndingPosition = Source.time;
    }

    public void FadeOut(float duration)
    {
        // Any running fade or delayed play is stopped first, so only this fade changes the volume.
        StopAllCoroutines();
        StartCoroutine(FadeOutCO(duration));
    }

    System.Collections.IEnumerator FadeOutCO(float duration)
    {
        float t = 0;
        float orgVolume = Source.volume;
        while (t < duration)
        {
            t += Time.deltaTime;
            var p = 1 - (t / duration);
            Source.volume = p * orgVolume;
            yield return null;
        }
        Source.volume = 0;
        Source.Stop();
        Source.clip = null;
    }

    internal void PlayDelayed(float delay)
    {
        StartCoroutine(PlayDelayedCO(delay));
    }

    System.Collections.IEnumerator PlayDelayedCO(float delay)
    {
        yield return new WaitForSeconds(delay);
        Play();
    }

    internal bool IsDone()
    {
        if (Source.clip == null)
            return true;
        // The source counts as done at or past the clip end, or when it is at zero and not
        // playing, meaning it was never started or was reset.
        return Source.time >= Source.clip.length || (Source.time <= 0 && !Source.isPlaying);
    }
}
