/*
 * Holds the corridor's doors, sliding windows, player character, navigation spline and the
 * spline's direction and value-curve extensions. Only during play, Init asks the current room to
 * place the player at one of these doors using the spline and its direction vector.
 */
using UnityEngine;

public class KitchenCorridor : Corridor
{
    [Header("Room Content")]
    public Door[] doors;
    public SlidingDoor[] slidingWindows;
    public Character playerCharacter;

    [Header("Navigation Spline")]
    public PlaygroundSplines.PlaygroundSpline navigationSpline;
    public SplineExtensionDirectionVector directionVector;
    public SplineExtensionValueCurve upperAmbienceKitchen;
    public SplineExtensionValueCurve lowerAmbienceKitchen;
    public SplineExtensionValueCurve ambienceWindow;
    public SplineExtensionValueCurve lavaLamps;
    public SplineExtensionValueCurve fridgeMusicVolumeCurve;
    public SplineExtensionValueCurve fridgeMusicPanCurve;
    public SplineExtensionValueCurve fridgeMusicLowPassCurve;
    
    public override void Init()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        Game.Instance.currentRoom.SetPlayerToDoor(playerCharacter, navigationSpline, directionVector, doors);
    }
}
