/*
 * Top-level tea machine object that holds the scene transforms, the body components and one field
 * per sequence stage. Init runs the base setup and then registers every component and stage as a
 * subcomponent. Touches are accepted only until the pouring stage reports completion.
 * CanOpenTeaMachine asks whichever entry of the inherited _sequence list is current. When all
 * sequences finish, the unlock stage's extra scale is switched off and the head is reset.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class TopFloorTeaMachine : TopFloorMagicObject
{
    [Header("Refs")] 
    public Transform topSemisphereTransform;
    public Transform bottomSemisphereTransform;
    public Transform floorPivotTransform;
    public Transform insideMask;
    
    [Header("Components")]
    public TopFloorTeaMachineBouncryBall bouncyBall;
    public TopFloorTeaMachineInsideSections insides;
    public TopFloorTeaMachineLegs legs;
    public TopFloorTeaMachineHead head;
    public TopFloorTeaMachineLocomotion locomotion;

    [Header("Sequence")]
    public TopFloorTeaMachineOpen open;
    public TopFloorTeaMachineUnlockByDrag unlockByDragSequence;
    public TopFloorTeaMachinePumping pumpingSequence;
    public TopFloorTeaMachinePouringTea pouringTeaSequence;
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old name "drinkingTeaSequence" loading
    /// into this field.
    /// </summary>
    [FormerlySerializedAs("drinkingTeaSequence")] public TopFloorTeaMachineTeaGlassesOnPlates puttingGlassesOnPlatesSequence;
    public TopFloorTeaMachineEndingSequence endingSequence;
    
    [Header("Debug")]
    public TeaSequence startingSequence;

    [NonSerialized]
    public Vector3 insideMaskOriginalScale;
    [NonSerialized]
    public Vector3 insideMaskTightScale;

    public enum TeaSequence
    {
        None,
        Open,
        Unlock,
        Pumping,
        PouringTea,
        PuttingGlassesOnPlates,
        EndingSequence,
    }

    public override void Init()
    {
        base.Init();

        this.InitSubComponent(ref insides);
        this.InitSubComponent(ref open);
        this.InitSubComponent(ref unlockByDragSequence);
        this.InitSubComponent(ref pumpingSequence);
        this.InitSubComponent(ref pouringTeaSequence);
        this.InitSubComponent(ref puttingGlassesOnPlatesSequence);
        this.InitSubComponent(ref endingSequence);
        this.InitSubComponent(ref bouncyBall);
        this.InitSubComponent(ref legs);
        this.InitSubComponent(ref locomotion);
        this.InitSubComponent(ref head);
    }

    /// <summary>
    /// Depends only on the pouring stage, not on which stage is current, so touches stay refused in
    /// every later stage.
    /// </summary>
    public override bool CanReceiveTouches()
    {
        return !pouringTeaSequence.IsCompleted();
    }
    
    public override void OnFinishAllSequences()
    {
        base.OnFinishAllSequences();
        
        unlockByDragSequence.SetExtraScale(false);
        head.Reset();
    }

    public override void OnShowMagicObject()
    {
        base.OnShowMagicObject();
        
        bouncyBall.OnShowMagicObject();

        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.opening_appearEffect);
    }
    
    /// <summary>
    /// The current sequence decides; the glasses-on-plates stage always answers false.
    /// </summary>
    public bool CanOpenTeaMachine()
    {
        int index = GetCurrentSequenceIndex();
        return _sequence[index].CanOpenTeaMachine();
    }
}
