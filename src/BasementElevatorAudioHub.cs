/*
 * Holds the basement elevator's sound references: loops for moving, boosting, pushing limits and
 * shaking, engine start and stop effects (with a separate stop after a boost), crash and hit
 * effects, and an ambience loop.
 */
using UnityEngine;

public class BasementElevatorAudioHub : SceneAudioHub
{
    //=====ELEVATOR MOVING
    [Header("Elevator moving")]
    public SALoop elevatorMoving;
    public SALoop elevatorBoosting;
    public SALoop elevatorPushingLimits;
    public SALoop elevatorShaking;

    public SAEffect elevatorEngineStarting;
    public SAEffect elevatorEngineStoping;
    public SAEffect elevatorEngineStopingFromBoost;

    //======ELEVATOR SOUNDS
    [Header("Elevator sounds")]
    public SAEffect elevatorCrashOnFloor;
    public SAEffect elevatorHitObjectMidMovement;

    //=====MISC
    [Header("Misc")]
    public SALoop elevatorAmbienceLoop;
}
