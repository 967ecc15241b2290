/// <summary>
/// Shadow shapes numbered 0 to 2; None is 0 and so the unset value.
/// </summary>
public enum ShadowShapeEnum
{
	None = 0,
	Default = 1,
	Cube = 2
}
