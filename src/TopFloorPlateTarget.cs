/// <summary>
/// Plate targets numbered 0 to 3; None is 0 and so the unset value.
/// </summary>
public enum TopFloorPlateTarget
{
	None = 0,
	LeftTraveller = 1,
	RightTraveller = 2,
	Player = 3
}
