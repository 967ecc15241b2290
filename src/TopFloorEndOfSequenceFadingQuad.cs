/*
 * Fades a renderer's material _Color from a start colour to an end colour, shaped by fadeCurve and
 * advanced once per Tick. The renderer is switched off whenever the interpolated alpha is zero and
 * switched back on when it rises. Setup must run first because every other method uses the cached
 * renderer and shader property ID.
 */
using UnityEngine;

public class TopFloorEndOfSequenceFadingQuad : MasterBehaviour
{
  public AnimationCurve fadeCurve;



  Renderer _renderer;

  float _fadeInPercentage;
  float _fadeTime;
  Color _currentColor;
  Color _startColor;
  Color _endColor;

  int _colorID;
  bool _isRendererEnabled = false;

  const float DEFAULT_FADE_TIME = 1.0f;

  public override void Setup ()
  {
      _colorID = Shader.PropertyToID("_Color");
      _renderer = GetComponent<Renderer>();
      _isRendererEnabled = false;
      _renderer.enabled = _isRendererEnabled;
      _currentColor = _renderer.material.GetColor(_colorID);
      _fadeTime = DEFAULT_FADE_TIME;
  }

  public override void Tick ()
  {
    // Progress grows by deltaTime/_fadeTime. For example, with a 4 s fade at 60 fps that is about
    // 1/240 per frame, so 240 frames. Clamping holds progress at 1, so IsFadingDone stays true
    // until a new fade resets it.
    _fadeInPercentage = Mathf.Clamp01(_fadeInPercentage + Time.deltaTime/_fadeTime);
    

    float fade = fadeCurve.Evaluate(_fadeInPercentage);
    _currentColor =  Color.Lerp(_startColor, _endColor, fade);


    // Enabled state is recomputed every tick from the colour, so Show alone does not keep a
    // zero-alpha quad visible.
    bool shouldBeEnabled = _currentColor.a > 0;

    if (shouldBeEnabled != _isRendererEnabled)
    {
      _isRendererEnabled = shouldBeEnabled;
      _renderer.enabled = shouldBeEnabled;
    }

    if (_isRendererEnabled)
    {
    _renderer.material.SetColor(_colorID, _currentColor);
    }
  }

  public void FadeToColor (Color fadeColor, float fadeInTime = DEFAULT_FADE_TIME)
  {
    _fadeInPercentage = 0.0f;
    _fadeTime = fadeInTime;

    // Coming from an invisible state, the fade starts at the target's own hue with alpha 0, so
    // only opacity changes and no old colour bleeds in.
    if (_currentColor.a > 0)
    {
      _startColor = _currentColor;
    }
    else
    {
      _startColor = fadeColor;
      _startColor.a = 0.0f;
    }

    _endColor = fadeColor;
  }

  public void FadeFromAndToColor (Color fromColor, Color toColor, float fadeInTime = DEFAULT_FADE_TIME)
  {
    _fadeInPercentage = 0.0f;
    _fadeTime = fadeInTime;

    _startColor = fromColor;
    _endColor = toColor;

    // The start colour and visibility are applied at once instead of waiting for the next Tick.
    _currentColor = _startColor;
    _renderer.material.SetColor(_colorID, _currentColor);

    _isRendererEnabled = _currentColor.a > 0;
    _renderer.enabled = _isRendererEnabled;
  }

  public void Show ()
  {
    _isRendererEnabled = true;
    _renderer.enabled = _isRendererEnabled;
   
  }

  public void Hide()
  {
    // All three colours are set to transparent, so later Ticks keep the quad hidden and the next
    // FadeToColor starts from alpha 0.
    _endColor = _startColor = _currentColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
    _renderer.material.SetColor(_colorID, _currentColor);
    _isRendererEnabled = false;
    _renderer.enabled = _isRendererEnabled;
  }

  public void FadeOut (float fadeOutTime = DEFAULT_FADE_TIME)
  {
    var newColor = _currentColor;
    newColor.a = 0.0f;
    FadeToColor(newColor, fadeOutTime);
  }

  public bool IsFadingDone ()
  {
    return _fadeInPercentage >= 1.0f;
  }


}
