/*
 * A foreground dancer sprite pinned to one point on the manager's foreground spline and bobbing
 * vertically. FrameUpdate advances a looping 0..1 time scaled by the music pitch, evaluates the
 * dancer sine-move curve, smooths it, and offsets the spline point by that value times pitch on Y
 * and by zOffset on Z.
 */
using System;
using UnityEngine;

public class TouchSpriteForegroundSquare : TouchSprite
{
    private PlaygroundSplines.PlaygroundSpline _spline;
    [NonSerialized] public float splineOffsetTime;
    [NonSerialized] public float sineMoveTime;
    [NonSerialized] public float zOffset;

    private float _smoothSineMove;

    public override void Initialize()
    {
        base.Initialize();
        _spline = spriteManager.foregroundSquaresSpawnSpline;

        // The bob phase starts at the spline offset, so dancers at different offsets move out of
        // step. splineOffsetTime has to be set before Initialize runs.
        sineMoveTime = splineOffsetTime;
        _smoothSineMove = spriteMusicController.foregroundDancerSineMoveCurve.Evaluate(sineMoveTime);
        
    }

    public override void TouchStart(STTouch touch)
    {
        base.TouchStart(touch);
    }

    public override void OnTouchUpdate()
    {
        base.OnTouchUpdate();
    }

    public override void TouchEnd()
    {
        base.TouchEnd();
    }

    public override void PushAwayFromTouch(STTouch touch)
    {
        base.PushAwayFromTouch(touch);
    }

    public override void FrameUpdate()
    {
        base.FrameUpdate();
        float currentPitch = spriteMusicController.GetCurrentPitch();
        // Wraps at 1, and pitch scales the rate: at pitch 2 a cycle takes half a second.
        sineMoveTime = (sineMoveTime + Time.deltaTime * currentPitch) % 1f;
        _smoothSineMove = Mathf.Lerp(_smoothSineMove, spriteMusicController.foregroundDancerSineMoveCurve.Evaluate(sineMoveTime), 10f * Time.deltaTime);
        // Pitch also scales the height: a curve value of 0.3 at pitch 1.5 lifts the dancer 0.45.
        spriteBodyTransRef.position = _spline.GetPoint(splineOffsetTime) + new Vector3(0f, _smoothSineMove * currentPitch, zOffset); 
    }
}
