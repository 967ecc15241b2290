/// <summary>
/// Lighting groups; None is 0 and so the value of any unset field.
/// </summary>
public enum LightingGroupEnum
{
	None = 0,
	Table = 1,
	ThrowingArea = 2
}
