/// <summary>
/// Lets a body refuse the vacuum: the hose skips it while Vacuumable() is false.
/// </summary>
public interface IKitchenVacuumable
{
	bool Vacuumable();
}
