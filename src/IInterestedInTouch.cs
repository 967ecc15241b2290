/// <summary>
/// Lets a touchable body refuse a touch before a drag starts on it.
/// </summary>
public interface IInterestedInTouch
{
	bool IsInterestedInTouch(STTouch touch);
}
