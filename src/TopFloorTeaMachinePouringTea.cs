/*
 * Runs the tea pouring sequence as a timed script. After activation, ActiveTick accumulates time
 * and CheckStates fires each step (throw glasses, compact the shape, toggle the head, look at a
 * glass, walk, pour) once its configured time passes. Each step has its own flag so it runs once
 * per activation, and ResetStateBools clears them. While glasses remain unfilled it loops the
 * pouring sound and steers the machine in a circle around its start. Once all are filled, or
 * whenever the sequence completes, OnCompleted runs any steps not yet done, sends the machine home
 * and fills every glass.
 */
using UnityEngine;

[System.Serializable]
public class TopFloorTeaMachinePouringTea : TopFloorTeaMachineSequenciableSubComponent
{
    #region Inspector Serialized Fields

    [Header("Animation")]
    public AnimationCurve pouringTeaRotationCurve;
    public AnimationCurve startPouringTeaFadeInCurve;
    public AnimationCurve openIdleCurve;

    [Header("Intro sequence configuration")]
    public float throwGlassesTime;
    public float compactMachineTime;
    public float toggleHeadTime;
    public float lookAtGlasstime;
    public float startWalkingTime;
    public float startPouringTime;
    public float startRotatingHeadTime;

    bool _hasThrownGlasses = false;
    bool _hasCompactedShape = false;
    bool _hasToggledHead = false;
    bool _isLookingAtGlass = false;
    bool _hasWalked = false;
    bool _hasPouredTea = false;

    [Header("Walking Start")]
    public AnimationCurve walkStartCurve;

    Vector3 _walkTarget;

    [Header("Opening movement config")]
    public AnimationCurve openCurve;

    public float openToTarget = 200.0f;
    public float openDamping = 20.0f;

    public float openDefaultLevel = 0.5f; // This is since the most interesting part happens when it's wobbling about it's mid point

    float _originalRelativePositionTop;
    float _originalRelativePositionMid;
    float _originalRelativePositionBot;

    [Header("Extra compression")]
    public Vector2AnimationCurve headExtraScaleDueToCompressionCurve;

    #endregion
    /// <summary>
    /// Compression limit handed to the opening component while pouring, which keeps the top from
    /// sinking to its closed height.
    /// </summary>
    const float MAX_PURING_COMPRESION_RATE = 0.78f;

    // Private
    Vector3 _originalPosition;

    /// <summary>
    /// Stays -1 until Walk starts the walk animation clock.
    /// </summary>
    float _walkAnimationTime = -1f;

    TopFloorGlassManager _glassManager;

    float _activeTime;

    // Active
    float _walkTargetTime = 0;
    /// <summary>
    /// Angle in degrees at which the circling walk starts around the original position.
    /// </summary>
    public float angleStart = 90f;

    SASource _pouringTeaLoop;

    public override void Setup()
    {
        _originalPosition = magicObject.transform.position;
        teaMachine.head.pouringTeaRotationCurve = pouringTeaRotationCurve;
        teaMachine.head.startPouringTeaFactorCurve = startPouringTeaFadeInCurve;

        teaMachine.unlockByDragSequence.eyeCompactnessExtraScaleCurve = headExtraScaleDueToCompressionCurve;

        _glassManager = RootBehaviour<Game>.Instance.topFloor.glassManager;
        // Head rotation starts this long after pouring begins, never negative; e.g. rotating at 3
        // s and pouring at 2.5 s gives 0.5 s.
        teaMachine.head.startRotationFromPouringTeaDelay = Mathf.Max(0f, startRotatingHeadTime - startPouringTime);
    }

    public override void OnResetMagicObject()
    {
        base.OnResetMagicObject();
        ResetStateBools();
    }

    public override void OnActivated()
    {
        ResetStateBools();
        // Captures the resting positions of sections 0 to 2 so ActiveTick can blend from them.
        _originalRelativePositionTop = teaMachine.insides.insideSections[0].relativePosition;
        _originalRelativePositionMid = teaMachine.insides.insideSections[1].relativePosition;
        _originalRelativePositionBot = teaMachine.insides.insideSections[2].relativePosition;
    }

    public override void OnCompleted()
    {
        // Runs every step not yet done, in script order, with PourTea skipping its start sound, so
        // an early completion still leaves the machine in its pouring form.
        ThrowGlasses();
        CompactShape();
        ToggleHead();
        Walk();
        PourTea(false);
        // Sends the machine back towards its start position and stops the pour.
        teaMachine.locomotion.SetTarget(_originalPosition);
        teaMachine.locomotion.StopWalkingFor(0.5f);
        teaMachine.head.StopPouring();

        // These opening overrides stay in place until the opening component's OnResetMagicObject
        // restores its defaults.
        teaMachine.open.openNonInteractedTarget = 0f;
        teaMachine.open.SetMaxCompression(MAX_PURING_COMPRESION_RATE);
        _glassManager.FillAllGlasses();
        _activeTime = 0;
    }

    void ThrowGlasses()
    {
        if (!_hasThrownGlasses)
        {
            _hasThrownGlasses = true;
            _glassManager.SpawnGlasses();
            _glassManager.SetGlassesMoveble(true);
            RootBehaviour<Game>.Instance.topFloor.travellersManager.ReactionObject();
        }
    }

    void ResetStateBools()
    {
        _hasThrownGlasses = false;
        _hasCompactedShape = false;
        _hasToggledHead = false;
        _isLookingAtGlass = false;
        _hasWalked = false;
        _hasPouredTea = false;
        _walkAnimationTime = -1f;
        _activeTime = 0;
    }


    void CompactShape()
    {
        if (!_hasCompactedShape)
        {
            _hasCompactedShape = true;
            teaMachine.open.SetMaxCompression(MAX_PURING_COMPRESION_RATE);
            teaMachine.unlockByDragSequence.SetExtraScale(true);
            // Retunes the opening spring with this sequence's stiffness, damping, curve and
            // mid-point idle level.
            teaMachine.open.openDamping = openDamping;
            teaMachine.open.openToTarget = openToTarget;
            teaMachine.open.openCurve = openCurve;
            teaMachine.open.openNonInteractedTarget = openDefaultLevel;
            teaMachine.open.openDampingDistance = 0.5f;
            teaMachine.bouncyBall.SetBallStifness(false);
            teaMachine.bouncyBall.SetShapeType(TopFloorTeaMachineBouncryBall.ShapeType.Arrow);
        }
    }

    void ToggleHead()
    {
        if (!_hasToggledHead)
        {
            _hasToggledHead = true;
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_appearEffect);
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_appearTurnEffect);
            teaMachine.head.ToggleHead();
        }
    }

    void LookAtGlass()
    {
        if (!_isLookingAtGlass)
        {
            _isLookingAtGlass = true;
            teaMachine.head.LookAtGlass();
        }
    }

    void Walk()
    {
        if (!_hasWalked)
        {
            _hasWalked = true;
            _walkAnimationTime = 0;
            _walkTargetTime = 0f;
            // The walk starts aimed at a point 1 unit along x and 0.5 along z from the start
            // position.
            _walkTarget = _originalPosition + new Vector3(1f, 0f, 0.5f);
            teaMachine.locomotion.StartWalking();
        }
    }

    void PourTea(bool triggerAudio = true)
    {
        if (!_hasPouredTea)
        {
            _hasPouredTea = true;
            if(triggerAudio)
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_teaPouringStartEffect);

            teaMachine.head.StartPouring();
        }
    }

    void CheckStates(float prevTime, float time)
    {
        // The checks are independent, so one long frame can fire several steps, always in this
        // order.
        if (time >= throwGlassesTime)
        {
            ThrowGlasses();
        }
        if (time >= compactMachineTime)
        {
            CompactShape();
        }
        if (time >= toggleHeadTime)
        {
            ToggleHead();
        }
        if (time >= lookAtGlasstime)
        {
            LookAtGlass();
        }
        if (time >= startWalkingTime)
        {
            Walk();
        }
        if (time >= startPouringTime)
        {
            PourTea();
        }
    }

    public override void ActiveTick()
    {
        float prevTime = _activeTime;
        _activeTime += Time.deltaTime;

        CheckStates(prevTime, _activeTime);

        // Blends the three section positions towards 0.87, 0.55 and 0.1 as compression goes from 0
        // to 1.
        teaMachine.insides.insideSections[0].relativePosition = Mathf.Lerp(_originalRelativePositionTop, 0.87f, teaMachine.open.normalizedCompression);
        teaMachine.insides.insideSections[1].relativePosition = Mathf.Lerp(_originalRelativePositionMid, 0.55f, teaMachine.open.normalizedCompression);
        teaMachine.insides.insideSections[2].relativePosition = Mathf.Lerp(_originalRelativePositionBot, 0.1f, teaMachine.open.normalizedCompression);

        // The idle opening target wobbles around openDefaultLevel by openIdleCurve evaluated at
        // game time.
        teaMachine.open.openNonInteractedTarget = openDefaultLevel + openIdleCurve.Evaluate(Time.time);

        if (!_glassManager.AreAllGlassesFilled())
        {
            if (_hasPouredTea)
            {
                // Pans the loop by a point 2 units ahead along the spout's stream; the returned
                // source is passed back each tick so the same loop keeps playing.
                float pan = AudioManager.GetPan(teaMachine.head.peak.emitStreamTransform.position + teaMachine.head.peak.emitStreamTransform.forward * 2f, RootBehaviour<Game>.Instance.mainCamera);
                _pouringTeaLoop = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_teaPouringLoop, _pouringTeaLoop, pan);
            }

            if (_hasWalked)
            {
                _walkAnimationTime += Time.deltaTime;
                // The circle angle advances at the rate walkStartCurve gives for the elapsed walk
                // time.
                _walkTargetTime += Time.deltaTime * walkStartCurve.Evaluate(_walkAnimationTime);

                Vector3 extraRunningMovement = _originalPosition;
                // Radius ping-pongs between 1 and 1.5 units.
                float distanceScale = 1f + Mathf.PingPong(Time.time * 2f, 0.5f);
                // Point on the circle around the start; e.g. with angleStart 90 and angle 0 it
                // lies 1 to 1.5 units along +z.
                extraRunningMovement += new Vector3(Mathf.Cos(_walkTargetTime + Mathf.Deg2Rad * angleStart), 0f, Mathf.Sin(_walkTargetTime + Mathf.Deg2Rad * angleStart)) * distanceScale;

                // The target moves towards that point by at most walkStartCurve's value per tick
                // instead of jumping to it.
                _walkTarget = Vector3.MoveTowards(_walkTarget, extraRunningMovement, walkStartCurve.Evaluate(_walkAnimationTime));

                teaMachine.locomotion.SetTarget(_walkTarget);
            }
        }
        else
        {
            // With all glasses filled, plays the end sound and completes, which runs OnCompleted.
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_teaPouringEndEffect);
            SetState(TopFloorSequenceState.Completed);
        }
    }
}
