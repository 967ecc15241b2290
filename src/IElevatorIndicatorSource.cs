/// <summary>
/// Gives the floor an elevator indicator arm points at.
/// </summary>
public interface IElevatorIndicatorSource
{
	float GetFloorIndicatorValue();
}
