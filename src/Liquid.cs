/*
 * A liquid described only by its color, which can be blended or copied.
 */
using System;
using UnityEngine;

[Serializable]
public class Liquid : LabMixItem {

    public Color color;

    public Liquid()
    {
        
    }

    public void Combine(Liquid liquid, float amount)
    {
        // Lerp clamps its factor, so an amount of 0.1 or more takes the other color fully, and
        // 0.05 goes halfway.
        color = Color.Lerp(this.color, liquid.color, amount*10f);
    }

    public static Liquid Clone(Liquid original)
    {
        return new Liquid() { color = original.color };
    }

}
