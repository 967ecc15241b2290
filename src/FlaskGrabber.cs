/*
 * Each LateUpdate, stretches a rope transform from the point on the table plane below this object
 * to the spring joint's connected anchor. It sets the rope's middle position, its rotation along
 * the span, and its length. The rope thins as the span grows beyond the length it had on the first
 * frame.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class FlaskGrabber : MonoBehaviour
{
    [Header("Refs")]
    public Transform rope;
    public Transform tablePlane;

    private SpringJoint _springJoint;

    private float _tableY;
    private Vector3 _originalScale;
    /// <summary>
    /// A value of -1 means unset; the first LateUpdate stores the rope length then as the rest
    /// length.
    /// </summary>
    private float _originalRopeLength = -1f;
    
    void Start()
    {
        _springJoint = GetComponent<SpringJoint>();
        _tableY = tablePlane.position.y;
        _originalScale = rope.localScale;
    }

    void LateUpdate()
    {
        var ropeStart = transform.position;
        ropeStart.y = _tableY;
        var ropeEnd = _springJoint.connectedBody.transform.TransformPoint(_springJoint.connectedAnchor);
        rope.position = Vector3.Lerp(ropeStart, ropeEnd, 0.5f);
        var dirVector = ropeEnd - ropeStart;
        // The up axis lies along the rope, so the rope's y axis runs from end to end.
        rope.rotation = Quaternion.LookRotation(Quaternion.AngleAxis(90f, Vector3.forward) * dirVector, dirVector);
        var length = dirVector.magnitude;

        if (_originalRopeLength < 0)
        {
            _originalRopeLength = length;
        }

        var scale = _originalScale;
        scale.y = length * 0.55f;
        // The thickness factor is 1.1 at rest length and 0.8 at 1.5 times rest length, and
        // Mathf.Lerp clamps it outside that range; for example, rest 2 and length 2.5 give t =
        // 0.5, so the factor is 0.95.
        scale.x = scale.z = scale.x* Mathf.Lerp(1.1f, 0.8f, (length - _originalRopeLength) / (_originalRopeLength * 0.5f));
        rope.localScale = scale;
    }
}
