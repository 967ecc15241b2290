/*
 * Drives a shader deform point on the big monster's material and swaps the materials of node
 * monsters as they join or leave. SetDeformPosition sets a target and marks the frame as pressed,
 * so it must be called every frame to stay pressed because Tick clears the mark. Tick clamps the
 * target to a curve-limited radius around the monster and moves the deform point toward it with a
 * damped spring. It fades strength in with strengthStartCurve while pressed and out with
 * strengthEndCurve after release, and it writes the local position with the strength in w to
 * _DeformPosition. Material translation keeps one cached entry per node, so the later restore
 * reuses the same renderer list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

[Serializable]
public class KitchenBigMonsterRenderer : KitchenBigMonsterSubComponent
{
    #region classes
    /// <summary>
    /// Maps an original shared material to its replacement; a null replacement hides the renderer.
    /// </summary>
    [Serializable]
    public class MonsterMaterialTranslator
    {
        public Material originalMaterial;
        public Material translatedMaterial;
    }

    /// <summary>
    /// Cached per node: matched renderers and their translators, kept in parallel lists.
    /// </summary>
    class TranslatedMaterialEntry
    {
        public KitchenNodeMonster node;
        public List<Renderer> renderers;
        public List<MonsterMaterialTranslator> materialTranslators;
    }

    #endregion

    [Header("Refs")]
    public Renderer targetRenderer;

    [Header("Config")]
    public MonsterMaterialTranslator[] materialTranslators;
    public AnimationCurve clampDeformPositionCurve;

    [Header("Animation")]
    public AnimationCurve strengthStartCurve;
    public AnimationCurve strengthEndCurve;

    private Material _material;

    private int _deformPositionID;

    /// <summary>
    /// Spring stiffness pulling the deform point toward its target.
    /// </summary>
    private float _k = 250;
    //spring damp
    private float _damp = 9;
    private float _maxSpeed = 300;

    private Vector3 _deformPosition;
    private float _deformStrength;

    private Vector3 _deformTargetPosition;
    private bool _isSettingDeformPosition;

    /// <summary>
    /// -1 while released; SetDeformPosition uses this to snap on the first press.
    /// </summary>
    private float _defomAnimationTime;
    private float _deformEndAnimationTime;
    /// <summary>
    /// Strength at the moment of release, so the end curve fades from it instead of from a fixed
    /// value.
    /// </summary>
    private float _deformStrengthAtRelease;

    private Vector3 _velocity;

    private List<TranslatedMaterialEntry> _translatedEntries = new List<TranslatedMaterialEntry>();

    private CameraController _cameraController;

    public override void Setup()
    {
        _deformPositionID = Shader.PropertyToID("_DeformPosition");
        // Renderer.material gives a per-renderer instance, so the SetVector calls affect only this
        // renderer.
        _material = targetRenderer.material;
        _cameraController = RootBehaviour<Game>.Instance.kitchenRoom.cameraController;
    }

    public override void Tick()
    {
        Vector3 monsterPos = trans.position;
        Vector3 diffToMonster = _deformTargetPosition - monsterPos;
        diffToMonster.z = 0;
        // The offset is flattened to the plane, and its length is capped at the curve's value for
        // that length; if the curve returns 1.5 at length 3, the target is pulled to 1.5 from the
        // centre.
        _deformTargetPosition = Vector3.ClampMagnitude(diffToMonster, clampDeformPositionCurve.Evaluate(diffToMonster.magnitude)) + monsterPos;

        Vector3 difference = _deformTargetPosition - _deformPosition;
        float distance = difference.magnitude;

        // Removes damp × dt of the velocity, capped at 1 so damping never reverses it.
        _velocity -= _velocity * Mathf.Min(1, _damp * Time.deltaTime);
        // The pull grows with distance up to 2 units and then stays full; at 1 unit it is half
        // strength.
        _velocity += difference.normalized * (_k * Time.deltaTime) * Mathf.Lerp(0, 1, distance / 2);

        _velocity = Vector3.ClampMagnitude(_velocity, _maxSpeed);

        _deformPosition = _deformPosition + _velocity * Time.deltaTime;

        if (!_isSettingDeformPosition)
        {
            _deformStrength = _deformStrengthAtRelease * strengthEndCurve.Evaluate(_deformEndAnimationTime);
            _defomAnimationTime = -1;

            _deformEndAnimationTime += Time.deltaTime;
        }
        else
        {
            _defomAnimationTime += Time.deltaTime;
            _deformEndAnimationTime = 0;
            // The start curve is scaled to a peak of 0.8.
            _deformStrength = 0.8f * strengthStartCurve.Evaluate(_defomAnimationTime);

            _deformStrengthAtRelease = _deformStrength;
        }

        // Cleared every tick; only the next SetDeformPosition keeps the pressed branch running.
        _isSettingDeformPosition = false;

        // Converted to object space for the shader, with strength in w.
        Vector4 deformPosition = trans.transform.InverseTransformPoint(_deformPosition);
        deformPosition.w = _deformStrength;

        _material.SetVector(_deformPositionID, deformPosition);
    }

    public void SetDeformPosition(Vector3 position)
    {
        _deformTargetPosition = position;

        _isSettingDeformPosition = true;
        // The first press after a release snaps the deform point to the target and stops it.
        if(_defomAnimationTime < 0)
        {
            _defomAnimationTime = 0;
            _deformPosition = _deformTargetPosition;
            _velocity *= 0;
        }

    }

    public void TranslateMaterials(KitchenNodeMonster node)
    {
        var entry = GetMaterialEntry(node);

        if(entry == null)
        {
            List<Renderer> sourceRenders = new List<Renderer>();
            List<MonsterMaterialTranslator> translators = new List<MonsterMaterialTranslator>();

            Renderer[] renderers = node.transform.GetComponentsInChildren<Renderer>();
            foreach(var renderer in renderers)
            {
                // Matched by shared material; the first matching translator wins, and renderers
                // with no match are left alone.
                var mat = renderer.sharedMaterial;
                for (int i = 0; i < materialTranslators.Length; i++)
                {
                    MonsterMaterialTranslator translator = materialTranslators[i];
                    if(translator.originalMaterial == mat)
                    {
                        sourceRenders.Add(renderer);
                        translators.Add(translator);
                        break;
                    }
                }
            }

            entry = new TranslatedMaterialEntry();
            entry.node = node;
            entry.renderers = sourceRenders;
            entry.materialTranslators = translators;
            _translatedEntries.Add(entry);
        }

        // Runs on every call, including when the entry was already cached.
        for (int i = 0; i < entry.renderers.Count; i++)
        {
            Material newMaterial = entry.materialTranslators[i].translatedMaterial;

            if(newMaterial != null)
            {
                entry.renderers[i].sharedMaterial = newMaterial;
            }
            else
            {
                entry.renderers[i].enabled = false;
            }
        }
    }

    public void SetOriginalMaterials(KitchenNodeMonster node)
    {
        var entry = GetMaterialEntry(node);

        if (entry != null)
        {
            for (int i = 0; i < entry.renderers.Count; i++)
            {
                // The same null test as in TranslateMaterials decides whether to restore a
                // material or re-enable a renderer.
                Material newMaterial = entry.materialTranslators[i].translatedMaterial;

                if (newMaterial != null)
                {
                    entry.renderers[i].sharedMaterial = entry.materialTranslators[i].originalMaterial;
                }
                else
                {
                    entry.renderers[i].enabled = true;
                }
            }
        }

    }

    public bool IsVisible()
    {
        // Hidden only when the camera has finished its move and its target id is 0.
        return !(_cameraController.CameraTimeIsOne() && _cameraController.GetCameraTargetID() == 0);
    }

    TranslatedMaterialEntry GetMaterialEntry(KitchenNodeMonster node)
    {
        for (int i = 0; i < _translatedEntries.Count; i++)
        {
            var entry = _translatedEntries[i];
            if(entry.node == node)
            {
                return entry;
            }
        }

        return null;
    }

    public override void OnNodeAdd(KitchenNodeMonster node)
    {
        TranslateMaterials(node);
    }

    public override void OnNodeRemove(KitchenNodeMonster node)
    {
        SetOriginalMaterials(node);
    }
}
