/*
 * Lets a group of renderers briefly add a colour on top of their shared tint. Setup first swaps
 * each renderer onto a material from a MaterialCache and reads the base tint. AddColor then starts
 * a timed pulse that Tick writes into every cached material each frame until the curve ends.
 * Unsetup releases the cache, so it must run after Setup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LightingGroup : SubComponent
{
    [Header("Config")]
    public LightingGroupEnum lightingGroupEnum;
    public string mainParentName;
    
    [Header("Refs")]
    public Renderer[] renderers;

    /// <summary>
    /// Setup creates this, and Unsetup destroys it.
    /// </summary>
    private MaterialCache _materialCache;
    /// <summary>
    /// _lightingColor is the base tint, read once from the first renderer. _addedColor is the
    /// colour the current pulse scales.
    /// </summary>
    private Color _lightingColor, _addedColor;
    private int _colorID;
    [Header("Animation")]
    public AnimationCurve addColorCurve;
    private float _addColorAnimationDuration;
    /// <summary>
    /// A value of -1 means no pulse is running. Any value of 0 or more is the seconds elapsed in
    /// the pulse.
    /// </summary>
    private float _addColorAnimationTime = -1;
    
    public override void Setup()
    {
        _colorID = Shader.PropertyToID("_TintColor");
        _materialCache = new MaterialCache();
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer rend = renderers[i];
            if (rend != null)
            {
                Material mat = _materialCache.Get(rend.sharedMaterial);
                // The base tint comes only from index 0. If that entry is null, the base stays the
                // default colour.
                if (i == 0)
                {
                    _lightingColor = mat.GetColor(_colorID);
                }
                rend.material = mat;
            } 
        }

        // This is the length of the curve, and it decides when the pulse ends.
        _addColorAnimationDuration = addColorCurve.Duration();
    }

    public override void Tick()
    {
        if (_addColorAnimationTime >= 0)
        {
            _addColorAnimationTime += Time.deltaTime;
            // Base plus curve value times added colour. For example, base (0.2,0.2,0.2) plus 0.5 ×
            // (1,0,0) gives (0.7,0.2,0.2).
            Color col = _lightingColor + addColorCurve.Evaluate(_addColorAnimationTime) * _addedColor;
            // Alpha always keeps the base tint's value, so the pulse changes only RGB.
            col.a = _lightingColor.a;
            if (_addColorAnimationTime > _addColorAnimationDuration)
            {
                // This stops later frames, but the colour for this frame is still written below.
                _addColorAnimationTime = -1;
            }

            _materialCache.ForEachMaterial((m =>
            {
                m.SetColor(_colorID, col);
            }));
        }
    }

    public override void Unsetup()
    {
        _materialCache.Destroy();
    }

    public void AddColor(Color color)
    {
        _addedColor = color;
        // Restarts from zero and replaces any pulse already running.
        _addColorAnimationTime = 0;
    }
}
