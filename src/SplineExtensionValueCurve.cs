/*
 * Maps a spline time inside [startTime, endTime] onto an AnimationCurve over 0–1 and returns 0
 * outside that range.
 */
using UnityEngine;

public class SplineExtensionValueCurve : SplineExtension
{
    public float startTime;
    /// <summary>
    /// Both default keys are 0, so the curve yields 0 until it is edited.
    /// </summary>
    public AnimationCurve valueCurve = new AnimationCurve(new Keyframe[2] { new Keyframe(0, 0), new Keyframe(1, 0) });
    public float endTime = 1;

    public override void RefreshFromSpline()
    {
        base.RefreshFromSpline();
    }

    public bool IsWithin(float splineTime)
    {
        return splineTime >= startTime && splineTime <= endTime;
    }

    public float Evaluate(float splineTime)
    {
        float value = 0;

        // On a looping spline, 1.25 wraps to 0.25 and -0.25 to 0.75; exactly 1 is left unchanged.
        if(spline.Loop)
        {
            if (splineTime > 1) splineTime = (splineTime % 1);
            else if (splineTime < 0) splineTime = 1 + splineTime;
        }

        if (IsWithin(splineTime))
        {
            var range = endTime - startTime;
            // Example: start 0.2, end 0.6 and time 0.5 give t = 0.75.
            var t = (splineTime - startTime) / range;

            value = valueCurve.Evaluate(t);
        }

        return value;
    }
}
