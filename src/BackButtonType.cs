/// <summary>
/// How the back button behaves: it returns to the previous level, or it is hidden.
/// </summary>
public enum BackButtonType
{
	BackToPreviousLevel,
	Hidden
}
