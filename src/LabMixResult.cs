/*
 * Bundles the rendering, transform, mesh, attachment and animation changes a fluid makes.
 * FlaskEffectReaction holds the particle flags and the light color used when an item is added.
 * MixFrom merges another result into this one part by part.
 */
using System;
using UnityEngine;

[Serializable]
public class LabMixResult
{
    public float strength;

    [Header("Rendering")]
    public LabMixRenderModification renderingModification = new LabMixRenderModification();

    [Header("Transform scaling")]
    public LabMixTransformModification transformModification = new LabMixTransformModification();

    [Header("Mesh")]
    public LabMixMeshModification meshModification = new LabMixMeshModification();

    [Header("Attachments (fur and others)")]
    public LabMixAttachmentsModification attachmentsModification = new LabMixAttachmentsModification();

    [Header("Animation modification")]
    public LabMixAnimationModification animationModification = new LabMixAnimationModification();

    /// <summary>
    /// Each part receives this strength argument, not the incoming result's own strength field.
    /// When the argument is omitted, 0 is passed on.
    /// </summary>
    public void MixFrom(LabMixResult mix, float strength = 0)
    {
        renderingModification.MixFrom(mix.renderingModification, strength);
        transformModification.MixFrom(mix.transformModification, strength);
        meshModification.MixFrom(mix.meshModification, strength);
        attachmentsModification.MixFrom(mix.attachmentsModification, strength);
        animationModification.MixFrom(mix.animationModification, strength);
    }
}

[Serializable]
public class FlaskEffectReaction
{
    [Header("Flask Particle Reaction")]
    [EnumFlags] public LabFlaskParticleReaction flaskParticleReaction;

    [Header("Lighting Effect Reaction")]
    public Color color;
}
