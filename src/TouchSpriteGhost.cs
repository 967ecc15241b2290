/*
 * A ghost sprite bobbing along a fly curve. FrameUpdate advances a fly time that loops once per
 * second and adds the curve's value on Y. That offset goes either onto a fixed point of
 * ghostSpawnSpline in world space, or onto the body's initial local position, depending on
 * spriteManager.useGhostSplineMotion.
 */
using System;
using UnityEngine;

public class TouchSpriteGhost : TouchSprite
{
    private PlaygroundSplines.PlaygroundSpline _spline;
    private AnimationCurve _flyCurve;
    private float _flyT;    

    [NonSerialized] public float flyStartTime;
    [NonSerialized] public float splineOffsetTime;

    public override void Initialize()
    {
        base.Initialize();
        _spline = spriteManager.ghostSpawnSpline;
        _flyCurve = spriteManager.GetGhostFlyAnimationCurve();
        // flyStartTime has to be set before Initialize; the modulo keeps a positive start phase
        // within [0, 1).
        _flyT = flyStartTime % 1f;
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

        // One fly cycle per second of game time, independent of the music.
        _flyT = (_flyT + Time.deltaTime) % 1f;

        if(spriteManager.useGhostSplineMotion)
        {
            // The two-argument Vector3 leaves Z at 0, so only height changes.
            spriteBodyTransRef.position = _spline.GetPoint(splineOffsetTime) + new Vector3(0f, _flyCurve.Evaluate(_flyT));
        }
        else
        {
            Vector3 localPos = spriteBodyInitLocalPos + new Vector3(0f, _flyCurve.Evaluate(_flyT));
            spriteBodyTransRef.localPosition = localPos;

        }
    }
}
