/*
 * Per-hole settings used when a cave singer spawns: parent transform, visible offset, hidden
 * position and starting variation.
 */
using UnityEngine;

public class CaveHole : MasterBehaviour
{
    [Header("References")]
    public Transform transformRef;
    public SpriteRenderer holeRenderer;
    public SpriteMask maskRenderer;

    [Header("Sprite Settings")]
    public Vector3 visibleTargetPosition;
    public Vector3 hiddenTargetPosition = new Vector3(5f, -2f);

    public int startVariationIndex;

    /// <summary>
    /// Maps hiddenTargetPosition from the hole's local space to world space.
    /// </summary>
    public Vector3 GetInverseHiddenTargetPosition()
    {
        return transformRef.TransformPoint(hiddenTargetPosition);
    }
}
