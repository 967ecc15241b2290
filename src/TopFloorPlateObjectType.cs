/// <summary>
/// Plate object kinds numbered 0 to 3; None is 0 and so the unset value.
/// </summary>
public enum TopFloorPlateObjectType
{
	None = 0,
	Glass = 1,
	Fruit = 2,
	Nut = 3
}
