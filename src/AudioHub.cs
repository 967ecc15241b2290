using UnityEngine;

/// <summary>
/// INTRODUCTION: This class acts as a global container for all the sound referenes. Refer to these sounds by using the AudioHub.sound format. 
/// When you need to add new sounds, first check if your sound doesn't exist already and use its reference when possible. 
/// You can create a new sub-category of sounds by adding a new AudioHub variable to it. 
/// </summary>
public class AudioHub : SceneAudioHub
{
    //get scene hub
    public static AudioHub generalHub;
    public static LabAudioHub lab;
    public static KitchenAudioHub kitchen;
    public static KitchenCorridorAudioHub kitchenCorridor;
    public static LabCorridorAudioHub labCorridor;
    public static BasementAudioHub basementAudioHub;
    public static BasementElevatorAudioHub basementElevator;
    public static LobbyAudioHub lobby;
    public static TitleAudioHub title;
    public static TopFloorCorridorAudioHub topFloorCorridorAudioHub;

    [Header("Ambience Sounds")]
    public SALoop windowAmbienceLoop;
    public SALoop lampAmbience;

    [Header("Item interaction")]
    public SAEffect floorSqueakGroup;
    public SAEffect stairsCreakingGroup;
    public SAEffect doorOpenInit;
    public SAEffect doorClose;
    public SAEffect pipeDoIt; //applejuice jump
    public SAEffect windowSlideEnd;
    public SALoop windowSlideJussi;
    public SAEffect lampTap;

    [Space]
    public SAEffect wallEyes;
    public SALoop lurkerRun;
    public SAEffect lurkerSpiderHide;

    [Space]
    public SAEffect elevatorDoorBell;
    public SAEffect elevatorDoorOpen;
    public SAEffect elevatorDoorClose;

    public SAEffect elevatorDoorBellInElevator;
    public SAEffect elevatorDoorOpenInElevator;
    public SAEffect elevatorDoorCloseInElevator;

    [Header("Special")]
    public AudioClip doorSqueakOpenClip;
    public AudioClip doorSqueakCloseClip;


    //----------------------------------- FUNCITONS ------------------------------------//

    public static void SetRefs()
    {
        // If no room is set, every static reference keeps its previous value.
        Room currentRoom = RootBehaviour<Game>.Instance.currentRoom;

        if (currentRoom != null)
        {
            SceneAudioHub _currentHub = currentRoom.audioHub;
            
            // generalHub comes from the room hub's general field, so every room hub needs that
            // field set.
            generalHub = _currentHub.general;

            // Each cast gives null unless the room hub is that exact type, so only the current
            // room's static stays non-null; reading another room's static gives null.
            lab = _currentHub as LabAudioHub;
            kitchen = _currentHub as KitchenAudioHub;
            kitchenCorridor = _currentHub as KitchenCorridorAudioHub;
            labCorridor = _currentHub as LabCorridorAudioHub;
            basementAudioHub = _currentHub as BasementAudioHub;
            basementElevator = _currentHub as BasementElevatorAudioHub;
            lobby = _currentHub as LobbyAudioHub;
            title = _currentHub as TitleAudioHub;
            topFloorCorridorAudioHub = _currentHub as TopFloorCorridorAudioHub;
        }
    }
}
