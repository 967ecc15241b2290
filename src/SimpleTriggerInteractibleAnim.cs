using UnityEngine;

public class SimpleTriggerInteractibleAnim : SimpleTriggerInteractible
{
    public AnimationClip triggerClip;

    Animation _animation;
    /// <summary>
    /// Static, so the state is shared by all instances and survives reloads within a run.
    /// triggerIndex must be 0 or 1.
    /// </summary>
    static bool[] _hasTriggered = new bool[2];

    public int triggerIndex;

    public override void Setup ()
    {
        _animation = GetComponentInChildren<Animation> ();

        //If this was already triggered, set its normalized time to 1f, that is, its final animation state right now
        if (_hasTriggered [triggerIndex]) {
            _animation.Play (triggerClip.name);
            _animation [triggerClip.name].normalizedTime = 1f;
        }
    }

    public override void Trigger ()
    {
        base.Trigger ();

        // Each index plays its clip only once.
        if (!_hasTriggered [triggerIndex]) {
            _animation.Play (triggerClip.name);
            _hasTriggered [triggerIndex] = true;
        }
    }
}
