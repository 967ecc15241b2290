/// <summary>
/// Touch phases numbered 0 to 2 in declaration order; Press is 0 and so the unset value.
/// </summary>
public enum STTouchState
{
	Press,
	Hold,
	Release
}
