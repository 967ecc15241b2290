/*
 * Hub asset for fluid blueprints. It gives the path of the hub asset and the folder its blueprints
 * are loaded from, and it holds the default fluid values and the list of special mixes.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class LabFluidDataHub: BlueprintHub<LabFluidData>
{
    public static string PATH = "Assets/ScriptableObjects/Laboratory/LabFluidDataHub.asset";

    public LabFluidData defaultFluidDataValues;

    public List<LabFluidSpecialMixData> specialMixes;

    public override string GetBlueprintPath()
    {
        return "Assets/ScriptableObjects/Laboratory/LabFluids";
    }

    public override string GetHubPath()
    {
        return PATH;
    }
}
