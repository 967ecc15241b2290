/// <summary>
/// How a DirectionVector gets its direction. Transform = 0 is the default, which leaves a given
/// direction alone until a lookAtTransform is set.
/// </summary>
public enum DirectionMode
{
	Transform,
	Predefined
}
