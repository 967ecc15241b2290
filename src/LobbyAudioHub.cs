/*
 * Holds the lobby's sound references: an ambience loop, clock effects, and the basement elevator's
 * engine loop and button effects.
 */
using UnityEngine;

public class LobbyAudioHub : SceneAudioHub
{
    public SALoop lobbyAmbience;

    public SAEffect clockTick;
    public SAEffect clockTock;
    public SAEffect clockBell;
    public SAEffect clockBellWindUp;
    public SAEffect clockOneBell;
    public SAEffect clockClose;

    //=====BASEMENT ELEVATOR ACTIVATION
    [Header("Basement Elevator Door")]
    public SALoop basementElevatorEngineLoop;

    public SAEffect basementElevatorButtonStart;
    public SAEffect basementElevatorButtonStop;
}
