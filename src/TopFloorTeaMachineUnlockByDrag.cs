/*
 * Unlock puzzle for the tea machine's inside sections. Rotating one section also rotates others,
 * chained through a shuffled order and per-step multipliers. Each LateTick reopens pupils on pairs
 * of sections whose forward directions are nearly parallel, keeps per-section aligned time, and
 * runs a solve timer with rising audio while exactly three visible sections have stayed aligned.
 * Once that timer passes _solveTimeDuration the stage completes. Setup fills _sections and
 * _affectanceList, so it must run before LateTick or ApplyRotation.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class TopFloorTeaMachineUnlockByDrag : TopFloorTeaMachineSequenciableSubComponent
{
    [Header("Configuration")]
    public float draggingSensibility = 10;
    
    /// <summary>
    /// Indexed by step position in ApplyRotation, not by section index.
    /// </summary>
    private float[] _angleMultipliers = new float[] {1.5f, 4.123f, 0.5f};
    /// <summary>
    /// Seconds the three-section alignment must hold to solve the puzzle.
    /// </summary>
    private float _solveTimeDuration = 1.5F;
    
    [NonSerialized][Header("Segments")]
    private int[] _affectanceList;
    
    [NonSerialized]
    private TopFloorTeaMachineSection[] _sections;

    [NonSerialized]
    public Vector2AnimationCurve eyeCompactnessScaleCurve;
    [NonSerialized]
    public Vector2AnimationCurve eyeCompactnessSectionHeadScaleAtMaxCompactnessCurve;
    [NonSerialized]
    public Vector2AnimationCurve eyeCompactnessExtraScaleCurve;
    [NonSerialized]
    public AnimationCurve eyeCompactnessSectionOffsetScaleCurve;

    [NonSerialized]
    public float extraScaleWeight;
    private bool _applyExtraScale;
    private float _solvedTime;

    private SASource _alignedIndicationLoopSource;

    public override void Setup()
    {
        base.Setup();
        
        _sections = teaMachine.insides.insideSections;
        
        _affectanceList = Utils.PopulateIndexArray(_sections.Length);
        // Shuffling sets the order in which ApplyRotation passes a drag on to other sections.
        Utils.ShuffleArray(_affectanceList);        
    }

    public override void LateTick()
    {
        // Moves at 10 units per second, so a full switch takes 0.1 s; it runs before the
        // completion return, so it keeps updating afterward.
        extraScaleWeight = Mathf.MoveTowards(extraScaleWeight, _applyExtraScale ? 1 : 0, Time.deltaTime * 10);
        
        // After completion, the pupil and alignment values set in OnCompleted are left untouched.
        if (state == TopFloorSequenceState.Completed) return;
        
        // Pupils are cleared every frame and recomputed from the current orientations.
        for (int i = 0; i < _sections.Length; i++)
        {
            _sections[i].isPupilOpen = false;
        }

        float pickThreshold = .8f;
        for (int i = 0; i < _sections.Length; i++)
        {
            TopFloorTeaMachineSection targetSection = _sections[i];
            Vector3 forward = targetSection.mainPivot.forward;
            // Sections whose forward has an x component of magnitude 0.8 or more are excluded,
            // both as a candidate here and as a partner below.
            if (Mathf.Abs(forward.x) >= pickThreshold)
            {
                continue;
            }

            for (int j = 0; j < _sections.Length; j++)
            {
                if (i != j)
                {
                    TopFloorTeaMachineSection section = _sections[j];
                    Vector3 forwardAll = section.mainPivot.forward;
                    if (Mathf.Abs(forwardAll.x) < pickThreshold)
                    {
                        float dot = Mathf.Abs(Vector3.Dot(forward, forwardAll));
                        // An absolute dot product above 0.7 means the two forwards are within
                        // about 45.6 degrees of parallel or antiparallel; both sections of such a
                        // pair get open pupils.
                        if (dot > 0.7f)
                        {
                            targetSection.isPupilOpen = true;
                            section.isPupilOpen = true;
                        }
                    }
                }
            }
        }


        int alignedEyes = 0;
        for (int i = 0; i < _sections.Length; i++)
        {
            TopFloorTeaMachineSection section = _sections[i];
            // Aligned time accumulates only while a section is open and visible and drops to zero
            // the moment either fails; a section counts after half a second.
            if (section.isPupilOpen && section.IsVisible())
            {
                section.alignedTime += Time.deltaTime;
            }
            else
            {
                section.alignedTime = 0;
            }

            if (section.alignedTime > 0.5f)
            {
                alignedEyes++;
            }
        }

        // The count must be exactly three. With four sections held aligned the condition fails and
        // the solve timer resets.
        if (alignedEyes == 3)
        {
            // The start sound plays only on the first frame of a solve attempt, while the timer is
            // still zero.
            if (_solvedTime == 0 && IsCompleted() == false)
            {
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.alignedSegments_indicationStartEffect);
            }
            
            _solvedTime += Time.deltaTime;

            float solved = _solvedTime / _solveTimeDuration;
            float volume = 0;
            // Pitch climbs from 0.5 to 2 across the solve window; at 0.75 s, solved is 0.5 and the
            // pitch is 1.25. The last PlayLoop argument blends between ComputeNotePitch(0) and
            // ComputeNotePitch(8) in the same way.
            float pitch = Mathf.Lerp(0.5f, 2, solved);
            float toneIndex = Mathf.Lerp(Utils.ComputeNotePitch(0), Utils.ComputeNotePitch(8), solved);
            if (_solvedTime > _solveTimeDuration)
            {
                // After this frame the state is Completed, so later LateTicks return early and the
                // loop is no longer requested.
                SetState(TopFloorSequenceState.Completed);
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.alignedIndicationEndEffect, pitch: Utils.ComputeNotePitch(-5));
            }
            else
            {
                _alignedIndicationLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.teaMachine.alignedSegments_indicationLoopEffect, _alignedIndicationLoopSource, volume, pitch, toneIndex);
            }
        }
        else
        {
            // The end sound marks an alignment that broke partway through a solve, before
            // completion.
            if (_solvedTime > 0 && IsCompleted() == false)
            {
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.alignedSegments_indicationEndEffect);
            }
            
            _solvedTime = 0;
        }
    }

    public bool IsTransitioningIntoPumping()
    {
        // Also true while the solve timer is running, so callers can react before the stage
        // actually completes.
        return IsCompleted() || _solvedTime > 0;
    }

    public override void OnActivated()
    {
        ParticleSystem ps = Game.Instance.topFloor.particlesHub.teaMachineParticles.teaMachineLockedEyeIntoPlaceParticles;
        
        ParticleSystem.MainModule main = ps.main;
        // playOnAwake is turned off before activation, so enabling the GameObject does not start
        // the particles by itself.
        main.playOnAwake = false;

        ps.gameObject.SetActive(true);
    }

    public float GetNormalizedSolvingTime()
    {
        return _solvedTime / _solveTimeDuration;
    }

    public override void OnCompleted()
    {
        foreach (TopFloorTeaMachineSection section in _sections)
        {
            section.isPupilOpen = true;
            section.alignedTime = 1;
        }
        
        ParticleSystem ps = Game.Instance.topFloor.particlesHub.teaMachineParticles.teaMachineLockedEyeIntoPlaceParticles;
        ParticleSystem.MainModule main = ps.main;
        // With stopAction set to Disable, the GameObject is deactivated once the stopped particles
        // finish.
        main.stopAction = ParticleSystemStopAction.Disable;
        ps.Stop();
    }

    /// <summary>
    /// Returns the first other section with an open pupil, in array order, and falls back to the
    /// given section when there is none.
    /// </summary>
    public TopFloorTeaMachineSection GetAlignedSection(TopFloorTeaMachineSection section)
    {
        for (int i = 0; i < _sections.Length; i++)
        {
            TopFloorTeaMachineSection otherSection = _sections[i];
            if (otherSection != section && otherSection.isPupilOpen)
            {
                return otherSection;
            }
        }

        return section;
    }

    /// <summary>
    /// The rotation compounds at each step, with the sign flipping each time. A drag of 10 with
    /// multipliers 1.5 and 4.123 applies -15 to the first section in shuffled order and 61.845 to
    /// the second. The walk stops at the dragged section, so only sections before it in the order
    /// are moved; if it comes first, none are.
    /// </summary>
    public void ApplyRotation(float rotation, TopFloorTeaMachineSection section)
    {
        for (int i = 0; i < _affectanceList.Length; i++)
        {
            rotation *= -_angleMultipliers[i];
            int index = _affectanceList[i];
            if(index != section.index)
            {
                TopFloorTeaMachineSection targetSection = _sections[index];
                targetSection.ApplyExtraRotation(rotation);
            }
            else
            {
                break;
            }
        }
    }

    public void SetExtraScale(bool extraScale)
    {
        _applyExtraScale = extraScale;
    }

    /// <summary>
    /// Only the solve timer is reset here.
    /// </summary>
    public override void OnResetMagicObject()
    {
        _solvedTime = 0;
    }
}
