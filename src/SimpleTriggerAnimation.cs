/*
 * Plays an animation clip and a sound when the player, moving along a rail spline, passes a set
 * time on that spline. LateSetup takes the player's movement controller and spline and, when no
 * trigger time is set, uses the spline time closest to this object; Tick then feeds the player's
 * spline time into the clip each frame.
 */
using UnityEngine;

public class SimpleTriggerAnimation : MasterBehaviour
{
    [Header ("Trigger")]
    public SimpleTriggerAnimationClip triggerAnimation;

    [Header ("References")]
    public Animation animationRef;

    PlaygroundSplines.PlaygroundSpline _spline;
    MovementControllerRail _playerMovement;

    public override void Init ()
    {
        if (animationRef == null) {
            animationRef = GetComponentInChildren<Animation> ();
        }

        triggerAnimation.Initialize (animationRef);
    }

    public override void LateSetup ()
    {
        _playerMovement = Game.Instance.character.movement as MovementControllerRail;
        _spline = _playerMovement.GetPlayerSpline ();

        if (triggerAnimation.triggerType == SimpleTriggerAnimationClip.SimpleTriggerType.PlayerSplineTime) {
            // The default of -1 means unset, so the trigger point is taken from this object's
            // position.
            if ( triggerAnimation.splineTriggerTime < 0) {
                triggerAnimation.splineTriggerTime = _spline.ClosestTimeFromPoint (transform.position, 16);
            }
        }
    }

    public override void Tick ()
    {
        // Tick does nothing until LateSetup has stored the movement controller.
        if (_playerMovement == null) {
            return;
        }

        if (triggerAnimation.triggerType == SimpleTriggerAnimationClip.SimpleTriggerType.PlayerSplineTime) {
            triggerAnimation.TryTrigger (_playerMovement.GetPlayerSplineTime ());
        }
    }
}

[System.Serializable]
public class SimpleTriggerAnimationClip
{
    public enum SimpleTriggerType
    {
        None,
        PlayerSplineTime
    }

    public enum SimpleAnimationPlayType
    {
        None,
        Play,
        Crossfade
    }

    public SimpleTriggerType triggerType;
    public AnimationClip animationClip;
    public float splineTriggerTime = -1f;

    public SimpleAnimationPlayType playType;
    public float crossfadeTime = 0.2f;

    public SAEffect triggerSoundEffect;
 
    Animation _animation;
    float _previousDelta;

    public void Initialize (Animation animation)
    {
        _animation = animation;
    }

    public void TryTrigger (float playerSplineTime)
    {
        float delta = playerSplineTime - splineTriggerTime;

        // Fires when delta changes sign between frames, that is when the player crosses the
        // trigger time in either direction: with a trigger at 0.4, moving from 0.38 to 0.41 fires.
        // _previousDelta starts at 0, so the first call never fires.
        if ((delta > 0 && _previousDelta < 0) || (delta < 0 && _previousDelta > 0)) {
            if (playType == SimpleAnimationPlayType.Play) {
                _animation.Play (animationClip.name);
            } else if (playType == SimpleAnimationPlayType.Crossfade) {
                _animation.CrossFade (animationClip.name, crossfadeTime);
            }

            // The sound plays on a crossing even when playType is None.
            if (triggerSoundEffect != null) {
                AudioManager.PlayEffect (triggerSoundEffect);
            }
        }

        _previousDelta = delta;
    }
}
