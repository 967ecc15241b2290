/*
 * Abstract fill target called with FillStart, then repeated Fill steps carrying an optional liquid
 * and mix, then FillEnd.
 */
using UnityEngine;

public abstract class LiquidFillable : MasterBehaviour
{
    public abstract void FillStart();
    public abstract void Fill(Liquid liquid = null, LabMix mix = null);
    public abstract void FillEnd();
}
