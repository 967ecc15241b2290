/*
 * Plays an SABase in the editor on a hidden object that is not saved, then destroys that object
 * once the clip's length has passed. CheckKillMe runs from every update and GUI callback, and from
 * an Invoke shortly after the clip should end. It compares wall-clock time, and a looping source
 * is never destroyed by it.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class SAEditorTestEffect : MultiBehaviour<SAEditorTestEffect>
{
    float duration;
    DateTime startTime;
    AudioSource src;

    void Start()
    {
        this.gameObject.hideFlags = HideFlags.HideAndDontSave;
    }

    void LateUpdate()
    {
        CheckKillMe();
    }
    void FixedUpdate()
    {
        CheckKillMe();
    }
    void Update()
    {
        CheckKillMe();
    }
    void OnGUI()
    {
        CheckKillMe();
    }
    void OnValidate()
    {
        CheckKillMe();
    }

    public void CheckKillMe()
    {
        if (src != null && !src.loop)
        {
            if ((DateTime.Now - startTime).TotalMilliseconds > duration)
                KillMe();
        }
    }

    public void PlayEffect(SABase effect, bool loop)
    {
        src = this.gameObject.AddComponent<AudioSource>();
        SimplyAudio.ConfigSource(src, effect, loop, 1, -1f);
        src.Play();
        // Clip length in milliseconds, to match the TotalMilliseconds comparison in CheckKillMe.
        duration = src.clip.length * 1000;
        startTime = DateTime.Now;
        Invoke("CheckKillMe", src.clip.length + 0.1f);
    }


    public void KillMe()
    {
        DestroyImmediate(gameObject);

    }

}
