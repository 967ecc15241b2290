/*
 * Abstract Unity asset that holds a serialized list of blueprint assets and finds them by the ID
 * each one reports.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BlueprintHub<T> : ScriptableObject, IAutomaticBlueprintHub where T : Blueprint, IAutomaticBlueprint
{
    [SerializeField]
    protected List<T> _blueprints = new List<T>();

    /// <summary>
    /// Scans the list in order, skips null slots, and returns the first entry whose GetBlueprintID
    /// matches, or null if none does. With duplicate IDs the earliest entry wins.
    /// </summary>
    public T IDToBlueprint(int id)
    {
        for (int i = 0; i < _blueprints.Count; i++)
        {
            T blueprint = _blueprints[i];
            if (blueprint == null)
                continue;
            if (blueprint.GetBlueprintID() == id)
                return blueprint;
        }

        return null;
    }

    public List<T> GetBlueprints()
    {
        // Returns the live list, not a copy, so callers can change the hub's contents.
        return _blueprints;
    }

    // ———— IAutomaticBlueprintHub implementation ———— //

    public abstract string GetBlueprintPath();

    public abstract string GetHubPath();

}
