/// <summary>
/// Sequence states numbered 0 to 2; None is 0 and so the unset value.
/// </summary>
public enum TopFloorSequenceState
{
	None = 0,
	Active = 1,
	Completed = 2
}
