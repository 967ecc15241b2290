/*
 * Sound effect asset that passes itself to the single SimplyAudio instance to play, optionally at
 * a world position.
 */
using UnityEngine;

public class SAEffect : SABase
{
    public float Delay;
    public bool DontOverride;

    public void Play()
    {
        SingleBehaviour<SimplyAudio>.Instance.PlayEffect(this, 1f, -1f);
    }

    public void Play(Vector3 position)
    {
        SingleBehaviour<SimplyAudio>.Instance.PlayEffect(this, position);
    }
}
