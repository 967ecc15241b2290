/*
 * Holds the sound references for the top floor's cube puzzles (inflate, unfold, rhythm and
 * knocking cubes), the ending and the eating sequence as one asset that can be created from
 * Unity's Assets > Create menu. Every field is either an SAEffect or an SALoop set in the
 * inspector and grouped by cube under headers. The class has no methods, so playback happens
 * wherever these fields are read.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu()]
public class TopFloorCubeAudioHub : ScriptableObject
{
    [Header("Inflate Cube")]
    public SAEffect inflateCube_inflateEffect;
    public SALoop inflateCube_deflateLoop;
    public SAEffect inflateCube_grabEffect;
    public SALoop inflateCube_squeekLoop;
    public SAEffect inflateCube_explodeEffect;

    /// <summary>
    /// A Header attribute attaches to the next serialized field, so this header and "Unfold Cube"
    /// are both drawn above unfoldCube_movementEffect.
    /// </summary>
    [Header("Jump Cube")]
    
    [Header("Unfold Cube")]
    public SAEffect unfoldCube_movementEffect;
    public SAEffect unfoldCube_endingStartEffect;
    public SAEffect unfoldCube_endingCancelEffect;
    public SALoop unfoldCube_endingLoop;
    public SAEffect unfoldCube_spitOutBallEffect;
    public SAEffect unfoldCube_spitOutBallSwooshEffect;
    
    [Header("Rythm Cube")]
    public SAEffect rythmCube_pickUpPhoneToneEffect;
    public SAEffect rythmCube_beepEffect;
    public SAEffect rythmCube_touchPressEffect;
    public SAEffect rythmCube_touchPressReleaseEffect;
    public SAEffect rythmCube_callNotAnsweredBeepEffect;
    public SAEffect rythmCube_cancelledCallBeepEffect;
    public SAEffect rythmCube_insideBallJumpEffect;
    public SAEffect rythmCube_insideBallCancelCallEffect;
    public SAEffect rythmCube_cubeAppearEffect;
    public SAEffect rythmCube_prepareEndingEffect;
    public SAEffect rythmCube_endingMoveEffect;
    public SALoop rythmCube_modemLoop;

    [Header("Knocking Cube")]
    public SALoop knockCube_receivingMessageLoop;
    public SAEffect knockCube_receivingMessageCancelEffect;
    public SAEffect knockCube_newMessageNotificationEffect;
    public SAEffect knockCube_messagePlaybackStartEffect;
    public SALoop knockCube_staticNoiseLoop;
    public SAEffect knockCube_messagePlaybackEndEffect;
    public SAEffect knockCube_messageBeepEffect;
    public SAEffect knockCube_playerKnockEffect;
    public SAEffect knockCube_antennaGoingUpEffect;
    public SALoop knockCube_processingPlayerPatternLoop;
    public SAEffect knockCube_correctPatternEffect;
    public SAEffect knockCube_incorrectPatternEffect;

    [Header("Ending")]
    public SAEffect endingSequenceEffect;
    public SAEffect endingSequence_cakePressEffect;

    [Header("Eating sequence")]
    public SAEffect eating_playerEffect;
    public SAEffect eating_travellerEffect;
}
