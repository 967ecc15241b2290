/// <summary>
/// The automatic first step the player takes after entering through a door. None = 0 is the
/// default.
/// </summary>
public enum FirstStepMoveDirection
{
	None,
	Left,
	Right,
	Random
}
