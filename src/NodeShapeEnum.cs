/// <summary>
/// Node shapes numbered 0 to 3; None is 0 and so the unset value.
/// </summary>
public enum NodeShapeEnum
{
	None = 0,
	Sphere = 1,
	Heavy = 2,
	Light = 3
}
