/*
 * Property attribute holding a min and max as a Vector2, plus whether the field is float or int.
 * The flag depends on which constructor is used.
 */
using UnityEngine;

public class MinMaxRangeAttribute : PropertyAttribute
{
    public Vector2 range;
    public bool useFloat;

    public MinMaxRangeAttribute(int min, int max)
    {
        this.useFloat = false;
        // Int bounds are stored as floats, and useFloat false marks them as whole numbers.
        this.range = new Vector2((float)min, (float)max);
    }

    public MinMaxRangeAttribute(float min, float max)
    {
        this.useFloat = true;
        this.range = new Vector2(min, max);
    }
}
