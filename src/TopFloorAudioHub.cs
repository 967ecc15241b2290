/*
 * Holds the sound references for the top floor room: the magic object selector, the window, the
 * plates, the travelers, the tea machine, the fruit pot, the cube and the confetti.
 * SceneAudioHub.SetAudioHub exposes this hub statically as topFloorAudioHub when the current
 * room's hub is of this type. The tea machine, fruit pot and cube each keep their sounds in a
 * separate serialized object rather than in separate fields here.
 */
using UnityEngine;
/// <summary>
/// All the sound effects from the traelers plate room
/// </summary>
public class TopFloorAudioHub : SceneAudioHub
{
    [Header("Magic Object Selector")]
    public SAEffect selectorChangeShapeEffect;
    public SAEffect selectorSpinClickEffect;
    public SAEffect selectorAppearEffect;
    public SALoop selectorSpinLoop;
    public SAEffect selectorTouchPressEffect;
    public SAEffect selectorTouchReleaseEffect;
    public SAEffect selectorSelectShapeEffect;
    public SAEffect selectorSelectGoingDown;
    public SALoop selectorShapeRibbonAppearLoop;

    [Header("Room")]
    public SAEffect room_windowOpenWhenSelectingObjectEffect;
    public SAEffect room_windowOpenAtStartOfEndingSequenceEffect;
    public SAEffect room_windowCloseEffect;

    [Header("Plates")]
    public SAEffect plate_activateDueToWaitingForObjectPlacementEffect;
    public SAEffect plate_activateDueToObjectPlacementEffect;
    public SAEffect plate_deactivateDueToObjectRemovalEffect;
    public SAEffect plate_touchPressEffect;
    public SAEffect plate_touchReleaseEffect;


    [Header("Travelers")]
    public SALoop traveler_eatingLoop;
    public SAEffect traveler_eyesOutEffect;
    public SAEffect traveler_eyesInEffect;
    public SAEffect traveler_patternAppear;

    [Header("Tea Machine")]
    public TopFloorTeaMachineSoundFx teaMachine;

    [Header("Fruit Pot")]
    public TopFloorFruitPotSoundFx fruitPot;

    [Header("Cube")]
    public TopFloorCubeAudioHub cubeAudioHub;

    [Header("Confetti")]
    public SAEffect confettiEffect;
    public SALoop confettiLoop;
}
