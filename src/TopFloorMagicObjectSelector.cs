/*
 * Drives a touch-controlled selector wheel: dragging spins a mesh whose blend shapes, colours and
 * ring cross-fade between the entries of options, and a tap or mostly vertical slide sends it down
 * onto the chosen magic object. _state moves from Intro through FinishIntroRitual to Selecting,
 * then through SelectSequence to GoingDown, then through OnEndingRitualEnded to GoingUp, and back
 * to Selecting when DeselectTick ends. OnTouch only records the active touch and starts selection;
 * all motion, scale, ring and sound work runs in Tick, which rebuilds _scale from _originalScale
 * every frame. Timer fields use -1 for "not running" and otherwise hold elapsed seconds. Setup
 * must run before LateSetup and Tick, since it caches materials, curve durations and per-option
 * IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Overrides Setup, LateSetup and Tick from MasterBehaviour; input arrives through the OnTouch
/// delegate registered in Setup.
/// </summary>
public class TopFloorMagicObjectSelector : MasterBehaviour
{
    [Header("References")]
    public Collider touchCollider;
    public SkinnedMeshRenderer targetRenderer;
    public SkinnedMeshRenderer ringRenderer;
    public Transform graphicsPivot;

    /// <summary>
    /// First child of graphicsPivot, found in Setup; the idle wobble and the select or deselect
    /// rotation toward _idleIdentityRotation are applied to it locally, so the world-space spin on
    /// graphicsPivot stays separate.
    /// </summary>
    private Transform _idleGraphicsPivot;
    private TopFloorSaveDataController _saveDataController;

    [Header("Animation")]
    public AnimationCurve fadeInCurve;
    public AnimationCurve fadeOutCurve;
    public AnimationCurve transitionScaleCurve;
    public AnimationCurve idleOffsetCurve;
    public Vector3AnimationCurve idleRotationCurve;
    public AnimationCurve clickScaleCurve;

    [Header("Color transition")]
    public Shader colorAlphaShader;
    public AnimationCurve colorAlphaFadeInCurve;
    public AnimationCurve colorAlphaFadeOutCurve;

    /// <summary>
    /// Chosen by AnimateAlpha: the fade-in curve when the target is 1, the fade-out curve
    /// otherwise.
    /// </summary>
    private AnimationCurve _colorAlphaFadeCurve;
    private Material _alphaMaterial;
    private float _alphaTransitionDuration;
    /// <summary>
    /// -1 means no alpha fade is running; AlphaTick advances it only while it is zero or more.
    /// </summary>
    private float _alphaTransitionTime = -1;
    private float _alphaTarget;
    private Color _alphaColor;

    [Header("Ring appear")]
    public AnimationCurve ringAppear;
    private float _ringAppearAnimationDuration;
    /// <summary>
    /// Set back to -1 by Tick once the ringAppear curve has run its duration; while it is running,
    /// SelectingTick does not move _index and OnTouch does not start a selection.
    /// </summary>
    private float _ringAppearAnimationTime = -1;
    
    public AnimationCurve ringDisappearDueToSelection;
    private float _ringDisappearAnimationDuration;
    private float _ringDisappearAnimationTime = -1;

    public AnimationCurve ringShapeChangeAppearCurve;
    public AnimationCurve ringShapeChangeDisappearCurve;

    private float _ringShapeChangeAppearAnimationTime = -1;
    private float _ringShapeChangeDisappearAnimationTime = -1;

    /// <summary>
    /// Ring appear value captured when a ring change starts, so the disappear curves scale down
    /// from the ring's visibility at that moment rather than from 1.
    /// </summary>
    private float _ringShapeAppearValue;

    [Header("Go down transition")]
    public Vector2AnimationCurve selectScaleCurve;
    public Vector2AnimationCurve magicObjectAppearScaleCurve;
    public AnimationCurve selectPositionCurve;
    public AnimationCurve selectRotationCurve;

    [Header("Go up transition")]
    public Vector2AnimationCurve deselectScaleCurve;
    public AnimationCurve deselectPositionCurve;
    public AnimationCurve deselectRotationCurve;

    [Header("Magic objects")]
    public MagicObjectOption[] options;
    [NonSerialized] public TopFloorMagicObject selectedMagicObject;
    /// <summary>
    /// Static, so the last selection outlives this instance; None means nothing has been selected
    /// yet and makes Setup choose a start option.
    /// </summary>
    [NonSerialized] private static TopFloorMagicObject.TopFloorMagicObjectType _lastSelectedMagicObject;

    [Header("Configuration")]
    public float idleRotationSpeed = 20;

    [Header("Interaction")]
    public float rotationSensibility = 20;
    public float indexSensibility = 20;

    [Header("Debug")]
    public StartingMagicObject startingObject;

    private State _state;
    private STTouch _touch;
    /// <summary>
    /// Wheel position in [0, 1); each option owns a slice of width 1 / options.Length. With 3
    /// options, 0.5 lies in slice 1.
    /// </summary>
    private float _index;
    private int _prevIndex;
    private int _currentIndex;
    private float _transitionAnimationDuration;
    private float _transitionAnimationTime = -1;
    private Vector3 _currentVelocity;
    private Vector3 _velocity;
    private Vector3 _prevTouchPos;
    private Material _material;
    private Material _ringMaterial;
    private Vector3 _originalScale;
    private Vector3 _originalPosition;
    private Quaternion _originalRotation;
    private Quaternion _originalIdleRotation;
    private Quaternion _idleIdentityRotation;
    private float _selectAnimationDuration;
    private float _selectAnimationTime = -1;
    /// <summary>
    /// Set by SelectSequence and cleared by OnEndingRitualEnded; while true, OnTouch ignores all
    /// input.
    /// </summary>
    private bool _hasSelectedSequence;
    private float _deselectAnimationDuration;
    private float _deselectAnimationTime = -1;
    private float _idleOffsetAnimationTime;
    private float _idleOffsetWeight;
    private float _clickAnimationDuration;
    private float _clickAnimationTime = -1;
    /// <summary>
    /// Multiplies the idle drift velocity so that, after release, the wheel keeps drifting in the
    /// last chosen direction.
    /// </summary>
    private float _idleRotationDirectionSign = 1;
    /// <summary>
    /// Spin budget: SelectingTick removes |rotationVelocity.y| * 0.1 per second and plays a click
    /// when it drops below 0. At 100 degrees per second that is 10 per second, so one click per
    /// second.
    /// </summary>
    private float _spinTimer = 10;
    private int _appearID = -1;
    private ShadowManager.Shadow _shadow;
    private Vector3 _scale;
    private Vector3 _roomStartDriftingVelocity;
    /// <summary>
    /// While positive, SelectingTick counts it down and does not move _index, so the wheel may
    /// still turn but the selection stays put. A new press sets it to -1.
    /// </summary>
    private float _touchReleasedTimer;
    /// <summary>
    /// Counts clicks up or down with the spin direction; only its value modulo 8 picks the click
    /// pitch.
    /// </summary>
    private int _notePitch;
    private Vector3 _magicObjectOriginalScale;
    /// <summary>
    /// Table position cached in Setup; touches within 1 unit of it also count as touches on the
    /// selector.
    /// </summary>
    private Vector3 _tablePivot;
    private bool _isFollowingEnterRitualTransform;
    private SASource _spinLoopSource;
    /// <summary>
    /// When set, the next SetIndex sets _indexSensibilityFactor to 1 instead of 2, then clears this
    /// flag.
    /// </summary>
    private bool _bypassSensibilityFactor;
    private bool _isDraggingSelector;
    private float _notDraggingIndexSensibilityFactor = 2;
    /// <summary>
    /// Multiplies indexSensibility only while the user is not dragging: 0.5 for a slow first drift
    /// toward an uncompleted option, 2 after later changes, and 1 once a drag begins.
    /// </summary>
    private float _indexSensibilityFactor = 1;
    private SASource _shapeChangeSource;
    private bool _playShapeChange = true;
    /// <summary>
    /// Set by PlayShapeChangeParticleAt; Tick keeps the current option's shapeChangeLoop playing
    /// while _shapeChangeSoundTime is below that option's shapeChangeDuration.
    /// </summary>
    private bool _playShapeChangeClip;
    private float _shapeChangeSoundTime;
    private SASource _shapeRibbonAppearSource;
    private float _shapeRibbonAppearTime;
    private float _shapeRibbonAppearDuration;

    /// <summary>
    /// Per-option settings; the NonSerialized fields are filled in Setup, and ringAlpha is
    /// refreshed in OnEndingRitualEnded.
    /// </summary>
    [Serializable]
    public class MagicObjectOption
    {
        [Header("Configuration")]
        public int blendShapeIndex;
        public float shaderShapeColorTarget = 1;
        /// <summary>
        /// Shader property name, turned into shaderShapeIndexID in Setup; the property is driven
        /// from 0 to shaderShapeColorTarget when the option becomes current.
        /// </summary>
        public string shaderShapeString;
        public Mesh shapeChangeParticlesMesh;

        [NonSerialized] public int shaderShapeIndexID;
        [NonSerialized] public ParticleSystem shapeChangeParticles;

        [Header("Visuals")]
        public Color color;
        public Color ringColor;
        public float scaleFactor = 1;

        /// <summary>
        /// 1 when the option's object is completed in the save data, 0 otherwise; SetIndex compares
        /// it between the old and new options to pick a ring animation.
        /// </summary>
        [NonSerialized] public float ringAlpha;
        public TopFloorMagicObject targetMagicObject;
        
        [Header("Sound")]
        public SALoop shapeChangeLoop;
        
        /// <summary>
        /// Length of the first clip of shapeChangeLoop; Tick stops renewing the loop once this much
        /// time has passed.
        /// </summary>
        [NonSerialized] public float shapeChangeDuration;
    }

    public enum StartingMagicObject
    {
        None,
        TeaMachine,
        FruitPot,
        Cube
    }

    /// <summary>
    /// Caches per-instance materials (Renderer.material returns this renderer's own copy), curve
    /// durations and option data, then restores or picks the selected option and puts the wheel in
    /// Intro with a fast initial spin.
    /// </summary>
    public override void Setup()
    {
        SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER + 10);
        _saveDataController = Game.Instance.topFloor.saveDataController;
        _material = targetRenderer.material;
        _ringMaterial = ringRenderer.material;
        _appearID = Shader.PropertyToID("_Appear");
        _transitionAnimationDuration = fadeInCurve.Duration();
        _selectAnimationDuration = selectPositionCurve.Duration();
        _deselectAnimationDuration = deselectPositionCurve.Duration();
        _clickAnimationDuration = clickScaleCurve.Duration();
        _ringDisappearAnimationDuration = ringDisappearDueToSelection.Duration();
        _originalScale = graphicsPivot.localScale;
        _originalPosition = graphicsPivot.position;
        _originalRotation = graphicsPivot.rotation;
        _idleGraphicsPivot = graphicsPivot.GetChild(0);
        _originalIdleRotation = _idleGraphicsPivot.localRotation;
        _idleIdentityRotation = Quaternion.Euler(-90, 0, 0);
        // Separate transparent material (render queue 3000) that AnimateAlpha puts on
        // targetRenderer during a fade.
        _alphaMaterial = new Material(colorAlphaShader);
        _alphaMaterial.renderQueue = 3000;
        _state = State.Intro;
        // Strong starting spin of (500, 500, 0); untouched, SelectingTick eases it toward the
        // drift velocity of about (10.6, 10.6, 0), and only its y part turns the wheel.
        _velocity = new Vector3(1, 1, 0) * 500;
        _roomStartDriftingVelocity = _velocity.normalized * 15;
        _ringAppearAnimationDuration = ringAppear.Duration();
        // With the timer already at the full duration, this call samples every curve at its end
        // and resets the timer to -1, so option 0's blend shape, colours and shader value are set
        // at once.
        _transitionAnimationTime = _transitionAnimationDuration;
        AnimateTransitionTick();
        _tablePivot = Game.Instance.topFloor.tableTransform.position;
        _isFollowingEnterRitualTransform = false;

        // Fills each option's runtime fields: sound length, completion state, shader property ID
        // and the particle system for its type.
        foreach (MagicObjectOption option in options)
        {
            option.shapeChangeDuration = option.shapeChangeLoop.GetClipByIndex(0).length;
            option.ringAlpha = _saveDataController.IsObjectCompleted(option.targetMagicObject.magicObjectType) ? 1 : 0;
            option.shaderShapeIndexID = Shader.PropertyToID(option.shaderShapeString);
            option.shapeChangeParticles = Game.Instance.topFloor.particlesHub.GetSelectorChangeShapeParticles(option.targetMagicObject.magicObjectType);
        }
        
        // Walks the options from a random start, wrapping around, and stops at the first
        // uncompleted one. With 4 options and a start of 2, it checks 2, 3, 0, 1; if all are
        // completed, the last one checked stays selected.
        if (_lastSelectedMagicObject == TopFloorMagicObject.TopFloorMagicObjectType.None)
        {
            // First start, to assure the first magic object does not have a ring already
            int firstStart = Random.Range(0, options.Length);
            
            for (int i = 0; i < options.Length; i++)
            {
                int ii = (firstStart + i) % options.Length;
                _lastSelectedMagicObject = options[ii].targetMagicObject.magicObjectType;
                
                if (!_saveDataController.IsObjectCompleted(_lastSelectedMagicObject))
                {
                    break;
                }
            }
        }
        
        if (_lastSelectedMagicObject != TopFloorMagicObject.TopFloorMagicObjectType.None)
        {
            _currentIndex = IndexOf(_lastSelectedMagicObject);
            _prevIndex = _currentIndex;
            // Puts _index in the middle of the selected slice: with 4 options and index 2, 0.25 *
            // 2.5 = 0.625, so small drifts do not cross into a neighbour.
            _index = 1.0f / options.Length * (_currentIndex + 0.5f);
            SetMainObjectBlendShapes();
        }
        
        // For an uncompleted current option, idle drift moves the index at half speed, and the
        // bypass makes the first later SetIndex reset the factor to 1.
        if (!_saveDataController.IsObjectCompleted(options[_currentIndex].targetMagicObject.magicObjectType))
        {
            _indexSensibilityFactor = 0.5f;
            _bypassSensibilityFactor = true;
        }

        _shapeRibbonAppearDuration = SceneAudioHub.topFloorAudioHub.selectorShapeRibbonAppearLoop.GetClipByIndex(0).length;
    }

    static bool _showIntro = true;

    /// <summary>
    /// Returns true on the first intro of the run; after that, returns true once each time
    /// Lobby.hasVisitedLobby is set, and clears that flag.
    /// </summary>
    public bool DoIntroRitual()
    {
        if (_showIntro)
        {
            return true;
        }
        
        if (Lobby.hasVisitedLobby)
        {
            Lobby.hasVisitedLobby = false;
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Hides every target magic object. While still in Intro, it either starts the intro ritual and
    /// deactivates this selector until FinishIntroRitual, or skips the ritual and shows the ring
    /// only if the current option is completed.
    /// </summary>
    public override void LateSetup()
    {
        foreach (MagicObjectOption option in options)
        {
            option.targetMagicObject.gameObject.SetActive(false);
        }

        if (_state == State.Intro)
        {
            if (DoIntroRitual())
            {
                Game.Instance.topFloor.enterRoomRitual.StartIntroRitual();
                gameObject.SetActive(false);
            }
            else
            {
                Game.Instance.topFloor.enterRoomRitual.SkipIntroRitual();
                
                bool hasObject = _saveDataController.IsObjectCompleted(options[_currentIndex].targetMagicObject.magicObjectType);
                _ringMaterial.SetFloat(_appearID, hasObject ? 1 : 0);

                // Delays index movement by 1 second for a completed option, or 2 seconds
                // otherwise.
                _touchReleasedTimer = hasObject ? 1 : 2;
            }
        }
    }

    /// <summary>
    /// Acts only in Intro, and _showIntro is cleared so later visits skip the intro unless the
    /// lobby flag is set. The rest position becomes the parent's position, and the closing Tick
    /// draws the Selecting pose in the same frame.
    /// </summary>
    public void FinishIntroRitual(bool animate = true)
    {
        if (_state == State.Intro)
        {
            _showIntro = false;
            
            _state = State.Selecting;
            _originalPosition = trans.parent.position;
            
            gameObject.SetActive(true);
            
            MagicObjectOption option = options[_currentIndex];
            graphicsPivot.localScale = _originalScale * option.scaleFactor;

            if (animate)
            {
                PlayShapeChangeParticleAt(_originalPosition, targetRenderer.transform.rotation);
            }
            
            if (Game.Instance.topFloor.saveDataController.IsObjectCompleted(option.targetMagicObject.magicObjectType))
            {
                _ringShapeAppearValue = 1;
                _ringMaterial.SetFloat(_appearID, _ringShapeAppearValue);
            }
            
            Tick();
        }
    }

    /// <summary>
    /// Per-frame driver. The shadow is handled even in Intro; otherwise _scale is reset to
    /// _originalScale, the state tick scales it, and the click bump is added before it is written.
    /// The ring appear value is written last.
    /// </summary>
    public override void Tick()
    {
        ShadowTick();

        if (_state == State.Intro)
        {
            return;
        }
        
        // Passes the returned source back each frame to keep one loop running, until the first
        // clip's length has passed since PlayShapeChangeParticleAt reset the timer.
        if (_playShapeChangeClip && _shapeChangeSoundTime < options[_currentIndex].shapeChangeDuration)
        {
            _shapeChangeSoundTime += Time.deltaTime;
            _shapeChangeSource = AudioManager.PlayLoop(options[_currentIndex].shapeChangeLoop, _shapeChangeSource);
        }

        _scale = _originalScale;
        if (_state == State.Selecting)
        {
            SelectingTick();
        }
        else if (_state == State.GoingDown)
        {
            SelectedTick();
        }
        else if (_state == State.GoingUp)
        {
            DeselectTick();
        }

        AlphaTick();

        // The click bump is added equally on all axes, on top of the scale the state tick
        // produced.
        if (_clickAnimationTime >= 0)
        {
            _clickAnimationTime += Time.deltaTime;

            _scale += Vector3.one * clickScaleCurve.Evaluate(_clickAnimationTime);
            
            if (_clickAnimationTime > _clickAnimationDuration)
            {
                _clickAnimationTime = -1f;
            }
        }

        graphicsPivot.localScale = _scale;

        // The ring appear animation takes priority; the shape-change and selection ring curves are
        // not sampled while it runs.
        if (_ringAppearAnimationTime >= 0)
        {
            _ringAppearAnimationTime += Time.deltaTime;
            
            _ringMaterial.SetFloat(_appearID, ringAppear.Evaluate(_ringAppearAnimationTime));
            
            if (_ringAppearAnimationTime > _ringAppearAnimationDuration)
            {
                _ringAppearAnimationTime = -1;
            }
        }
        else
        {
            // -1 marks "no ring curve running this frame", so the ring material is left untouched.
            float value = -1;

            if (_ringShapeChangeAppearAnimationTime >= 0)
            {
                _ringShapeChangeAppearAnimationTime += Time.deltaTime;

                PlayRibbonAppearLoop(_ringShapeChangeAppearAnimationTime);
                
                value = ringShapeChangeAppearCurve.Evaluate(_ringShapeChangeAppearAnimationTime);
                _ringShapeAppearValue = value;
            }
            else if (_ringShapeChangeDisappearAnimationTime >= 0)
            {
                _ringShapeChangeDisappearAnimationTime += Time.deltaTime;
                // Scales the value captured in SetIndex, so a ring at 0.6 fades from 0.6 rather
                // than jumping to full first.
                value = _ringShapeAppearValue * ringShapeChangeDisappearCurve.Evaluate(_ringShapeChangeDisappearAnimationTime);
            }

            // Checked after the shape-change branch, so during a selection its value overrides any
            // shape-change value from the same frame.
            if (_ringDisappearAnimationTime >= 0)
            {
                _ringDisappearAnimationTime += Time.deltaTime;

                value = _ringShapeAppearValue * ringDisappearDueToSelection.Evaluate(_ringDisappearAnimationTime);
            }

            if (value != -1)
            {
                _ringMaterial.SetFloat(_appearID, value);
            }
        }
    }

    /// <summary>
    /// Drops the cached shadow once its target is no longer graphicsPivot, and creates a new one on
    /// the next frame the pivot is active.
    /// </summary>
    private void ShadowTick()
    {
        if (_shadow != null)
        {
            if (_shadow.target != graphicsPivot.gameObject)
            {
                _shadow = null;
            }
        }
        else if (graphicsPivot.gameObject.activeSelf)
        {
            _shadow = DoShadowFor(graphicsPivot.gameObject);
            _shadow.AnimateShadowAppear();
        }
    }
    
    /// <summary>
    /// Creates a flat 2.5 by 2.5 shadow for the given object and pins its plane to the table
    /// height, so it stays on the table while the pivot rises and falls.
    /// </summary>
    public ShadowManager.Shadow DoShadowFor(GameObject gameObject)
    {
        ShadowManager.Shadow shadow = ShadowManager.DoShadowFor(
            gameObject,
            new Vector3(2.5f, 0.01f, 2.5f),
            0.01f,
            ShadowShapeEnum.None
        );
            
        shadow.LockShadowPlane(Game.Instance.topFloor.tableTransform.position.y, true);
        shadow.AnimateShadowAppear();

        return shadow;
    }

    /// <summary>
    /// Advances a fade started by AnimateAlpha. When the fade ends, it puts _material back on the
    /// renderer and keeps graphicsPivot active only if the target alpha was 1.
    /// </summary>
    private void AlphaTick()
    {
        if (_alphaTransitionTime >= 0)
        {
            _alphaTransitionTime += Time.deltaTime;

            _alphaColor.a = _colorAlphaFadeCurve.Evaluate(_alphaTransitionTime);
            _alphaMaterial.color = _alphaColor;

            if (_alphaTransitionTime > _alphaTransitionDuration)
            {
                _alphaTransitionTime = -1;
                targetRenderer.material = _material;
                bool isActive = _alphaTarget == 1;
                graphicsPivot.gameObject.SetActive(isActive);
            }
        }
    }
    
    public int GetSelectedIndex()
    {
        return _currentIndex;
    }
    
    /// <summary>
    /// Reads the save data directly rather than the cached ringAlpha, so it reflects completions
    /// made since the last refresh.
    /// </summary>
    public bool IsSelectedOptionCompleted()
    {
        return Game.Instance.topFloor.saveDataController.IsObjectCompleted(options[_currentIndex].targetMagicObject.magicObjectType);
    }
    
    /// <summary>
    /// Turns touch or drift into a spin about the world vertical axis, moves _index by that spin,
    /// switches options when _index crosses a slice boundary, and applies the idle bob, wobble and
    /// spin sounds.
    /// </summary>
    private void SelectingTick()
    {
        Vector3 rotationVelocity;
        
        if (_touch != null)
        {
            Vector3 touchPos = TouchToPosition(_touch);
            // Swaps axes so a horizontal drag turns around the vertical axis: a delta of (0.1,
            // 0.05) with sensibility 20 gives (2, 1), which becomes (-1, 2).
            rotationVelocity = (touchPos - _prevTouchPos) * rotationSensibility;

            float temp = rotationVelocity.x;
            rotationVelocity.x = -rotationVelocity.y;
            rotationVelocity.y = temp;

            // The drift direction takes the sign of the swapped x, the negated vertical drag
            // component.
            _idleRotationDirectionSign = Mathf.Sign(rotationVelocity.x);
            // _velocity follows the drag slowly, at a lerp factor of deltaTime, so releasing
            // leaves some momentum; _currentVelocity follows the finger exactly.
            _velocity = Vector3.Lerp(_velocity, rotationVelocity, Time.deltaTime * 1);
            _currentVelocity = rotationVelocity;
            _prevTouchPos = touchPos;

            // Any touch that has not stayed a tap counts as a drag, which gives full index
            // sensitivity.
            if (!_touch.Tapped)
            {
                _indexSensibilityFactor = 1;
                _isDraggingSelector = true;
            }
        }
        else
        {
            // Untouched, the visible spin eases toward _velocity, and _velocity eases toward the
            // idle drift, which gives coasting and then a steady spin.
            _currentVelocity = Vector3.Lerp(_currentVelocity, _velocity, Time.deltaTime * 2);
            _velocity = Vector3.Lerp(_velocity, _roomStartDriftingVelocity * _idleRotationDirectionSign, Time.deltaTime * 3);
            rotationVelocity = _currentVelocity;
        }

        rotationVelocity.z = 0;
        rotationVelocity.x = 0;

        // _index only moves when no shape transition is playing, the release delay has run out and
        // no ring appear animation is running.
        if (_transitionAnimationTime < 0)
        {
            if (_touchReleasedTimer > 0)
            {
                _touchReleasedTimer -= Time.deltaTime;
            }
            else if (_ringAppearAnimationTime == -1)
            {
                float indexSensibilityFactor = indexSensibility * _indexSensibilityFactor;
                if (_isDraggingSelector)
                {
                    indexSensibilityFactor = indexSensibility;
                }
                _index += rotationVelocity.y * indexSensibilityFactor * Time.deltaTime;
            
                // The C# remainder keeps the sign, so -0.1 % 1 is -0.1, and adding 1 wraps it to
                // 0.9.
                _index = _index % 1.0f;
                if (_index < 0)
                {
                    _index++;
                }
            }
        }

        // Maps _index to a slot: with 3 options, 0.7 / 0.333 = 2.1 truncates to option 2.
        float step = 1.0f / options.Length;
        int index = (int)(_index / step);
        if (index != _currentIndex)
        {
            SetIndex(index);
        }

        // During a transition, AnimateTransitionTick blends the scale between options; otherwise
        // the current option's scale factor applies directly.
        if (_transitionAnimationTime >= 0)
        {
            AnimateTransitionTick();
        }
        else
        {
            _scale *= options[_currentIndex].scaleFactor;
        }

        Vector3 position = _originalPosition;
        position.y += idleOffsetCurve.Evaluate(_idleOffsetAnimationTime) * _idleOffsetWeight;

        _idleOffsetAnimationTime += Time.deltaTime;
        // The bob and wobble weight eases to 1 when untouched and to 0 while held, at a lerp
        // factor of 5 * deltaTime.
        _idleOffsetWeight = Mathf.Lerp(_idleOffsetWeight, _touch == null ? 1 : 0, Time.deltaTime * 5);
        
        graphicsPivot.transform.position = position;
        // rotationVelocity has only a y component here, so the wheel spins around the world
        // vertical axis only.
        graphicsPivot.Rotate(rotationVelocity * Time.deltaTime, Space.World);
        if (Mathf.Abs(rotationVelocity.y) > 0.1f)
        {
            _spinTimer -= Mathf.Abs(rotationVelocity.y) * 0.1f * Time.deltaTime;
            if (_spinTimer < 0)
            {
                // The click count moves with the spin direction; the C# remainder keeps the sign,
                // so backward spins give values from -7 to 0.
                _notePitch += (int)Mathf.Sign(rotationVelocity.y);
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.selectorSpinClickEffect, pitch: Utils.ComputeNotePitch(_notePitch % 8));
                _clickAnimationTime = 0;
                _spinTimer = 10;
            }
        }

        // Above 5, the loop gets louder and higher with speed. At 100, t = 0.5 gives volume 0.8
        // and pitch 1.15; Mathf.Lerp clamps t, so speeds above 200 stay at 1.1 and 1.3.
        if (Mathf.Abs(rotationVelocity.y) > 5)
        {
            float t = Mathf.Abs(rotationVelocity.y) / 200;
            float volume = Mathf.Lerp(0.5f, 1.1f, t);
            float pitch = Mathf.Lerp(1.0f, 1.3f, t);
            _spinLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.selectorSpinLoop, _spinLoopSource, 0, volume, pitch: pitch);
        }

        // Wobble sampled at Time.time and weighted like the bob, so it fades out while the wheel
        // is held.
        _idleGraphicsPivot.localRotation = _originalIdleRotation * Quaternion.Euler(idleRotationCurve.Evaluate(Time.time) * _idleOffsetWeight);
    }

    /// <summary>
    /// Makes index the current option and restarts the cross-fade from the previous one, storing
    /// the choice statically. A ring animation starts when the two options differ in completion, or
    /// when the new one is completed but its ring is below 0.95.
    /// </summary>
    private void SetIndex(int index)
    {
        _prevIndex = _currentIndex;
        _currentIndex = index;

        _transitionAnimationTime = 0;

        _lastSelectedMagicObject = options[_currentIndex].targetMagicObject.magicObjectType;

        bool appearRingInCompletedSelection = options[_currentIndex].ringAlpha == 1 && _ringMaterial.GetFloat(_appearID) < 0.95f; 
        if (options[_prevIndex].ringAlpha != options[_currentIndex].ringAlpha || appearRingInCompletedSelection)
        {
            // Captures the ring's current visibility so Tick's disappear curve scales from it.
            _ringShapeAppearValue = _ringMaterial.GetFloat(_appearID);

            if (options[_currentIndex].ringAlpha >= 1)
            {
                _ringShapeChangeAppearAnimationTime = 0;
                _ringShapeChangeDisappearAnimationTime = -1;
            }
            else
            {
                _ringShapeChangeAppearAnimationTime = -1;
                _ringShapeChangeDisappearAnimationTime = 0;
            }
        }

        // _playShapeChange allows a caller to suppress the particle burst for this change.
        if (_playShapeChange)
        {
            PlayShapeChangeParticleAt(_originalPosition, targetRenderer.transform.rotation);
        }

        if (_bypassSensibilityFactor)
        {
            _indexSensibilityFactor = 1;
            _bypassSensibilityFactor = false;
        }
        else
        {
            _indexSensibilityFactor = _notDraggingIndexSensibilityFactor;
        }
    }

    /// <summary>
    /// Advances the cross-fade from _prevIndex to _currentIndex. Blend-shape weights (0 to 100) of
    /// other options are left untouched, and both renderers share the same blend-shape indices.
    /// </summary>
    private void AnimateTransitionTick()
    {
        _transitionAnimationTime += Time.deltaTime;

        for (int i = 0; i < options.Length; i++)
        {
            MagicObjectOption option = options[i];

            if (option.blendShapeIndex >= 0)
            {
                AnimationCurve curve = i == _currentIndex ? fadeInCurve : i == _prevIndex ? fadeOutCurve : null;
                if (curve != null)
                {
                    float weight = 100 * curve.Evaluate(_transitionAnimationTime);
                    targetRenderer.SetBlendShapeWeight(option.blendShapeIndex, weight);
                    ringRenderer.SetBlendShapeWeight(option.blendShapeIndex, weight);    
                }
            }
        }
        
        MagicObjectOption prev = options[_prevIndex];
        MagicObjectOption current = options[_currentIndex];
        
        float v = fadeInCurve.Evaluate(_transitionAnimationTime);
        // This curve is sampled at normalized time from 0 to 1; the other curves here take
        // seconds.
        float scaleValue = transitionScaleCurve.Evaluate(_transitionAnimationTime / _transitionAnimationDuration);
        // Multiplies the frame's scale by the blended scale factor plus the bump. Going from 1 to
        // 1.5 with v = 0.5 and no bump gives 1.25.
        _scale *= Mathf.LerpUnclamped(prev.scaleFactor, current.scaleFactor, v) + scaleValue;

        // Cross-fades tint, ring tint and both options' shader shape values with the same fadeIn
        // value, so they stay in step with the blend shapes.
        _material.color = Color.Lerp(prev.color, current.color, v);
        _material.SetFloat(prev.shaderShapeIndexID, Mathf.Lerp(prev.shaderShapeColorTarget, 0, v));
        _material.SetFloat(current.shaderShapeIndexID, Mathf.Lerp(0, current.shaderShapeColorTarget, v));
        _ringMaterial.color = Color.Lerp(prev.ringColor, current.ringColor, v);

        if (_transitionAnimationTime > _transitionAnimationDuration)
        {
            _transitionAnimationTime = -1;
        }
    }

    /// <summary>
    /// While the select timer runs, moves, rotates and rescales the wheel onto the target object's
    /// selectorTargetPivot, fades the wheel out from 0.4 seconds in and grows the magic object in.
    /// When the timer ends, it starts the object's sequence. Afterwards it holds the pivot's scale
    /// shape and, after HideMagicObject, drifts toward the ritual renderer.
    /// </summary>
    private void SelectedTick()
    {
        MagicObjectOption option = options[_currentIndex];
        
        if (_selectAnimationTime >= 0)
        {
            float prev = _selectAnimationTime;
            _selectAnimationTime += Time.deltaTime;

            graphicsPivot.transform.position = Vector3.LerpUnclamped(_originalPosition, option.targetMagicObject.selectorTargetPivot.position, selectPositionCurve.Evaluate(_selectAnimationTime));
            // Lerps from the current rotation toward the rest rotation each frame, so the wheel
            // settles gradually rather than along one fixed path.
            graphicsPivot.transform.rotation = Quaternion.LerpUnclamped(graphicsPivot.transform.rotation, _originalRotation, selectRotationCurve.Evaluate(_selectAnimationTime));
            _idleGraphicsPivot.localRotation = Quaternion.LerpUnclamped(_idleGraphicsPivot.localRotation, _idleIdentityRotation, selectRotationCurve.Evaluate(_selectAnimationTime));

            Vector3 v = selectScaleCurve.Evaluate(_selectAnimationTime);
            // Copies x to z, so the curve's x drives both horizontal axes and its y the height.
            v.z = v.x;
            _scale *= options[_currentIndex].scaleFactor;
            
            // Grows linearly from unit scale to the target pivot's scale over the whole select
            // duration.
            Vector3 pivotScale = Vector3.LerpUnclamped(Vector3.one, option.targetMagicObject.selectorTargetPivot.localScale, _selectAnimationTime / _selectAnimationDuration);

            _scale = Vector3.Scale(_scale, pivotScale);
            
            _scale += v;

            const float appearTime = 0.4f;
            
            // True only on the frame that crosses 0.4 seconds: the wheel starts fading out and the
            // magic object is shown.
            if (prev < appearTime && _selectAnimationTime >= appearTime)
            {
                AnimateAlpha(0);
                option.targetMagicObject.gameObject.SetActive(true);
                option.targetMagicObject.OnShowMagicObject();
                _magicObjectOriginalScale = option.targetMagicObject.transform.parent.localScale;
            }

            if (_selectAnimationTime > appearTime)
            {
                // Remaps the time after 0.4 seconds to 0 to 1. With a duration of 1.4, 0.9 seconds
                // maps to 0.5.
                option.targetMagicObject.transform.parent.localScale = _originalScale + magicObjectAppearScaleCurve.EvaluateXYX((_selectAnimationTime - appearTime) / (_selectAnimationDuration - appearTime));
            }

            // selectedMagicObject is only set here; OnEndingRitualStarted, HideMagicObject and
            // OnEndingRitualEnded depend on it.
            if (_selectAnimationTime > _selectAnimationDuration)
            {
                _selectAnimationTime = -1;
                
                option.targetMagicObject.StartSequence();
                selectedMagicObject = option.targetMagicObject;
                
                option.targetMagicObject.transform.parent.localScale = _originalScale;
            }
        }
        else
        {
            Vector3 shapeRatio = option.targetMagicObject.selectorTargetPivot.localScale;
            _scale = Vector3.Scale(_scale, shapeRatio);
            _scale *= options[_currentIndex].scaleFactor;

            if (_isFollowingEnterRitualTransform)
            {
                graphicsPivot.transform.position = Vector3.Lerp(graphicsPivot.transform.position, Game.Instance.topFloor.enterRoomRitual.mainObjectRenderer.transform.position, Time.deltaTime * 0.5f);
            }
        }
    }

    /// <summary>
    /// Reverse of the go-down: it moves from the selected object's end-of-sequence pivot back to
    /// _originalPosition and scales back to unit. When it ends, it returns to Selecting and clears
    /// selectedMagicObject.
    /// </summary>
    private void DeselectTick()
    {
        if (_deselectAnimationTime >= 0)
        {
            _deselectAnimationTime += Time.deltaTime;

            graphicsPivot.transform.position = Vector3.LerpUnclamped(selectedMagicObject.selectorTargetPivotAtEndOfSequence.position, _originalPosition, deselectPositionCurve.Evaluate(_deselectAnimationTime));
            graphicsPivot.transform.rotation = Quaternion.LerpUnclamped(Quaternion.identity, _originalRotation, deselectRotationCurve.Evaluate(_deselectAnimationTime));
            Quaternion idleRotationOriginal = _originalIdleRotation * Quaternion.Euler(idleRotationCurve.Evaluate(Time.time) * _idleOffsetWeight);
            _idleGraphicsPivot.localRotation = Quaternion.LerpUnclamped(_idleIdentityRotation, idleRotationOriginal, deselectRotationCurve.Evaluate(_deselectAnimationTime));

            Vector3 v = deselectScaleCurve.Evaluate(_deselectAnimationTime);
            v.z = v.x;
            Vector3 pivotScale = Vector3.Lerp(selectedMagicObject.selectorTargetPivotAtEndOfSequence.localScale, Vector3.one, _deselectAnimationTime / _deselectAnimationDuration);
            _scale = Vector3.Scale(_scale, pivotScale);
            _scale *= options[_currentIndex].scaleFactor;
            _scale += v;

            if (_deselectAnimationTime > _deselectAnimationDuration)
            {
                _deselectAnimationTime = -1;
                _state = State.Selecting;
                selectedMagicObject = null;
            }
        }
    }

    /// <summary>
    /// Locks out touch input and starts the go-down; for a completed option, the ring fades out
    /// from full visibility.
    /// </summary>
    private void SelectSequence()
    {
        _hasSelectedSequence = true;
        _selectAnimationTime = 0;

        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.selectorSelectShapeEffect);
        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.selectorSelectGoingDown);

        if (_saveDataController.IsObjectCompleted(_lastSelectedMagicObject))
        {
            _ringDisappearAnimationTime = 0;
            _ringShapeAppearValue = 1;
        }
        
        _state = State.GoingDown;
    }

    public void OnEndingRitualStarted()
    {
        selectedMagicObject.SetMainMaterialsForDisappearance();
    }
    
    /// <summary>
    /// Hides the selected object; SelectedTick then eases the wheel toward the enter-ritual
    /// renderer.
    /// </summary>
    public void HideMagicObject()
    {
        selectedMagicObject.OnHideMagicObject();
        selectedMagicObject.gameObject.SetActive(false);
        _isFollowingEnterRitualTransform = true;
    }

    /// <summary>
    /// Keeps the ribbon loop playing only while time is within the first clip's length; Tick passes
    /// the ring shape-change appear timer.
    /// </summary>
    public void PlayRibbonAppearLoop(float time)
    {
        if (time < _shapeRibbonAppearDuration)
        {
            _shapeRibbonAppearSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.selectorShapeRibbonAppearLoop, _shapeRibbonAppearSource);
        }
    }

    /// <summary>
    /// Returns from the selected object's ritual: resets the pose at targetPosition, refreshes
    /// ringAlpha from the save data, snaps to the object just used, and then moves the index to an
    /// uncompleted option, if one exists, with the spin direction toward it.
    /// </summary>
    public void OnEndingRitualEnded(Vector3 targetPosition)
    {
        _isFollowingEnterRitualTransform = false;
        _hasSelectedSequence = false;

        _state = State.GoingUp;

        _originalPosition = targetPosition;
        graphicsPivot.transform.position = _originalPosition;
        graphicsPivot.transform.rotation = _originalRotation;
        _idleGraphicsPivot.localRotation = _idleIdentityRotation;
        
        AnimateAlpha(1);
        // The fade and the deselect both start at their end times, so the Tick call below finishes
        // both in that one frame.
        _alphaTransitionTime = _alphaTransitionDuration;

        _deselectAnimationTime = _deselectAnimationDuration;

        Game.Instance.topFloor.musicSequencer.ResetPuzzleTracks();
        
        foreach (MagicObjectOption option in options)
        {
            option.ringAlpha = Game.Instance.topFloor.saveDataController.IsObjectCompleted(option.targetMagicObject.magicObjectType) ? 1 : 0;
        }

        _touchReleasedTimer = 0.5f;
        
        // Must run before Tick, because finishing the deselect clears selectedMagicObject.
        _currentIndex = IndexOf(selectedMagicObject.magicObjectType);
        _prevIndex = _currentIndex;
        _index = 1.0f / options.Length * (_currentIndex + 0.5f);
        _ringMaterial.SetFloat(_appearID, 1);
        
        _ringDisappearAnimationTime = -1;
        _ringShapeChangeAppearAnimationTime = -1;
        _ringShapeChangeDisappearAnimationTime = -1;

        _transitionAnimationTime = -1;
        
        SetMainObjectBlendShapes();

        _idleRotationDirectionSign = Random.Range(0f, 1f) < 0.5f ? -1 : 1;

        // Random start for the search; a value of options.Length wraps to 0 through the modulo.
        int randomIndex = Random.Range(0, options.Length + 1);
        int uncompletedIndex = -1;

        for (int i = 0; i < options.Length; i++)
        {
            int ii = (randomIndex + i) % options.Length;
            TopFloorMagicObject.TopFloorMagicObjectType id = options[ii].targetMagicObject.magicObjectType;
            
            if (!Game.Instance.topFloor.saveDataController.IsObjectCompleted(id))
            {
                float step = 1.0f / options.Length;
                _index = step * (ii + 0.5f);
                _ringAppearAnimationTime = -1;
                uncompletedIndex = ii;

                // Picks the spin direction toward the target across the wrap. With 4 options,
                // current 0 and target 3, adjacentIndex is 3 - 4 = -1, so the sign is -1 and the
                // wheel turns one step backward.
                int adjacentIndex = ii;
                if (Mathf.Abs(ii - _currentIndex) != 1)
                {
                    adjacentIndex += options.Length * (ii > _currentIndex ? -1 : 1);
                }
                _idleRotationDirectionSign = Mathf.Sign(adjacentIndex - _currentIndex);
                
                break;
            }
        }

        _isDraggingSelector = false;

        // Disable shape rotation sound and particles on ending ritual end.
        _playShapeChange = false;
        // Finishes the go-up: state becomes Selecting, selectedMagicObject is cleared and
        // _material is back on the renderer; SelectingTick does not run until the next frame.
        Tick();
        _playShapeChange = true;
        
        // Safety for games with all magic objects completed
        if (uncompletedIndex >= 0)
        {
            // Switches to the uncompleted option with its ring animation and particles, then
            // applies the same slow first drift as Setup.
            SetIndex(uncompletedIndex);
            _indexSensibilityFactor = 0.5f;
            _bypassSensibilityFactor = true;
        }
        else
        {
            PlayShapeChangeParticleAt(targetRenderer.transform.position, targetRenderer.transform.rotation);
        }
    }
    
    /// <summary>
    /// Puts _alphaMaterial on the renderer with the current tint, starting at the opposite alpha of
    /// the target, and activates the pivot so a fade-in is visible; AlphaTick restores _material
    /// when the fade ends.
    /// </summary>
    private void AnimateAlpha(float alphaTarget)
    {
        _alphaColor = _material.color;
        _alphaTarget = alphaTarget;
        _alphaTransitionTime = 0;
        
        _alphaColor.a = 1 - alphaTarget;

        _colorAlphaFadeCurve = _alphaTarget == 1 ? colorAlphaFadeInCurve : colorAlphaFadeOutCurve;
        _alphaTransitionDuration = _colorAlphaFadeCurve.Duration();

        _alphaMaterial.color = _alphaColor;
        targetRenderer.material = _alphaMaterial;
        graphicsPivot.gameObject.SetActive(true);
    }
    
    public TopFloorMagicObject GetSelectedObject()
    {
        // Non-null only during the go-down, and only while the object is being reached.
        return _state == State.GoingDown ? options[_currentIndex].targetMagicObject : null;
    }
    
    public MagicObjectOption GetOption(TopFloorMagicObject.TopFloorMagicObjectType magicObjectType)
    {
        int index = IndexOf(magicObjectType);
        
        if (index != -1)
        {
            return options[index];
        }

        return null;
    }

    /// <summary>
    /// Linear search returning the first option whose object has the given type, or -1 when none
    /// has it.
    /// </summary>
    private int IndexOf(TopFloorMagicObject.TopFloorMagicObjectType magicObjectType)
    {
        for (int i = 0; i < options.Length; i++)
        {
            MagicObjectOption option = options[i];
            if (option.targetMagicObject.magicObjectType == magicObjectType)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Sets the current option's blend shapes, shader value and colours at full strength and clears
    /// the others, without animating.
    /// </summary>
    private void SetMainObjectBlendShapes()
    {
        MagicObjectOption current = options[_currentIndex];
        
        for (int i = 0; i < options.Length; i++)
        {
            MagicObjectOption option = options[i];

            if (option.blendShapeIndex >= 0)
            {
                targetRenderer.SetBlendShapeWeight(option.blendShapeIndex, option == current ? 100 : 0);
                ringRenderer.SetBlendShapeWeight(option.blendShapeIndex, option == current ? 100 : 0);
            }

            _material.SetFloat(option.shaderShapeIndexID, option == current ? option.shaderShapeColorTarget : 0);
        }

        _material.color = current.color;
        _ringMaterial.color = current.ringColor;
    }

    /// <summary>
    /// Moves and restarts the current option's particle system, and restarts the shape-change
    /// sound, which Tick plays for one clip length.
    /// </summary>
    public void PlayShapeChangeParticleAt(Vector3 position, Quaternion rot)
    {
        ParticleSystem particleSystem = options[_currentIndex].shapeChangeParticles;
        particleSystem.transform.position = position;
        particleSystem.transform.rotation = rot;
        
        if (!particleSystem.gameObject.activeSelf)
        {
            particleSystem.gameObject.SetActive(true);
        }
        particleSystem.Play();

        _playShapeChangeClip = true;
        _shapeChangeSoundTime = 0;
    }

    /// <summary>
    /// Ignores touches during a selection, Intro or None. Without a held touch, it claims a new
    /// press on or near the selector; with one, it waits for the release to decide between
    /// selecting and letting go.
    /// </summary>
    private void OnTouch(List<STTouch> touches)
    {
        if (_hasSelectedSequence || _state == State.Intro || _state == State.None)
        {
            return;
        }

        if (_touch == null)
        {
            for (int i = 0; i < touches.Count; i++)
            {
                STTouch touch = touches[i];
                if (touch.State == STTouchState.Press && !touch.Used && IsInterestedInTouch(touch))
                {
                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.selectorTouchPressEffect);
                    
                    touch.Used = true;
                    _touch = touch;
                    // From now on, the idle drift is a pure spin about the vertical axis at
                    // idleRotationSpeed.
                    _roomStartDriftingVelocity = Vector3.up * idleRotationSpeed;
                    _prevTouchPos = TouchToPosition(touch);
                    _touchReleasedTimer = -1;
                }
            }
        }
        else if (_touch.State == STTouchState.Release)
        {
            // A tap, or a vertical slide without a horizontal one, selects; a drag only plays the
            // release sound.
            if ((_touch.Tapped || (_touch.VerticallySlided && !_touch.HorizontallySlided)) && _ringAppearAnimationTime == -1)
            {
                SelectSequence();
            }
            else
            {
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.selectorTouchReleaseEffect);
            }
            
            _touch = null;
            // Holds the index for half a second after release, so coasting does not switch options
            // at once.
            _touchReleasedTimer = 0.5f;
        }
    }

    /// <summary>
    /// Projects the touch onto the plane through the collider's centre depth; it counts if it lands
    /// within 2 units of the collider bounds or within 1 unit of the table pivot.
    /// </summary>
    private bool IsInterestedInTouch(STTouch touch)
    {
        Bounds bounds = touchCollider.bounds;
        Vector3 pos = touch.ScreenPositionAtZ(bounds.center.z);

        if (Vector3.Distance(touchCollider.bounds.ClosestPoint(pos), pos) < 2)
        {
            return true;
        }

        if (Vector3.Distance(_tablePivot, pos) < 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Measures touches on the plane at the selector's depth, so drag deltas are in world units
    /// before sensibility scaling.
    /// </summary>
    private Vector3 TouchToPosition(STTouch touch)
    {
        return touch.ScreenPositionAtZ(trans.position.z);
    }

    /// <summary>
    /// Intro is left only through FinishIntroRitual; None and Intro both block touch input.
    /// </summary>
    private enum State
    {
        None,
        Intro,
        Selecting,
        GoingDown,
        GoingUp
    }
}
