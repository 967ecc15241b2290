/*
 * Stage in which tea glasses are placed on plates. Activation tells the plate manager to wait for
 * objects, and ActiveTick completes the stage as soon as the plate manager reports the plates
 * ready. Separately, Tick plays the head celebration once the machine has almost stopped moving
 * and closes the machine when that animation ends. This runs while the state is not None and
 * happens at most once until the next activation or reset. On completion the glasses stop being
 * movable.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorTeaMachineTeaGlassesOnPlates : TopFloorTeaMachineSequenciableSubComponent
{
    [Header("Head Animations")]
    public AnimationCurve headCelebrationOffsetCurve;
    public AnimationCurve headCelebrationEyeGroupRotationCurve;

    private bool _hasClosedMachine;
    private bool _arePlatesReady;
    private TopFloorPlateManager _plateManager;
    private TopFloorGlassManager _glassManager;
    
    public override void Setup()
    {
        _plateManager = Game.Instance.topFloor.plateManager;
        _glassManager = Game.Instance.topFloor.glassManager;

        teaMachine.head.headCelebrationOffsetCurve = headCelebrationOffsetCurve;
        teaMachine.head.headCelebrationEyeGroupRotationCurve = headCelebrationEyeGroupRotationCurve;
    }

    public override void OnActivated()
    {
        _plateManager.SetWaitingForObjects(true);
        _arePlatesReady = false;
        _hasClosedMachine = false;
    }

    public override void OnCompleted()
    {
        _glassManager.SetGlassesMoveble(false);

        // If completion arrived while the plate manager had not reported ready, the glass manager
        // is told to put the glasses on the plates directly.
        if (!_arePlatesReady)
        {
            Game.Instance.topFloor.glassManager.PutGlassesOnPlates();
            _arePlatesReady = true;
        }
    }

    public override void Tick()
    {
        base.Tick();
        
        if (_hasClosedMachine == false && state != TopFloorSequenceState.None)
        {
            // The celebration starts once locomotion speed drops below 0.1; StartCelebration is
            // called on every frame that this holds.
            if (teaMachine.locomotion.speed < 0.1f)
            {
                teaMachine.head.StartCelebration();
            }
            if (teaMachine.head.celebrationAnimationNormalizedTime >= 1)
            {
                // A normalized time of 1 means the celebration has ended, and that is what
                // triggers the close.
                CloseTeaMachine();
            }
        }
    }    
    
    public override void ActiveTick()
    {
        if (_plateManager.ArePlatesReady())
        {
            _arePlatesReady = true;
            SetState(TopFloorSequenceState.Completed);
        }
        else
        {
            _arePlatesReady = false;
        }
    }

    private void CloseTeaMachine()
    {
        // The guard makes closing happen once; the flag is cleared only by OnActivated and
        // OnResetMagicObject.
        if (!_hasClosedMachine)
        {
            _hasClosedMachine = true;
            // Resting target 0, maximum compression 1 and high damping with no damping distance
            // let the open mechanism collapse fully instead of resting partly open.
            teaMachine.open.openNonInteractedTarget = 0;
            teaMachine.open.openToTarget = 100;
            teaMachine.open.openDamping = 100;
            teaMachine.open.openDampingDistance = 0;
            teaMachine.open.SetMaxCompression(1);
            teaMachine.open.CloseTeaMachineCompletely();
            teaMachine.head.ToggleHead();
            teaMachine.legs.ToggleUnfoldLegs();

            teaMachine.bouncyBall.HideBall();
        }
    }

    public override void OnResetMagicObject()
    {
        base.OnResetMagicObject();
        
        _plateManager.SetWaitingForObjects(false);
        _arePlatesReady = false;
        _hasClosedMachine = false;
    }

    /// <summary>
    /// The machine cannot be opened while this stage is current, which
    /// TopFloorTeaMachine.CanOpenTeaMachine relies on.
    /// </summary>
    public override bool CanOpenTeaMachine()
    {
        return false;
    }
}
