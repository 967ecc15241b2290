/*
 * In play mode, Init asks the current room to place the player character at one of the doors,
 * using the navigation spline and its direction vector. The spline value curves are held as
 * inspector references for other code to read.
 */
using UnityEngine;
using PlaygroundSplines;

public class LaboratoryCorridor : Corridor
{
    [Header("Room Content")]
    public Door[] doors;
    public SlidingDoor[] slidingWindows;
    public Character playerCharacter;

    [Header("Navigation Spline")]
    public PlaygroundSpline navigationSpline;
    public SplineExtensionDirectionVector directionVector;

    public SplineExtensionValueCurve jungleArea;
    public SplineExtensionValueCurve jungleBeatArea;
    public SplineExtensionValueCurve ambienceArea;
    public SplineExtensionValueCurve ambienceLamp;
    public SplineExtensionValueCurve ambienceWindow;
    public SplineExtensionValueCurve musicArea;
    public SplineExtensionValueCurve musicPanArea;
    public SplineExtensionValueCurve musicLowpassFreqArea;

    public override void Init()
    {
        if (!Application.isPlaying)
            return;

        RootBehaviour<Game>.Instance.currentRoom.SetPlayerToDoor(playerCharacter, navigationSpline, directionVector, doors);
    }
}
