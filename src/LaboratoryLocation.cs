/// <summary>
/// Laboratory locations; None is 0 and so the value of any unset field.
/// </summary>
public enum LaboratoryLocation
{
	None = 0,
	Table = 1,
	BalloonThrowing = 2
}
