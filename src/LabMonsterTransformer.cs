/*
 * Applies position, rotation and scale changes to named parts of the monster and plays a timed
 * animation over them. ApplyModification finds the child transforms matched by each modification's
 * transformRegExp and pushes the change into one AffectedTransform per Transform. It then restarts
 * the shared timer. While the timer runs, Tick evaluates two curves and passes the results to
 * every AffectedTransform. UndoModifications reverts and drops them all. Setup must run before
 * Tick so that the curve duration is known.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class LabMonsterTransformer : MonsterSubComponent<LabMonster>
{
    [Header("Config")]
	public AnimationCurve transformationCurve;
	public Vector2AnimationCurve scaleNormalizedAnimationCurve;
    private float _transformationAnimationDuration;
    /// <summary>
    /// A negative value means idle, and any value of zero or more means the animation is playing.
    /// </summary>
    private float _transformationAnimationTime = -1.0f;
    private List<AffectedTransform> _affectedTransforms = new List<AffectedTransform>();

    [NonSerialized]
    public int lastAppliedPotionID;

	public override void Init()
    {
		base.Init();
    }

	public override void Setup()
	{
        _transformationAnimationDuration = transformationCurve.Duration();
	}

	public override void Unsetup()
	{
		
	}

	public override void Tick()
	{
		if(_transformationAnimationTime >= 0f)
		{
			_transformationAnimationTime += Time.deltaTime;
			// The scale curve is sampled on normalized time and the multiplier curve on raw
			// seconds; with a 2 s duration at 1 s, t is 0.5.
			float t = _transformationAnimationTime / _transformationAnimationDuration;
            float multiplier = transformationCurve.Evaluate(_transformationAnimationTime);
			Vector3 scaleFactor = scaleNormalizedAnimationCurve.Evaluate(t)* 1f;
			// The scale curve only gives two axes, so depth follows the x scale.
			scaleFactor.z = scaleFactor.x;

			for(int i = 0; i < _affectedTransforms.Count; i++)
			{
				_affectedTransforms[i].Animate(multiplier, scaleFactor);
			}

			// The last frame is sampled slightly past the end before the timer goes back to idle.
			if(_transformationAnimationTime > _transformationAnimationDuration)
			{
				_transformationAnimationTime = -1f;
			}
		}
	}

    public void UndoModifications()
    {
        for (int i = 0; i < _affectedTransforms.Count; i++)
        {
            _affectedTransforms[i].Undo();
        }
        // The list is emptied after undoing, so later modifications build new entries.
        _affectedTransforms.Clear();
	}

    public void ApplyModification(LabMixTransformModification transMod, System.Random rand)
	{
        for (int i = 0; i < transMod.transformModifications.Length; i++)
        {
            TransformModification modification = transMod.transformModifications[i];

            List<Transform> matchedTransforms = monster.transform.FindAllMatchingRecursively(modification.transformRegExp);

            Vector3 scale = modification.scaleModifier;
            Quaternion rotation = Quaternion.Euler(modification.rotationModifier);
            Vector3 translation = modification.translationModifier;

            // A zero scale modifier is treated as no scale change rather than shrinking matched
            // transforms to nothing.
            if (scale.sqrMagnitude == 0f) scale = Vector3.one;


            for (int m = 0; m < matchedTransforms.Count; m++)
            {
                AffectedTransform affectedTransform = GetAffectedTransform(matchedTransforms[m]);
                affectedTransform.ApplyTransformation(translation, rotation, scale);
            }
        }

        // The animation restarts even when no transform matched.
        _transformationAnimationTime = 0f;
	}
    //this is an unspecified method that can be called whenever any transform needs to be animated, for instant visual effects
    public void AnimateTransform(Transform transform, Vector3 translation = new Vector3(), Quaternion rotation = new Quaternion(), Vector3 scale = new Vector3())
    {
        AffectedTransform affectedTransform = GetAffectedTransform(transform);
        affectedTransform.ApplyTransformation(translation, rotation, scale);
        affectedTransform.combineScaleAddhitively = true;
        transform.localScale = scale;
        // This restarts the shared timer, cutting short any animation already running.
        _transformationAnimationTime = 0f;
    }

    /// <summary>
    /// Looks up by reference, so each Transform gets at most one entry, however many modifications
    /// hit it.
    /// </summary>
    private AffectedTransform GetAffectedTransform(Transform trans)
    {
        for (int i = 0; i < _affectedTransforms.Count; i++)
        {
            AffectedTransform aff = _affectedTransforms[i];
            if (aff.transform == trans)
                return _affectedTransforms[i];
        }

        AffectedTransform affectedTransform = new AffectedTransform();
        affectedTransform.SetTransform(trans);
        _affectedTransforms.Add(affectedTransform);
        return affectedTransform;
    }

}
