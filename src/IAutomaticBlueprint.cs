/// <summary>
/// A blueprint that can be looked up in its hub by id.
/// </summary>
public interface IAutomaticBlueprint
{
	int GetBlueprintID();
}
