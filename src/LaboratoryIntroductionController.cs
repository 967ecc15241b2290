/*
 * Runs the laboratory's opening sequence. A countdown makes the monster wave once. After
 * DoIntroduction is called, the sequence waits for the camera pan to finish. It then plays each
 * ingredient container's intro in order, as an animation curve passes evenly spaced thresholds.
 */
using UnityEngine;
using System;

[Serializable]
public class LaboratoryIntroductionController : SubComponent
{
    [Header("Refs")]
    public LabBaseIngredientContainer[] containers;
    private CameraTargetController _cameraTargetController;

    [Header("Config")]
    public float triggerWaveTimer = 1f;
    public AnimationCurve animationTriggerCurve;

    /// <summary>
    /// Never reset, so the container sequence runs once per instance.
    /// </summary>
    private int _containerTriggerIndex;
    private float _introductionAnimationTime = -1f;
    private float _triggerWaveTimer;
    private State _state;

    public override void Setup()
    {
        base.Setup();
        _cameraTargetController = Game.Instance.laboratoryRoom.labCCameraTargetController;
        _triggerWaveTimer = triggerWaveTimer;
    }

    public void DoIntroduction()
    {
        _state = State.WaitingForPanToEnd;
    }

    public override void Tick()
    {
        if (_triggerWaveTimer > 0f)
        {
            // Each frame counts for at most 1/15 s, so a long stall still needs at least 15 frames
            // to use up a 1 s timer.
            _triggerWaveTimer -= Mathf.Min(Time.deltaTime, 0.06666667f);
            if (_triggerWaveTimer <= 0f)
            {
                Game.Instance.laboratoryRoom.labMonster.monsterAnimator.Wave();
            }
        }

        switch (_state)
        {
            case State.WaitingForPanToEnd:
                if (_cameraTargetController.CameraTimeIsOne())
                {
                    _state = State.IntroducingTable;
                    _introductionAnimationTime = 0f;
                }
                break;
            case State.IntroducingTable:
                _introductionAnimationTime += Time.deltaTime;
                float t = animationTriggerCurve.Evaluate(_introductionAnimationTime);
                // Container k fires once the curve value passes k/(n-1). With 4 containers the
                // thresholds are 0, 1/3, 2/3 and 1, so the last one needs a value above 1. At most
                // one container fires per frame.
                if (t > _containerTriggerIndex / (float)(containers.Length - 1))
                {
                    containers[_containerTriggerIndex].PlayIntro();
                    ++_containerTriggerIndex;

                    if (_containerTriggerIndex >= containers.Length)
                    {
                        _state = State.None;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// True from DoIntroduction until the last container has played.
    /// </summary>
    public bool IsDoingTableIntroduction()
    {
        return _state != State.None;
    }

    private enum State
    {
        None,
        WaitingForPanToEnd,
        IntroducingTable
    }
}
