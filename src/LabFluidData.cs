/*
 * Fluid blueprint that takes its ID from the asset name when the name has digits between "Data_"
 * and a later underscore, so "Fluid_Data_12_Red" gives 12. Otherwise it falls back to the numeric
 * value of its component flags.
 */
using UnityEngine;

[CreateAssetMenu]
public class LabFluidData: Blueprint, IAutomaticBlueprint
{
    [EnumFlags] public LabFluidComponentType labFluidComponentType;
    public LabMixResult labMixResult;

    public int GetBlueprintID()
    {
        string name = this.name;
        int prefixIndex = name.IndexOf("Data_");
        if (prefixIndex != -1)
        {
            int idStartIndex = prefixIndex + "Data_".Length;
            int idEndIndex = name.IndexOf("_"[0], idStartIndex + 1);
            int id;
            if (idEndIndex != -1 && int.TryParse(name.Substring(idStartIndex, idEndIndex - idStartIndex), out id))
            {
                return id;
            }
        }

        return (int)labFluidComponentType;
    }
}
