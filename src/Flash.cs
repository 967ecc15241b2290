/*
 * Plays short lightning flashes by tinting this object's material colour over time and hiding the
 * renderer when idle. Start picks a random delay from interval, Update counts it down and calls
 * Animate, which picks the next curve and a random strength. Update then drives the colour until
 * the curve ends. A negative delay is replaced by float.MinValue, which Update treats as "no
 * automatic flashes". Animate needs Start to have run first, since it uses the cached renderer.
 */
using UnityEngine;

public class Flash : SingleBehaviour<Flash>
{
    [Header("Lighting visual config")]
    public Gradient gradient;
    public AnimationCurve[] lightingAnimations;

    private AnimationCurve _lightingAnimation;
    /// <summary>
    /// Index of the curve used last; Animate advances it before use, so the first flash uses index
    /// 1 when there are two or more curves.
    /// </summary>
    private int _lightingIt;

    private Material _material;
    private MeshRenderer _meshRenderer;
    private int _colorID;
    private bool _isAnimating;
    private float _animationTime;
    private float _animationDuration;
    [Header("Config")]
    public Vector2 interval = new Vector2(10f, 30f);
    public float addhitiveWeight = 1f;
    private float _nextThunderTimer;

    private Color _overlayColor;
    private float _thunderSrength;
    private float _thunderDurationFactor;

    public void Start()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
        _material = _meshRenderer.material;
        _colorID = Shader.PropertyToID("_Color");
        _nextThunderTimer = Random.Range(interval.x, interval.y);

        // Only a negative interval can give a negative delay; the sentinel then switches automatic
        // flashes off.
        if (_nextThunderTimer < 0)
            _nextThunderTimer = float.MinValue;
    }

    public void Update()
    {
        if (_isAnimating)
        {
            // The playback rate runs from 1.5 at strength 0 down to 1 at strength 1, so weaker
            // flashes finish sooner.
            _animationTime += Time.deltaTime * _thunderDurationFactor;
            float t = _lightingAnimation.Evaluate(_animationTime);

            var col = gradient.Evaluate(t) * _overlayColor;
            // Brightness runs from half to full with strength; for example, strength 0.5 and
            // weight 1 give Lerp(0.5, 1, 0.5) = 0.75 of the way from black to the tinted colour.
            col = Color.Lerp(Color.black, col, Mathf.Lerp(0.5f, 1f, _thunderSrength) * addhitiveWeight);

            _material.SetColor(_colorID, col);

            if (_animationTime > _animationDuration)
            {
                _isAnimating = false;
                _meshRenderer.enabled = false;
            }
        }
        else if (_nextThunderTimer != float.MinValue)
        {
            _nextThunderTimer -= Time.deltaTime;
            if (_nextThunderTimer < 0)
                Animate(Color.white);
        }
    }

    public void Animate(Color col = new Color())
    {
        _isAnimating = true;
        _animationTime = 0f;
        _overlayColor = col;
        _meshRenderer.enabled = true;
        // Each flash, automatic or called directly, restarts the countdown, so a direct call also
        // pushes back the next automatic flash.
        _nextThunderTimer = Random.Range(interval.x, interval.y);
        if (_nextThunderTimer < 0)
            _nextThunderTimer = float.MinValue;

        // Cycles through the curves in order, for example with three curves 0→1→2→0. An empty
        // array makes the modulo divide by zero and throw.
        _lightingIt = (_lightingIt + 1) % lightingAnimations.Length;
        _lightingAnimation = lightingAnimations[_lightingIt];
        _animationDuration = _lightingAnimation.Duration();

        _thunderSrength = Random.Range(0f, 1f);
        _thunderDurationFactor = Mathf.Lerp(1.5f, 1f, _thunderSrength);
    }

    public bool IsAnimating()
    {
        return _isAnimating;
    }
}
