/*
 * Holds the basement scene's sound references, set in the inspector: effects for waking, grabbing,
 * opening and snapping back the monster's body parts, a mouth dragging loop, and two looping cave
 * voices.
 */
using UnityEngine;

public class BasementAudioHub : SceneAudioHub
{
    //=====MONSTER INTERACTION SOUNDS
    [Header("Monster Interactions")]
    public SAEffect wakeupGrunt;
    public SAEffect wakeupScream;
    public SAEffect bodyPartGeneralGrab;
    public SAEffect bodyPartGeneralRelease;
    //==========
    public SAEffect openTopHead;
    public SAEffect closeTopHead;
    //==========
    public SAEffect eyePopOut;
    public SAEffect eyeSnapBack;
    public SAEffect noseSnapBack;
    //===========
    public SALoop mouthDraggingLoop;

    //===HEAD VOICES FOR CAVES
    [Header("Sprite Voices")]
    public SALoop caveSpriteVoiceFemale;
    public SALoop caveSpriteVoiceMale;
}
