/// <summary>
/// Eating options; SendOutEyes is 0 and so the unset value, and SendOutHat is 1.
/// </summary>
public enum TopFloorMonsterEatingOption
{
	SendOutEyes,
	SendOutHat
}
