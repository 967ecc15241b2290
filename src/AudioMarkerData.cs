/*
 * Keeps a list of markers, each at a sample position in an audio clip, as a Unity asset, and fires
 * one callback when playback moves past markers that have not fired yet. The editing methods add,
 * insert, remove, trim and sort the list. AudioMarkerUpdate takes the current playback sample,
 * flags every marker now behind it, and invokes OnMarkerTrigger once if any marker was newly
 * flagged. The shared state is the triggered flags and the last sample seen. When the sample jumps
 * backwards, all flags are cleared so the markers can fire again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioMarkerData : ScriptableObject
{
    public AudioClip audioClip;

    public float bpm = 120.0f;

    public List<SampleMarker> markers = new List<SampleMarker>();

    /// <summary>
    /// This field is not serialized, so it is null after the asset loads until a listener is
    /// assigned. While it is null, AudioMarkerUpdate does nothing.
    /// </summary>
    [NonSerialized]
    public OnMarkerTriggerDelegate OnMarkerTrigger;
    

    /// <summary>
    /// Holds the sample from the previous AudioMarkerUpdate call. A smaller current sample is
    /// treated as a rewind.
    /// </summary>
    int _previousSample = 0;

    #region Marker Management
    public void AddMarker(int sample, int type)
    {
        markers.Add(new SampleMarker(sample, type));
    }

    public void InsertMarker(int sample, int type, int index)
    {
        markers.Insert(index, new SampleMarker(sample, type));
    }

    public void RemoveMarker(int index)
    {
        // An out-of-range index is ignored instead of throwing.
        if (index < 0 || index > markers.Count - 1) return;
        markers.RemoveAt(index);
    }

    public void RemoveMarkers(int[] indexes)
    {
        // Indexes must be ascending and free of duplicates. Each earlier removal shifts later
        // items down by one, and subtracting t corrects for that. E.g. {1, 3} removes item 1, then
        // removes the original item 3, which now sits at index 2.
        for (int t = 0; t < indexes.Length; t++)
            markers.RemoveAt(indexes[t] - t);
    }    

    public void RemoveMarkersOfType(int type)
    {
        if (markers == null || markers.Count == 0)
            return;

        for (int t = 0; t < markers.Count; t++)
        {
            if (markers[t].type == type)
            {
                markers.RemoveAt(t);
                // Steps back so the element that shifted into slot t is also checked.
                t--;
            }
        }
    }

    public void TrimMarkers(int minSample, int maxSample)
    {
        for (int t = 0; t < markers.Count; t++)
        {
            // The bounds are inclusive: markers exactly at minSample or maxSample stay.
            if (markers[t].sample < minSample || markers[t].sample > maxSample)
            {
                RemoveMarker(t);
                // Steps back so the element that shifted into slot t is not skipped.
                t--;
            }
        }
    }

    public void SortMarkersBySample()
    {
        if (markers == null || markers.Count < 2) return;
        // List.Sort is not stable, so markers with equal samples may change order.
        markers.Sort((a, b) => a.sample.CompareTo(b.sample));
    }
    #endregion    

    public List<SampleMarker> GetMarkersByType(int markerType)
    {
        List<SampleMarker> sampleMarkers = new List<SampleMarker>();
        for (int t = 0; t < markers.Count; t++)
        {
            if (markers[t].type == markerType)
                sampleMarkers.Add(new SampleMarker(markers[t].sample, markers[t].type));
        }
        return sampleMarkers;
    }

    public void ResetTriggers()
    {
        for (int t = 0; t < markers.Count; t++)
        {
            // SampleMarker is a class, so clearing the flag through this local changes the stored
            // marker.
            SampleMarker marker = markers[t];
            marker.triggered = false;
        }
    }   

    public static AudioMarkerData New()
    {
        var asset = CreateInstance<AudioMarkerData>();
        return asset;
    }

    /// <summary>
    /// Marks every marker strictly before currentSample as already fired, without invoking the
    /// callback. _previousSample is left unchanged.
    /// </summary>
    public void SetAudioMarkersToAudioSample(int currentSample)
    {
        ResetTriggers();
        for (int i = 0; i < markers.Count; i++)
        {   
            SampleMarker marker = markers[i];
            if (marker.sample < currentSample)
            {
                if (marker.triggered == false)
                    marker.triggered = true;
            }
        }
    }

    public void AudioMarkerUpdate(int timeSamples)
    {
        if (OnMarkerTrigger == null)
            return;

        int sample = timeSamples;

        // E.g. previous 48000, current 1000 after a loop: all flags clear, and markers before 1000
        // fire again in this same call.
        var hasReset = sample < _previousSample;
        if (hasReset)
            ResetTriggers();

        bool hasTriggeredEvent = false;

        for (int i = 0; i < markers.Count; i++)
        {
            SampleMarker marker = markers[i];
            // The comparison is strict, so a marker exactly at the current sample fires on a later
            // call with a larger sample.
            if (marker.sample < sample)
            {
                if (marker.triggered == false)
                {
                    hasTriggeredEvent = true;
                    marker.triggered = true;
                }
            }
        }

        if (hasTriggeredEvent)
        {
            // Fires once per call however many markers were crossed. The listener is not told
            // which markers they were.
            OnMarkerTrigger.Invoke();
        }

        _previousSample = sample;
    }

    public delegate void OnMarkerTriggerDelegate();
}

/// <summary>
/// Serializable, so marker lists are saved with the asset, including the public triggered flag.
/// </summary>
[Serializable]
public class SampleMarker
{
    public int sample;
    public int type;

    public bool triggered = false;

    public SampleMarker(int sample, int type)
    {
        this.sample = sample;
        this.type = type;
    }
}
