/*
 * Property attribute holding an optional filter name (null by default) for a custom inspector
 * drawer to read.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
    public string filterName;

    public EnumFlagsAttribute(string filterName = null)
    {
        this.filterName = filterName;
    }
}
