/// <summary>
/// Rail orientations; Vertical is 0 and so the unset value, and Horizontal is 1.
/// </summary>
public enum RailDirection
{
	Vertical,
	Horizontal
}
