/*
 * Advances a spline's timeOffset every frame, wrapping it into 0 to 1, at a speed that eases
 * toward offsetSpeed.
 */
using UnityEngine;

public class AutoIncrementSplineTime : MasterBehaviour
{
    public PlaygroundSplines.PlaygroundSpline spline;

    private float _splineTimeOffset;
    private float _smoothOffsetSpeed;
    public float offsetSpeed = 0.1f;

    public override void Setup()
    {
        _smoothOffsetSpeed = offsetSpeed;
    }

    public override void Tick()
    {
        // Closes 4·deltaTime of the gap each frame, so about 6.7% of it at 60 fps.
        _smoothOffsetSpeed = Mathf.Lerp(_smoothOffsetSpeed, offsetSpeed, 4f * Time.deltaTime);
        _splineTimeOffset += Time.deltaTime * _smoothOffsetSpeed;
        _splineTimeOffset %= 1f;

        spline.timeOffset = _splineTimeOffset;
    }
}
