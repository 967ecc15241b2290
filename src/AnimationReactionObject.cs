/*
 * Asset holding one animation reaction's settings: a clip with layer, weight, cross-fade time, a
 * reaction weight range, optional mixing-transform bones, and play state that is not serialized.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class AnimationReactionObject : ScriptableObject 
{
	[Header("Animation")]
	public AnimationClip clip;

    [NonSerialized]
    public bool play;
    [NonSerialized]
    public AnimationState animationState;

	[Header("Mixing Transform")]
	public bool addMixingTransform;
    public BoneHookupEnum[] mixingTransformBones;

	public int layer = 1;
	public float weight = 1.0f;
	public float crossFadeTime = 0.2f;

	[MinMaxRange(0.0f, 1.0f)]
	public Vector2 minMaxReactionWeight = new Vector2(0.0f, 0.8f);
}
