/// <summary>
/// A hub asset listing blueprints: where its blueprints live and where the hub itself lives.
/// </summary>
public interface IAutomaticBlueprintHub
{
	string GetBlueprintPath();

	string GetHubPath();
}
