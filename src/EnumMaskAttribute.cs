/*
 * Property attribute that stores an enum's member names, drops the first startingIndex of them and
 * keeps at most 32, the number of bits in an int mask. Static helpers map a name to its position
 * and test whether that position's bit is set in a mask.
 */
using System;
using UnityEngine;

public class EnumMaskAttribute : PropertyAttribute
{
    public string[] names;
    public int startingIndex;

    public EnumMaskAttribute(Type enumType, int startingIndex)
    {
        this.startingIndex = startingIndex;
        this.names = Enum.GetNames(enumType);
        ProcessNames();
    }

    public EnumMaskAttribute(Type enumType)
    {
        this.names = Enum.GetNames(enumType);
        ProcessNames();
    }

    private void ProcessNames()
    {
        // startingIndex must not exceed the number of names, or the new array length would be
        // negative. Zero or a negative value leaves the names untouched.
        if (startingIndex > 0)
        {
            string[] trimmedNames = new string[names.Length - startingIndex];
            Array.Copy(names, startingIndex, trimmedNames, 0, trimmedNames.Length);
            names = trimmedNames;
        }

        if (names.Length > 32)
            Array.Resize(ref names, 32);
    }

    public static int GetEnumIndex(string enumAsString, Type enumType)
    {
        int index = 0;
        foreach (string enumName in Enum.GetNames(enumType))
        {
            // The index is a position in the array Enum.GetNames returns, not the member's numeric
            // value. A return of -1 means no name matched.
            if (enumName.CompareTo(enumAsString) == 0)
                return index;
            index++;
        }
        return -1;
    }

    public static bool EnumInMaskedAttribute(int enumValue, int maskedAttribute)
    {
        // enumValue is used as a bit position. E.g. 3 tests 1 << 3 = 8, so the mask 10 (binary
        // 1010) gives true. C# keeps only the low 5 bits of an int shift count, so 32 tests bit 0
        // again.
        return ((1 << enumValue) & maskedAttribute) != 0;
    }
}
