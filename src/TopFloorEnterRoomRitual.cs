/*
 * Plays the room's opening and ending rituals from a single Animation component. While a ritual is
 * active, LateTick copies animated transforms onto the real selector pivot, the plate hovering
 * rings and the mask each frame, keeps a shadow, and calls DoEnd once the animation stops playing.
 * Separately, it morphs the main magic object from its reset shape to the selected object's blend
 * shape, colour, scale and shader value over 0.5 s, started through the animation event that calls
 * TransitionToSelectedMagicObject. The ending manager polls IsAnimating and calls
 * ShowMagicObjectMask and HideMagicObjectMask at fixed times.
 */
using UnityEngine;
using System;

public class TopFloorEnterRoomRitual : MasterBehaviour
{
  [Header("References")]

  public Transform endRitualMagicObjectMaskTransform;
  public SkinnedMeshRenderer mainObjectRenderer;
  public SkinnedMeshRenderer ringObjectRenderer;

  TopFloorMagicObjectSelector _selector;
  Transform _selectorPivot;
  Transform _selectorAnimatedPivot;
  [System.NonSerialized]
  public float endingAnimationDuration;

  [Header("Enter room Configuration")]

  public Color startingColor;
  public EnterRoomObjectInfo[] objectInfos;

  public Animation openingSequenceIntroAnimation;
  State _state;

  public float introDuration = 10f;


  [Header("Masks")]

  public MaskInfo[] maskInfos;
  /// <summary>
  /// Index of the objectInfos entry tied to the left traveller's plate, whose animated transform
  /// the end-ritual mask follows. It stays 0 if no such entry exists.
  /// </summary>
  int _endRitualMaskTargetIndex;

  ShadowManager.Shadow _shadow;

  const string _openingAnimationName = "opening_sequence";
  const string _endingAnimationName = "ending_sequence";

  /// <summary>
  /// A value of -1 means no shape transition is running.
  /// </summary>
  float _transitionMainShapeAnimationTime = -1f;
  
  [Header("Ring appear")]
  public AnimationCurve ringAppearCurve;
  int _appearID;
  
  Vector3 _originalMainObjectScale;
  Vector3 _targetScale;
  float[] _originalObjectBlendShapes;
  Color _originalMainObjectColor;

  float[] _targetObjectBlendShapes;
  Color _targetMainObjectColor;
  
  bool _isFadingInRing = false;
  
  public override void Setup()
  {
    TopFloor topFloor = Game.Instance.topFloor;
    _selector = topFloor.magicObjectSelector;
    _selectorPivot = _selector.transform.parent;

    TopFloorPlateManager plateManager = topFloor.plateManager;

    // Two blend-shape slots are handled, and every blend-shape loop below uses this length.
    _originalObjectBlendShapes = new float[2];
    _targetObjectBlendShapes = new float[2];

    for (int i = 0; i < _originalObjectBlendShapes.Length; i++)
    {
      _originalObjectBlendShapes[i] = mainObjectRenderer.GetBlendShapeWeight(i);
    }


    for (int i = 0; i < objectInfos.Length; i++)
    {
      EnterRoomObjectInfo info = objectInfos[i];

      // Magic-object entries take the selector option's colour, and the TeaMachine entry becomes
      // the animated pivot that the selector's parent follows. Plate entries get the plate's
      // hovering ring as their target and have their own animated object hidden, so the real ring
      // is moved in its place.
      if (info.magicObjectType != TopFloorMagicObject.TopFloorMagicObjectType.None)
      {
        Renderer renderer = info.animatedTransform.GetComponentInChildren<Renderer>();
        renderer.material.color = _selector.GetOption(info.magicObjectType).color;

        if (info.magicObjectType == TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine)
        {
          _selectorAnimatedPivot = info.animatedTransform;
        }

      }

      else if (info.plateType != TopFloorPlateTarget.None)
      {
        TopFloorPlate plate = plateManager.GetPlate(info.plateType);
        info.targetTransform = plate.hoveringRingPivot;
        info.animatedTransform.gameObject.SetActive(false);

        if (plate.plateTarget == TopFloorPlateTarget.LeftTraveller)
        {
          _endRitualMaskTargetIndex = i;
        }
      }
    }

    endingAnimationDuration = openingSequenceIntroAnimation[_endingAnimationName].length;

    _originalMainObjectScale = mainObjectRenderer.transform.localScale;
    _originalMainObjectColor = mainObjectRenderer.material.color;
    _appearID = Shader.PropertyToID("_Appear");

  }

  public override void LateSetup() //Resources setup in setup, here scene changes
  {
    for (int i = 0; i < _selector.options.Length; i++)
    {
      var option = _selector.options[i];
      mainObjectRenderer.material.SetFloat(option.shaderShapeIndexID, 0.0f);
    }
  }

  public void StartIntroRitual()
  {
    _state = State.Opening;


    Color endColor = startingColor;
    endColor.a = 0.0f;
    var overlayQuad = Game.Instance.topFloor.endOfSequenceManager.overlayLightingQuad;
    // The overlay fades from startingColor to transparent over introDuration, which is 10 s by
    // default.
    overlayQuad.FadeFromAndToColor(startingColor, endColor, introDuration);

    openingSequenceIntroAnimation.Play(_openingAnimationName);
    Game.Instance.topFloor.travellersManager.OpeningSequence();

    Game.Instance.topFloor.plateManager.PlatesLifting(true);

    // The ring fades in during the shape transition only when the selected option is completed.
    _isFadingInRing = Game.Instance.topFloor.magicObjectSelector.IsSelectedOptionCompleted();

    
  }

  public void SkipIntroRitual()
  {
    //Go to last frame, process what we would do every frame, and end ritual.
    var animationState = openingSequenceIntroAnimation[_openingAnimationName];
    // DoEnd(false) then ends this as an intro, because any state other than Ending is treated as
    // intro.
    openingSequenceIntroAnimation.Play(animationState.name);
    animationState.normalizedTime = 1f;

    openingSequenceIntroAnimation.Sample();
    UpdateAnimatedObjects();
    openingSequenceIntroAnimation.Stop();

    DoEnd(false);
    
  }

  void EndIntroRitual(bool animate = true)
  {
    _selector.FinishIntroRitual(animate); //This makes the magic object appear

    openingSequenceIntroAnimation.gameObject.SetActive(false);
    endRitualMagicObjectMaskTransform.gameObject.SetActive(false);
  }

  public void StartEndRitual()
  {
    _state = State.Ending;

    ResetBlendShapesOfMainObject(); //Set to 0 and sphere
    // The main object is reset to its stored shape, and its parent is scaled to zero before the
    // ending clip plays.
    mainObjectRenderer.transform.parent.localScale = Vector3.zero;

    openingSequenceIntroAnimation.gameObject.SetActive(true);
    openingSequenceIntroAnimation.Play(_endingAnimationName);
    // The opening clip is queued after the ending one, so the ritual is active until both clips
    // have stopped playing.
    openingSequenceIntroAnimation.PlayQueued(_openingAnimationName);

    _isFadingInRing = _selector.IsSelectedOptionCompleted();
   
  }

  MaskInfo GetMaskInfo(TopFloorMagicObject.TopFloorMagicObjectType magicObjectType)
  {

    for (int i = 0; i < maskInfos.Length; i++)
    {
      MaskInfo info = maskInfos[i];

      if (info.magicObjectType == magicObjectType)
      {
        return info;
      }
    }

    // Falls back to the first mask when no entry matches the type.
    return maskInfos[0];
  }

  public void ShowMagicObjectMask()
  {
    var maskInfo = GetMaskInfo(_selector.GetSelectedObject().magicObjectType);
    Transform maskConfiguration = maskInfo.maskConfiguration;

    // The mask is the first child, and it takes the chosen configuration's local scale, rotation
    // and position.
    Transform mask = endRitualMagicObjectMaskTransform.GetChild(0);
    mask.localScale = maskConfiguration.localScale;
    mask.localRotation = maskConfiguration.localRotation;
    mask.localPosition = maskConfiguration.localPosition;
    endRitualMagicObjectMaskTransform.gameObject.SetActive(true);


  }

  public void HideMagicObjectMask()
  {
    endRitualMagicObjectMaskTransform.gameObject.SetActive(false);
  }

  public void TransitionToSelectedMagicObject()
  {
    TransitionMainObjectToSelectedObject(_selector.options[_selector.GetSelectedIndex()].targetMagicObject.magicObjectType);
  }

  /// <summary>
  /// Setting None is what makes IsAnimating false and lets the manager leave DoingEndingRitual. The
  /// shadow from LateTick is destroyed so the next ritual creates a fresh one.
  /// </summary>
  void DoEnd(bool animate = true)
  {
    if (_state == State.Ending)
    {
      EndEndRitual();
    }

    else
    {
      EndIntroRitual(animate);
    }

    _state = State.None;
    
    if (_shadow != null)
    {
      _shadow.DestroyWithAnimation();
      _shadow = null;
    }
  }

  void EndEndRitual()
  {
    openingSequenceIntroAnimation.gameObject.SetActive(false);
    // Only the ending path resets the travellers; the intro path instead hands control to the
    // selector.
    Game.Instance.topFloor.travellersManager.Reset();

  }

  public bool IsAnimating()
  {
    return _state != State.None;
  }
#region Animation transition between Magic Objects

  public void TransitionMainObjectToSelectedObject(TopFloorMagicObject.TopFloorMagicObjectType magicObjectType = TopFloorMagicObject.TopFloorMagicObjectType.None)
  {
    // None means the selector's currently selected object.
    if (magicObjectType == TopFloorMagicObject.TopFloorMagicObjectType.None) //Default
    {
      magicObjectType = _selector.selectedMagicObject.magicObjectType;
    }
    var option = _selector.GetOption(magicObjectType);
    float teaMachineScale = _selector.GetOption(TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine).scaleFactor;
    // Scale is relative to the TeaMachine option. For example, a factor of 1.5 against the
    // TeaMachine's 0.75 doubles the original scale.
    float scaleFactor = (option.scaleFactor/teaMachineScale);

    int targetBlendShapeIndex = option.blendShapeIndex;

    for (int i = 0; i < _targetObjectBlendShapes.Length; i++)
    {
      // The target is one-hot: the chosen slot goes to 100 and the other to 0. An index outside
      // 0..1 leaves both at 0.
      _targetObjectBlendShapes[i] = (i == targetBlendShapeIndex) ? 100.0f : 0.0f;
    }

    _targetMainObjectColor = option.color;
    _targetScale = _originalMainObjectScale * scaleFactor;

    _transitionMainShapeAnimationTime = 0.0f;

  }

  public void ResetBlendShapesOfMainObject()
  {
    for (int i = 0; i < _originalObjectBlendShapes.Length; i++)
    {
      mainObjectRenderer.SetBlendShapeWeight(i, _originalObjectBlendShapes[i]);
      ringObjectRenderer.SetBlendShapeWeight(i, _originalObjectBlendShapes[i]);
    }

    mainObjectRenderer.transform.localScale = _originalMainObjectScale;
    mainObjectRenderer.material.color = _originalMainObjectColor;
    ringObjectRenderer.material.SetFloat(_appearID, 0.0f);

    for (int i = 0; i < _selector.options.Length; i++)
    {
      var option = _selector.options[i];
      mainObjectRenderer.material.SetFloat(option.shaderShapeIndexID, 0.0f);
    }
  }

#endregion

  void UpdateAnimatedObjects()
  {
    // _selectorAnimatedPivot is set in Setup only if an objectInfos entry has the TeaMachine type.
    _selectorPivot.position = _selectorAnimatedPivot.position;

    for (int i = 0; i < objectInfos.Length; i++)
    {
      EnterRoomObjectInfo info = objectInfos[i];
    
      // Only plate entries have a target, so magic-object entries are skipped here.
      if (info.targetTransform != null)
      {
        Vector3 position = info.animatedTransform.position;
        Quaternion rotation = info.animatedTransform.rotation;
        Vector3 localScale = info.animatedTransform.localScale;

        info.targetTransform.SetPositionAndRotation(position, rotation);
        info.targetTransform.localScale = localScale;

        if (_endRitualMaskTargetIndex == i)
        {
          endRitualMagicObjectMaskTransform.SetPositionAndRotation(position, rotation);
        }
      }
    }

  }

  public override void LateTick()
  {
    if (_state != State.None)
    {
      // The shadow is created once per ritual for the animated pivot.
      if (_shadow == null)
      {
        _shadow = Game.Instance.topFloor.magicObjectSelector.DoShadowFor(_selectorAnimatedPivot.gameObject);
      }
        UpdateAnimatedObjects();

      if (openingSequenceIntroAnimation.isPlaying == false)
      {
        DoEnd();
      }
    }

    if (_transitionMainShapeAnimationTime >= 0f)
    {
      _transitionMainShapeAnimationTime += Time.deltaTime;
      // Each weight, the scale and the shader value lerp with this factor, which Lerp clamps at 1.
      // For example, at 0.25 s the factor is 0.5 and the target weight is 50. The transition ends
      // on the first tick past 0.5 s, after the final values have been applied.
      var animationTimeFactor = _transitionMainShapeAnimationTime / 0.5f;



      for (int i = 0; i < _originalObjectBlendShapes.Length; i++)
      {
        // Weights lerp from the stored original weights, not from the current ones.
        float blendShapeValue = Mathf.Lerp(_originalObjectBlendShapes[i], _targetObjectBlendShapes[i], animationTimeFactor);

        mainObjectRenderer.SetBlendShapeWeight(i, blendShapeValue);
        ringObjectRenderer.SetBlendShapeWeight(i, blendShapeValue);
	      if (_isFadingInRing)
	      {
		      _selector.PlayRibbonAppearLoop(_transitionMainShapeAnimationTime);
		      ringObjectRenderer.material.SetFloat(_appearID, ringAppearCurve.Evaluate(animationTimeFactor));
	      }
      }

      // This colour lerps from the current colour each frame and reaches the target once the
      // factor reaches 1.
      mainObjectRenderer.material.color = Color.Lerp(mainObjectRenderer.material.color, _targetMainObjectColor, animationTimeFactor);
      mainObjectRenderer.transform.localScale = Vector3.Lerp(_originalMainObjectScale, _targetScale, animationTimeFactor);

      var option = _selector.options[ _selector.GetSelectedIndex() ];
      // Ramps the selected option's shader shape value from 0 to its shaderShapeColorTarget.
      mainObjectRenderer.material.SetFloat(option.shaderShapeIndexID, Mathf.Lerp(0.0f, option.shaderShapeColorTarget, animationTimeFactor));

      if (animationTimeFactor > 1.0f)
      {
        _transitionMainShapeAnimationTime = -1f;
      }
    }
  
  }

  enum State
  {
    None,
    Opening,
    Ending
  }

  [System.Serializable]
  public class EnterRoomObjectInfo
  {
    public Transform animatedTransform;
    [System.NonSerialized]
    public Transform targetTransform;

    public TopFloorMagicObject.TopFloorMagicObjectType magicObjectType;
    public TopFloorPlateTarget plateType;
  }

  [System.Serializable]
  public class MaskInfo
  {
    public Transform maskConfiguration;
    public TopFloorMagicObject.TopFloorMagicObjectType magicObjectType;
  }
}
