/*
 * Pumping stage, where the player pumps by pulling the machine's open mechanism between nearly
 * zero and nearly full compression. Setup hands this stage's curves to the head and the unlock
 * stage. Tick lays the inside sections out between the two hemispheres whenever the state is not
 * None. ActiveTick counts half-strokes into _pumpingTime, drives head pressure and a spilling loop
 * from that fraction, and completes the stage once _pumpingTime exceeds totalPumpingTime.
 * OnActivated reconfigures the open mechanism and raises the top section, and OnCompleted restores
 * that section.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorTeaMachinePumping : TopFloorTeaMachineSequenciableSubComponent
{
    [Header("Configuration")]
    public float totalPumpingTime = 0.5f;
    
    [Header("Opening movement config")] 
    public AnimationCurve openCurve;
    public float openToTarget = 200;
    public float openDamping = 20;
    public float openDefaultLevel = 2.7f;

    [Header("Inside sections Visuals")] 
    public Vector2AnimationCurve normalizedCompactnessToSectionScaleCurve;
    public Vector2AnimationCurve compactnessSectionHeadScaleCurve;
    public Vector2AnimationCurve compactnessSectionHeadScaleAtMaxCompactnessCurve;
    public AnimationCurve perSectionOffsetCompactnessSectionHeadScaleCurve;

    [Header("Head visuals")]
    public AnimationCurve headOffsetDueToPumpLevelCurve;
    public AnimationCurve headOffsetFactorDueToCompressionLevelCurve;
    public AnimationCurve headVibrationDueToPumpLevelCurve;
    public AnimationCurve headVibrationLoopCurve;
    public AnimationCurve particlesDueToPumpLevelCurve;

    private float _pumpingTime;
    private Vector3 _prevTopPosition;
    private SASource _teaTopSpillingOutLoopSource;

    [NonSerialized]
    public float pumpingWeight;
    
    [NonSerialized]
    private TopFloorTeaMachineInsideSections _insides;
    private float _pumpCompressionTarget;
    private float _prevCompression;
    private float _originalRelativePositionTop;

    public override void Setup()
    {
        teaMachine.head.headVibrationDueToPressureCurve = headVibrationDueToPumpLevelCurve;
        teaMachine.head.headVibrationLoopCurve = headVibrationLoopCurve;
        teaMachine.head.headOffsetDueToPressureCurve = headOffsetDueToPumpLevelCurve;
        teaMachine.head.headOffsetDueToCompressionCurve = headOffsetFactorDueToCompressionLevelCurve;
        teaMachine.head.pressureParticlesCurve = particlesDueToPumpLevelCurve;

        teaMachine.unlockByDragSequence.eyeCompactnessScaleCurve = compactnessSectionHeadScaleCurve;
        teaMachine.unlockByDragSequence.eyeCompactnessSectionHeadScaleAtMaxCompactnessCurve = compactnessSectionHeadScaleAtMaxCompactnessCurve;
        teaMachine.unlockByDragSequence.eyeCompactnessSectionOffsetScaleCurve = perSectionOffsetCompactnessSectionHeadScaleCurve;

        _insides = teaMachine.insides;
    }

    public override void Tick()
    {
        // Eases toward 1 while Active and toward 0 otherwise, before the None early return, so the
        // weight still decays after the stage ends.
        pumpingWeight = Mathf.Lerp(pumpingWeight, state == TopFloorSequenceState.Active ? 1 : 0, Time.deltaTime * 10);
        if (state == TopFloorSequenceState.None)
            return;

        float normalizedCompression = teaMachine.open.normalizedCompression;
        Vector3 topPosition = teaMachine.topSemisphereTransform.position;
        Vector3 bottomPosition = teaMachine.bottomSemisphereTransform.position;
        for (int i = 0; i < _insides.insideSections.Length; i++)
        {
            TopFloorTeaMachineSection section = _insides.insideSections[i];
            // Each section sits at its relativePosition along the line from the bottom to the top
            // hemisphere (0 = bottom, 1 = top).
            Vector3 positionInside = Vector3.Lerp(bottomPosition, topPosition, section.relativePosition);
            positionInside = teaMachine.topSemisphereTransform.InverseTransformPoint(positionInside);

            // A lerp factor of 1 returns positionInside, so the section is placed there outright
            // each frame.
            section.mainPivot.localPosition = Vector3.Lerp(section.mainPivot.localPosition, positionInside, 1);
            Vector3 scale = normalizedCompactnessToSectionScaleCurve.Evaluate(normalizedCompression);
            // z is copied from x so those two axes get the same offset, which is added to the
            // original scale rather than multiplied.
            scale.z = scale.x;
            section.mainPivot.localScale = section.originalLocalScale + scale;
        }
    }

    public override void ActiveTick()
    {
        Vector3 topPosition = teaMachine.topSemisphereTransform.position;
        if (teaMachine.open.IsPulling())
        {
            float normalizedCompression = teaMachine.open.normalizedCompression;

            // _pumpCompressionTarget acts as a phase flag: at 0 it waits for compression to fall
            // to 0.01 or below, at 1 it waits for 0.99 or above. Comparing with _prevCompression
            // counts each crossing only once.
            if (_pumpCompressionTarget == 0)
            {
                if (_prevCompression > 0.01f && normalizedCompression <= 0.01f)
                {
                    _pumpCompressionTarget = 1f;

                    ParticleSystem particles = Game.Instance.topFloor.particlesHub.teaMachineParticles.pumpingTopParticles;
                    particles.transform.position = teaMachine.topSemisphereTransform.position;
                    particles.gameObject.SetActive(true);

                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pumping_pumpingUpEffect);
                    
                    // With the default budget of 0.5, each half-stroke adds 0.05.
                    _pumpingTime += totalPumpingTime / 10;
                }
            }
            else
            {
                if (_prevCompression < 0.99f && normalizedCompression >= 0.99f)
                {
                    _pumpCompressionTarget = 0;
                    _pumpingTime += totalPumpingTime / 10;

                    ParticleSystem particles = Game.Instance.topFloor.particlesHub.teaMachineParticles.pumpingBottomParticles;
                    particles.transform.position = teaMachine.bottomSemisphereTransform.position;
                    particles.gameObject.SetActive(true);

                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pumping_pumpingDownEffect);
                    
                    // The fraction is clamped by Lerp and truncated to a note from 1 to 5. With
                    // 0.2 of the budget filled, 1.8 truncates to note 1; a full budget gives note
                    // 5, so the feedback pitch rises step by step.
                    int noteIndex = (int)Mathf.Lerp(1, 5, _pumpingTime / totalPumpingTime);
                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pumping_pumpPositiveFeedbackEffect, pitch: Utils.ComputeNotePitch(noteIndex));
                }
            }

            // Updated only while pulling, so letting go does not reset the stroke detection.
            _prevCompression = normalizedCompression;
        }
        _prevTopPosition = topPosition;

        // The check is strictly greater, so in exact arithmetic ten half-strokes that reach the
        // budget exactly are not enough and an eleventh is needed.
        if (_pumpingTime > totalPumpingTime)
        {
            SetState(TopFloorSequenceState.Completed);
        }

        // Clamped fill fraction; for example, 0.25 of a 0.5 budget gives 0.5 head pressure.
        float weight = Mathf.Lerp(0, 1, _pumpingTime / totalPumpingTime);

        teaMachine.head.pressureWeight = weight;
        // The spilling loop is only requested above 0.1 fill and plays at a volume equal to the
        // weight. The returned source is kept so the next frame's call gets the same loop back.
        if (weight > 0.1f)
        {
            float volume = Mathf.Lerp(0, 1, weight);
            _teaTopSpillingOutLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.teaMachine.pumping_teaSpillingLoop, _teaTopSpillingOutLoopSource, 0, volume);
        }
    }

    public override void OnActivated()
    {
        teaMachine.legs.ToggleUnfoldLegs();
        teaMachine.bouncyBall.SetBallStifness(true);
        teaMachine.bouncyBall.SetShapeType(TopFloorTeaMachineBouncryBall.ShapeType.Handle);

        // The open mechanism gets this stage's curves, damping and resting level and has popping
        // turned off. These values stay set until a later stage overrides them.
        teaMachine.open.SetMaxCompression(0.45f);
        teaMachine.open.SetEnablePoping(false);
        teaMachine.open.openDamping = openDamping; 
        teaMachine.open.openToTarget = openToTarget;
        teaMachine.open.openCurve = openCurve;
        teaMachine.open.openNonInteractedTarget = openDefaultLevel;
        teaMachine.open.openDampingDistance = 0.5F;

        // The top section's position is saved so OnCompleted can restore it, and it is lowered to
        // 0.8 for the pumping visuals.
        _originalRelativePositionTop = teaMachine.insides.insideSections[0].relativePosition;
        teaMachine.insides.insideSections[0].relativePosition = 0.8f;
        teaMachine.open.AddTouchOffset(Vector3.down * 5, 0.1f);

        // The stroke budget starts empty on each activation.
        _pumpingTime = 0;
        
        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pumping_appearEffect);
    }

    public override void OnCompleted()
    {
        teaMachine.insides.insideSections[0].relativePosition = _originalRelativePositionTop;
        teaMachine.open.ReleaseTouches();
    }
}
