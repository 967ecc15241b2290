/*
 * Records a transform's local position, rotation and scale, stacks translation, rotation and scale
 * modifiers on top of them, and then drives the transform from the recorded values toward the
 * modified ones. SetTransform must be called first, because it captures the originals and resets
 * the modifiers. ApplyTransformation can then be called any number of times to stack changes.
 * Animate writes interpolated values to the transform, and Undo restores the captured originals.
 */
using UnityEngine;

// all neccessary information for a transform modification
public class AffectedTransform
{
    public Transform transform;
    public Vector3 originalTranslation;
    public Quaternion originalRotation;
    public Vector3 originalScale;
    public bool combineScaleAddhitively;

    public Vector3 translationModifier = Vector3.zero;
    public Quaternion rotationModifier = Quaternion.identity;
    public Vector3 scaleModifier = Vector3.one;

    public void SetTransform(Transform transform)
    {
        this.transform = transform;
        this.originalScale = transform.localScale;
        this.originalRotation = transform.localRotation;
        this.originalTranslation = transform.localPosition;
        this.translationModifier = Vector3.zero;
        this.rotationModifier = Quaternion.identity;
        this.scaleModifier = Vector3.one;
    }
    public void ApplyTransformation(Vector3 translation, Quaternion rotation, Vector3 scale)
    {
        translationModifier += translation;
        // Rotations are combined by multiplication, so order matters: each call applies its
        // rotation after the rotations already stacked.
        rotationModifier *= rotation;
        // Scale is multiplied per axis, so scales of (2,1,1) and then (1,3,1) give a modifier of
        // (2,3,1).
        scaleModifier.Scale(scale);
    }

    //animate from original values to set modifiers
    public void Animate(float time, Vector3 scaleAnimationTime)
    {
        //just affect scale proportionally
        Vector3 scaleAnimationModifier = Utils.MemberWiseLerp(Vector3.one, this.scaleModifier, scaleAnimationTime);

        
        // Scale progress comes from scaleAnimationTime rather than time. The additive branch adds
        // the whole interpolated modifier to the original scale.
        Vector3 scale = combineScaleAddhitively ? 
            originalScale + scaleAnimationModifier : //additively
            Vector3.Scale(originalScale, scaleAnimationModifier);//multiply
        // ClampScale sets any negative axis to zero, so an additive result such as 1 + (-1.5) =
        // -0.5 becomes 0.
        transform.localScale = ClampScale(scale);
        // LerpUnclamped lets time go outside 0..1 and overshoot the translation, while
        // Quaternion.Lerp on the next line clamps time to 0..1.
        transform.localPosition = originalTranslation + Vector3.LerpUnclamped(Vector3.zero, translationModifier, time);
        transform.localRotation = originalRotation * Quaternion.Lerp(Quaternion.identity, rotationModifier, time);
    }

    public Vector3 ClampScale(Vector3 scale)
    {
        if (scale.x < 0)
        {
            scale.x = 0;
        }
        if (scale.y < 0)
        {
            scale.y = 0;
        }
        if (scale.z < 0)
        {
            scale.z = 0;
        }
        return scale;
    }

    public void Undo()
    {
        transform.localScale = originalScale;
        transform.localRotation = originalRotation;
        transform.localPosition = originalTranslation;
    }
}
