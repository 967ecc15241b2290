/*
 * Base container that holds an amount of one Liquid, plus a LabMix record of what was mixed in.
 * Fill and Empty both go through ResolveDeltaLiquid, which clamps the level between zero and
 * capacity, blends color, fires OnEmptyContainer and then calls the OnLiquidAmountChanged hook
 * that subclasses use. AnimatedFill queues an amount that Tick feeds in gradually through Fill.
 */
using System;
using UnityEngine;

public class LiquidContainer : MasterBehaviour
{
    [Header("Liquid Container")]
    public float liquidCapacity = 1f;
    public float startingLiquid;
    public Liquid liquid;
    [NonSerialized]
    public LabMix labMix = new LabMix();
    protected DisappearDirectionEnum _emptyingDirection;
    private bool _hasCombinedLiquid;
    protected float _animatedLiquidLevel;
    protected Liquid _animatedLiquid;

    protected float _liquidLevel;
    protected float _relativeLiquidLevel
    {
        get { return _liquidLevel / liquidCapacity; }
    }

    protected override void _Setup()
    {
        // startingLiquid is a fraction of capacity: 0.5 with a capacity of 2 starts at 1 unit.
        _liquidLevel = Mathf.Clamp(liquidCapacity * startingLiquid, 0f, liquidCapacity);
        base._Setup();
    }

    public override void Tick()
    {
        if (_animatedLiquidLevel > 0f)
        {
            // Queued liquid flows in at 2 units per second without going past what is left in the
            // queue.
            float animatedDeltaLiquid = Mathf.Min(Time.deltaTime * 2f, _animatedLiquidLevel);
            _animatedLiquidLevel -= animatedDeltaLiquid;
            Fill(animatedDeltaLiquid, _animatedLiquid);
        }
    }

    public virtual void MixItem(LabMixItem mixItem)
    {
        labMix.Add(mixItem);
    }

    public virtual void MixItem(LiquidContainer liquidContainer)
    {
        labMix.Add(liquidContainer.liquid);
    }

    public void AnimatedFill(float liquidAmount, Liquid liquid = null)
    {
        _animatedLiquidLevel += liquidAmount;
        // The queue is capped at the free space at call time, so later Empty calls do not make
        // room for it.
        _animatedLiquidLevel = Mathf.Min(_animatedLiquidLevel, liquidCapacity - _liquidLevel);
        // Each call replaces the queued liquid, so everything still queued takes the latest color.
        _animatedLiquid = liquid;
    }

    public float Fill(float liquidAmount, Liquid liquid = null, LabMix mix = null)
    {
        if (mix != null)
        {
            labMix.Set(mix);
        }
        // Filling clears any direction left from a previous Empty.
        _emptyingDirection = DisappearDirectionEnum.None;
        return ResolveDeltaLiquid(liquidAmount, liquid);
    }

    public float Empty(float liquidAmount, DisappearDirectionEnum disappearDirection = DisappearDirectionEnum.None)
    {
        _emptyingDirection = disappearDirection;
        return ResolveDeltaLiquid(-liquidAmount);
    }

    private float ResolveDeltaLiquid(float liquidAmount, Liquid liquid = null)
    {
        float start = _liquidLevel;
        _liquidLevel = Mathf.Clamp(_liquidLevel + liquidAmount, 0f, liquidCapacity);

        if (liquid != null)
        {
            _hasCombinedLiquid = true;
            // The blend fraction is the amount over capacity. Combined with Liquid.Combine's
            // factor of 10, adding a tenth of capacity takes the new color fully.
            this.liquid.Combine(liquid, liquidAmount / liquidCapacity);
        }

        // Any delta of zero or less, not only reaching empty, counts as emptying. It fires
        // OnEmptyContainer once if liquid was blended in since the last emptying step.
        if (liquidAmount <= 0f)
        {
            if (_hasCombinedLiquid)
            {
                OnEmptyContainer();
            }
            _hasCombinedLiquid = false;
        }

        OnLiquidAmountChanged(liquidAmount);
        // Returns the change after clamping: at 0.9 of a capacity of 1, filling 0.3 returns 0.1.
        return Mathf.Abs(_liquidLevel - start);
    }

    public bool IsEmpty()
    {
        return _liquidLevel <= 0f;
    }

    public bool IsFull()
    {
        return _liquidLevel >= liquidCapacity;
    }

    public float GetNormalizedLiquidLevel()
    {
        return _liquidLevel / liquidCapacity;
    }

    public bool HasCombinedLiquid()
    {
        return _hasCombinedLiquid;
    }

    protected virtual void OnEmptyContainer()
    {

    }

    protected virtual void OnLiquidAmountChanged(float deltaLiquidChange)
    {

    }

    public enum DisappearDirectionEnum
    {
        None,
        Downwards,
        Upwards
    }
}
