/*
 * A cave singer sprite that moves through the states None, Appearing, Idling and Disappearing.
 * Renew randomizes the timings and head-bob amount, fetches curves, the next body variation and a
 * voice note, picks a female or male voice loop from the variation, and parks the body at
 * hiddenPosition. It runs on Initialize and after every disappearance. Appear starts only from
 * None and Disappear only from Idling, and FrameUpdate animates position, spin and scale over the
 * random durations. While touched, each update keeps a voice loop playing at the note's pitch, and
 * a tap under 0.2 s on an idle singer sends it away.
 */
using System;
using UnityEngine;

public class TouchSpriteCave : TouchSprite
{  

    [NonSerialized] public Vector3 hiddenPosition;

    [NonSerialized] private AnimationCurve _appearCurve;
    [NonSerialized] private AnimationCurve _appearScaleCurve;
    [NonSerialized] private AnimationCurve _beatHeadBobCurve;
    private float _baseBeatHeadBobAmount;
    /// <summary>
    /// Starts at -1. Renew passes the current value and then increments it, so successive calls
    /// request -1, 0, 1 and so on.
    /// </summary>
    [NonSerialized] public int currentBodyVariationIndex = -1;

    [NonSerialized] private AnimationCurve _disappearCurve;
    [NonSerialized] private AnimationCurve _appearRotationCurve;    

    private bool _pokedAway;
    private float _appearT;
    private float _appearRotationT;
    private float _disappearT;

    private float _appearTotalTime;
    private float _disappearTotalTime;

    /// <summary>
    /// Set from TouchStart until TouchEnd.
    /// </summary>
    private bool _hasTouch;

    private CaveSpriteState _spriteState;
    private Vector3 _bodyPositionTarget;

    private SALoop _voiceLoop;
    private SASource _voiceSource;
    private int _voiceNoteIndex;
    private float _voiceNotePitch;

    private bool isAchievCaveSinger;
    
    public override void Initialize()
    {
        base.Initialize();

        Renew();
    }



    private void Renew()
    {
        _appearCurve = spriteManager.GetCaveSingerAppearCurve();
        _appearT = 0f;
        // Each life gets its own duration, picked between the x and y of the manager's range.
        _appearTotalTime = UnityEngine.Random.Range(spriteManager.caveSingersAppearTime.x, spriteManager.caveSingersAppearTime.y);

        _appearRotationCurve = spriteManager.GetCaveSingerAppearRotationAnimationCurve();
        _appearRotationT = 0;        

        _appearScaleCurve = spriteManager.GetCaveSingerAppearScaleAnimationCurve();

        _disappearCurve = spriteManager.GetCaveSingerDisappearAnimationCurve();
        _disappearT = 0f;

        _disappearTotalTime = UnityEngine.Random.Range(spriteManager.caveSingersDisappearTime.x, spriteManager.caveSingersDisappearTime.y);

        _beatHeadBobCurve = spriteManager.GetBeatAnimationCurve();
        _baseBeatHeadBobAmount = UnityEngine.Random.Range(spriteManager.caveSingersHeadBobAmount.x, spriteManager.caveSingersHeadBobAmount.y);

        var currentBodyVariation = spriteManager.GetCaveSingerBodyVariation(currentBodyVariationIndex);
        currentBodyVariationIndex++;

        _voiceNoteIndex = spriteManager.GetCaveSingerVoiceNote();
        _voiceNotePitch = NoteSequence.GetPitchFromNote(_voiceNoteIndex);

        // If the variation matches neither voice, _voiceLoop keeps its earlier value, which is
        // null on the first Renew.
        if(currentBodyVariation.voiceVariation == SpriteBodyVariation.SpriteVoiceVariation.Voice01)
        {
            _voiceLoop = AudioHub.basementAudioHub.caveSpriteVoiceFemale;
        }
        else if(currentBodyVariation.voiceVariation == SpriteBodyVariation.SpriteVoiceVariation.Voice02)
        {
            _voiceLoop = AudioHub.basementAudioHub.caveSpriteVoiceMale;
        }

        _spriteState = CaveSpriteState.None;
        _bodyPositionTarget = spriteBodyInitLocalPos;
        spriteBodyTransRef.position = hiddenPosition;
        // Scale starts at the appear curve's value at t = 0, so the first Appearing frame does not
        // jump in size.
        spriteBodyTransRef.localScale = spriteBodyInitLocalScale * _appearScaleCurve.Evaluate(0f);

        _pokedAway = false;
    }

    #region touch collider 

    public override void TouchStart(STTouch touch)
    {
        base.TouchStart(touch);
        _hasTouch = true;
    }

    public override void OnTouchUpdate()
    {
        base.OnTouchUpdate();

        // Runs on every held frame; the returned source is stored and passed back on the next
        // call.
        _voiceSource = AudioManager.PlayLoop(_voiceLoop, _voiceSource, touchRef, 1f, _voiceNotePitch);
    }

    public override void TouchEnd()
    {
        base.TouchEnd();

        // A release within 0.2 s of the press counts as a tap and only dismisses a singer that has
        // finished appearing.
        if(_spriteState == CaveSpriteState.Idling && Time.time - timeOnTouchStart <0.2f)
            Disappear();
        
        _hasTouch = false;
    }

    #endregion
    
    public void Appear()
    {
        // Calls in other states are ignored; for example, Appear during Disappearing does nothing.
        if (_spriteState == CaveSpriteState.None)
        {            
            _pokedAway = false;
            _appearT = 0f;
            _spriteState = CaveSpriteState.Appearing;
        }
    }

    public void Disappear()
    {
        if (_spriteState == CaveSpriteState.Idling)
        {
            _pokedAway = true;
            _disappearT = 0f;
            _spriteState = CaveSpriteState.Disappearing;
        }
    }

    void PokeawayEnd()
    {
        Renew();
    }

    public override void PushAwayFromTouch(STTouch touch)
    {
        base.PushAwayFromTouch(touch);
    }

    #region Updates 

    public override void FrameUpdate()
    {
        base.FrameUpdate();        

        // Starting from the current transform means the body keeps its pose in the None and Idling
        // states.
        Vector3 targetPos = spriteBodyTransRef.localPosition;
        Quaternion targetRot = spriteBodyTransRef.localRotation;
        Vector3 targetScale = spriteBodyTransRef.localScale;

        if (_spriteState == CaveSpriteState.Appearing)
        {
            if (_appearT < 1f)
            {
                // Example: with a 0.5 s total at 60 frames per second, the animation takes about
                // 30 frames.
                _appearT += Time.deltaTime / _appearTotalTime;
                targetPos = Vector3.Lerp(hiddenPosition, spriteBodyInitLocalPos, _appearCurve.Evaluate(_appearT));
                targetRot = Quaternion.AngleAxis(_appearRotationCurve.Evaluate(_appearT) * 360f, Vector3.forward);
                targetScale = spriteBodyInitLocalScale * _appearScaleCurve.Evaluate(_appearT);

                // A state switches once t reaches 1. The last frame may have evaluated the curves
                // slightly beyond 1.
                if (_appearT >= 1f)
                {
                    _appearT = 1f;
                    _spriteState = CaveSpriteState.Idling;
                }
            }
        }
        else if (_spriteState == CaveSpriteState.Disappearing)
        {
            if (_disappearT < 1f)
            {
                _disappearT += Time.deltaTime / _disappearTotalTime;
                targetPos = Vector3.Lerp(spriteBodyInitLocalPos, hiddenPosition, _disappearCurve.Evaluate(_disappearT));
                // Rotation and scale replay the appear curves backwards through 1 - t, while
                // position uses its own disappear curve.
                targetRot = Quaternion.AngleAxis(_appearRotationCurve.Evaluate(1f - _disappearT) * 360f, Vector3.forward);
                targetScale = spriteBodyInitLocalScale * _appearScaleCurve.Evaluate(1f - _disappearT);

                if (_disappearT >= 1f)
                {
                    _disappearT = 1f;
                    // Renew sets the state back to None and hides the body, so the singer can
                    // Appear again with fresh random values.
                    Renew();
                }
            }
        }

        spriteBodyTransRef.localPosition = targetPos;
        spriteBodyTransRef.localRotation = targetRot;
        spriteBodyTransRef.localScale = targetScale;
    }

    #endregion

    private enum CaveSpriteState
    {
        None,
        Appearing,
        Idling,
        Disappearing,
    
    }
}
