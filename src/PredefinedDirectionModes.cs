/// <summary>
/// Six direction choices numbered 0 to 5 in declaration order; Forward is 0 and so the unset value.
/// </summary>
public enum PredefinedDirectionModes
{
	Forward,
	Back,
	Left,
	Right,
	Up,
	Down
}
