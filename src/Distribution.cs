/*
 * Wraps a serializable number whose source valueType selects: a fixed int or float, a curve
 * sampled at t, or a random value between randomMinMax.x and randomMinMax.y; any other type yields
 * 0.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MutableValue
{
    public MutableValueType valueType;
    public int intValue;
    public float floatValue;
    public AnimationCurve curveValue;
    public Vector2 randomMinMax;

    public float value(System.Random random = null, float t = 0)
    {
        switch (valueType)
        {
            case MutableValueType.Int:
                return (float)intValue;
            case MutableValueType.Float:
                return floatValue;
            case MutableValueType.AnimationCurve:
                return curveValue.length > 0 ? curveValue.Evaluate(t) : 0;
            case MutableValueType.RandomBetweenNumbers:
                if (random == null)
                    return UnityEngine.Random.Range(randomMinMax.x, randomMinMax.y);
                // A supplied random is lerped by NextDouble, so a min of 2, a max of 4 and a draw
                // of 0.5 give 3.
                return Mathf.Lerp(randomMinMax.x, randomMinMax.y, (float)random.NextDouble());
        }

        return 0;
    }
}

public class GridCell
{}
