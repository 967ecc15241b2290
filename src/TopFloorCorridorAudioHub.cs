/*
 * Holds the top floor corridor's wind, downstairs and creaking wall loops, and the star scope,
 * moon case and star sign effects.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TopFloorCorridorAudioHub : SceneAudioHub
{
    [Header("Sound Effects")]
    public SALoop windAmbience;
    public SALoop downstairsAmbience;
    public SALoop creakingWallLoop;

    public SAEffect starScopeUp;
    public SAEffect starScopeDown;
    public SAEffect moonCaseTouch;
    public SAEffect starSignTouch;

}
