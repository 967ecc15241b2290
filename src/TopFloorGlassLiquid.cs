/*
 * Tracks how many fills a glass holds and animates its liquid mesh from that. Fill, Eat,
 * FillCompletely and Empty change a whole-number count against maxFills. LateTick eases
 * normalizedLiquidLevel toward count/maxFills and uses both the level and the glass tilt to set
 * the liquid's scale and position.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorGlassLiquid : SubComponent
{
    [Header("References")]
    public Transform liquidTransform;

    private TopFloorGlass _glass;
    private Material _material;

    private int _fillCount;

    [NonSerialized]
    public int maxFills = 3;

    public float normalizedLiquidLevel { get; private set; }

    [Header("Simmulation")]
    public AnimationCurve rotationToScaleCurve;

    public AnimationCurve rotationToOffsetCurve;

    public AnimationCurve liquidLevelToScaleCurve;

    private Vector3 _originalLocalScale;
    private Vector3 _originalLocalPosition;

    private bool _hasSetup;

    public override void Setup()
    {
        // The guard lets SetTopLocationAndScale call Setup early without the later Setup call
        // re-capturing, and so overwriting, the adjusted originals.
        if (!_hasSetup)
        {
            _glass = master as TopFloorGlass;
            _hasSetup = true;

            _originalLocalScale = liquidTransform.localScale;
            _originalLocalPosition = liquidTransform.localPosition;

            _material = liquidTransform.GetComponentInChildren<Renderer>().material;
        }
    }

    public override void LateTick()
    {
        // The liquid surface eases toward world up instead of following the glass's tilt.
        Vector3 currentUp = Vector3.Lerp(liquidTransform.up, Vector3.up, Time.deltaTime * 10);

        liquidTransform.up = currentUp;

        float angle = Vector3.Angle(master.transform.up, Vector3.up);

        float scaleFactor = rotationToScaleCurve.Evaluate(angle);

        // The tilt curve scales x and z; the level curve scales every axis.
        liquidTransform.localScale = Vector3.Scale(_originalLocalScale, new Vector3(scaleFactor, 1f, scaleFactor) * liquidLevelToScaleCurve.Evaluate(normalizedLiquidLevel));

        float offsetFactor = rotationToOffsetCurve.Evaluate(angle);

        // Position goes from half the original (empty) to the original (full), plus a lift driven
        // by the tilt.
        Vector3 half = Vector3.Lerp(Vector3.zero, _originalLocalPosition, .5f);
        liquidTransform.localPosition = Vector3.Lerp(half, _originalLocalPosition, normalizedLiquidLevel) + Vector3.up * offsetFactor;

        // Example: 2 fills of 3 gives 0.667. Mathf.Lerp caps this at 1 when FillCompletely pushes
        // the count past maxFills.
        float fillFraction = Mathf.Lerp(0, 1, _fillCount / (float)maxFills);

        normalizedLiquidLevel = Mathf.Lerp(normalizedLiquidLevel, fillFraction, Time.deltaTime * 10f);
    }

    public void SetTopLocationAndScale(float y, float scale)
    {
        Setup();
        _originalLocalPosition.y = y;
        _originalLocalScale.x *= scale;
        _originalLocalScale.z *= scale;
    }

    public void ParticlesTick()
    {
        _glass.liquidParticles.transform.position = liquidTransform.position + liquidTransform.up * .1f;
        _glass.liquidParticles.transform.forward = liquidTransform.up;

        // The particles run only while the glass is more than half full and its graphics are not
        // collapsed.
        if (normalizedLiquidLevel > .5f && _glass.drinkingSequence.graphicsPivot.localScale.y > .05f)
        {
            if (!_glass.liquidParticles.gameObject.activeSelf)
                _glass.liquidParticles.gameObject.SetActive(true);
        }
        else
        {
            _glass.liquidParticles.Stop();
        }
    }

    public void Fill(Color32 color)
    {
        ++_fillCount;
        _material.color = color;
    }

    public void Eat()
    {
        --_fillCount;
        // The count never goes below zero.
        if (_fillCount < 0) _fillCount = 0;
    }

    public void FillCompletely()
    {
        // Adds to the count rather than setting it, so fills already present stack on top.
        _fillCount += maxFills;
    }

    public bool IsFilled()
    {
        return _fillCount >= maxFills;
    }

    public void Empty()
    {
        _fillCount = 0;
    }
}
