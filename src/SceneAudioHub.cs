using UnityEngine;

/*
** This class should contain all sound files that are related to a specific SCENE
*/

public class SceneAudioHub : MonoBehaviour
{
    /// <summary>
    /// Every room hub must set this; AudioHub.SetRefs reads it to fill AudioHub.generalHub.
    /// </summary>
    public AudioHub general; //define the reference to the overhall AudioHub file from here

    [Header("Music")]
    public AudioClip music;
    public AudioClip[] musicTracks;

    public static TopFloorAudioHub topFloorAudioHub;


    public static void SetAudioHub()
    {
        // Needs a current room; unlike AudioHub.SetRefs there is no null check here.
        SceneAudioHub _currentHub = RootBehaviour<Game>.Instance.currentRoom.audioHub;

        // Null unless the current room uses a TopFloorAudioHub.
        topFloorAudioHub = _currentHub as TopFloorAudioHub;
    }
}
