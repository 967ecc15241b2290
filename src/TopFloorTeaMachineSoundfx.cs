/*
 * Asset type, creatable from the Unity Create menu, that holds the tea machine's sound references
 * as one-shot effects and loops grouped by phase. The shown code plays segment_sleepingLoop
 * through AudioManager.PlayLoop and pouring_footstepEffect through AudioManager.PlayEffect, both
 * reached via SceneAudioHub.topFloorAudioHub.teaMachine.
 */
using UnityEngine;

[CreateAssetMenu]
public class TopFloorTeaMachineSoundFx : ScriptableObject
{
    /// <summary>
    /// Sits before the first Header, so it appears ungrouped at the top of the Inspector.
    /// </summary>
    public SALoop general_shapeChangeLoop;

    [Header("Opening")]
    public SAEffect opening_appearEffect;
    public SAEffect opening_touchPressEffect;
    public SAEffect opening_touchReleaseEffect;
        
    /// <summary>
    /// These segment fields have no Header of their own, so they appear under Opening in the
    /// Inspector.
    /// </summary>
    public SAEffect segment_plopEffect;
    public SAEffect segment_bodyHideEffect;
    public SAEffect segment_bodyShowEffect;
    public SAEffect segment_openEyeFromSleepingEffect;
    public SALoop segment_sleepingLoop;
    public SAEffect segment_openEyeDueToAlignmentEffect;
        
    [Header("Eye alignment")]
    public SAEffect crackEffect;
    public SAEffect alignedIndicationEndEffect;

    public SAEffect alignedSegments_indicationStartEffect;
    public SAEffect alignedSegments_indicationEndEffect;
    public SALoop alignedSegments_indicationLoopEffect;

    [Header("Pumping")]
    public SAEffect pumping_appearEffect;
    public SAEffect pumping_touchPressEffect;
    public SAEffect pumping_touchReleaseEffect;
    public SAEffect pumping_pumpingDownEffect;
    public SAEffect pumping_pumpingUpEffect;
    public SAEffect pumping_pumpPositiveFeedbackEffect;
    public SALoop pumping_teaSpillingLoop;

    [Header("Pouring tea")]
    public SAEffect pouring_appearEffect;
    public SAEffect pouring_appearTurnEffect;
    public SAEffect pouring_teaPouringStartEffect;
    public SALoop pouring_teaPouringLoop;
    public SAEffect pouring_teaPouringEndEffect;
    public SAEffect pouring_footstepEffect;

    /// <summary>
    /// These fields also fall under Pouring tea, because the next Header only starts at the eating
    /// sequence.
    /// </summary>
    public SAEffect pouring_glassesJumpOffTopOfMachineEffect;
    public SAEffect pouring_glassesHitEffect;
    public SAEffect pouring_glassesFlipEffect;
    public SAEffect pouring_glassesLiquidFillEffect;

    public SAEffect pouring_glassesTouchPressEffect;
    public SAEffect pouring_glassesTouchReleaseEffect;

    public SAEffect pouring_hideMachineEffect;

    [Header("Eating sequence")]
    public SAEffect eating_playerEffect;
    public SAEffect eating_travellerEffect;
}
