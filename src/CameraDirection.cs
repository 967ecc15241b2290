/// <summary>
/// The drag axis, used as a vector component index: Horizontal = 0 is x, Vertical = 1 is y.
/// </summary>
public enum CameraDirection
{
	Horizontal,
	Vertical
}
