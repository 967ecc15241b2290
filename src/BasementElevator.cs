/*
 * Sets up this room by choosing which end of the shaft the elevator starts at. The choice comes
 * from the previous level's type, and the inspector startPos is used for any other type.
 */
using UnityEngine;

public class BasementElevator : Room
{
	[Header("Room Content")]
	public DoorBase topElevatorDoor;

	public DoorBase bottomElevatorDoor;

	public Elevator elevator;

	public ElevatorControllBox controllBox;

	public ElevatorShaft shaft;

	[Header("Debug")]
	public ElevatorShaft.ElevatorStatus startPos;

	public override void Setup()
	{
		base.Setup();
		// A monster room as the previous level starts the elevator at the bottom, and the hub
		// starts it at the top. Each case also calls SetAsOpenAndClose(0.5, 0) on the door at that
		// end.
		switch (SingleBehaviour<LevelManager>.Instance.GetPreviousLevelType())
		{
		case LevelType.MonsterRoom:
			shaft.SetStartPos(ElevatorShaft.ElevatorStatus.atBottom);
			bottomElevatorDoor.SetAsOpenAndClose(0.5f, 0f);
			break;
		case LevelType.Hub:
			shaft.SetStartPos(ElevatorShaft.ElevatorStatus.atTop);
			topElevatorDoor.SetAsOpenAndClose(0.5f, 0f);
			break;
		default:
			shaft.SetStartPos(startPos);
			break;
		}
	}
}
