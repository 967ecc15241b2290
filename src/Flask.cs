/*
 * Runs a flask that holds liquid. It sets the liquid mesh's width and height from the fill level,
 * and plays an upward disappear effect while the flask empties. At play time Awake switches the
 * renderers off, and OnRenderObject draws the stencil, liquid and glass meshes by hand. After each
 * MixItem or LoadLabMix, SetCurrentMixResult asks the mixing controller for a result and turns it
 * into a target colour set and texture. Tick then eases the shader's colour-set colours toward
 * that target and cross-fades the texture. Awake must run before Setup, because Setup calls Reset,
 * which uses the Rigidbody and original scale that Awake caches.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Random = System.Random;

public class Flask : LiquidContainer
{
    [Header("Refs")]
    public Transform maxLiquidAmount;
    public Transform minLiquidAmount;
    public Transform waterLevelTransform;
    public Renderer liquidRenderer;
    public Renderer liquidStencilRenderer;
    public Renderer glassRenderer;

    /// <summary>
    /// Shared meshes taken from the MeshFilters in Awake and drawn with DrawMeshNow in
    /// OnRenderObject.
    /// </summary>
    private Mesh _liquidMesh;
    private Mesh _liquidStencilMesh;
    private Rigidbody _rigidbody;

    [NonSerialized] private LabMixingController _labMixingController;

    [Header("Config")] 
    public FlaskOpening opening;
    public bool fluidFollowsShape = false;

    [Header("Animation")]
    public AnimationCurve emptyAnimationCurve;
    
    /// <summary>
    /// Liquid transform's local scale at Awake; Tick shrinks its x and z from this value and Reset
    /// restores it.
    /// </summary>
    private Vector3 _originalScale;

    /// <summary>
    /// Shader property IDs filled in Setup; they stay zero until Setup runs.
    /// </summary>
    private int _liquidOffsetID;
    private int _panTimeID;
    private int _colorID;
    private int _disappearOffsetID;

    /// <summary>
    /// Time.frameCount of the last frame the level dropped, read by CanBeFilled.
    /// </summary>
    private int _lastSuctionFrameCount;
    /// <summary>
    /// A value of -1 means no upward emptying animation is running; Tick stores Time.time on its
    /// first emptying frame.
    /// </summary>
    private float _emptyingStartTime = -1;
    private float _pannerSpeed;

    private int _colorSetTex;
    private int _actColorSetID;
    private int _nextColorSetID;
    private int _transitionColorID;
    private int _mainTexID;
    private int _mainTexOpacity;

    /// <summary>
    /// _mixResultRenderInfo holds the target from the latest mix, while _currentMaterialRenderInfo
    /// tracks which texture the material actually shows; a difference between them starts the
    /// texture fade.
    /// </summary>
    private LabMixResult _currentLabMixResultTarget;
    private FlaskLiquidRenderInfo _mixResultRenderInfo;
    private FlaskLiquidRenderInfo _currentMaterialRenderInfo;

    /// <summary>
    /// Current and target opacity of the material's main texture; a target of 0 fades out, then
    /// Tick swaps the texture and sets the target back to 1.
    /// </summary>
    private float _fadeOutOpacityLevel;
    private float _fadeOutOpacityTarget;
    
    /// <summary>
    /// Four entries tied to _ColorSet1 to _ColorSet4, each keeping its current eased colour between
    /// frames.
    /// </summary>
    private ColorSetColorInfo[] _colorSetColors;
    private LabMonsterColorSetController.ColorSetInfo _colorSetTarget;
    private LabMonsterColorSetController _colorSetController;
    /// <summary>
    /// Eased normalized level used to blend the flask reaction colour away from the default empty
    /// colour.
    /// </summary>
    private float _lerpedNormalizedLiquidLevel;
    
    public new void Awake()
    {
        _liquidMesh = liquidRenderer.GetComponent<MeshFilter>().sharedMesh;
        _liquidStencilMesh = liquidStencilRenderer.GetComponent<MeshFilter>().sharedMesh;
        _originalScale = liquidRenderer.transform.localScale;

        _rigidbody = GetComponent<Rigidbody>();

        // The renderers are switched off so Unity does not draw them itself; OnRenderObject draws
        // them instead. Accessing Renderer.material here gives this flask its own material
        // instance.
        if (Application.isPlaying)
        {
            liquidStencilRenderer.enabled = false;
            liquidRenderer.enabled = false;
            if (glassRenderer != null)
            {
                glassRenderer.enabled = false;
            }

            if (fluidFollowsShape)
            {
                liquidRenderer.material.SetFloat("_FitContainerWeight", 1);
            }
            liquidRenderer.material.color = liquid.color;

            _mixResultRenderInfo = new FlaskLiquidRenderInfo();
            _currentMaterialRenderInfo = new FlaskLiquidRenderInfo();

            // The colour-set controller and the colour slots exist only after a play-mode Awake,
            // and Tick and SetCurrentMixResult rely on them.
            _colorSetController = RootBehaviour<Game>.Instance.laboratoryRoom.labMonsterColorSetController;
            _colorSetColors = new ColorSetColorInfo[4];
            for (int i = 0; i < _colorSetColors.Length; i++)
            {
                _colorSetColors[i] = new ColorSetColorInfo
                {
                    shaderID = Shader.PropertyToID($"_ColorSet{i + 1}"),
                    color = default(Color)
                };
            }
        }
    }

    /// <summary>
    /// Caches the shader IDs and clears the disappear offset. It reads _PannerSpeed only if the
    /// shader has it; otherwise the speed stays 0 and the pan time stays 0. It then calls Reset.
    /// </summary>
    public override void Setup()
    {
        _labMixingController = RootBehaviour<Game>.Instance.laboratoryRoom.mixingController;

        _liquidOffsetID = Shader.PropertyToID("_LiquidOffset");
        _colorID = Shader.PropertyToID("_Color");
        _disappearOffsetID = Shader.PropertyToID("_DisappearOffset");
        _panTimeID = Shader.PropertyToID("_PanTime");
        _colorSetTex = Shader.PropertyToID("_ColorSetTex");
        _actColorSetID = Shader.PropertyToID("_ActColorSet");
        _nextColorSetID = Shader.PropertyToID("_NextColorSet");
        _transitionColorID = Shader.PropertyToID("_TransitionColor");
        _mainTexID = Shader.PropertyToID("_MainTex");
        _mainTexOpacity = Shader.PropertyToID("_MainTexOpacity");

        liquidRenderer.material.SetFloat(_disappearOffsetID, 0f);
        var panSpeedID = Shader.PropertyToID("_PannerSpeed");
        if (liquidRenderer.material.HasProperty(panSpeedID))
        {
            _pannerSpeed = liquidRenderer.material.GetFloat(panSpeedID);
        }

        Reset();
    }


    public override void Tick()
    {
        base.Tick();
        // While emptying upwards, the disappear offset follows emptyAnimationCurve over the
        // seconds since emptying began, mapped onto 0 to 4 without clamping.
        if (_emptyingDirection == DisappearDirectionEnum.Upwards)
        {
            if (_emptyingStartTime < 0)
            {
                _emptyingStartTime = Time.time;
            }
            var emptyProgress = emptyAnimationCurve.Evaluate(Time.time - _emptyingStartTime);
            liquidRenderer.material.SetFloat(_disappearOffsetID, Mathf.LerpUnclamped(0f,4f, emptyProgress));
        }
        else
        {
            _emptyingStartTime = -1;
            // The width reaches full at 10% of capacity. For example, with capacity 100 and level
            // 5: 5 / 10 = 0.5, so x and z are halved; at level 10 or above the width is full.
            // Height is not scaled.
            var scaleFactor = Mathf.Clamp01(_liquidLevel / (liquidCapacity * 0.1f));
            liquidRenderer.transform.localScale =
                new Vector3(_originalScale.x * scaleFactor, _originalScale.y, _originalScale.z * scaleFactor);
            
            // The liquid sits between the min and max markers by fill fraction; Vector3.Lerp
            // clamps that fraction to 0 to 1.
            liquidRenderer.transform.position = Vector3.Lerp(minLiquidAmount.position, maxLiquidAmount.position, _liquidLevel / liquidCapacity);
        }

        if (_fadeOutOpacityTarget != _fadeOutOpacityLevel)
        {
            // The opacity moves at 20 units per second, so a full fade takes about 0.05 s.
            _fadeOutOpacityLevel = Mathf.MoveTowards(_fadeOutOpacityLevel, _fadeOutOpacityTarget, Time.deltaTime * 20f);
            liquidRenderer.material.SetFloat(_mainTexOpacity, _fadeOutOpacityLevel);

            // The texture is swapped only at the end of a fade-out, so the new texture never pops
            // in at full opacity.
            if (Mathf.Approximately(_fadeOutOpacityLevel, _fadeOutOpacityTarget) && _fadeOutOpacityTarget == 0f)
            {
                liquidRenderer.material.SetTexture(_mainTexID, _mixResultRenderInfo.texture);
                _currentMaterialRenderInfo.texture = _mixResultRenderInfo.texture;
                _fadeOutOpacityTarget = 1f;
            }
        }

        if (_colorSetTarget != null)
        {
            // ColorSetColorInfo is a class, so changing colorInfo here updates the array entry
            // that persists between frames.
            for (int i=0; i<_colorSetColors.Length; i++)
            {
                var colorInfo = _colorSetColors[i];
                // Lerping by deltaTime * 20 each frame closes most of the remaining gap in a
                // fraction of a second.
                colorInfo.color = Color.Lerp(colorInfo.color, _colorSetTarget.colors[i], Time.deltaTime * 20f);
                liquidRenderer.material.SetColor(colorInfo.shaderID, colorInfo.color);
                const float colorBlendThreshold = 0.1f;
                var normalizedLiquidLevel = GetNormalizedLiquidLevel();
                // The eased level moves at 0.1 per second while the real level is under the 0.1
                // threshold and at 2 per second above it. This update sits inside the loop, so it
                // runs once per colour slot.
                _lerpedNormalizedLiquidLevel = Mathf.MoveTowards(_lerpedNormalizedLiquidLevel, normalizedLiquidLevel, 
                    Time.deltaTime * (normalizedLiquidLevel < colorBlendThreshold ? 0.1f : 2f));
                var defaultColor = RootBehaviour<Game>.Instance.laboratoryRoom.labMonsterColorSetController.defaultEmptyMixColor;
                // Color.Lerp clamps its t. At an eased level of 0.05 the flask colour is halfway
                // between the default and the slot colour, and from 0.1 up it is the slot colour.
                var flaskColor = Color.Lerp(defaultColor, colorInfo.color, _lerpedNormalizedLiquidLevel / colorBlendThreshold);
                RootBehaviour<Game>.Instance.laboratoryRoom.labFlaskReactionController.SetColor(colorInfo.shaderID, flaskColor, LabFlaskReactionController.MaterialType.Flask);
            }
        }
    }

    /// <summary>
    /// Plays a sound chosen by the ingredient type plus the smoke sound, lets the base class mix
    /// the item, then checks for overfill and recomputes the render target.
    /// </summary>
    public override void MixItem(LabMixItem mixItem)
    {
        switch (mixItem.componentType)
        {
            case LabFluidComponentType.Flower:
                AudioManager.PlayEffect(AudioHub.lab.ingredientFlowerPutInMixingFlask);
                break;
            case LabFluidComponentType.Eye:
                AudioManager.PlayEffect(AudioHub.lab.ingredientJarEyesPutInMixingFlask);
                break;
            case LabFluidComponentType.Salt:
                AudioManager.PlayEffect(AudioHub.lab.ingredientSkullSaltPutMixInFlask);
                break;
            default:
                AudioManager.PlayEffect(AudioHub.lab.ingredientPutDefaultInFlask);
                break;
        }

        AudioManager.PlayEffect(AudioHub.lab.ingredientPutSmokeEffect);

        base.MixItem(mixItem);
        CheckOverfill();
        SetCurrentMixResult();
    }

    public override void MixItem(LiquidContainer liquidContainer)
    {
        AudioManager.PlayEffect(AudioHub.lab.vialPour);
        AudioManager.PlayEffect(AudioHub.lab.ingredientPutSmokeEffect);

        base.MixItem(liquidContainer);
        CheckOverfill();
        SetCurrentMixResult();
    }

    /// <summary>
    /// Fires the overfill reaction whenever the mix holds five or more entries, so it fires again
    /// on each further item.
    /// </summary>
    public void CheckOverfill()
    {
        if (labMix.mix.Count >= 5)
        {
            RootBehaviour<Game>.Instance.laboratoryRoom.labFlaskReactionController.DoOverfillEffectReaction();
        }
    }

    /// <summary>
    /// The parameter shadows the field. The field gets a copy through Set, while the fill and the
    /// mix panel read the parameter.
    /// </summary>
    public void LoadLabMix(LabMix labMix)
    {
        this.labMix.Set(labMix);

        liquid.color = RootBehaviour<Game>.Instance.laboratoryRoom.labMonsterColorSetController.defaultLiquidMixColor;

        // Fills in proportion to entries out of five; for example, 3 entries give 60% of capacity.
        Fill(liquidCapacity * (labMix.mix.Count / 5f));
        RootBehaviour<Game>.Instance.laboratoryRoom.mixPanel.SetLabMix(labMix);
        SetCurrentMixResult();
        
        // Starts the fade from the far end of its target. A changed texture (target 0) starts at
        // opacity 1 and fades out before swapping; an unchanged one (target 1) starts at 0 and
        // fades in.
        _fadeOutOpacityLevel = 1f - _fadeOutOpacityTarget;
    }

    /// <summary>
    /// Computes the render info for any mix, but it writes into the flask's own target, fade target
    /// and colour-set target. It also returns the same object that GetRenderInfo returns.
    /// </summary>
    public FlaskLiquidRenderInfo LabMixToRenderInfo(LabMix labMix)
    {
        SetCurrentMixResult(labMix);
        return _mixResultRenderInfo;
    }

    private void SetCurrentMixResult(LabMix labMixBase = null)
    {
        var lm = labMixBase != null ? labMixBase : labMix;
        _currentLabMixResultTarget = _labMixingController.GetLabMixResult(lm);

        // Seeding with the mix id makes the colour-set and texture picks repeat for the same mix.
        // The generator is used for the colour set first and for the texture second.
        var renderSeed = new System.Random(lm.id);

        var renderModification = _currentLabMixResultTarget.renderingModification;
        if (renderModification.applyColorSet)
        {
            _mixResultRenderInfo.colorSet = Mathf.RoundToInt(renderModification.colorSetChange.value(renderSeed, renderModification.colorSetChangeStrength));
        }
        else
        {
            _mixResultRenderInfo.colorSet = -1;
        }

        if (renderModification.textureModification != null)
        {
            var newTexture = renderModification.textureModification;
            // When the result names entry 1 of the texture list, a texture is picked from index 2
            // onward instead. For example, with 6 textures, 2 + (int)(r * 4) gives an index from 2
            // to 5.
            if (newTexture == _labMixingController.mixingValues.renderValues.textures[1].texture)
            {
                newTexture = _labMixingController.mixingValues.renderValues.textures
                    [2 + (int) (renderSeed.NextDouble() * (_labMixingController.mixingValues.renderValues.textures.Length - 2))].texture;
            }

            _mixResultRenderInfo.texture = newTexture;
        }
        else
        {
            _mixResultRenderInfo.texture = null;
        }

        if (_currentMaterialRenderInfo.texture != _mixResultRenderInfo.texture)
        {
            _fadeOutOpacityTarget = 0f;
        }
        else
        {
            _fadeOutOpacityTarget = 1f;
        }

        _colorSetTarget = _colorSetController.ColorSetToColors(_mixResultRenderInfo.colorSet);
    }

    public FlaskLiquidRenderInfo GetRenderInfo()
    {
        return _mixResultRenderInfo;
    }

    /// <summary>
    /// Unity calls this for every camera; drawing happens only in play mode and only for cameras
    /// whose culling mask includes the liquid's layer.
    /// </summary>
    public void OnRenderObject()
    {
        if (Application.isPlaying && (Camera.current.cullingMask & 1 << liquidRenderer.gameObject.layer) != 0)
        {
            if (fluidFollowsShape)
            {
                liquidRenderer.material.SetFloat(
                    _liquidOffsetID, liquidRenderer.transform.InverseTransformPoint(opening.openingTransform.position).y);
                // C# % keeps the sign, so the pan time stays in (-1, 0]. For example, time 25 and
                // speed 2 give -(1.25 * 2) % 1 = -0.5.
                liquidRenderer.material.SetFloat(_panTimeID, -(Time.time / 20f) * _pannerSpeed % 1f);
            }

            // The liquid is drawn between stencil passes 0 and 1, and the glass last.
            DrawMesh(liquidStencilRenderer.transform, _liquidStencilMesh, liquidStencilRenderer.material);
            DrawMesh(liquidRenderer.transform, _liquidMesh, liquidRenderer.material);
            DrawMesh(liquidStencilRenderer.transform, _liquidStencilMesh, liquidStencilRenderer.material, 1);
            if (glassRenderer != null)
            {
                DrawMesh(glassRenderer.transform, glassRenderer.GetComponent<MeshFilter>().mesh, glassRenderer.sharedMaterial);
            }
        }
    }

    /// <summary>
    /// DrawMeshNow renders with whatever pass was last set, so SetPass must come first.
    /// </summary>
    private void DrawMesh(Transform trans, Mesh mesh, Material material, int pass = 0)
    {
        material.SetPass(pass);
        Graphics.DrawMeshNow(mesh, trans.localToWorldMatrix);
    }

    /// <summary>
    /// Filling is blocked for three frames after the level last dropped; for example, a drop at
    /// frame 100 allows filling again from frame 104.
    /// </summary>
    public bool CanBeFilled()
    {
        return Time.frameCount - _lastSuctionFrameCount > 3;
    }

    /// <summary>
    /// True when the other opening is above this one and the two openings face opposite ways (a
    /// negative dot product of their up vectors), as when a vessel is tipped over this flask.
    /// </summary>
    public bool IsInFillingPosition(FlaskOpening fillingOpening)
    {
        if (IsOverOpening(fillingOpening) && 
            Vector3.Dot(fillingOpening.openingTransform.up, opening.openingTransform.up) < 0f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Requires the filling opening to be higher, and its horizontal distance to be within radius
    /// times margin; with the default radius 0.5 and margin 1, that is under 0.5 units.
    /// </summary>
    public bool IsOverOpening(FlaskOpening fillingOpening, float margin = 1.0f)
    {
        Vector3 fillingStartPos = fillingOpening.openingTransform.position;
        Vector3 refPos = opening.openingTransform.position;
        Vector3 fillingEndPointDir = refPos - fillingStartPos;
        fillingEndPointDir.y = 0;

        return fillingStartPos.y > refPos.y
               && fillingEndPointDir.magnitude < opening.openingRadius * margin;
    }

    public Vector3 GetLiquidLevelPosition()
    {
        return waterLevelTransform.position;
    }

    public void AddForce(Vector3 force)
    {
        _rigidbody.AddForce(force, ForceMode.Impulse);
    }

    /// <summary>
    /// Stops all motion and sets the level to startingLiquid as a fraction of capacity, capped at
    /// full; for example, startingLiquid 1.5 gives exactly the capacity.
    /// </summary>
    public void Reset()
    {
        _rigidbody.velocity *= 0f;
        _rigidbody.angularVelocity *= 0f;
        _liquidLevel = Mathf.Min(startingLiquid * liquidCapacity, liquidCapacity);
        liquidRenderer.transform.localScale = _originalScale;
    }

    public void Explode(float strength)
    {
        // Adds spin about the flask's forward axis, scaled by strength.
        _rigidbody.angularVelocity += transform.forward * strength;
    }

    /// <summary>
    /// Copies the liquid's colour, type and reaction, and assigns the other flask's materials to
    /// this flask's renderers.
    /// </summary>
    public void CopyFrom(Flask flask)
    {
        liquid.color = flask.liquid.color;
        liquid.componentType = flask.liquid.componentType;
        liquid.flaskEffectReaction = flask.liquid.flaskEffectReaction;
        liquidRenderer.material = flask.liquidRenderer.material;
        liquidStencilRenderer.material = flask.liquidStencilRenderer.material;
    }

    protected override void OnLiquidAmountChanged(float deltaLiquidChange)
    {
        // Any drop in level counts as suction and blocks CanBeFilled for a few frames.
        if (deltaLiquidChange < 0)
        {
            _lastSuctionFrameCount = Time.frameCount;
        }

        // Once the flask is exactly empty, the upward-emptying state ends and the disappear offset
        // resets, so the next fill shows again.
        if (_liquidLevel == 0f)
        {
            _emptyingDirection = DisappearDirectionEnum.None;
            liquidRenderer.material.SetFloat(_disappearOffsetID, 0f);
        }

        liquidRenderer.material.SetColor(_colorID, liquid.color);
    }

    protected override void OnEmptyContainer()
    {
        // Emptying the flask resets the vial manager's mixing state.
        SingleBehaviour<VialManager>.Instance.ResetMixing();
    }
    
    private void OnDrawGizmos()
    {
        if (opening.openingTransform != null)
        {
            Gizmos.DrawWireSphere(opening.openingTransform.position, opening.openingRadius);
        }
    }

    public class ColorSetColorInfo
    {
        public int shaderID;
        public Color color;
    }
}

/// <summary>
/// Opening point and radius used by IsOverOpening, IsInFillingPosition and the gizmo.
/// </summary>
[Serializable]
public class FlaskOpening
{
    public Transform openingTransform;
    public float openingRadius = 0.5f;
}

/// <summary>
/// Target look for the liquid material: a colour-set index, with -1 when no set applies, and an
/// optional texture.
/// </summary>
public class FlaskLiquidRenderInfo
{
    public Texture2D texture;
    public int colorSet;

    private int _mainTexOpacityID;
    private int _mainTexID;
    private int _colorSetID;

    public FlaskLiquidRenderInfo()
    {
        _mainTexOpacityID = Shader.PropertyToID("_MainTexOpacity");
        _mainTexID = Shader.PropertyToID("_MainTex");
        _colorSetID = Shader.PropertyToID("_ActColorSet");
    }

    public void ApplyToMaterial(Material material)
    {
        material.SetInt(_colorSetID, colorSet);
        // The texture is shown at full opacity when present and hidden when null.
        material.SetFloat(_mainTexOpacityID, texture != null ? 1f : 0f);
        material.SetTexture(_mainTexID, texture);
    }
}
