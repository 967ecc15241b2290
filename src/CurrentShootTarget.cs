/// <summary>
/// What a lab monster's shoot target is aimed at: nothing yet, its mouth, or another aim point.
/// </summary>
public enum CurrentShootTarget
{
	None,
	Mouth,
	Other
}
