/*
 * Animates the tea machine's legs procedurally. TopFloorTeaMachineLegs owns the shared timing: it
 * eases a fold/unfold time, derives unfold and moving weights from that time and the locomotion
 * speed, bobs and rolls the floor pivot, and tracks whose turn it is to step. Each
 * TopFloorTeaMachineLeg reads that state every Tick, rotates and stretches its leg toward a foot
 * point held in world space, swings that foot in a timed arc when a step starts, and keeps a floor
 * shadow under the leg while the legs are unfolded. Legs.Init sets each leg's back-reference and
 * index.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorTeaMachineLeg : TopFloorMagicObjectSubComponent<TopFloorTeaMachine>
{
    [Header("Refs")]
    public Transform legTransform;
    public Transform legShadowPivot;
    [NonSerialized] public int index;

    private Transform _legEnd;
    [NonSerialized] public TopFloorTeaMachineLegs legs;
    private Quaternion _unfoldedLocalRotation;
    private Vector3 _unfoldedLocalScale;
    private float _legDistance;
    private Vector3 _legOriginalLocalPosition;
    private Vector3 _legPosition;
    private Vector3 _legOriginalPosition;
    private bool _stepLeg;
    private float _stepTime;
    private Vector3 _stepStartPosition;
    private Vector3 _bottomSectionOriginalLocalPosition;
    private ShadowManager.Shadow _shadow;
    /// <summary>
    /// Vertical offset of the bottom semisphere from its rest position; it tilts the leg and pulls
    /// in the shadow point.
    /// </summary>
    private float compressedExtraFactor;
    private Vector3 _legEndLocalToLegPosition;

    public override void Setup()
    {
        base.Setup();
        _unfoldedLocalRotation = legTransform.localRotation;
        _unfoldedLocalScale = legTransform.localScale;
        _legEnd = legTransform.GetChild(0);
        _legPosition = _legEnd.position;
        _legOriginalPosition = _legPosition;
        // Rest length from leg root to foot; a step is forced once the foot drifts past 1.8 times
        // this.
        _legDistance = Vector3.Distance(_legPosition, legTransform.position);
        _legOriginalLocalPosition = magicObject.transform.InverseTransformPoint(_legPosition);
        _bottomSectionOriginalLocalPosition = magicObject.bottomSemisphereTransform.localPosition;
        _legEndLocalToLegPosition = legTransform.InverseTransformPoint(_legPosition);
    }

    public override void Tick()
    {
        ShadowTick();

        compressedExtraFactor = magicObject.bottomSemisphereTransform.localPosition.y - _bottomSectionOriginalLocalPosition.y;

        // Example: lowering the bottom section by 0.1 gives -0.1 * -50 = 5 extra degrees about the
        // leg's local X axis.
        var compressedFactorRot = compressedExtraFactor * -50;

        var rotationValue = legs.unfoldRotationCurve.Evaluate(legs.unfoldLegsAnimationTime);
        var qRotation = Quaternion.AngleAxis(rotationValue + compressedFactorRot, Vector3.right);
        legTransform.localRotation = _unfoldedLocalRotation * qRotation;

        var currentPosition = legTransform.position;
        // With full unfold and moving weights the leg points straight at the planted foot; at zero
        // weight it keeps the curve-driven pose.
        legTransform.up = Vector3.Lerp(legTransform.up, _legPosition - currentPosition, legs.unfoldedLegsWeight * legs.movingWeight);
        var afterLegDistance = Vector3.Distance(_legPosition, currentPosition);
        var scaleFactor = new Vector3(1, legs.unfoldScaleCurve.Evaluate(legs.unfoldLegsAnimationTime), 1);
        // The stretch target scales the leg by current over rest distance. For example, with rest
        // length 1, the foot 1.5 away and unfolded Y scale 1, full weights give a Y factor of 1.5.
        scaleFactor.y = Mathf.Lerp(scaleFactor.y, _unfoldedLocalScale.y / _legDistance * afterLegDistance, legs.unfoldedLegsWeight * legs.movingWeight);
        legTransform.localScale = Vector3.Scale(_unfoldedLocalScale, scaleFactor);

        // Pins the foot end to its stored world position so it stays planted while the body moves.
        _legEnd.position = _legPosition;

        if (!_stepLeg)
        {
            if (magicObject.locomotion.CanWalk())
            {
                // A step starts when it is this leg's turn and the speed-based cooldown since the
                // last footstep has passed, or, whatever the turn, when the foot is
                // over-stretched.
                if ((Time.time - legs.lastFootstepTime > legs.legStepCooldownBasedOnSpeedCurve.Evaluate(magicObject.locomotion.speed)
                     && legs.lastFootstepLeg == index) || afterLegDistance > _legDistance * 1.8f)
                {
                    _stepLeg = true;
                    _stepTime = 0;
                    _stepStartPosition = _legPosition;
                    legs.lastFootstepTime = Time.time;
                    // The turn advances one past its current holder and wraps to 0 after the last
                    // leg, so a forced step out of turn still moves it on.
                    legs.lastFootstepLeg = (legs.lastFootstepLeg + 1) % legs.legs.Length;
                }
            }
        }
        else
        {
            var currentMagicObjectPos = magicObject.transform.position;
            var targetTheoreticalPosition = magicObject.transform.TransformPoint(_legOriginalLocalPosition);
            var stepDiff = targetTheoreticalPosition - _legPosition;
            // Rotates the horizontal gap to the home point by 90 degrees about Y, and 0.9 of it is
            // subtracted to offset the landing spot sideways.
            var diffRotated = new Vector3(stepDiff.z, stepDiff.y, -stepDiff.x);
            targetTheoreticalPosition -= diffRotated * .9f;
            targetTheoreticalPosition = Vector3.Slerp(_stepStartPosition, targetTheoreticalPosition, legs.legStepCurve.Evaluate(_stepTime));
            _legPosition = targetTheoreticalPosition;
            var relativePosition = _legPosition - currentMagicObjectPos;
            relativePosition.y = 0;
            // Flattens the foot's offset from the body and keeps it at least 0.6 units out
            // horizontally; its height then comes from the original foot height plus the raise
            // curve.
            _legPosition = currentMagicObjectPos + relativePosition.normalized * Mathf.Max(0.6f, relativePosition.magnitude);
            _legPosition.y = _legOriginalPosition.y + legs.legStepRaiseCurve.Evaluate(_stepTime);

            if (_stepTime > 1)
            {
                _stepLeg = false;
                if(legs.areLegsUnfolded)
                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_footstepEffect);
            }

            // Example: a 0.25 second duration at the current speed advances the step by 4 per
            // second, so the step ends after about a quarter second.
            _stepTime += Time.deltaTime / legs.legStepDurationBasedOnSpeedCurve.Evaluate(magicObject.locomotion.speed);
        }
    }

    private void ShadowTick()
    {
        var floorY = RootBehaviour<Game>.Instance.topFloor.tableTransform.position.y;
        var legEndAfterPos = legTransform.TransformPoint(_legEndLocalToLegPosition);
        // Places the shadow point 40 percent of the way from leg root to foot. Mathf.Lerp clamps
        // compression to 0 to 1, so only positive compression pulls it in; for example, 0.5 gives
        // 0.3.
        legEndAfterPos = Vector3.Lerp(legTransform.position, legEndAfterPos, .4f + Mathf.Lerp(.0f, -.2f, compressedExtraFactor));
        legEndAfterPos.y = floorY;
        legShadowPivot.position = legEndAfterPos;
        // A shadow is created only while the legs are unfolded. It is dropped without being
        // destroyed if its target has changed, destroyed with an animation once the legs fold, and
        // otherwise turned to follow the leg horizontally.
        if (_shadow == null)
        {
            if (legs.areLegsUnfolded)
            {
                _shadow = ShadowManager.DoShadowFor(legShadowPivot.gameObject, new Vector3(.5f, .01f, 1.0f), .01f, ShadowShapeEnum.None);
                _shadow.LockShadowPlane(floorY);
            }
        }
        else if (_shadow.target != legShadowPivot.gameObject)
        {
            _shadow = null;
        }
        else if (!legs.areLegsUnfolded)
        {
            _shadow.DestroyWithAnimation();
            _shadow = null;
        }
        else
        {
            var forward = legTransform.up;
            forward.y = 0;
            _shadow.transform.forward = forward;
        }
    }
}

[Serializable]
public class TopFloorTeaMachineLegs : TopFloorMagicObjectSubComponent<TopFloorTeaMachine>
{
    [Header("References")]
    public TopFloorTeaMachineLeg[] legs;

    [Header("Leg unfolding")]
    public AnimationCurve unfoldRotationCurve;
    public AnimationCurve unfoldScaleCurve;
    public AnimationCurve unfoldRaiseOffsetCurve;
    private float _unfoldRotationDuration;

    [Header("Leg stepping")]
    public AnimationCurve legStepRaiseCurve;
    public AnimationCurve legStepCurve;
    public AnimationCurve legStepDurationBasedOnSpeedCurve;
    public AnimationCurve legStepCooldownBasedOnSpeedCurve;
    [NonSerialized] public float lastFootstepTime;
    [NonSerialized] public int lastFootstepLeg;

    [Header("Body stepping")]
    public AnimationCurve bodyBobbingCurve;
    public float bodyBobbingLowPoint;
    public AnimationCurve bodyBobbingRotationCurve;
    public AnimationCurve bodyBobbingDurationBasedOnSpeedCurve;
    private float _bobbingTime;
    private bool _isBodyLowPoint;
    private float _bodyBobingCurveDuration;

    [NonSerialized] public bool areLegsUnfolded;
    [NonSerialized] public float unfoldLegsAnimationTime;
    [NonSerialized] public float unfoldedLegsWeight;
    [NonSerialized] public float movingWeight;

    private Vector3 _floorPivotOriginalLocalPosition;

    public override void Init()
    {
        base.Init();
        for (var i = 0; i < legs.Length; i++)
        {
            master.InitPublicSubComponent(ref legs[i]);
            legs[i].legs = this;
            legs[i].index = i;
        }
    }

    public override void Setup()
    {
        base.Setup();
        _unfoldRotationDuration = unfoldRotationCurve.Duration();
        _floorPivotOriginalLocalPosition = magicObject.floorPivotTransform.localPosition;
        _bodyBobingCurveDuration = bodyBobbingCurve.Duration();
    }

    public override void Tick()
    {
        // Example: speed 0.05 gives a weight of 0.5, and any speed of 0.1 or more gives 1.
        movingWeight = Mathf.Min(magicObject.locomotion.speed / 0.1f, 1.0f);
        // Moves one second of curve time per second toward the full unfold duration or toward 0,
        // so toggling mid-animation reverses from the current point.
        unfoldLegsAnimationTime = Mathf.MoveTowards(unfoldLegsAnimationTime, areLegsUnfolded ? _unfoldRotationDuration : 0, Time.deltaTime);
        unfoldedLegsWeight = unfoldLegsAnimationTime / _unfoldRotationDuration;

        var newLocalPosition = _floorPivotOriginalLocalPosition;
        newLocalPosition.y += unfoldRaiseOffsetCurve.Evaluate(unfoldLegsAnimationTime);
        newLocalPosition.y += bodyBobbingCurve.Evaluate(_bobbingTime) * unfoldedLegsWeight * magicObject.locomotion.speed * movingWeight;

        var lastBobbingTime = _bobbingTime;
        _bobbingTime += Time.deltaTime / bodyBobbingDurationBasedOnSpeedCurve.Evaluate(magicObject.locomotion.speed);

        // True only on the frame where the bobbing phase, taken modulo the curve length, crosses
        // bodyBobbingLowPoint upward. For example, with length 1 and low point 0.5, going from
        // 2.48 to 2.52 compares 0.48 with 0.52.
        _isBodyLowPoint = lastBobbingTime % _bodyBobingCurveDuration < bodyBobbingLowPoint && _bobbingTime % _bodyBobingCurveDuration > bodyBobbingLowPoint;

        magicObject.floorPivotTransform.localPosition = newLocalPosition;
        magicObject.floorPivotTransform.localRotation = Quaternion.Euler(0,0,bodyBobbingRotationCurve.Evaluate(_bobbingTime) * unfoldedLegsWeight * movingWeight);
    }

    public bool IsAtLowPoint()
    {
        return _isBodyLowPoint && areLegsUnfolded && movingWeight > 0;
    }

    public void ToggleUnfoldLegs()
    {
        areLegsUnfolded = !areLegsUnfolded;
    }
}
