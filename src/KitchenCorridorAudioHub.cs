/*
 * Holds the kitchen corridor's environment sound references: two ambience loops, two lava lamp
 * loops, and cutlery and fridge effects.
 */
using UnityEngine.Serialization;

using Random = UnityEngine.Random;
using UnityEngine;

public class KitchenCorridorAudioHub : SceneAudioHub
{
    //=====ENVIRONMENT SOUNDS
    [Header("Environment Sounds")]
    public SALoop ambienceEnvironmentLoop;
    public SALoop lowerAmbienceEnvironmentLoop;
    public SALoop lavaLampFloaty;
    public SALoop lavalampRegular;
    public SAEffect cuttleryEffect;
    public SAEffect fridgeOpen;
    public SAEffect fridgeClose;
}
