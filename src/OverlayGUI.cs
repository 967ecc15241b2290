/*
 * Drives a screen overlay's material instance. Alpha and colour are set through shader properties,
 * and the renderer is hidden while alpha is effectively zero.
 */
using UnityEngine;

public class OverlayGUI : MasterBehaviour
{
    private Renderer _renderer;
    private Material _material;
    
    private int _colorID;
    private int _alphaID;

    [Header("Start config")]
    public bool startFaded;
    public Color startColor;

    private float _currentAlpha = 1f;

    public void Awake()
    {
        // Nothing is set up in edit mode; SetOverlayAlpha and GetAlpha then depend on Awake having
        // run in play mode, while SetOverlayColor checks for a material.
        if (!Application.isPlaying) return;

        _renderer = GetComponent<Renderer>();
        // Renderer.material gives this renderer its own material instance, so changes here leave
        // the shared asset alone.
        _material = _renderer.material;

        _colorID = Shader.PropertyToID("_Color");
        _alphaID = Shader.PropertyToID("_Alpha");

        if (startFaded)
        {
            _renderer.enabled = true;
            _material.SetColor(_colorID, startColor);
        }
    }

    public void SetOverlayAlpha(float alpha)
    {
        _currentAlpha = alpha;
        _material.SetFloat(_alphaID, _currentAlpha);
        // Turning the renderer off at zero alpha skips drawing a fully transparent overlay.
        _renderer.enabled = !Mathf.Approximately(_currentAlpha, 0);
    }

    public void SetOverlayColor(Color color)
    {
        if (_material != null)
        {
            _material.SetColor(_colorID, color);
        }
    }

    public float GetAlpha()
    {
        return _material.GetFloat(_alphaID);
    }
}
