/*
 * Holds the title scene's logo effect and its outdoor ambience loop.
 */
using UnityEngine;

public class TitleAudioHub : SceneAudioHub
{
    [Header("Title")]
    public SAEffect logoAppear;
    public SALoop outdoorAmbienceLoop;
}
