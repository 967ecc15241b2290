/*
 * Stretches a support between this transform and a point fixed to objectToFollow. Each LateUpdate
 * it points its up axis at that point, scales scalableTransform along y by the ratio of current to
 * original distance, and moves endPivot to the matching point on the scaled transform.
 */
using UnityEngine;

public class TubeSupport : MonoBehaviour
{
    [Header("Refs")]
    public Transform endPivot;

    public Transform objectToFollow;
    public Transform scalableTransform;

    private Vector3 _originalLocalPosition;
    private Vector3 _originalScale;
    private float _originalDistance;

    private Vector3 _originalLocalPositionRelativeToScalableTransform;

    private void Start()
    {
        _originalLocalPosition = objectToFollow.InverseTransformPoint(endPivot.position);
        _originalLocalPositionRelativeToScalableTransform = scalableTransform.InverseTransformPoint(endPivot.position);
        _originalScale = scalableTransform.localScale;
        _originalDistance = Vector3.Distance(transform.position, endPivot.position);
    }

    private void LateUpdate()
    {
        Vector3 pivotAPos = transform.position;
        Vector3 pivotBpos = objectToFollow.TransformPoint(_originalLocalPosition);

        transform.up = pivotBpos - pivotAPos;

        Vector3 newScale = _originalScale;
        // With an original distance of 2 and a current distance of 3, y becomes 1.5 times its
        // original scale.
        newScale.y = _originalScale.y * Vector3.Distance(pivotAPos, pivotBpos) / _originalDistance;
        scalableTransform.localScale = newScale;

        endPivot.position = scalableTransform.TransformPoint(_originalLocalPositionRelativeToScalableTransform);
    }
}
