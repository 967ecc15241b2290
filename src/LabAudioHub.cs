/*
 * Holds the lab scene's sound references, set in the inspector and reached through AudioHub.lab
 * once AudioHub.SetRefs finds a lab hub on the current room. They are grouped by what makes the
 * sound: the looping ambience that LabAudioController plays every tick, control buttons,
 * ingredients, the mixing flask, vials, the balloon, and the monster.
 */
using UnityEngine;

public class LabAudioHub : SceneAudioHub
{
    [Header("Ambience")]
    public SALoop labAmbience;

    [Header("Buttons")]
    public SAEffect buttonStart;
    public SAEffect buttonStop;
    public SAEffect buttonEmptyFlaskLidOpen;
    public SAEffect buttonEmptyFlaskLidClose;
    public SAEffect buttonMixerPress;
    public SAEffect buttonMixerRelease;
    public SAEffect buttonEmptyMixerPress;

    /// <summary>
    /// Each ingredient kind (flower, jar of eyes, skull salt) has its own shot, collide, throw and
    /// flask-drop effects. Default and smoke effects cover putting anything else into the flask.
    /// </summary>
    [Header("Ingredient")]
    public SAEffect ingredientBounce;
    public SAEffect ingredientFlowerShot;
    public SAEffect ingredientFlowerCollide;
    public SAEffect ingredientFlowerThrow;
    public SAEffect ingredientFlowerPutInMixingFlask;
    public SAEffect ingredientJarEyesShot;
    public SAEffect ingredientJarEyesCollide;
    public SAEffect ingredientJarEyesDrag;
    public SAEffect ingredientJarEyesThrow;
    public SAEffect ingredientJarEyesPutInMixingFlask;
    public SAEffect ingredientSkullSaltShot;
    public SAEffect ingredientSkullSaltDrag;
    public SAEffect ingredientSkullSaltThrow;
    public SAEffect ingredientSkullSaltCollide;
    public SAEffect ingredientSkullSaltPutMixInFlask;
    public SAEffect ingredientPutDefaultInFlask;
    public SAEffect ingredientPutSmokeEffect;

    /// <summary>
    /// The flask has both one-shot effects and loops for emptying and deleting a mix.
    /// </summary>
    [Header("Mix flask")]
    public SAEffect mixFlaskTapped;
    public SAEffect mixFlaskWobbelingeffect;
    public SALoop mixFlaskEmptyingLook;
    public SALoop mixDeletedLoop;

    [Header("Vials")]
    public SAEffect vialDragFromContainer;
    public SAEffect vialCollide;
    public SAEffect vialBreak;
    public SAEffect vialPour;
    public SAEffect vialThrow;

    /// <summary>
    /// The balloon mixes one-shot effects with loops for inflating, deflating, rolling and moving.
    /// </summary>
    [Header("Balloon")]
    public SAEffect balloonInflating;
    public SALoop balloonInflatingLoop;
    public SALoop balloonDeflatingLoop;
    public SAEffect balloonCompleted;
    public SALoop balloonRollingLoop;
    public SAEffect balloonPickUp;
    public SALoop balloonMovingLoop;
    public SAEffect balloonThrow;
    public SAEffect balloonHitMonster;
    public SAEffect ballonRail;
    public SAEffect ballonRailEnd;

    [Header("Monster")]
    public SAEffect MonsterTransformation;
    public SAEffect monsterPokeA;
    public SAEffect monsterPokeB;
    public SAEffect monsterPokeFightOff;
    public SAEffect monsterWalkStopRight;
    public SAEffect monsterrRunStopLeft;
    public SAEffect monsterPopdown;
    public SAEffect monsterPopup;
    public SAEffect monsterHappy;
    public SAEffect monsterSurprised;
    public SAEffect monsterHitGroundFall;
    public SAEffect monsterIdleALoop;
    public SAEffect monsterIdleBLoop;
    public SAEffect monsterIdleAngryLoop;
    public SAEffect monsterIdleBallsDownLoop;
    public SAEffect monsterIdleBrakerBallDown;
    public SAEffect monsterIdleHappyLoop;
    public SAEffect monsterThrowJumpCatch;

    public SAEffect monsterFallingOverAndGettingUp;
    public SAEffect monsterPoorEffect;

    //Monster expressions
    public SAEffect monsterTransformGenA;
    public SAEffect monsterTransformGenB;
    public SAEffect monsterTransformGenC;
    public SAEffect monsterTransformArmGrow;

    public SAEffect monsterReactionGenHappy;
    public SAEffect monsterReactionArmHappy;
    public SAEffect monsterReactionGenAngry;
    public SAEffect monsterReactionGenIndifferent;
}
