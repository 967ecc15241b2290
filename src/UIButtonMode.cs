/// <summary>
/// Button modes numbered 0 to 4; None is 0 and so the unset value.
/// </summary>
public enum UiButtonMode
{
	None = 0,
	In = 1,
	Out = 2,
	Remove = 3,
	Appear = 4
}
