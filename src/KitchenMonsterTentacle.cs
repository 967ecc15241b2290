/*
 * Drives a tentacle made of a chain of segments that bends toward a target collider or a jointed
 * toy, with a hand indicator at the tip that scales as it grabs. Reach records a target, Grab and
 * ReleaseToy switch between following that target and following the joint's connected body, and
 * LateTick turns all of this into segment rotations, stretch and visibility every frame. The
 * shared state between them is mainly _lastSeenTarget, _isGrabbingJoint, _grabbedToy and
 * _foldedLerp. Init must run before Setup, and Setup before LateTick, because LateTick walks the
 * segment array that Setup builds. Disappear, Retain and Unretain tie the tentacle's life to its
 * GameObject's active state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KitchenMonsterTentacle : MasterBehaviour, IReusable
{
    /// <summary>
    /// Holds one link of the chain, with its pose stored relative to a neighbouring transform so
    /// LateTick can rebuild the chain's shape every frame.
    /// </summary>
    public class Segment
    {
        public Transform transform;
        public Transform relativeTransform;
        public Vector3 originalLocalPosition;
        public Quaternion localRot;
        public Vector3 originalLocalScale;

        public float segmentLerp;

        public Segment(Transform parent, Transform transform, float lerpSpeed)
        {
            this.transform = transform;

            // The first child of a parent is measured against that parent, the root (or an
            // unparented transform) against itself, and any other child against its previous
            // sibling.
            int siblingIndex = transform.GetSiblingIndex();
            bool hasParent = transform.parent != null;
            if (siblingIndex == 0 && hasParent) relativeTransform = transform.parent;
            else if (transform == parent || !hasParent) relativeTransform = transform;
            else relativeTransform = transform.parent.GetChild(siblingIndex - 1);

            // The stored rotation is relative to relativeTransform, so setting transform.rotation
            // = relativeTransform.rotation * localRot reproduces it.
            localRot = Quaternion.Inverse(relativeTransform.rotation) * transform.rotation;
            originalLocalPosition = relativeTransform.InverseTransformPoint(transform.position);
            // A negative local z is flipped to positive, so each segment always sits on the
            // forward side of its reference.
            if (originalLocalPosition.z < 0) originalLocalPosition.z = Mathf.Abs(originalLocalPosition.z);
            originalLocalScale = transform.localScale;
            segmentLerp = lerpSpeed;
        }
    }

    /// <summary>
    /// Scales the hand at the tip of the tentacle: it swells while grabbing a target and adds a
    /// curve-driven pulse while the grabbed toy is dragged.
    /// </summary>
    [Serializable]
    public class GrabbedIndicator : SubComponent
    {
        public Transform transform;
        [NonSerialized] public KitchenMonsterTentacle tentacle;

        [Header("Drag feedback")]
        public Vector2AnimationCurve onDragStartScaleCurve;
        public AnimationCurve onDragEndScaleCurve;

        /// <summary>
        /// A value of -1 means the animation is not playing, and 0 or more is its elapsed time.
        /// </summary>
        float _onDragAnimationTime = -1;
        float _onDragReleaseAnimationTime = -1;

        float _dragEndAnimationDuration;
        float _dragStartAnimationDuration;

        Vector3 _dragScale;

        Vector3 _originalScale;

        float _grabbedWeight;

        Vector3 _lerpedScale;

        public override void Setup()
        {
            _originalScale = transform.localScale;
            _lerpedScale = _originalScale;

            _dragEndAnimationDuration = onDragEndScaleCurve.Duration();
            _dragStartAnimationDuration = onDragStartScaleCurve.Duration();
        }

        /// <summary>
        /// The grab weight only moves toward 1 at 10 per second, so it takes about 0.1 s of
        /// reaching to count as fully grabbing.
        /// </summary>
        public bool IsFullyGrabbing() => _grabbedWeight >= 0.99f;

        /// <summary>
        /// A start that arrives while the start animation is already playing is ignored. Otherwise
        /// it cancels any pending release.
        /// </summary>
        public void OnDragStart()
        {
            if (_onDragAnimationTime < 0)
            {
                _onDragAnimationTime = 0;
                _onDragReleaseAnimationTime = -1f;
            }
        }

        /// <summary>
        /// The release only begins once the start animation has passed its duration.
        /// </summary>
        public void OnDragEnd()
        {
            if (_onDragReleaseAnimationTime < 0)
            {
                _onDragReleaseAnimationTime = 0;
            }
        }

        /// <summary>
        /// Called every frame from LateTick, and once from Grab with animate false. The scale
        /// argument multiplies the smoothed base scale, but not the drag animation offset.
        /// </summary>
        public void Reach(Transform target, float scale, bool animate = true)
        {
            float targetWeight;
            Vector3 targetPosition;
            float lerpSpeedFactor;
            float stretch = 0;
            if (target == null)
            {
                targetWeight = 0;
                targetPosition = tentacle == null || tentacle.segmentTransforms == null ? Vector3.up : tentacle.segmentTransforms[tentacle.segmentTransforms.Length - 1].position;
                lerpSpeedFactor = 20;
            }
            else
            {
                targetWeight = 1;
                targetPosition = target.position;
                lerpSpeedFactor = 10;
                // Mathf.Lerp clamps its factor, so a target 0.05 units from the hand gives a
                // stretch of 0.5, and one 0.1 units away or farther gives 1.
                stretch = Mathf.Lerp(0, 1, Vector3.Distance(targetPosition, transform.position) / 0.1f);
            }
            
            // The weight eases toward 1 at 10 per second while there is a target, and falls back
            // to 0 at 20 per second when there is none.
            _grabbedWeight = Mathf.MoveTowards(_grabbedWeight, targetWeight, Time.deltaTime * lerpSpeedFactor);
            // Without animation the hand counts as fully grabbing at once, and its scale is left
            // untouched for this call.
            if (!animate)
            {
                _grabbedWeight = 1;
                return;
            }
            // For example, an original scale of (1,1,1) with stretch 1 and full weight gives (1.1,
            // 1.1, 0.8): wider and shorter toward the target.
            Vector3 desiredScale = Vector3.Lerp(_originalScale, _originalScale + new Vector3(0.1f, 0.1f, -0.2f) * stretch, _grabbedWeight);

            Vector3 animationScale = Vector3.zero;
            if (_onDragAnimationTime >= 0)
            {
                _onDragAnimationTime += Time.deltaTime;
                _dragScale = onDragStartScaleCurve.EvaluateXYX(_onDragAnimationTime);
                // The curve's y drives the x and z axes and its x drives the y axis, so the pulse
                // squashes one way while it stretches the other.
                _dragScale = new Vector3(_dragScale.y, _dragScale.x, _dragScale.y);
                animationScale += _dragScale;

                // The start pulse keeps its last value until a release has been requested and the
                // start curve has finished. Only then does the release branch take over.
                if (_onDragReleaseAnimationTime >= 0 && _onDragAnimationTime > _dragStartAnimationDuration)
                {
                    _onDragAnimationTime = -1;
                }
            }
            else if (_onDragReleaseAnimationTime >= 0)
            {
                _onDragReleaseAnimationTime += Time.deltaTime;
                // The release scales down the last start-pulse offset with the end curve, and then
                // resets both timers to idle.
                animationScale += _dragScale * onDragEndScaleCurve.Evaluate(_onDragReleaseAnimationTime);
                if (_onDragReleaseAnimationTime > _dragEndAnimationDuration)
                {
                    _onDragReleaseAnimationTime = -1;
                    _onDragAnimationTime = -1;
                }
            }

            if (transform != null)
            {
                _lerpedScale = Vector3.Lerp(_lerpedScale, desiredScale, Time.deltaTime * 10f);
                // The animation scale is added after the multiplication, so the drag pulse keeps
                // its size even while the disappear scale shrinks the hand.
                transform.localScale = _lerpedScale * scale + animationScale;
            }
        }
    }

    [Header("Refs")]
    public Transform[] segmentTransforms;
    public GrabbedIndicator grabbedIndicator;
    public Renderer[] coloredRenderers;
    [NonSerialized] public KitchenNodeMonster node;
    KitchenToy _grabbedToy;
    Joint2D _grabbedJoint;
    bool _isGrabbingJoint;
    GameObject _tentaclesGroup;

    [Header("Animation")]
    public AnimationCurve reachLerpSpeedCurve;
    public AnimationCurve distanceToScaleFactorCurve;
    /// <summary>
    /// Index 0 is the tentacle root itself, and entries 1 and above map onto segmentTransforms in
    /// order.
    /// </summary>
    Segment[] _segments;
    Collider2D _lastSeenTarget;
    float _keepReachingTargetTime;
    float _lastNonNullTargetTime;
    /// <summary>
    /// Set by Reach: 0 for nodes, so the hand goes to their centre, and 1 for other colliders, so
    /// the hand stops short of them.
    /// </summary>
    float _reachOffsetFactor;

    float _reachTargetTime;
    bool _isReaching;
    bool _isVisible;

    /// <summary>
    /// A value of 1 means extended toward a target, and it decays to 0 when there is none. At
    /// exactly 0 the segment group is hidden.
    /// </summary>
    float _foldedLerp = 1f;

    float _initialGrabDistance;
    float _jointDistance;
    float _anchorDistance;

    bool _isDisappearing;
    float _disappearTime;

    Vector3 _targetPos;

    bool _hidden;

    /// <summary>
    /// Once true, the target position stops being smoothed and the root wiggles. It is cleared only
    /// when the grab ends.
    /// </summary>
    bool _handHasReachedGrabbedToy;
    float _handReachedToyWeight;

    Vector3 _grabbedPosition;

    /// <summary>
    /// Holds the hit point in the target's local space, so it follows the toy after it is grabbed
    /// and moved.
    /// </summary>
    Vector3 _raycastedGrabbedPosition;

    public override void Init()
    {
        InitSubComponent(ref grabbedIndicator);
    }

    public override void Setup()
    {
        // The extra slot holds the root segment, built from trans against itself with a lerp
        // factor of 0.
        _segments = new Segment[segmentTransforms.Length + 1];
        _segments[0] = new Segment(trans, trans, 0);
        // The first child of the root is the object that is switched on and off as the whole
        // tentacle becomes visible or hidden.
        _tentaclesGroup = trans.GetChild(0).gameObject;
        for (int i = 1; i < _segments.Length; i++)
        {
            // Each segment's lerp factor grows along the chain. With 5 segment transforms, index 1
            // gets 0.25 and index 5 gets 1.25. The value feeds reachLerpSpeedCurve in LateTick.
            _segments[i] = new Segment(trans, segmentTransforms[i - 1], i / (segmentTransforms.Length - 1f));
        }

        // Every segment starts aimed at a point 0.2 units along negative z from the root, the same
        // resting direction LateTick uses when there is no target.
        Vector3 secondAnchor = transform.position + Vector3.back * 0.2f;

        for (int i = 0; i < _segments.Length; i++)
        {
            Quaternion segmentRot = Quaternion.LookRotation(secondAnchor - _segments[i].transform.position, Vector3.up);
            _segments[i].transform.rotation = segmentRot;
            // localRot has to be recomputed after the rotation is overwritten, or LateTick would
            // snap each segment back to its constructor pose.
            _segments[i].localRot = Quaternion.Inverse(_segments[i].relativeTransform.rotation) * segmentRot;
        }

        grabbedIndicator.tentacle = this;
    }

    /// <summary>
    /// Each frame this picks the target transform, derives a smoothed aim point, updates the hand,
    /// then rotates and stretches every segment toward that point.
    /// </summary>
    public override void LateTick()
    {
        // This runs on the first call only and starts the tentacle folded and hidden until a
        // target appears.
        if (!_hidden)
        {
            _tentaclesGroup.gameObject.SetActive(false);
            _foldedLerp = 0f;
            _hidden = true;
        }

        Vector3 trueStartPos = trans.position;
        Transform lerpedTarget = null;

        // Capping the time step at 1/15 s keeps a long frame from making the slerps and lerps
        // overshoot.
        float dt = Mathf.Min(Time.deltaTime, 1f / 15f);

        if (!_isGrabbingJoint)
        {
            if (_lastSeenTarget != null)
            {
                // The target is still used for this frame even if one of the checks below drops
                // it.
                lerpedTarget = _lastSeenTarget.transform;

                // With the default keep time of 0, a target that is not re-reached in a later
                // frame is dropped. Reach has to be called every frame to hold it.
                if (Time.time - _lastNonNullTargetTime > _keepReachingTargetTime)
                {
                    _lastSeenTarget = null;
                }
                else
                {
                    float sqrDistance = Vector3.SqrMagnitude(lerpedTarget.position - trueStartPos);
                    // Targets more than 2 units from the root are dropped. The test compares
                    // squared distances, against 4.
                    if (sqrDistance > 2f * 2f) _lastSeenTarget = null;
                }
            }
        }
        else
        {
            // A joint that was destroyed or lost its body ends the grab here without the detach
            // sound that ReleaseToy plays.
            if (_grabbedJoint == null || _grabbedJoint.connectedBody == null)
            {
                _grabbedJoint = null;
                _grabbedToy = null;
                _lastSeenTarget = null;
                // Moving the last-seen time into the past makes the keep-reaching check fail for
                // any keep time Reach has stored.
                _lastNonNullTargetTime = -42;
                _handHasReachedGrabbedToy = false;
                _isGrabbingJoint = false;
            }
            else
            {
                lerpedTarget = _grabbedJoint.connectedBody.transform;
            }
        }

        // With no target the aim point rests 0.2 units along negative z from the root, and moves
        // slowly.
        Vector3 targetPos = trueStartPos;
        targetPos.z -= 0.2f;

        float lerpSpeed = 0.01f;
        float moveSpeed = 0.2f;

        if (lerpedTarget != null)
        {
            // A held toy makes the segments stretch faster but turn slower than a plain reach
            // does.
            lerpSpeed = _isGrabbingJoint ? 3.5f : 0.5f;
            moveSpeed = _isGrabbingJoint ? 0.5f : 1.5f;

            targetPos = lerpedTarget.position;
            float reachOffset = _reachOffsetFactor;
            // An elongated shape, whose width-to-height ratio differs from 1 by more than 0.5,
            // gets no offset. Otherwise the offset scales with its size: a (1,1) box gives about
            // 1.41 × 0.7 ≈ 0.99 units. Without a collider the factor becomes 0.2.
            if (reachOffset != 0)
            {
                if (_lastSeenTarget != null)
                {
                    Vector2 size;
                    if (_lastSeenTarget is BoxCollider2D boxCollider) size = boxCollider.size;
                    else if (_lastSeenTarget is CapsuleCollider2D capsuleCollider) size = capsuleCollider.size;
                    else size = _lastSeenTarget.bounds.extents;
                    float ratio = size.x / size.y;
                    if (Mathf.Abs(ratio - 1f) > 0.5f) reachOffset = 0f;
                    reachOffset *= size.magnitude * 0.7f;
                }
                else reachOffset *= 0.2f;
            }

            // The aim point is pulled back toward the root along the line between them by the
            // offset distance.
            targetPos += (trueStartPos - targetPos).normalized * reachOffset;
            if (_lastSeenTarget != null && reachOffset > 0)
            {
                if (_grabbedToy == null)
                {
                    Ray2D ray = new Ray2D(trans.position, (Vector2)_lastSeenTarget.transform.position - (Vector2)trans.position);
                    var results = new RaycastHit2D[5];
                    // The ray runs 5 units from the root toward the target and keeps at most 5
                    // hits. The first hit on the target collider moves the aim point onto its
                    // surface plus 0.05 units inward. If nothing hits, the offset point is kept.
                    int hits = Physics2D.RaycastNonAlloc(ray.origin, ray.direction, results, 5f);
                    for (int i = 0; i < hits; i++)
                    {
                        if (results[i].collider == _lastSeenTarget)
                        {
                            Vector2 point = results[i].point + ray.direction * 0.05f;
                            targetPos.x = point.x;
                            targetPos.y = point.y;
                            break;
                        }
                    }

                    // Remember the raycast grabbed position for when we are taking a toy that might have fallen down
                    _raycastedGrabbedPosition = _lastSeenTarget.transform.InverseTransformPoint(targetPos);
                }
                else
                {
                    // Use the raycast grabbed position to make the tentacle continue to orient its toward the grabbed item
                    targetPos = _grabbedToy.transform.TransformPoint(_raycastedGrabbedPosition);
                }
            }

            bool keepGrabbedPositionRelative = false;
            if (keepGrabbedPositionRelative)
            {
                if (_grabbedToy != null)
                {
                    targetPos = lerpedTarget.TransformPoint(_grabbedPosition);
                }
                else
                {
                    _grabbedPosition = lerpedTarget.InverseTransformPoint(targetPos);
                }
            }

            // Any target reopens the tentacle at once, but folding back happens gradually in the
            // else branch.
            _foldedLerp = 1f;
        }
        else
        {
            // Folding takes 1 s from fully open, or 0.5 s while disappearing.
            _foldedLerp = Mathf.MoveTowards(_foldedLerp, 0f, dt * (_isDisappearing ? 2f : 1f));
        }

        // The aim point eases toward its new value, and snaps to it once the hand has reached a
        // grabbed toy, so the hand stays fixed on the toy.
        if (!_handHasReachedGrabbedToy) targetPos = Vector3.Slerp(_targetPos, targetPos, dt * 20f);
        _targetPos = targetPos;

        if (_isDisappearing)
        {
            lerpSpeed = 5.5f;
            moveSpeed = 0.2f;
        }

        // This weight fades in the root wiggle over roughly a tenth of a second after the hand
        // reaches the toy.
        _handReachedToyWeight = Mathf.Lerp(_handReachedToyWeight, _handHasReachedGrabbedToy ? 1f : 0f, dt * 10f);
        // The hand shrinks to nothing over the first 0.1 s of disappearing, and the segments
        // shrink over the first 0.2 s.
        grabbedIndicator.Reach(lerpedTarget, _isDisappearing
            ? Mathf.Lerp(1f, 0f, _disappearTime / 0.1f)
            : 1f);
        if (_grabbedToy != null && !_handHasReachedGrabbedToy)
        {
            // The hand counts as arrived once it is within 0.16 units of the aim point.
            _handHasReachedGrabbedToy = Vector3.Distance(grabbedIndicator.transform.position, targetPos) < .16f;
        }

        if (_foldedLerp != 0f)
        {
            Quaternion lookRot = Quaternion.identity;

            Vector3 diff = targetPos - trueStartPos;
            float dist = diff.magnitude;

            // A grabbed toy that ends up more than 3 units from the root is let go through the
            // toy's own release.
            if (dist > 3f && _grabbedToy != null)
            {
                _grabbedToy.ReleaseFromJoint(node, this, false);
            }

            float scaleFactor = distanceToScaleFactorCurve.Evaluate(dist) * (_isDisappearing
                ? Mathf.Lerp(1f, 0f, _disappearTime / .2f)
                : 1f);

            for (int i = 0; i < _segments.Length; i++)
            {
                Segment iSegment = _segments[i];

                Vector3 startPos;
                // Every segment after the root is put back at its stored offset from its reference
                // transform. The chain keeps its spacing, and only its rotations and z-scales
                // change.
                if (i > 0)
                {
                    startPos = iSegment.relativeTransform.TransformPoint(iSegment.originalLocalPosition);
                    iSegment.transform.position = startPos;
                }
                else startPos = iSegment.transform.position;

                Vector3 relativeTargetPos = targetPos - startPos;
                // A zero vector would break LookRotation, so the straight-back direction is used
                // in its place.
                if (relativeTargetPos.sqrMagnitude == 0f) relativeTargetPos = Vector3.back;

                lookRot = Quaternion.LookRotation(relativeTargetPos,
                    Vector3.up);

                Quaternion iRelativeTargetRotation = iSegment.relativeTransform.rotation;
                Quaternion currentRelativeRotation = iRelativeTargetRotation * iSegment.localRot;

                int rotationSign = i % 2 == 0 ? 1 : -1;

                // The last segment is never slerped. It keeps its stored rotation relative to its
                // reference and so follows the chain.
                if (i < _segments.Length - 1)
                {
                    currentRelativeRotation = Quaternion.Slerp(currentRelativeRotation, lookRot,
                        dt * reachLerpSpeedCurve.Evaluate(iSegment.segmentLerp) * moveSpeed);
                }

                // localRot is stored before the wiggle is applied, so the wiggle does not build up
                // from one frame to the next.
                iSegment.localRot = Quaternion.Inverse(iRelativeTargetRotation) * currentRelativeRotation;

                // The wiggle turns only the root, around its local x axis, by at most 3 times the
                // curve value, faded in by _handReachedToyWeight.
                if (_handHasReachedGrabbedToy && i == 0)
                {
                    float wiggleCurveEvaluation = RootBehaviour<Game>.Instance.kitchenRoom.nodesManager.armWiggleCurve.Evaluate(Time.time);    
                    currentRelativeRotation *= Quaternion.AngleAxis(_handReachedToyWeight * wiggleCurveEvaluation * 3, Vector3.right);
                }

                iSegment.transform.rotation = currentRelativeRotation;
                
                // Only the middle segments stretch: their z-scale moves toward the distance-based
                // factor while x and y keep their original values.
                if (i > 0 && i < _segments.Length - 1)
                {
                    Vector3 desiredLocalScale = iSegment.originalLocalScale;
                    desiredLocalScale.z = scaleFactor;
                    iSegment.transform.localScale = Vector3.Lerp(iSegment.transform.localScale, desiredLocalScale,
                        dt * 15 * lerpSpeed);
                }
            }
        }

        bool visible = _foldedLerp != 0;
        if (visible != _isVisible)
        {
            _tentaclesGroup.gameObject.SetActive(visible);
            _isVisible = visible;

            // When a disappearing tentacle finishes folding, the change to hidden releases it back
            // to the pool.
            if (_isDisappearing)
            {
                Unretain();
                _isDisappearing = false;
            }
        }

        if (_isDisappearing)
        {
            // Disappear time uses the unclamped frame time, so the shrink keeps real-time pace
            // even when dt is capped.
            _disappearTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// A tentacle that is far from its new parent, with local squared distance over 6 (about 2.45
    /// units), or that is already folded is released at once. Otherwise LateTick folds it first and
    /// releases it when it becomes hidden.
    /// </summary>
    public void Disappear(Transform newParent)
    {
        _isDisappearing = true;
        trans.parent = newParent;
        _disappearTime = 0f;
        if (Vector3.SqrMagnitude(trans.localPosition) > 6f || _foldedLerp == 0f)
        {
            Unretain();
        }
    }

    public void SetMaterial(Material material)
    {
        for (int i = 0; i < coloredRenderers.Length; i++)
        {
            coloredRenderers[i].sharedMaterial = material;
        }
    }

    /// <summary>
    /// Records the joint's rest length so SoftenJoint and HardenJoint can later work against it. A
    /// value of -1 marks the joint kind that does not apply.
    /// </summary>
    public void Grab(KitchenToy toy, Joint2D joint, bool animate = true)
    {
        _grabbedToy = toy;
        _grabbedJoint = joint;

        // Without animation the hand is treated as already on the toy, so the aim point is not
        // smoothed.
        _handHasReachedGrabbedToy = !animate;
        _anchorDistance = -1;
        _jointDistance = -1;

        if (joint is SpringJoint2D springJoint)
        {
            _jointDistance = springJoint.distance;
        }
        else if (joint is FixedJoint2D fixedJoint)
        {
            _anchorDistance = Vector2.Distance(fixedJoint.connectedAnchor, fixedJoint.anchor);
        }

        _isGrabbingJoint = true;
        _initialGrabDistance = Vector3.Distance(transform.position, toy.transform.position);

        if (animate)
            AudioManager.PlayEffect(AudioHub.kitchen.slimeBabyArmAttach);
        else
        {
            // Without animation the hand, the fold state and the reach target are all set at once,
            // so the tentacle appears already attached.
            grabbedIndicator.Reach(toy.transform, 1, false);
            _foldedLerp = 1;
            Reach(toy._collider, toy.IsNode());
        }
    }

    public KitchenToy GetGrabbedToy()
    {
        return _grabbedToy;
    }

    public void ReleaseToy()
    {
        _grabbedToy = null;
        _isGrabbingJoint = false;
        _grabbedJoint = null;
        _handHasReachedGrabbedToy = false;
        _lastSeenTarget = null;
        
        AudioManager.PlayEffect(AudioHub.kitchen.slimeBabyArmDetach);
    }

    /// <summary>
    /// Returns how far the toy has been pulled compared with when it was grabbed. A toy grabbed at
    /// 1 unit and now 1.5 units away gives 1.5.
    /// </summary>
    public float PullingFactor()
    {
        float currentDistance = Vector3.Distance(trans.position, _grabbedToy.transform.position);

        return currentDistance / _initialGrabDistance;
    }

    public void SetGroup(KitchenNodeMonsterGroup group)
    {
        if (_grabbedToy != null) _grabbedToy.@group = group;
    }

    public List<KitchenNodeMonster> GetConnectedNodes()
    {
        if (_grabbedToy != null) return _grabbedToy.connectedNodes;
        return null;
    }

    public KitchenNodeMonster GetConnectedNode()
    {
        if (_grabbedToy != null) return _grabbedToy.node;
        return null;
    }

    public bool IsGrabbingObject()
    {
        return _isGrabbingJoint;
    }

    public bool HasTouch() => _grabbedToy is object && _grabbedToy.HasTouch();

    public bool IsGrabbingObject(Transform transform) =>
        _grabbedToy != null && _grabbedToy.transform == transform;

    public bool IsGrabbingObjectFully() => grabbedIndicator.IsFullyGrabbing();

    public bool IsNodePulled()
    { 
        return node.dragger.IsDragging();
    }

    /// <summary>
    /// A touch on the grabbed toy counts as pulling before the toy's own check is asked.
    /// </summary>
    public bool IsPulled()
    {
        if (HasTouch()) return true;

        if (_grabbedToy != null)
        {
            return _grabbedToy.IsPulledBy(this);
        }

        return false;
    }

    /// <summary>
    /// Must be called every frame to keep a target: LateTick drops it once the keep time since the
    /// last non-null call has passed. A null target does not clear the current one.
    /// </summary>
    public void Reach(Collider2D target, bool targetIsNode = false, float keepReachingTargetTime = 0f)
    {
        _reachOffsetFactor = targetIsNode ? 0f : 1f;
        _keepReachingTargetTime = keepReachingTargetTime;

        if (target != null)
        {
            _lastNonNullTargetTime = Time.time;
            _lastSeenTarget = target;
        }
        
        if (!_isReaching)
        {
            _reachTargetTime = 0f;
            _isReaching = true;
        }
        else
        {
            _reachTargetTime += Time.deltaTime;
        }
    }

    public void OnSuctionStart(SuctionInfo suction)
    {
    }

    public void OnSuctionUpdate(SuctionInfo suction)
    {
    }

    public void OnSuctionEnd(SuctionInfo suction)
    {
    }

    /// <summary>
    /// Lengthens whichever joint kind Grab recorded. A spring's distance grows by the given amount,
    /// and a fixed joint's connected anchor moves that far away from its anchor along their current
    /// direction.
    /// </summary>
    public void SoftenJoint(float distance)
    {
        if (_jointDistance >= 0f)
        {
            ((SpringJoint2D) _grabbedJoint).distance += distance;
        }

        if (_anchorDistance >= 0f)
        {
            FixedJoint2D fixedJoint = (FixedJoint2D) _grabbedJoint;
            // Auto-configuration is turned off so the moved anchor is not replaced by Unity's
            // automatic value.
            fixedJoint.autoConfigureConnectedAnchor = false;
            fixedJoint.connectedAnchor += (fixedJoint.connectedAnchor - fixedJoint.anchor).normalized * distance;
        }
    }

    /// <summary>
    /// Puts back the rest length recorded in Grab, keeping the anchors' current direction, then
    /// hands anchor placement back to auto-configuration.
    /// </summary>
    public void HardenJoint()
    {
        if (_grabbedJoint != null)
        {
            if (_jointDistance >= 0f)
            {
                ((SpringJoint2D) _grabbedJoint).distance = _jointDistance;
            }

            if (_anchorDistance >= 0f)
            {
                FixedJoint2D fixedJoint = (FixedJoint2D) _grabbedJoint;
                fixedJoint.connectedAnchor = fixedJoint.anchor + (fixedJoint.connectedAnchor - fixedJoint.anchor).normalized * _anchorDistance;
                fixedJoint.autoConfigureConnectedAnchor = true;
            }
        }
    }

    public void OnToyDragStart()
    {
        grabbedIndicator.OnDragStart();
    }

    public void OnToyDragEnd()
    {
        grabbedIndicator.OnDragEnd();
    }

    /// <summary>
    /// The pool's retain count is only ever 0 or 1, and it is read from the GameObject's active
    /// state.
    /// </summary>
    public int GetRetainCount()
    {
        return gameObject.activeSelf ? 1 : 0;
    }

    public void PrepareForRecycle()
    {
    }

    public void Retain()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Detaching from the parent keeps a pooled tentacle from moving with, or being destroyed along
    /// with, its last owner.
    /// </summary>
    public void Unretain()
    {
        gameObject.SetActive(false);
        _isDisappearing = false;
        if (trans != null)
        {
            trans.parent = null;
        }
    }
}
