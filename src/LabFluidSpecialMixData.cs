/*
 * Special fluid whose recipe is checked against a mix in one of two ways: slot by slot, or as an
 * unordered match that counts duplicates. A scratch array records which recipe entries one IsMatch
 * call has already used.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class LabFluidSpecialMixData : LabFluidData
{
    [Header("Special mix")]
    public List<LabFluidComponentType> recipe;
    public bool matchOrder;
    [System.NonSerialized] private bool[] _found;

    public bool IsMatch(LabMix mix)
    {
        if (_found == null)
        {
            // The array is allocated on first use and then reused. The loop below clears it, so
            // each call starts with no recipe entry used.
            _found = new bool[recipe.Count];
        }

        for (int i = 0; i < _found.Length; i++)
        {
            _found[i] = false;
        }

        //go through mixes and find if it matches
        if (mix.mix.Count == recipe.Count)
        {
            for (int i = 0; i < mix.mix.Count; i++)
            { 
                LabFluidComponentType labFluidComponentType = mix.mix[i];

                if (matchOrder)
                {
                    if (labFluidComponentType != recipe[i])
                    {
                        return false;
                    }
                }
                else
                {
                    // IndexOf marks a matching unused recipe entry as used. So a recipe of A, A, B
                    // rejects the mix A, B, B, because the second B finds no unused B.
                    if(IndexOf(labFluidComponentType) == -1)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        return false;
    }

    private int IndexOf(LabFluidComponentType componentType)
    {
        for (int i = 0; i < _found.Length; i++)
        {
            if (!_found[i] && recipe[i] == componentType)
            {
                _found[i] = true;
                return i;
            }
        }

        return -1;
    }
}
