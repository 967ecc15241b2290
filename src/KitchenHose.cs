/*
 * Simulates a hanging hose as a chain of Verlet points, one per transform in points, with the top
 * point pinned to its parent. Setup builds the points and edges, records each edge's rest length
 * and the top and bottom start positions, and detaches the rope from its hierarchy. Each LateTick
 * can first pin the end to targetTransform. It then integrates every point under gravity, pulls
 * each edge back toward its rest length from bottom to top, and aims each segment along its edge.
 * PinEndTo also drags the top anchor partly after the end, and StopPinning eases it back.
 */
using System;
using UnityEngine;

public class KitchenHoseRope : MasterBehaviour {
    // ===================================================================== VARIABLES
    [Tooltip("Top to bottom")]
    public Transform[]      points;
    public JiggleBone       endJiggleBone;
    [NonSerialized]
    public Vector3          originPos;
    private Vector3         _originalTopPos;
    private Vector3         _originalBottomPos;

    public Transform        targetTransform;

    private Vector3         _localPosition;
    private Quaternion      _localRotation;

    // ===================================================================== VARIABLES PRIVATE
    [HideInInspector]
    public Vector3          generalOffset;
    private VerletPoint[]   _verletPoints;
    private VerletEdge[]    _verletEdges;

    public float            stiffness           = 0.5f;
    public float            damping             = 1f;
    public float            mass                = 1f;
    public float            gravityMultiplier   = 1f;

    public float            maxLength           = 1f;

    // ===================================================================== SETUP
    public override void Setup() {
        _verletPoints = new VerletPoint[points.Length];
        for (int i = 0; i < _verletPoints.Length; i++) {
            _verletPoints[i] = new VerletPoint();
            _verletPoints[i].trans = points[i];
            _verletPoints[i].acceleration = Vector3.zero;
            _verletPoints[i].oldPos = _verletPoints[i].trans.position;
            _verletPoints[i].origPos = _verletPoints[i].oldPos;
            // The end point gets five times the mass, and ApplyForce scales gravity by mass, so
            // with mass 1 the end sinks five times faster than the other points.
            _verletPoints[i].mass = (i == _verletPoints.Length - 1 ? 5f : 1f) * mass;
            if (i == 0) {
                // Only the top starts pinned; while it stays pinned without moveTo, Update writes
                // pinPosition into localPosition, so the top follows its parent.
                _verletPoints[i].PinTo(_verletPoints[i].oldPos);
            }
        }
        
        // These setup positions are the references for generalOffset and for PinEndTo's anchor
        // drag.
        originPos         = _verletPoints[0].origPos;
        _originalTopPos   = originPos;
        _originalBottomPos = _verletPoints[_verletPoints.Length - 1].origPos;
        
        float len = 0;
        _verletEdges = new VerletEdge[_verletPoints.Length - 1];
        for (int i = 0; i < _verletEdges.Length; i++) {
            _verletEdges[i] = new VerletEdge();
            _verletEdges[i].v1 = _verletPoints[i];
            _verletEdges[i].v2 = _verletPoints[i + 1];
            // The rest length comes from the setup pose; VerletEdge.Update pushes each edge back
            // toward it.
            _verletEdges[i].origDistance = Vector3.Distance(_verletEdges[i].v1.pos, _verletEdges[i].v2.pos);
            len += _verletEdges[i].origDistance;
        }
        // maxLength turns from a factor into a length: with a factor of 1.2 and edges summing to
        // 2, it becomes 2.4.
        maxLength *= len;
        // This makes the top point's parent a root object, so the former hierarchy no longer
        // carries the rope; PinEndTo and StopPinning move that parent directly.
        points[0].transform.parent.parent = null;

        if (targetTransform != null) {
            // The end's pose is stored relative to the target, so LateTick can rebuild it as the
            // target moves.
            _localPosition = targetTransform.InverseTransformPoint(_verletPoints[_verletPoints.Length-1].pos);
            _localRotation = Quaternion.Inverse(targetTransform.rotation) * _verletPoints[_verletPoints.Length-1].trans.rotation;
        }
    }

    // ===================================================================== REGULAR CONTROLS
    public void StopPinning() {
        Transform t = _verletPoints[0].trans.parent;
        // Each call moves the anchor a fraction fixedDeltaTime*2 of the way back (0.04 at a 0.02
        // step), so it settles only over repeated calls.
        t.position = Vector3.Lerp(t.position, _originalTopPos, Time.fixedDeltaTime * 2);

        var verletPointsEnd = _verletPoints[_verletPoints.Length - 1];
        
        verletPointsEnd.StopPinning();
    }

    public void PinEndTo(Vector3 pos, Quaternion rot) {
        // Example: with the end 1 left and 2 below the original bottom, p goes from (-1,-2) to
        // (-0.7,0.6). The anchor never drops, because y is never negative, and z passes through
        // unchanged.
        Vector3 p = pos - _originalBottomPos;
        p.y = Mathf.Max(0, Mathf.Abs(p.y) * 0.3f);
        p.x *= 0.7f;
        _verletPoints[0].trans.parent.position = _originalTopPos + p;

        _verletPoints[_verletPoints.Length - 1].trans.rotation = rot;
        // MoveTo sets moveTo, so Update places the end at this world position every tick.
        _verletPoints[_verletPoints.Length - 1].MoveTo(pos);
    }
    
    public override void LateTick() {
        if (targetTransform != null) {
            PinEndTo(targetTransform.TransformPoint(_localPosition), targetTransform.rotation * _localRotation);
        }

        // Every point's pos is shifted by the anchor's displacement, so positions read as if the
        // top had stayed at originPos.
        generalOffset = originPos - _verletPoints[0].trans.position;

        for (int i = 0; i < _verletPoints.Length; i++) {
            VerletPoint verletPoint = _verletPoints[i];
            verletPoint.offset = generalOffset;
            verletPoint.Update(damping, gravityMultiplier);
        }

        // The edges get a single pass per tick, from the bottom up, so the lengths are only
        // approximately restored.
        for (int i = _verletEdges.Length - 1; i >= 0; i--) {
            _verletEdges[i].Update(stiffness);
        }

        for (int i = 1; i < _verletPoints.Length; i++) {
            VerletEdge edge = _verletEdges[i-1];
            // Each point except the last is aimed along its edge to the next point; the end keeps
            // the rotation that PinEndTo set.
            _verletPoints[i-1].trans.up = (edge.v1.pos - edge.v2.pos).normalized;
        }
    }
}

/// <summary>
/// One rope node wrapping a transform, with velocity implied by the gap between the current and
/// previous positions.
/// </summary>
class VerletPoint
{
    public Transform trans;
    public Vector3 pos => trans.position + offset;
    public Vector3 offset;
    public Vector3 speed;
    public float mass;
    public Vector3 origPos;
    public Vector3 oldPos;
    public Vector3 acceleration;

    public Vector3 pinPosition;
    Vector3 accel;

    public bool pinned;
    public bool moveTo;

    public void Update(float damping, float gravityMultipliers) {
        Vector3 position = pos;

        ApplyForce(Physics.gravity * gravityMultipliers);

        // speed is the displacement since the last tick; no explicit velocity is stored.
        speed = position - oldPos;

        if (!pinned) {
            // 98% of the last displacement carries over, plus acceleration times damping times
            // fixedDeltaTime squared. With gravity -9.81, mass 1 and a step of 0.02, that adds
            // about -0.004 per tick.
            trans.position += speed * 0.98f + damping * acceleration * Mathf.Pow(Time.fixedDeltaTime, 2);
        }
        else if (moveTo) {
            trans.position = pinPosition;
        }
        else {
            trans.localPosition = pinPosition;
        }

        // Acceleration is cleared, so each tick's forces apply only once.
        oldPos = position;
        acceleration = Vector3.zero;
    }

    public void ApplyForce(Vector3 force) {
        acceleration += force * mass;
    }

    public void StopPinning() {
        if (pinned) {
            pinned = false;
        }

        moveTo = false;
    }

    public void PinTo(Vector3 pos) {
        pinned = true;
        pinPosition = trans.InverseTransformPoint(pos);
    }


    /// <summary>
    /// This pins the point in world space, unlike PinTo's local pin.
    /// </summary>
    public void MoveTo(Vector3 pos) {
        pinned = true;
        moveTo = true;
        pinPosition = pos;
    }
}

class VerletEdge {
    public VerletPoint v1;
    public VerletPoint v2;

    public float origDistance;
    public float elasticity => Vector3.Distance(v1.pos, v2.pos) / (origDistance * 2.5f);

    float modifier;

    /// <summary>
    /// Each free end moves half the stretch times stiffness, doubled when the other end is pinned.
    /// Example: rest 1, length 1.2, stiffness 0.5 gives a modifier of 0.05, so each free end moves
    /// 0.05 toward the other, or 0.1 beside a pinned end.
    /// </summary>
    public void Update(float stiffness) {
        Vector3 d = v2.pos - v1.pos;
        float m = d.magnitude;
        float mDelta = m - origDistance;
        d /= m;
        modifier = mDelta * 0.5f * stiffness;

        if (!v1.pinned) {
            v1.trans.position += d * (modifier * (v2.pinned ? 2 : 1));
        }

        if (!v2.pinned) {
            v2.trans.position -= d * (modifier * (v1.pinned ? 2 : 1));
        }
    }
}
