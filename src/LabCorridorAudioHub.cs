/*
 * Holds the lab corridor's looping jungle, ambience and beat sounds.
 */
using UnityEngine;

public class LabCorridorAudioHub : SceneAudioHub
{
    //=====ENVIRONMENT SOUNDS
    [Header("Environment Sounds")]
    public SALoop jungleEnvironmentLoop;
    public SALoop ambienceEnvironmentLoop;
    public SALoop jungleBeatLoop;
}
