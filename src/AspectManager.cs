/*
 * Turns the camera aspect ratio into a 0–1 value and drives registered AspectRatioPositioner
 * components. Positioners register through AssignAspectPositioner. Tick calls
 * DoTransformAdjustment on each one whenever the aspect differs from the stored value or the debug
 * slider moves. GetAspectRangeValue updates the stored aspect and returns either the computed
 * value or the debug override.
 */
using UnityEngine;
using System.Collections.Generic;

public class AspectManager : MasterBehaviour
{
  /// <summary>
  /// Aspect range mapped to 0..1. At 1.3333 the value is 0 and at 2.1 it is 1.
  /// </summary>
  float _minAspect = 1.3333f;
  float _maxAspect = 2.1f;
  public Camera mainCamera;
  float _cameraAspect;
  float _prevCameraAspect;
  
  List <AspectRatioPositioner> _aspectPositioners;
  
  // debug
  public bool useDebug;
  [Range(0, 1)]
  public float debugRange;
  float _prevDebugRange;

  /// <summary>
  /// In the editor outside play mode this returns before touching mainCamera.
  /// </summary>
  public override void Init ()
  {
    // only at runtime
    if (Application.isPlaying == false)
    {
      return;
    }

    _cameraAspect = mainCamera.aspect;
    debugRange = GetAspectRangeValue();
    _prevDebugRange = debugRange;
  }
  
  
  public override void Tick ()
  {
    if (_aspectPositioners != null && _aspectPositioners.Count > 0)
    {
      // The comparison uses _cameraAspect, which only GetAspectRangeValue updates. Adjustments
      // therefore repeat each frame until that method has recorded the new aspect.
      if (Mathf.Approximately(_cameraAspect, mainCamera.aspect) == false
          || (useDebug == true && Mathf.Approximately(debugRange, _prevDebugRange) == false))
      {
        for(int i = 0; i < _aspectPositioners.Count; ++i)
        {
          _aspectPositioners[i].DoTransformAdjustment();
        }
        
        _prevDebugRange = debugRange;
      }
    }
  }
  
  
  /// <summary>
  /// Mathf.Lerp clamps its factor, so aspects outside the range give 0 or 1. For example, 1.7777
  /// gives (1.7777 − 1.3333) / 0.7667 ≈ 0.58. With useDebug set, the slider value is returned
  /// instead. The slider is overwritten whenever the aspect changes.
  /// </summary>
  public float GetAspectRangeValue()
  {
    if (Mathf.Approximately(_cameraAspect, mainCamera.aspect) == false)
    {
      // we changed aspect, normalize it based on ipad and iphone aspects.
      _cameraAspect = mainCamera.aspect;
    
      debugRange = Mathf.Lerp(0f, 1f, (_cameraAspect - _minAspect) / (_maxAspect - _minAspect));
    }
    
    if (useDebug == true)
    {
      return debugRange;
    }
    
    return Mathf.Lerp(0f, 1f, (_cameraAspect - _minAspect) / (_maxAspect - _minAspect));
  }
  
  
  public void AssignAspectPositioner(AspectRatioPositioner aspectPositioner)
  {
    if (_aspectPositioners == null)
    {
      _aspectPositioners = new List<AspectRatioPositioner>();
    }
    
    _aspectPositioners.Add(aspectPositioner);
  }
}
