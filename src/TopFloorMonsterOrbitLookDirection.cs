/// <summary>
/// Orbit look order; RightFirst is 0 and so the unset value, and LeftFirst is 1.
/// </summary>
public enum TopFloorMonsterOrbitLookDirection
{
	RightFirst,
	LeftFirst
}
